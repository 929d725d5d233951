/*
 * Writes leveled, optionally tagged log lines by appending them to a text file, and turns Win32
 * error codes into system message text. Every Out, OutWithTag, Error and LastError call ends in
 * _LogOut. _LogOut drops a message when file export is off or when its level is below
 * Filter_Level_LogOut. Otherwise it builds a comma-separated header, fills the {0}, {1}…
 * placeholders and appends the line. Settings are public properties read at write time, so a
 * change applies to the next message. The static s-prefixed methods forward to one private shared
 * instance created with the class, which keeps the constructor defaults.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;

namespace WinUpGrd.Common.DebugLog
{
    /// <summary>
    /// Each instance has its own filters, format switches and log path; the static methods use only
    /// the one shared instance.
    /// </summary>
    public class CDebugLog
    {
        [System.Security.SuppressUnmanagedCodeSecurity]
        internal static class NativeMethods {

            /// <summary>
            /// Together with FormatMessageIgnoreInserts, this makes FormatMessage look the code up
            /// in the system message table rather than in a module or a supplied string, which is
            /// why Error passes IntPtr.Zero as the source.
            /// </summary>
            public const UInt32 FormatMessageFromSystem = 0x00001000;
            /// <summary>
            /// Inserts in the system text are left as they are instead of being filled in.
            /// </summary>
            public const UInt32 FormatMessageIgnoreInserts = 0x00000200;

            /// <summary>
            /// Writes up to nSize characters of message text into lpBuffer and returns the number
            /// written, or 0 on failure; Error ignores the return value and logs whatever the
            /// buffer holds.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            public extern static UInt32 FormatMessage(
                UInt32 dwFlags,
                IntPtr lpSource,
                UInt32 dwMessageId,
                UInt32 dwLanguageId,
                StringBuilder lpBuffer,
                Int32 nSize,
                IntPtr Arguments);
        }

        #region public member variables
        //-------- メッセージレベル用定数 --------
        //  レベルが高いと重要な情報
        //  レベルが低いとデバッグ寄り情報
        //  ※ リリース版は Level 4 以上
        //  10  重要メッセージ（本番稼働版では、この情報以上しか出力しない）
        //  7   注意メッセージ
        //  4   情報メッセージ（このレベルのメッセージがあると少しずつ残る）
        //  1   デバッグメッセージ（デバッグ寄りのログが残る）
        public const int LvImportant = 10;
        /// <summary>
        /// The filters drop a message only when its level is below the filter value, so a message
        /// at the filter level is kept. With a filter of 7, LvWarning (7) and LvImportant (10) are
        /// written, while LvInfo (4) and LvDebug (1) are dropped. Levels are plain ints, so values
        /// between these constants also work.
        /// </summary>
        public const int LvWarning = 7;
        public const int LvInfo = 4;
        public const int LvDebug = 1;
        #endregion public member variables

        //-------- デフォルト値 --------
        private const int DefaultFilterLevelDebugMsgOnRelease = LvImportant;
        /// <summary>
        /// The constructor applies these release defaults, so only LvImportant (10) messages reach
        /// the file until the filter properties are changed; a Debug build lowers them.
        /// </summary>
        private const int DefaultFilterLevelLogMsgOnRelease = LvImportant;
        /// <summary>
        /// In a Debug build, setDebugSetting applies these two instead; the log-file filter of
        /// LvWarning still drops the LvInfo level that the level-less overloads use.
        /// </summary>
        private const int DefaultFilterLevelDebugMsgOnDebug = LvDebug;
        private const int DefaultFilterLevelLogMsgOnDebug = LvWarning;
        /// <summary>
        /// With Encoding.UTF8, StreamWriter writes a byte-order mark when it starts a new empty
        /// file; appending to a file that already has content adds no mark.
        /// </summary>
        private Encoding DEFAULT_ENCODING { get { return Encoding.UTF8; } }
        /// <summary>
        /// The user's Documents folder plus "Log"; _LogOut creates the folder when it is missing.
        /// </summary>
        private string DefaultLogFileDirectory { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Log"); } }
        /// <summary>
        /// The executable's file name with ".log" appended: "app.exe" gives "app.exe.log", and a
        /// missing path gives "ExeFile.log".
        /// </summary>
        private string DefaultLogFileName { get { return ExeFileName + ".log"; } }
        private const bool DefaultExportLog = true;
        private const int DefaultMessageLevelDebug = LvInfo;
        private const int DefaultMessageLevelLog = LvInfo;
        private const string DefaultTag = "tag0";
        /// <summary>
        /// Error and LastError use this tag instead of "tag0" when their tag argument is null.
        /// </summary>
        private const string DefaultTagError = "Error";
        private const bool DefaultShowProcessID = true;
        private const bool DefaultShowFileName = true;
        private const bool DefaultShowTag = true;
        /// <summary>
        /// Empty, so no extra header text appears until FormatParam4_HeaderMessage is set to
        /// something non-blank.
        /// </summary>
        private const string DefaultHeaderMessage = "";
        private const bool DefaultTimeStamp = true;

        //-------- 内部変数 --------
        private static CDebugLog _st_DbLg = new CDebugLog();
        /// <summary>
        /// Captured once in the constructor, so every line from this instance carries the same
        /// process id.
        /// </summary>
        private string MessageHeader_ProcessId;
        /// <summary>
        /// Holds the default log file name, not the executable path, and does not follow later
        /// changes to LogSetting21_FileName.
        /// </summary>
        private string MessageHeader_FileName;
        /// <summary>
        /// Rebuilt on every access from the current directory and file-name properties, so changing
        /// either one redirects the next write.
        /// </summary>
        private string LOG_FILE_PATH { get { return Path.Combine(LogSetting22_FileDirectory, LogSetting21_FileName); } }
        private string ExeFileName { 
            get { 
                string fileName = "ExeFile";
                string exePath = Application.ExecutablePath;

                if (String.IsNullOrWhiteSpace(exePath) || String.IsNullOrEmpty(exePath) )
                {
                    return fileName;
                }

                try
                {
                    // GetFileName keeps the extension, so "dir\app.exe" gives "app.exe"; if it
                    // throws, the "ExeFile" fallback is returned.
                    fileName = Path.GetFileName(exePath);
                }
                catch (Exception ex)
                {
                }
                return fileName;
            }
        }

        //-------- フォーマット設定 --------
        public bool FormatParam1_ShowProcessId { get; set; }
        public bool FormatParam2_ShowFileName { get; set; }
        public bool FormatParam3_ShowTag { get; set; }
        /// <summary>
        /// Appended verbatim after the other header fields, with no separator added, whenever it is
        /// not null or whitespace.
        /// </summary>
        public string FormatParam4_HeaderMessage { get; set; }

        //-------- ログ出力設定 --------
        public bool LogSetting1_LogExport { get; set; }
        public string LogSetting21_FileName { get; set; }
        public string LogSetting22_FileDirectory { get; set; }
        public Encoding LogSetting3_Encording { get; set; }
        /// <summary>
        /// When true, _LogOut inserts the local time with milliseconds after the tag field.
        /// </summary>
        public bool LogSetting4_TimeStamp { get; set; }

        //-------- フィルタリング（出力レベル） --------
        public int Filter_Level_DebugPrint { get; set; }
        /// <summary>
        /// _LogOut drops any message whose level is below this value; Filter_Level_DebugPrint plays
        /// the same role in _DebugPrint.
        /// </summary>
        public int Filter_Level_LogOut { get; set; }

        #region Constructer
        /// <summary>
        /// インスタンス化 
        /// </summary>
        public CDebugLog() 
        {
            Process myProcess = Process.GetCurrentProcess();
            MessageHeader_ProcessId = myProcess.Id.ToString();
            MessageHeader_FileName = DefaultLogFileName;


            FormatParam1_ShowProcessId = DefaultShowProcessID;
            FormatParam2_ShowFileName = DefaultShowFileName;
            FormatParam3_ShowTag = DefaultShowTag;
            FormatParam4_HeaderMessage = DefaultHeaderMessage;

            LogSetting1_LogExport = DefaultExportLog;
            LogSetting21_FileName = DefaultLogFileName;
            LogSetting22_FileDirectory = DefaultLogFileDirectory;
            LogSetting3_Encording = DEFAULT_ENCODING;
            LogSetting4_TimeStamp = DefaultTimeStamp;

            // New instances start with the release filter levels. setDebugSetting lowers them in
            // a Debug build.
            Filter_Level_DebugPrint = DefaultFilterLevelDebugMsgOnRelease;
            Filter_Level_LogOut = DefaultFilterLevelLogMsgOnRelease;
            // Marked Conditional("DEBUG"), so this call is removed from Release builds and the
            // release values set just above remain in force.
            setDebugSetting();

        }
        #endregion Constructer


        #region Object Method
        /// <summary>
        /// デバッグログ出力（タグは既定値->tag0）
        /// </summary>
        /// <param name="format">デバッグ文字列{0} 、{1} 、、、</param>
        /// <param name="args">{0} 部分の置換え文字列、{1} 部分の置換い文字列 ...</param>
        public void Out(string format, params object[] args)
        {
            // Fixed at LvInfo, so under the default filters (10 in Release, 7 in Debug) these
            // calls write nothing until Filter_Level_LogOut is lowered to 4 or less.
            int message_Level = LvInfo;
            string tagObject = DefaultTag;
            _LogOut(message_Level, tagObject, format, args);
        }

        /// <summary>
        /// デバッグログ出力（タグは既定値->tag0）
        /// </summary>
        /// <param name="message_Level">
        /// debugOut_Level と logOut_Level の両方に同じメッセージレベルを設定する。
        /// </param>
        /// <param name="format">デバッグ文字列{0} 、{1} 、、、</param>
        /// <param name="args">{0} 部分の置換え文字列、{1} 部分の置換い文字列 ...</param>
        public void Out(int message_Level, string format, params object[] args)
        {
            string tagObject = DefaultTag;
            _LogOut(message_Level, tagObject, format, args);
        }

        /// <summary>
        /// デバッグログ出力（タグは既定値->tag0）
        /// </summary>
        /// <param name="debugOut_Level">デバッグコンソール出力時の、メッセージレベル</param>
        /// <param name="logOut_Level">ログ出力時の、メッセージレベル</param>
        /// <param name="format">デバッグ文字列{0} 、{1} 、、、</param>
        /// <param name="args">{0} 部分の置換え文字列、{1} 部分の置換い文字列 ...</param>
        public void Out(int debugOut_Level, int logOut_Level, string format, params object[] args)
        {
            string tagObject = DefaultTag;
            // Only logOut_Level is passed to _LogOut, so it alone decides whether the line is
            // written.
            _LogOut(logOut_Level, tagObject, format, args);
        }

        /// <summary>
        /// デバッグログ出力（メッセージレベルの既定値->LvInfo、タグは指定）
        /// </summary>
        /// <param name="tagObject">タグ文字列</param>
        /// <param name="format">デバッグ文字列{0} 、{1} 、、、</param>
        /// <param name="args">{0} 部分の置換え文字列、{1} 部分の置換い文字列 ...</param>
        public void OutWithTag(object tagObject, string format, params object[] args)
        {
            int message_Level = LvInfo;

            _LogOut(message_Level, tagObject, format, args);
        }

        /// <summary>
        /// デバッグログ出力（メッセージレベル、タグは指定）
        /// </summary>
        /// <param name="tagObject">タグ文字列</param>
        /// <param name="message_Level">
        /// debugOut_Level と logOut_Level の両方に同じメッセージレベルを設定する。
        /// </param>
        /// <param name="format">デバッグ文字列{0} 、{1} 、、、</param>
        /// <param name="args">{0} 部分の置換え文字列、{1} 部分の置換い文字列 ...</param>
        public void OutWithTag(object tagObject, int message_Level, string format, params object[] args)
        {
            _LogOut(message_Level, tagObject, format, args);
        }

        /// <summary>
        /// デバッグログ出力（メッセージレベル、タグは指定）
        /// </summary>
        /// <param name="tagObject">タグ文字列</param>
        /// <param name="debugOutLevel">デバッグコンソール出力時の、メッセージレベル</param>
        /// <param name="logOutLevel">ログ出力時の、メッセージレベル</param>
        /// <param name="format">デバッグ文字列{0} 、{1} 、、、</param>
        /// <param name="args">{0} 部分の置換え文字列、{1} 部分の置換い文字列 ...</param>
        public void OutWithTag(object tagObject, int debugOutLevel, int logOutLevel, string format, params object[] args)
        {
            // A null tag becomes "tag0", here and in _LogOut for the other overloads.
            if (tagObject == null)
            {
                tagObject = DefaultTag;
            }
            _LogOut(logOutLevel, tagObject, format, args);
        }

        /// <summary>
        /// 最終エラーログ出力
        /// </summary>
        /// <param name="debugOut_Level">デバッグコンソール出力時の、メッセージレベル</param>
        /// <param name="logOut_Level">ログ出力時の、メッセージレベル</param>
        /// <param name="tagObject">タグ文字列　(Null は Error)</param>
        public void LastError(int debugOut_Level = LvInfo, int logOut_Level = LvInfo, object tagObject = null)
        {
            int errCode = 0;
            // GetLastWin32Error returns the code saved by the most recent P/Invoke on this thread
            // that was declared with SetLastError = true, so it must be read before another such
            // call replaces it.
            errCode = Marshal.GetLastWin32Error();
            Error(errCode, debugOut_Level, logOut_Level, tagObject);
        }

        /// <summary>
        /// エラーログ出力
        /// </summary>
        /// <param name="errCode">エラーコード</param>
        /// <param name="debugOut_Level">デバッグコンソール出力時の、メッセージレベル</param>
        /// <param name="logOut_Level">ログ出力時の、メッセージレベル</param>
        /// <param name="tagObject">タグ文字列　(Null は Error)</param>
        public void Error(int errCode, int debugOut_Level = LvInfo, int logOut_Level = LvInfo, object tagObject = null)
        {
            if (tagObject == null)
            {
                // The tag is replaced before the errCode check, so the "Not found" message also
                // carries the "Error" tag.
                tagObject = DefaultTagError;
            }

            // Code 0 means no error, so the system lookup is skipped and a fixed text is logged
            // instead.
            if (errCode == 0)
            {
                OutWithTag(tagObject, debugOut_Level, logOut_Level, "Not found Last Error.");
                return;
            }

            // The buffer's capacity of 255 characters is passed as nSize; if FormatMessage fails,
            // the buffer stays empty and the logged line reads "Last Error = ".
            StringBuilder sb = new StringBuilder(255);
            // Language id 0 lets the system choose the language; system messages usually end in a
            // line break, which stays in the logged text.
            NativeMethods.FormatMessage(
                NativeMethods.FormatMessageFromSystem | NativeMethods.FormatMessageIgnoreInserts,
                IntPtr.Zero,
                (UInt32)errCode,
                0,
                sb,
                sb.Capacity,
                IntPtr.Zero);

            OutWithTag(tagObject, debugOut_Level, logOut_Level, "Last Error = {0}", sb.ToString() );
        }

        #endregion Object Method


        /// <summary>
        /// フィルタリングレベルの既定値設定（Debugビルドのみ）
        /// </summary>
        [Conditional("DEBUG")]
        private void setDebugSetting()
        {
            // Compiled only into Debug builds: lets LvDebug and above through the debug filter,
            // and LvWarning and above into the log file.
            Filter_Level_DebugPrint = DefaultFilterLevelDebugMsgOnDebug;
            Filter_Level_LogOut = DefaultFilterLevelLogMsgOnDebug;
        }

        /// <summary>
        /// デバッグコンソールにログ出力（Debugビルドのみ実行）
        /// </summary>
        /// <param name="debugOut_Level">出力定義レベル</param>
        /// <param name="tagObject">典型的にメソッド名を指定する</param>
        /// <param name="format">{0} {1} に置換えるフォーマット文字列</param>
        /// <param name="args">{0} {1} に置換える文字列.</param>
        [Conditional("DEBUG")]
        private void _DebugPrint(int debugOut_Level, object tagObject, string format, params object[] args)
        {
            // Same rule as in _LogOut, but checked against Filter_Level_DebugPrint (LvImportant by
            // default, LvDebug after setDebugSetting).
            if (debugOut_Level < Filter_Level_DebugPrint)
            {   // フィルタリングレベルで除外
                return;
            }

            //-------- メッセージの先頭にヘッダー情報を追加する ---------            
            string message = "";
            if (FormatParam1_ShowProcessId)
            {
                // Unlike _LogOut, this header uses " : ", quotes around the file name and brackets
                // around the tag, giving for example "1234 : 'app.exe.log' [tag0] ".
                message = MessageHeader_ProcessId + " : ";
            }
            if (FormatParam2_ShowFileName)
            {
                message = message + "'" + MessageHeader_FileName + "' ";
            }
            if (FormatParam3_ShowTag)
            {
                message = message + "[" + (tagObject ?? DefaultTag).ToString() + "] ";
            }
            if (!string.IsNullOrWhiteSpace(FormatParam4_HeaderMessage))
            {
                message = message + FormatParam4_HeaderMessage;
            }

            //-------- メッセージ作成 --------
            if (args.Length <= 0)
            {
                // With no arguments, the format text is used as it is, so literal braces are kept
                // unchanged.
                message = message + format;
            }
            else
            {
                string swapMessage = format;

                try
                {
                    for (int i = 0; i < args.Length; i++)
                    {
                        // Placeholders are replaced as plain text, not with string.Format. "{0:N}"
                        // stays unreplaced and escaped braces are not handled. A null argument
                        // becomes an empty string.
                        swapMessage = swapMessage.Replace("{" + i + "}", Convert.ToString(args[i]));
                    }
                }
                catch (Exception ex)
                {

                }
                message = message + swapMessage;
            }
        }

        /// <summary>
        /// Runs in this order: export and level checks, folder creation, header, placeholder
        /// replacement and file append; a failed append is ignored, so callers get no error from
        /// writing.
        /// </summary>
        private void _LogOut(int logOut_Level, object tagObject, string format, params object[] args)
        {
            if (LogSetting1_LogExport == false)
            {   // ログ出力無効
                return;
            }
            // Example: with the Release filter of 10, a call at LvWarning (7) returns here and
            // nothing is written.
            if (logOut_Level < Filter_Level_LogOut)
            {   // フィルタリングレベルで除外
                return;
            }
            // Checked for every message that passes the filters, so a deleted log folder is
            // recreated on the next write.
            if (!System.IO.Directory.Exists(LogSetting22_FileDirectory))
            {   // ログ出力フォルダを作成
                System.IO.Directory.CreateDirectory(LogSetting22_FileDirectory);
            }

            //-------- メッセージの先頭にヘッダー情報を追加する ---------            
            string message = "";
            // Fields are joined with ", ", e.g. "1234, app.exe.log, tag0, " followed by the
            // timestamp, the header message and then the text.
            if (FormatParam1_ShowProcessId)
            {
                message = MessageHeader_ProcessId + ", ";
            }
            if (FormatParam2_ShowFileName)
            {
                message = message + MessageHeader_FileName + ", ";
            }
            if (FormatParam3_ShowTag)
            {
                message = message + (tagObject ?? DefaultTag).ToString() + ", ";
            }
            if (LogSetting4_TimeStamp)
            {
                DateTime now = System.DateTime.Now;
                // Milliseconds are zero-padded: 5 ms prints as ".005".
                string nowstr = now.ToString("yyyy/MM/dd, HH:mm:ss") + "." + now.Millisecond.ToString("000");
                message = message + nowstr + ", ";
            }
            if (!string.IsNullOrWhiteSpace(FormatParam4_HeaderMessage))
            {
                message = message + FormatParam4_HeaderMessage;
            }

            //-------- メッセージ作成 --------
            if (args.Length <= 0)
            {
                message = message + format;
            }
            else
            {
                string swapMessage = format;

                try
                {
                    // Placeholder {i} receives args[i] as plain text; a placeholder with no
                    // matching argument, such as {2} with two arguments, stays in the text.
                    for (int i = 0; i < args.Length; i++)
                    {
                        swapMessage = swapMessage.Replace("{" + i + "}", Convert.ToString(args[i]));
                    }
                }
                catch (Exception ex)
                {
                }
                message = message + swapMessage;
            }

            //-------- ログメッセージ作成 --------
            message = message + "\n";


            //-------- ログ出力 --------
            try
            {
                // The file is opened in append mode and closed after each message, so it is never
                // held open between calls; if the file cannot be opened, the exception is
                // swallowed and the message is lost.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(LOG_FILE_PATH, true, this.LogSetting3_Encording))
                {
                    sw.Write(message);
                }
            }
            catch
            {
            }
        }


        #region Static Method
        /// <summary>
        /// These static methods use the shared instance's default settings; none of its properties
        /// can be changed through them.
        /// </summary>
        static public void sOut(string format, params object[] args)
        {
            _st_DbLg.Out(format, args);
        }

        static public void sOut(int message_Level, string format, params object[] args)
        {
            // Passes the one level as both levels; only the second one reaches the file filter.
            _st_DbLg.Out(message_Level, message_Level, format, args);
        }

        static public void sOut(int debugOut_Level, int logOut_Level, string format, params object[] args)
        {
            _st_DbLg.Out(debugOut_Level, logOut_Level, format, args);
        }

        static public void sOutWithTag(object tagObject, string format, params object[] args)
        {
            _st_DbLg.OutWithTag(tagObject, format, args);
        }

        static public void sOutWithTag(object tagObject, int message_Level, string format, params object[] args)
        {
            _st_DbLg.OutWithTag(tagObject, message_Level, format, args);
        }

        static public void sOutWithTag(object tagObject, int debugOut_Level, int logOut_Level, string format, params object[] args)
        {
            _st_DbLg.OutWithTag(tagObject, debugOut_Level, logOut_Level, format, args);
        }

        static public void sLastError(int debugOut_Level = LvInfo, int logOut_Level = LvInfo, object tagObject = null)
        {
            _st_DbLg.LastError(debugOut_Level, logOut_Level, tagObject);
        }

        static public void sError(int errCode, int debugOut_Level = LvInfo, int logOut_Level = LvInfo, object tagObject = null)
        {
            _st_DbLg.Error(errCode, debugOut_Level, logOut_Level, tagObject);
        }

        #endregion Static Method
    }
}
