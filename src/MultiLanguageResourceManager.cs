/*
 * Holds the updater's user-facing texts as two fixed tables, one English and one Japanese. Each
 * table is a shared static instance built through the private constructor, so no other instance
 * can exist. Callers pick a table with GetInstance, then read texts by StringTag through the
 * indexer. LinkTextPositionAndLength tells where the clickable words sit inside the info label's
 * text. Both tables need an entry for every StringTag, since the indexer does a plain dictionary
 * lookup.
 */
using System.Collections.Generic;

namespace OnSupport_Updater
{
    /// <summary>
    /// The updater's texts in English and Japanese; any other language gets English.
    /// </summary>
    public class MultiLanguageResourceManager
    {
        #region 列挙型
        /// <summary>
        /// Keys for every text. Each value needs an entry in both tables below, or reading it
        /// throws KeyNotFoundException.
        /// </summary>
        public enum StringTag
        {
            MessageBox_OnSupportNotInstalled,
            MessageBox_OnSupportIsRuning,
            MessageBox_UpdateFailed,
            Label_Progressing,
            Label_UpdateMessage,
            Label_UpdateInfo,
            LinkLabel_UpdateInfoLink,
            Button_Update,
            Button_Cancel,
            FolderBrowserDialog_Description_SelectWelsalioOnSupportInstallPath,
            Label_InstallPath,
        }

        #endregion

        #region フィールド
        /// <summary>
        /// The last argument must occur verbatim inside the Label_UpdateInfo text, because
        /// LinkTextPositionAndLength searches for it there.
        /// </summary>
        static readonly MultiLanguageResourceManager english = new MultiLanguageResourceManager(
            new Dictionary<StringTag, string>
            {
                { StringTag.MessageBox_OnSupportNotInstalled, "Welsalio OnSupport is not installed, so it cannot be updated." },
                { StringTag.MessageBox_OnSupportIsRuning, "Welsalio OnSupport or its updater is already running. Close it and try again." },
                { StringTag.MessageBox_UpdateFailed, "Welsalio OnSupport could not be updated." },
                { StringTag.Label_Progressing, "Updating..." },
                { StringTag.Label_UpdateMessage, "Welsalio OnSupport will be updated. Click Update to start." },
                { StringTag.Label_UpdateInfo, "For what this update brings, see the update information." },
                { StringTag.LinkLabel_UpdateInfoLink, @"\UpdateInformation.pdf" },
                { StringTag.Button_Update, "Update" },
                { StringTag.Button_Cancel, "Cancel" },
                { StringTag.FolderBrowserDialog_Description_SelectWelsalioOnSupportInstallPath, "Select the folder where Welsalio OnSupport is installed." },
                { StringTag.Label_InstallPath, "Install folder:" },
            },
            "update information" );

        static readonly MultiLanguageResourceManager japanese = new MultiLanguageResourceManager(
            new Dictionary<StringTag, string>
            {
                { StringTag.MessageBox_OnSupportNotInstalled, "Welsalio OnSupport がインストールされていないため、アップデートできません。" },
                { StringTag.MessageBox_OnSupportIsRuning, "Welsalio OnSupport またはアップデータが既に起動しています。終了してから実行してください。" },
                { StringTag.MessageBox_UpdateFailed, "Welsalio OnSupport をアップデートできませんでした。" },
                { StringTag.Label_Progressing, "アップデート中..." },
                { StringTag.Label_UpdateMessage, "Welsalio OnSupport をアップデートします。[アップデート] をクリックすると開始します。" },
                { StringTag.Label_UpdateInfo, "このアップデートの内容は、アップデート情報をご覧ください。" },
                { StringTag.LinkLabel_UpdateInfoLink, @"\UpdateInformation.pdf" },
                { StringTag.Button_Update, "アップデート" },
                { StringTag.Button_Cancel, "キャンセル" },
                { StringTag.FolderBrowserDialog_Description_SelectWelsalioOnSupportInstallPath, "Welsalio OnSupport のインストール先フォルダを選択してください。" },
                { StringTag.Label_InstallPath, "インストール先:" },
            },
            "アップデート情報" );

        /// <summary>
        /// Set once by the constructor from the static initializers and never changed after that.
        /// </summary>
        readonly Dictionary<StringTag, string> strings;
        // Label_UpdateInfo の中でリンクになる語
        readonly string linkText;

        #endregion

        #region コンストラクタ
        MultiLanguageResourceManager(Dictionary<StringTag, string> strings, string linkText)
        {
            this.strings = strings;
            this.linkText = linkText;
        }

        #endregion

        #region パブリック メソッド
        /// <summary>
        /// Only the exact lowercase code "ja" selects Japanese. "JA", "fr", an empty string or null
        /// all fall back to English. Every call returns one of the same two shared instances.
        /// </summary>
        public static MultiLanguageResourceManager GetInstance(string twoLetterISOLanguageName)
        {
            return ( twoLetterISOLanguageName == "ja" ) ? japanese : english;
        }

        public string this[StringTag tag]
        {
            get { return strings[tag]; }
        }

        /// <summary>
        /// {start, length} of the link words inside this language's Label_UpdateInfo text.
        /// </summary>
        public int[] LinkTextPositionAndLength()
        {
            // IndexOf gives -1 when the link words are missing from the info text, and the length
            // is that of the link words either way. In English, "update information" is first
            // found at index 37, because the earlier "update" at 14 is not followed by
            // "information". That gives {37, 18}. A new array is returned on each call.
            return new int[] { strings[StringTag.Label_UpdateInfo].IndexOf(linkText), linkText.Length };
        }

        #endregion
    }
}
