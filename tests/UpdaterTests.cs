/*
 * Checks the updater from three sides: the text tables for each language, the main and progress
 * forms built in-process, and full update runs. An update run either presses the main form's
 * buttons inside a real message loop or starts the updater under mono with -silent. Each test gets
 * a fresh instance with its own GUID folder under the temp path. Only the install folder is
 * created up front, and environment variables point the updater at the other roots. Written files
 * are recognised by their content, which names the file or carries a format signature.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Thread = System.Threading.Thread;
using System.Windows.Forms;
using OnSupport_Updater;
using Xunit;
using Tag = OnSupport_Updater.MultiLanguageResourceManager.StringTag;

// The forms share one process, its environment and its message loop.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class UpdaterTests
{
    // Where the updater writes, relative to the install folder and to %SystemDrive%\Welsalio.
    static readonly string[] installFiles =
    {
        "OnSupport.Common.dll", "BN20Controller.dll", "Interop.ADODB.dll", "Interop.CDO.dll",
        "Interop.IWshRuntimeLibrary.dll", "OnSupport.Components.Common.dll", "OnSupport.Components.CommonUI.dll",
        "OnSupport.Components.Core.dll", "OnSupport.Components.DeviceSetting.dll",
        "OnSupport.Components.OperationStatus.dll", "Rcl.Device.dll", "Rcl.dll", "Rcl.RcfCodec.dll",
        @"Language\WelsalioOnSupport.en.resources", @"Language\WelsalioOnSupport.ja.resources",
        @"Components\OnSupport.Components.EventMail.dll", @"Components\OnSupport.Components.ProductInfo.dll",
        @"Components\OnSupport.Components.Update.dll", @"Help\en\Welsalio OnSupport.chm", @"Help\ja\Welsalio OnSupport.chm",
    };
    /// <summary>
    /// Laid out under SystemDrive\Welsalio. The .png entries are checked by their first byte, 0x89,
    /// which starts the PNG signature, and all others by containing their own name.
    /// </summary>
    static readonly string[] welsalioFiles =
    {
        @"Device\VersaCAMM VS\VersaCAMM VS.fmic", @"Device\VersaSTUDIO\VersaSTUDIO.fmic", @"Device\VersaUV\VersaUV v2.fmic",
        @"Device\VersaUV\VersaUV v2 640.fmic", @"Device\VersaUV v3\VersaUV v3.fmic", "DocumentLibrary.xml",
        @"Device\VersaSTUDIO\VersaSTUDIO.png", @"Device\VersaUV\VersaUV v2.png", @"Device\VersaUV\VersaUV v2 640.png",
        @"Device\VersaSTUDIO\DocLib VersaSTUDIO.png", @"Device\VersaCAMM VS\DocLib VersaCAMM VS.png",
        @"Device\VersaUV\DocLib VersaUV v2 540.png", @"Device\VersaUV\DocLib VersaUV v2 640.png",
        @"Device\VersaUV v3\DocLib VersaUV v3.png", @"Device\VersaUV v3\VersaUV v3.png",
    };

    /// <summary>
    /// A new folder per test class instance, so runs never see each other's files. Nothing in this
    /// class deletes it.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    readonly string Install;
    string SystemDrive => Path.Combine(root, "system");
    /// <summary>
    /// Left uncreated, because CancelEndsTheLoopAndWritesNothing relies on neither this folder nor
    /// SystemDrive existing unless the updater makes it.
    /// </summary>
    string Config => Path.Combine(root, "config");

    public UpdaterTests()
    {
        Install = Directory.CreateDirectory(Path.Combine(root, "install")).FullName;
    }

    /// <summary>
    /// Turns the Windows-style relative paths above into this platform's form. On Windows it
    /// changes nothing.
    /// </summary>
    static string Local(string path) => path.Replace('\\', Path.DirectorySeparatorChar);

    // Each placeholder names the file it stands for, so a file written from the wrong resource shows.
    void AssertInstallFilesWritten()
    {
        // The executable is compared byte for byte with the embedded resource, while every other
        // file need only contain its own relative path.
        Assert.Equal(OnSupport_Updater.Properties.Resources.Welsalio_OnSupport_exe,
                     File.ReadAllBytes(Path.Combine(Install, "Welsalio OnSupport.exe")));
        foreach(var file in installFiles)
            Assert.Contains(file, File.ReadAllText(Path.Combine(Install, Local(file))));
    }

    /// <summary>
    /// The "fr" row checks the fallback to English.
    /// </summary>
    [Theory]
    [InlineData("en", "Update", "update information")]
    [InlineData("ja", "アップデート", "アップデート情報")]
    [InlineData("fr", "Update", "update information")]
    public void EveryLanguageHasEveryTextAndItsLinkInsideTheInfoText(string language, string update, string link)
    {
        var resources = MultiLanguageResourceManager.GetInstance(language);
        // Walks every StringTag, so a tag missing from a table fails here with
        // KeyNotFoundException.
        foreach(Tag tag in Enum.GetValues(typeof(Tag)))
            Assert.False(string.IsNullOrEmpty(resources[tag]), tag.ToString());
        Assert.Equal(update, resources[Tag.Button_Update]);
        var positionAndLength = resources.LinkTextPositionAndLength();
        // If the link words were absent, the position would be -1 and Substring would throw,
        // failing the test.
        Assert.Equal(link, resources[Tag.Label_UpdateInfo].Substring(positionAndLength[0], positionAndLength[1]));
    }

    [Theory]
    [InlineData("en")]
    [InlineData("ja")]
    public void MainFormAndProgressFormShowTheLanguagesTexts(string language)
    {
        var resources = MultiLanguageResourceManager.GetInstance(language);
        // Controls[name] looks only at the form's direct children, so these names must belong to
        // top-level controls.
        using(var form = new UpdaterMainForm(Install, language))
        {
            Assert.Equal("Welsalio OnSupport Updater", form.Text);
            Assert.Equal(Install, form.Controls["installPathTextBox"].Text);
            Assert.Equal(resources[Tag.Label_UpdateMessage], form.Controls["updateMessageLabel"].Text);
            Assert.Equal(resources[Tag.Label_InstallPath], form.Controls["installPathLabel"].Text);
            Assert.Equal(resources[Tag.Button_Update], form.Controls["updateButton"].Text);
            Assert.Equal(resources[Tag.Button_Cancel], form.Controls["cancelButton"].Text);
            Assert.Equal(resources[Tag.Label_Progressing], form.progressForm.Controls["progressingLabel"].Text);
            var link = ((LinkLabel)form.Controls["linkLabel"]).Links[0];
            Assert.Equal(resources[Tag.LinkLabel_UpdateInfoLink], link.LinkData);
            // The first link's start and length must match the table's, for example {37, 18} in
            // English.
            Assert.Equal(resources.LinkTextPositionAndLength(), new[] { link.Start, link.Length });
        }
    }

    [Theory]
    [InlineData("en")]
    [InlineData("ja")]
    public void UpdateInformationPdfLiesWhereTheLinkPoints(string language)
    {
        var updaterFolder = Path.GetDirectoryName(typeof(UpdaterMainForm).Assembly.Location);
        var link = MultiLanguageResourceManager.GetInstance(language)[Tag.LinkLabel_UpdateInfoLink];
        // The link is appended straight to the updater's folder, so it has to begin with a
        // separator.
        Assert.StartsWith(@"\", link);
        var pdf = File.ReadAllBytes(updaterFolder + Local(link));
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
    }

    // Runs the main form's message loop as Program does, pressing one of its buttons once it shows.
    void RunMainFormAndPress(string button)
    {
        // These variables are process-wide and outlive the test, so each run sets them again for
        // its own root.
        Environment.SetEnvironmentVariable("SystemDrive", SystemDrive);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Config);
        var form = new UpdaterMainForm(Install, "en");
        // Shown fires once the form is first displayed, so the click lands inside the running
        // loop.
        form.Shown += (sender, e) => ((Button)form.Controls[button]).PerformClick();
        // Application.Exit closes the forms and only then posts its quit message. When the update's
        // thread calls it, wait for that thread and take the message, so it cannot end the next loop.
        Thread exiting = null;
        form.FormClosing += (sender, e) => exiting = Thread.CurrentThread;
        Application.Run(form);
        // A close from this thread, as Cancel gives, needs no join. A close from another thread is
        // waited for, so its quit message is already posted when DoEvents takes it.
        if(exiting != Thread.CurrentThread)
            exiting?.Join();
        Application.DoEvents();
    }

    [Fact]
    public void InteractiveUpdateWritesTheFilesAndEndsTheLoop()
    {
        RunMainFormAndPress("updateButton");
        AssertInstallFilesWritten();
        Assert.True(File.Exists(Path.Combine(Config, "Welsalio OnSupport", "ServerResource.xml")));
    }

    [Fact]
    public void InteractiveUpdateThatCannotWriteAFileSaysSoAndEndsTheLoop()
    {
        // A folder with a file's name makes writing Rcl.dll fail.
        Directory.CreateDirectory(Path.Combine(Install, "Rcl.dll"));   // a folder where a file must go
        string caption = null;
        // A Windows Forms timer ticks on the UI thread, so it also runs inside the message box's
        // own modal loop.
        using(var timer = new Timer { Interval = 100 })
        {
            // Closes the message box, the one form that is neither of the updater's own.
            timer.Tick += (sender, e) =>
            {
                // Until the box appears this finds nothing and the tick returns, trying again 100
                // ms later.
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(open => !(open is UpdaterMainForm || open is ProgressForm));
                if(box == null)
                    return;
                caption = box.Text;
                box.Close();
            };
            timer.Start();
            RunMainFormAndPress("updateButton");
        }
        Assert.Equal("OnSupport Updater", caption);
        Assert.True(File.Exists(Path.Combine(Install, "Rcl.Device.dll")));
    }

    [Fact]
    public void CancelEndsTheLoopAndWritesNothing()
    {
        RunMainFormAndPress("cancelButton");
        // Cancel must leave the install folder empty and never create the SystemDrive or config
        // roots.
        Assert.Empty(Directory.GetFileSystemEntries(Install));
        Assert.False(Directory.Exists(SystemDrive) || Directory.Exists(Config));
    }

    [Fact]
    public void SilentUpdateWritesEveryFileAndStartsTheApplication()
    {
        // The command line passes only -silent, so this settings file under Config is the only
        // place the run is told of Install.
        var settings = Directory.CreateDirectory(Path.Combine(Config, "Welsalio OnSupport")).FullName;
        File.WriteAllText(Path.Combine(settings, "Welsalio OnSupport.settings"),
            "<Settings><InstallPath>" + Install + "</InstallPath><CultureInfo>ja-JP</CultureInfo></Settings>");
        // An old .fmi placed in a device folder that also receives a .fmic. The run must remove
        // it.
        var oldFmi = Path.Combine(Directory.CreateDirectory(Path.Combine(SystemDrive, "Welsalio", "Device", "VersaCAMM VS")).FullName, "VersaCAMM VS.fmi");
        File.WriteAllText(oldFmi, "old");

        // Runs the built updater as its own process, so the variables below reach only it and not
        // this test process.
        var start = new ProcessStartInfo("mono", "\"" + typeof(UpdaterMainForm).Assembly.Location + "\" -silent")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
        };
        start.EnvironmentVariables["XDG_CONFIG_HOME"] = Config;
        start.EnvironmentVariables["SystemDrive"] = SystemDrive;
        // MONO_IOMAP=all lets Mono resolve Windows-style paths, with backslashes and any letter
        // case, against the real file system.
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        string output;
        using(var updater = Process.Start(start))
        {
            // Output is read to its end before waiting, so a full pipe cannot block the child. The
            // wait is capped at 60 seconds.
            output = updater.StandardOutput.ReadToEnd();
            Assert.True(updater.WaitForExit(60000));
        }

        AssertInstallFilesWritten();
        foreach(var file in welsalioFiles.Where(file => !file.EndsWith(".png")))
            Assert.Contains(file, File.ReadAllText(Path.Combine(SystemDrive, "Welsalio", Local(file))));
        foreach(var file in welsalioFiles.Where(file => file.EndsWith(".png")))
            Assert.Equal(0x89, File.ReadAllBytes(Path.Combine(SystemDrive, "Welsalio", Local(file)))[0]);
        Assert.Contains("ServerResource.xml", File.ReadAllText(Path.Combine(settings, "ServerResource.xml")));
        Assert.False(File.Exists(oldFmi));
        // The application started after the update prints its base directory, which must be
        // Install.
        Assert.Contains("Welsalio OnSupport stand-in started in " + Install, output);
    }
}
