/*
 * Starts the updater: reads the install folder and culture from an XML settings file under roaming
 * application data, picks a two-letter language for all text, and quits with a message when no
 * install folder is known. It then takes a named mutex so that only one holder runs at once. When
 * the first argument is -silent, it updates at once without the main window; otherwise it shows
 * UpdaterMainForm and leaves the update to that form's button.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Threading;

namespace OnSupport_Updater
{
    static class Program
    {
        // Held in a static field, so the mutex lives as long as the process and no collection can
        // finalize it and free the name for a second updater.
        static Mutex mutex;

        /// <summary>
        /// アプリケーションのメイン エントリ ポイント
        /// </summary>
        [STAThread]
        static void Main()
        {
            // コマンドライン引数から実行モードを判定
            // クラッシュからの自動復帰の場合は アップデート は静かに行う
            int mutexTimeout = 0;
            // By default a zero timeout makes the mutex check below fail at once when another
            // holder exists.
            bool isUpdatingOnlySilent = false;
            // Index 0 is the executable path, so a length other than 1 means there are user
            // arguments; only the first is checked, and it must equal -silent exactly, case
            // included.
            if(Environment.GetCommandLineArgs().Length != 1)
            {
                if(Environment.GetCommandLineArgs()[1] == "-silent")
                {
                    mutexTimeout = 32000;   // mutexのタイムアウトを32秒に設定
                    isUpdatingOnlySilent = true;
                }
            }

            string twoLetterISOLanguageName = "";
            string welsalioOnSupportInstallPath = "";
            var XmlDoc = new XmlDocument();
            // With no resolver, Load fetches no external DTD or entity that the settings file
            // refers to.
            XmlDoc.XmlResolver = null;
            var applicationDataPath = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData );
            var settingFilePath = Path.Combine(applicationDataPath, @"Welsalio OnSupport\Welsalio OnSupport.settings");
            if( File.Exists( settingFilePath ) )
            {
                XmlDoc.Load( settingFilePath );
                if(XmlDoc != null)
                {
                    var elm_WelsalioOnSupportInstallPath = XmlDoc.GetElementsByTagName(@"InstallPath");
                    if(elm_WelsalioOnSupportInstallPath.Count != 0)
                    {
                        //インストールされていたところ
                        welsalioOnSupportInstallPath = elm_WelsalioOnSupportInstallPath[0].InnerText;
                    }

                    // 言語判定
                    var elm_CultureInfo = XmlDoc.GetElementsByTagName(@"CultureInfo");
                    // For example "ja-JP" yields "ja"; text shorter than two characters leaves the
                    // name empty, so the current culture is used below.
                    if( ( elm_CultureInfo.Count != 0 ) && ( elm_CultureInfo[0].InnerText.Length >= 2 ) )
                    {
                        twoLetterISOLanguageName = elm_CultureInfo[0].InnerText.Substring( 0, 2 );
                    }
                    // 見つからなかった場合は、設定ファイルを無視し、ここでは空文字列
                }
            }

            if( string.IsNullOrEmpty( twoLetterISOLanguageName ) )
            {
                // カルチャ情報が見つからないなら、CurrentCultureを使う
                twoLetterISOLanguageName = Application.CurrentCulture.TwoLetterISOLanguageName;
            }

            // リソースマネージャを取得
            var resourceManager 
                = OnSupport_Updater.MultiLanguageResourceManager.GetInstance( twoLetterISOLanguageName );

            // OSが見つからなかった時に、アップデートを適正に行わないため
            if( string.IsNullOrEmpty( welsalioOnSupportInstallPath ) )
            {
                // メッセージボックスを表示
                MessageBox.Show(
                            resourceManager[OnSupport_Updater.MultiLanguageResourceManager.StringTag.MessageBox_OnSupportNotInstalled],
                            Application.ProductName,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk );
                //処理終了
                return;
            }

            // 二重起動防止
            mutex = new Mutex( false, "Welsalio OnSupport Mutex" );
            // In silent mode this waits up to 32 s for another holder to release; otherwise it
            // returns false at once. The mutex is not released here and stays held until the
            // process ends.
            if( !mutex.WaitOne( mutexTimeout , false ) )
            {
                // 既に起動されていた場合のメッセージボックスを表示
                MessageBox.Show( 
                            resourceManager[OnSupport_Updater.MultiLanguageResourceManager.StringTag.MessageBox_OnSupportIsRuning],
                            ( "Welsalio " + Application.ProductName ),
                            MessageBoxButtons.OK );
                //処理終了
                return;
            }

            // This path runs the whole update on the main thread with no message loop and, only on
            // success, starts the installed program.
            if( isUpdatingOnlySilent )
            {
                var mainForm = new UpdaterMainForm( welsalioOnSupportInstallPath, twoLetterISOLanguageName );
                mainForm.UpdateWelsalioOnSupportSync();
                //処理終了
                return;
            }
            else
            {
                // Visual styles are enabled only on this path, so the silent path's progress
                // window draws without them.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                Application.Run(new UpdaterMainForm( welsalioOnSupportInstallPath, twoLetterISOLanguageName ) );
            }
        }
    }
}
