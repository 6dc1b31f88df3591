/*
 * Writes files embedded as resources onto disk to update an installed program, and offers a window
 * to pick the install folder first. CopyResourceFiles is the core. It first writes device and
 * document-library files under a folder on the system drive and one file under roaming application
 * data, swallowing each failure there. It then writes the executable, libraries, language
 * resources, components and help files into the install folder, where the first failure aborts.
 * The Update button runs it on a worker thread and then exits the application;
 * UpdateWelsalioOnSupportSync runs it on the caller's thread and starts the installed executable
 * on success. Both paths report progress through the shared progressForm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace OnSupport_Updater
{
    public partial class UpdaterMainForm : Form
    {
        #region フィールド
        const string WELSALIO_ONSUPPORT_EXE_NAME = "Welsalio OnSupport.exe";
        const string WELSALIO_ONSUPPORT_APPLICATIONDATA_NAME = "Welsalio OnSupport";
        const string WELSALIO_ONSUPPORT_SETTING_FILE_NAME = "Welsalio OnSupport.settings";
        const string TAG_NAME_INSTALL_PATH = "InstallPath";
        const string TAG_NAME_CULTURE_INFO = "CultureInfo";

        /// <summary>
        /// Created with this form on the same thread and shown by both update paths; this form's
        /// Localize also localizes it, so both use one language.
        /// </summary>
        public ProgressForm progressForm = new ProgressForm();
        /// <summary>
        /// Both strings stay null until Localize fills them from the resource manager.
        /// </summary>
        private string folderBrowserDialog_Description = null;
        private string messageBox_UpdateFailed = null;

        // コピー先のフォルダ名
        const string text_Components = "Components";
        const string text_Language = "Language";
        const string text_Help = "Help";

        #endregion

        #region プロパティ
        /// <summary>
        /// Roaming application data plus a fixed subfolder name, the same folder from which Program
        /// reads the settings file.
        /// </summary>
        private string ApplicationDataPath
        {
            get
            {
                string result = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                result = Path.Combine(result, WELSALIO_ONSUPPORT_APPLICATIONDATA_NAME);
                return result;
            }
        }

        private string WelsalioFolder
        {
            get
            {
                // Expands to the system drive root, for example C:\, so the result is a fixed
                // folder at that root.
                string result = Environment.ExpandEnvironmentVariables(@"%SystemDrive%\");
                result = Path.Combine(result, @"Welsalio");
                return result;
            }
        }
        private string WelsalioDeviceFolder
        {
            get
            {
                return Path.Combine(WelsalioFolder, @"Device");
            }
        }

        #endregion

        #region コンストラクタ
        /// <summary>
        /// The path goes into the read-only text box, which every later step reads as the install
        /// folder; it changes only through the folder dialog.
        /// </summary>
        public UpdaterMainForm(string welsalioOnSupportInstallPath, string twoLetterISOLanguageName)
        {
            InitializeComponent();
            this.installPathTextBox.Text = welsalioOnSupportInstallPath;
            Localize(twoLetterISOLanguageName);
        }

        #endregion

        #region パブリック メソッド
        /// <summary>
        /// アップデートを非同期で実行する
        /// </summary>
        public void UpdateWelsalioOnSupportAsync()
        {
            // Show runs on the calling UI thread, so progressForm belongs to that thread and the
            // worker below must marshal its updates back to it.
            progressForm.Show();

            // The worker copies the files and shows any exception in a message box from this
            // worker thread. It then exits the application whether or not the copy succeeded; this
            // path never starts the installed program.
            Thread thread = new Thread(() =>
            {
                try
                {
                    CopyResourceFiles();
                }
                catch(Exception ex)
                {
                    ShowUpdateFailedMessage(ex);
                }
                // メインフォーム閉じる
                Application.Exit();
            });
            thread.Start();
        }

        /// <summary>
        /// アップデートを同期で実行する
        /// </summary>
        public void UpdateWelsalioOnSupportSync()
        {
            // Show and Update paint the window before the blocking work, since this path may run
            // with no message loop to do it; then 2000 ms pass before copying starts.
            progressForm.Show();
            progressForm.Update();
            progressForm.SetProgress(0);
            System.Threading.Thread.Sleep(2000);

            try
            {
                CopyResourceFiles();
            }
            catch(Exception ex)
            {
                // A failed update starts nothing.
                ShowUpdateFailedMessage(ex);
                return;
            }
            // Reached only when every install-folder file was written; failures to start the
            // program are handled inside BootWelsalioOnSupport.
            BootWelsalioOnSupport();
        }

        #endregion

        #region プライベート メソッド
        /// <summary>
        /// Pulls every visible string and the two cached messages from the resource manager for the
        /// given language. The constructor calls it, and OnLoad calls it again when no install path
        /// is set.
        /// </summary>
        private void Localize(string twoLetterISOLanguageName)
        {
            var resources = MultiLanguageResourceManager.GetInstance(twoLetterISOLanguageName);
            this.updateMessageLabel.Text = resources[MultiLanguageResourceManager.StringTag.Label_UpdateMessage];
            this.linkLabel.Text          = resources[MultiLanguageResourceManager.StringTag.Label_UpdateInfo];
            this.linkLabel.Links[0].LinkData
                                         = resources[MultiLanguageResourceManager.StringTag.LinkLabel_UpdateInfoLink];
            // LinkTextPositionAndLength returns the start and then the length of the clickable
            // part of the link text; for example {3, 5} would make characters 3 through 7 the
            // link.
            this.linkLabel.Links[0].Start
                                         = resources.LinkTextPositionAndLength()[0];
            this.linkLabel.Links[0].Length
                                         = resources.LinkTextPositionAndLength()[1];
            this.updateButton.Text       = resources[MultiLanguageResourceManager.StringTag.Button_Update];
            this.cancelButton.Text       = resources[MultiLanguageResourceManager.StringTag.Button_Cancel];
            this.folderBrowserDialog_Description = resources[ MultiLanguageResourceManager.StringTag.FolderBrowserDialog_Description_SelectWelsalioOnSupportInstallPath ];
            this.messageBox_UpdateFailed = resources[ MultiLanguageResourceManager.StringTag.MessageBox_UpdateFailed ];
            this.installPathLabel.Text   = resources[ MultiLanguageResourceManager.StringTag.Label_InstallPath ];
            this.progressForm.Localize(twoLetterISOLanguageName);
        }

        /// <summary>
        /// ファイルを所定位置にコピーする
        /// </summary>
        private void CopyResourceFiles()
        {
            // ファイル パスとコピーする内容を格納する辞書
            var PathAndResourcesDictionary = new Dictionary<string, byte[]>();
            var PathAndStringsDictionary = new Dictionary<string, string>();

            // Roland文書ライブラリなどのコピー
            CopyWelsalioFolderResources();
            // Both run before the install folder is touched and swallow their own errors, so a
            // problem there never stops the program files from being written.
            CopyApplicationDataFolderResources();

            // コピーするファイルをセットアップする
            var Welsalio_OnSupport_exePath      = Path.Combine(installPathTextBox.Text, WELSALIO_ONSUPPORT_EXE_NAME);
            // Each target sits directly in the install folder; its bytes come from resources
            // compiled into this updater and replace whatever file is already there.
            var OnSupport_Common_dllPath      = Path.Combine(installPathTextBox.Text, @"OnSupport.Common.dll");
            var BN20Controller_dllPath        = Path.Combine(installPathTextBox.Text, @"BN20Controller.dll");
            var Interop_ADODB_dllPath         = Path.Combine(installPathTextBox.Text, @"Interop.ADODB.dll");
            var Interop_CDO_dllPath           = Path.Combine(installPathTextBox.Text, @"Interop.CDO.dll");
            var Interop_IWshRuntimeLibrary_dllPath
                                              = Path.Combine(installPathTextBox.Text, @"Interop.IWshRuntimeLibrary.dll");
            var OnSupport_Components_Common_dllPath
                                              = Path.Combine(installPathTextBox.Text, @"OnSupport.Components.Common.dll");
            var OnSupport_Components_CommonUI_dllPath
                                              = Path.Combine(installPathTextBox.Text, @"OnSupport.Components.CommonUI.dll");
            var OnSupport_Components_Core_dllPath
                                              = Path.Combine(installPathTextBox.Text, @"OnSupport.Components.Core.dll");
            var OnSupport_Components_DeviceSetting_dllPath
                                              = Path.Combine(installPathTextBox.Text, @"OnSupport.Components.DeviceSetting.dll");
            var OnSupport_Components_OperationStatus_dllPath
                                              = Path.Combine(installPathTextBox.Text, @"OnSupport.Components.OperationStatus.dll");
            var Rcl_Device_dllPath            = Path.Combine(installPathTextBox.Text, @"Rcl.Device.dll");
            var Rcl_dllPath                   = Path.Combine(installPathTextBox.Text, @"Rcl.dll");
            var Rcl_RcfCodec_dllPath          = Path.Combine(installPathTextBox.Text, @"Rcl.RcfCodec.dll");

            // Add throws on a repeated key, so each target path must be unique across all entries.
            PathAndResourcesDictionary.Add(Welsalio_OnSupport_exePath,                     OnSupport_Updater.Properties.Resources.Welsalio_OnSupport_exe);
            PathAndResourcesDictionary.Add(OnSupport_Common_dllPath,                     OnSupport_Updater.Properties.Resources.OnSupport_Common);
            PathAndResourcesDictionary.Add(BN20Controller_dllPath,                       OnSupport_Updater.Properties.Resources.BN20Controller);
            PathAndResourcesDictionary.Add(Interop_ADODB_dllPath,                        OnSupport_Updater.Properties.Resources.Interop_ADODB);
            PathAndResourcesDictionary.Add(Interop_CDO_dllPath,                          OnSupport_Updater.Properties.Resources.Interop_CDO);
            PathAndResourcesDictionary.Add(Interop_IWshRuntimeLibrary_dllPath,           OnSupport_Updater.Properties.Resources.InteropIWshRuntimeLibrary);
            PathAndResourcesDictionary.Add(OnSupport_Components_Common_dllPath,          OnSupport_Updater.Properties.Resources.OnSupport_Components_Common);
            PathAndResourcesDictionary.Add(OnSupport_Components_CommonUI_dllPath,        OnSupport_Updater.Properties.Resources.OnSupport_Components_CommonUI);
            PathAndResourcesDictionary.Add(OnSupport_Components_Core_dllPath,            OnSupport_Updater.Properties.Resources.OnSupport_Components_Core);
            PathAndResourcesDictionary.Add(OnSupport_Components_DeviceSetting_dllPath,   OnSupport_Updater.Properties.Resources.OnSupport_Components_DeviceSetting);
            PathAndResourcesDictionary.Add(OnSupport_Components_OperationStatus_dllPath, OnSupport_Updater.Properties.Resources.OnSupport_Components_OperationStatus);
            PathAndResourcesDictionary.Add(Rcl_Device_dllPath,                           OnSupport_Updater.Properties.Resources.Rcl_Device);
            PathAndResourcesDictionary.Add(Rcl_dllPath,                                  OnSupport_Updater.Properties.Resources.Rcl);
            PathAndResourcesDictionary.Add(Rcl_RcfCodec_dllPath,                         OnSupport_Updater.Properties.Resources.Rcl_RcfCodec);

            // Languageフォルダの有無を確認しなければ作成する
            var LanguageFolderPath = Path.Combine(installPathTextBox.Text, text_Language);
            // Failures to create folders here are not caught; they end the update before any
            // install-folder file is written.
            if(!Directory.Exists(LanguageFolderPath))
            {
                Directory.CreateDirectory(LanguageFolderPath);
            }

            var resourceEnPath    = Path.Combine(LanguageFolderPath, @"WelsalioOnSupport.en.resources");
            var resourceJaPath    = Path.Combine(LanguageFolderPath, @"WelsalioOnSupport.ja.resources");

            PathAndResourcesDictionary.Add(resourceEnPath, OnSupport_Updater.Properties.Resources.WelsalioOnSupport_en);
            PathAndResourcesDictionary.Add(resourceJaPath, OnSupport_Updater.Properties.Resources.WelsalioOnSupport_ja);

            // Componentsフォルダの有無を確認しなければ作成する
            var ComponentsFolderPath = Path.Combine(installPathTextBox.Text, text_Components);
            if(!Directory.Exists(ComponentsFolderPath))
            {
                Directory.CreateDirectory(ComponentsFolderPath);
            }

            // These targets sit in the Components folder created just above.
            var eventMailDllPath  = Path.Combine( installPathTextBox.Text, @"Components\OnSupport.Components.EventMail.dll" );
            var productInfoDllPath = Path.Combine( installPathTextBox.Text, @"Components\OnSupport.Components.ProductInfo.dll" );
            var updateDllPath     = Path.Combine( installPathTextBox.Text, @"Components\OnSupport.Components.Update.dll" );

            PathAndResourcesDictionary.Add( eventMailDllPath, OnSupport_Updater.Properties.Resources.OnSupport_Components_EventMail );
            PathAndResourcesDictionary.Add( productInfoDllPath, OnSupport_Updater.Properties.Resources.OnSupport_Components_ProductInfo );
            PathAndResourcesDictionary.Add( updateDllPath, OnSupport_Updater.Properties.Resources.OnSupport_Components_Update );

            // Helpフォルダ 以下と 各言語のフォルダ 以下のパスを取得
            string[] languages = new string[] { "en", "ja" };
            // Each language gets its own Help subfolder, created before that language's help file
            // is registered.
            var helpFolderPath = Path.Combine(installPathTextBox.Text, text_Help);
            if(!Directory.Exists(helpFolderPath))
            {
                Directory.CreateDirectory(helpFolderPath);
            }
            foreach(var language in languages)
            {
                var helpLanguageFolderPath = Path.Combine(helpFolderPath, language);
                if(!Directory.Exists(helpLanguageFolderPath))
                {
                    Directory.CreateDirectory(helpLanguageFolderPath);
                }
            }

            // Helpファイル
            var helpEn = Path.Combine(Path.Combine(helpFolderPath, "en"), @"Welsalio OnSupport.chm");
            var helpJa = Path.Combine(Path.Combine(helpFolderPath, "ja"), @"Welsalio OnSupport.chm");

            // Helpファイルを登録
            PathAndResourcesDictionary.Add(helpEn, OnSupport_Updater.Properties.Resources.Help_en_Welsalio_OnSupport);
            PathAndResourcesDictionary.Add(helpJa, OnSupport_Updater.Properties.Resources.Help_ja_Welsalio_OnSupport);

            // コピーしていくときのタイミングで使う変数
            int totalResourceCount = PathAndResourcesDictionary.Count + PathAndStringsDictionary.Count;
            int updatedResourceCount = 0;

            //指定して各ファイルをコピーする
            try
            {
                foreach(var path in PathAndResourcesDictionary.Keys)
                {
                    // The bar shows the count written before this file: after 10 files it is
                    // (int)(1000f / 21) = 47, and the last file starts at 95. On the worker
                    // thread, this.Invoke runs the update on the thread that owns both forms and
                    // waits for it.
                    if (this.progressForm.InvokeRequired)
                    {
                        //if it is another thread, then I should use invoker to set the property values in the "owner" thread.
                        this.Invoke(new Action(
                            () => { progressForm.SetProgress((int)((float)(100 * updatedResourceCount) / totalResourceCount)); }
                            ));
                    }
                    else
                    {
                    //if the invoke is NOT required, just set the property value.
                    progressForm.SetProgress((int)((float)(100 * updatedResourceCount) / totalResourceCount));
                    }
                    // Overwrites any existing file. An exception here, for example a file in use,
                    // ends the loop and propagates to the caller, which tells the user; the
                    // remaining files stay unwritten.
                    File.WriteAllBytes(path, PathAndResourcesDictionary[path]);
                    ++updatedResourceCount;
                    // A 150 ms pause after each file, so 21 files add a little over 3 seconds to
                    // the update.
                    System.Threading.Thread.Sleep(150);
                }

                foreach(var path in PathAndStringsDictionary.Keys)
                {
                    if (this.progressForm.InvokeRequired)
                    {
                        //if it is another thread, then I should use invoker to set the property values in the "owner" thread.
                        this.Invoke(new Action(
                            () => { progressForm.SetProgress((int)((float)(100 * updatedResourceCount) / totalResourceCount)); }
                            ));
                    }
                    else
                    {
                    //if the invoke is NOT required, just set the property value.
                    progressForm.SetProgress((int)((float)(100 * updatedResourceCount) / totalResourceCount));
                    }

                    File.WriteAllText(path, PathAndStringsDictionary[path], Encoding.Default);
                    ++updatedResourceCount;
                    System.Threading.Thread.Sleep(150);
                }
                // 100 is set only after both loops finish; on an exception the bar keeps its last
                // value.
                if (this.progressForm.InvokeRequired)
                {
                    //if it is another thread, then I should use invoker to set the property values in the "owner" thread.
                    this.Invoke(new Action(
                            () => { progressForm.SetProgress(100); }
                            ));
                }
                else
                {
                    //if the invoke is NOT required, just set the property value.
                    progressForm.SetProgress(100);
                }
            }
            catch(Exception)
            {
                throw;
            }
        }

        private void CopyWelsalioFolderResources()
        {
            // The old file is removed first; a missing file or a failed delete is ignored.
            DeleteVersaCAMMVSfmi();

            var VersaCAMMVSfmicPath    = Path.Combine(WelsalioDeviceFolder, @"VersaCAMM VS\VersaCAMM VS.fmic");
            // Write creates no folders, so each write here lands only in a folder that already
            // exists; three device folders are created just below, before their files are written.
            Write(VersaCAMMVSfmicPath, OnSupport_Updater.Properties.Resources.fmic_VersaCAMM_VS);

            var versaUVFolderPath   = Path.Combine(WelsalioDeviceFolder, @"VersaUV");
            CreateWelsalioFolder(versaUVFolderPath);
            var versaUVv3FolderPath = Path.Combine(WelsalioDeviceFolder, @"VersaUV v3");
            CreateWelsalioFolder(versaUVv3FolderPath);
            var versaSTUDIOFolderPath = Path.Combine(WelsalioDeviceFolder, @"VersaSTUDIO");
            CreateWelsalioFolder(versaSTUDIOFolderPath);

            var VersaSTUDIOfmicPath = Path.Combine(WelsalioDeviceFolder, @"VersaSTUDIO\VersaSTUDIO.fmic");
            Write(VersaSTUDIOfmicPath, OnSupport_Updater.Properties.Resources.fmic_VersaSTUDIO);
            var VersaSTUDIOpngPath  = Path.Combine(WelsalioDeviceFolder, @"VersaSTUDIO\VersaSTUDIO.png");
            Write(VersaSTUDIOpngPath, OnSupport_Updater.Properties.Resources.png_VersaSTUDIO);
            var VersaUVv2fmicPath   = Path.Combine(WelsalioDeviceFolder, @"VersaUV\VersaUV v2.fmic");
            Write(VersaUVv2fmicPath, OnSupport_Updater.Properties.Resources.fmic_VersaUV_v2);
            var VersaUVv2pngPath    = Path.Combine(WelsalioDeviceFolder, @"VersaUV\VersaUV v2.png");
            Write(VersaUVv2pngPath, OnSupport_Updater.Properties.Resources.png_VersaUV_v2);
            var VersaUVv2_640fmicPath   = Path.Combine(WelsalioDeviceFolder, @"VersaUV\VersaUV v2 640.fmic");
            Write(VersaUVv2_640fmicPath, OnSupport_Updater.Properties.Resources.fmic_VersaUV_v2_640);
            var VersaUVv2_640pngPath    = Path.Combine(WelsalioDeviceFolder, @"VersaUV\VersaUV v2 640.png");
            Write(VersaUVv2_640pngPath, OnSupport_Updater.Properties.Resources.png_VersaUV_v2_640);

            var VersaSTUDIODocLibPath   = Path.Combine(WelsalioDeviceFolder, @"VersaSTUDIO\DocLib VersaSTUDIO.png");
            Write(VersaSTUDIODocLibPath, OnSupport_Updater.Properties.Resources.png_DocLib_VersaSTUDIO);
            var VersaCAMM_VSDocLibPath  = Path.Combine(WelsalioDeviceFolder, @"VersaCAMM VS\DocLib VersaCAMM VS.png");
            Write(VersaCAMM_VSDocLibPath, OnSupport_Updater.Properties.Resources.png_DocLib_VersaCAMM_VS);
            var VersaUVv2_540DocLibPath = Path.Combine(WelsalioDeviceFolder, @"VersaUV\DocLib VersaUV v2 540.png");
            Write(VersaUVv2_540DocLibPath, OnSupport_Updater.Properties.Resources.png_DocLib_VersaUV_v2_540);
            var VersaUVv2_640DocLibPath = Path.Combine(WelsalioDeviceFolder, @"VersaUV\DocLib VersaUV v2 640.png");
            Write(VersaUVv2_640DocLibPath, OnSupport_Updater.Properties.Resources.png_DocLib_VersaUV_v2_640);
            var VersaUVv3DocLibPath     = Path.Combine(WelsalioDeviceFolder, @"VersaUV v3\DocLib VersaUV v3.png");
            Write(VersaUVv3DocLibPath, OnSupport_Updater.Properties.Resources.png_DocLib_VersaUV_v3);
            var VersaUVv3pngPath        = Path.Combine(WelsalioDeviceFolder, @"VersaUV v3\VersaUV v3.png");
            Write(VersaUVv3pngPath, OnSupport_Updater.Properties.Resources.png_VersaUV_v3);
            var VersaUVv3fmicPath       = Path.Combine(WelsalioDeviceFolder, @"VersaUV v3\VersaUV v3.fmic");
            Write(VersaUVv3fmicPath, OnSupport_Updater.Properties.Resources.fmic_VersaUV_v3);

            var DocLibraryXmlPath       = Path.Combine(WelsalioFolder, @"DocumentLibrary.xml");
            // This file goes to the root of the system-drive folder, not to a device subfolder.
            Write(DocLibraryXmlPath, OnSupport_Updater.Properties.Resources.xml_DocumentLibrary);
        }

        private void CopyApplicationDataFolderResources()
        {
            // フォルダ群を作成
            var ApplicationDataPath = this.ApplicationDataPath;
            // Creates the subfolder and any missing parents, so the file below can be written on a
            // first run.
            CreateWelsalioFolder(ApplicationDataPath);
            // コピー
            var ServerResourcePath = Path.Combine(ApplicationDataPath, @"ServerResource.xml");
            Write(ServerResourcePath, OnSupport_Updater.Properties.Resources.xml_ServerResource);
        }

        /// <summary>
        /// Returns false instead of throwing, and the callers here do not check the result, so a
        /// failed write goes unreported.
        /// </summary>
        private bool Write( string path, byte[] bytes )
        {
            try
            {
                File.WriteAllBytes( path, bytes );
                return true;
            }
            catch(Exception)
            {
                // なにもしない
                return false;
            }
        }

        private void DeleteVersaCAMMVSfmi()
        {
            // VersaCAMM VSのfmiファイルを削除
            try
            {
                var path = Path.Combine( WelsalioDeviceFolder, @"VersaCAMM VS\VersaCAMM VS.fmi" );
                if( File.Exists( path ) )
                {
                    File.Delete( path );
                }
            }
            catch( Exception )
            {
                // なにもしない
            }
        }

        /// <summary>
        /// Creates the folder and any missing parents; errors are ignored, and later writes into
        /// that folder then fail quietly through Write.
        /// </summary>
        private void CreateWelsalioFolder(string folderPath)
        {
            try
            {
                if(!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
            }
            catch(Exception)
            {
                // なにもしない
            }
        }

        /// <summary>
        /// Tells the user that a program file could not be written.
        /// </summary>
        private void ShowUpdateFailedMessage(Exception ex)
        {
            // Shown from whichever thread calls it, which is the worker thread on the Update
            // button path. If Localize has not set messageBox_UpdateFailed, the null concatenates
            // as empty and only the exception text appears.
            MessageBox.Show(
                this.messageBox_UpdateFailed + "\n" + ex.Message,
                Application.ProductName,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }

        /// <summary>
        /// Welsalio OnSupport を起動します
        /// </summary>
        private void BootWelsalioOnSupport()
        {
            // Starts the installed executable by path with default start settings. A
            // Win32Exception, such as one for a missing file, shows a fixed message plus the
            // system text; an InvalidOperationException is ignored.
            var welsalio_OnSupport_Process = new System.Diagnostics.Process();
            welsalio_OnSupport_Process.StartInfo.FileName
                    = Path.Combine(installPathTextBox.Text, WELSALIO_ONSUPPORT_EXE_NAME);
            try
            {
                welsalio_OnSupport_Process.Start();
            }
            catch(System.ComponentModel.Win32Exception WEx)
            {
                System.Windows.Forms.MessageBox.Show(
                    @"OnSupportの起動に失敗しました" + "\n" + WEx.Message,
                    Application.ProductName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            catch(System.InvalidOperationException)
            {
                // 起動に失敗しただけ 何もしない
            }
        }

        #endregion

        #region オーバーライド メソッド
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // An empty path means no known install folder, so the strings are reloaded for the
            // current culture's language, and Localize then runs twice.
            if( string.IsNullOrEmpty( this.installPathTextBox.Text ) )
            {
                //設定ファイルやレジストリからインストールエリアが取得できなかった場合は、
                //地域による優先順位や言語を選択できないので、既定値にして表示
                Localize(Application.CurrentCulture.TwoLetterISOLanguageName);
            }
        }

        #endregion

        #region フォーム上の各イベント
        private void updateButton_Click(object sender, EventArgs e)
        {
            // With no install folder the files would land in the working folder; the user has to
            // choose one with the "..." button first.
            if( string.IsNullOrEmpty( this.installPathTextBox.Text ) )
            {
                return;
            }
            // The main window is hidden rather than closed, so its thread keeps the message loop
            // that progress updates are marshalled to; Application.Exit from the worker ends that
            // loop.
            Visible = false;
            UpdateWelsalioOnSupportAsync();
        }

        /// <summary>
        /// Ends the message loop without writing anything.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // フォームを閉じる
            Application.Exit();
        }

        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // LinkData is appended to the startup folder with no separator added, so the localized
            // string must start with one; Process.Start then opens the result through the shell.
            var pdfPath = Application.StartupPath + (string)e.Link.LinkData;
            System.Diagnostics.Process.Start(pdfPath);
        }

        private void selectInstallPathButton_Click(object sender, EventArgs e)
        {
            var folderBrowserDialog = new FolderBrowserDialog( );
            folderBrowserDialog.Description = this.folderBrowserDialog_Description;
            // Without a new-folder button only existing folders can be chosen; the path changes
            // only on OK, and the dialog is disposed after either result.
            folderBrowserDialog.ShowNewFolderButton = false;
            if( folderBrowserDialog.ShowDialog( ) == DialogResult.OK )
            {
                this.installPathTextBox.Text = folderBrowserDialog.SelectedPath;
            }
            folderBrowserDialog.Dispose( );
        }
        #endregion
    }
}
