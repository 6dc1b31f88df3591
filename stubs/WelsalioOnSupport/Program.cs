// Stand-in for Welsalio OnSupport.exe, the application that the updater installs and then starts
// in silent mode. The real program cannot be had; this one only says that it was started, and where.
using System;

static class Program
{
    static void Main()
    {
        Console.WriteLine("Welsalio OnSupport stand-in started in " + AppDomain.CurrentDomain.BaseDirectory);
    }
}
