/*
 * Formats diagnostic messages and sends each one to two outputs: the debugger output through
 * _DebugPrint, which exists only in DEBUG builds, and an appended text file through _LogOutput.
 * Every public Out, OutWithTag, Error and LastError overload settles a tag and two levels, then
 * passes the same format and arguments to both outputs. Each output drops the message when its
 * level is below that output's own filter. The constructor fills every setting from the private
 * defaults, and callers may change the public properties afterwards, before logging. File writes
 * from all instances in the process share one static lock.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;


namespace DranoLor.Common
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1722:IdentifiersShouldNotHaveIncorrectPrefix")]
    public class CDebugLogBase
    {
        /// <summary>
        /// A message passes an output when its level is at least that output's filter, so higher
        /// numbers mean more important.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Lv")]
        public const int LvImportant = 10;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Lv")]
        public const int LvDebug = 3;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Lv")]
        public const int LvAll = 1;

        /// <summary>
        /// Release builds keep only LvImportant messages in both outputs. DEBUG builds, through
        /// setDebugSetting, print every level to the debugger and write only levels above LvDebug
        /// to the file. For example, a level-3 message in a DEBUG build reaches the debugger (3
        /// &gt;= 1) but not the file (3 &lt; 4).
        /// </summary>
        private const int DefaultFilterLevelDebugMsgOnRelease = LvImportant;
        private const int DefaultFilterLevelLogMsgOnRelease = LvImportant;
        private const int DefaultFilterLevelDebugMsgOnDebug = LvAll;
        private const int DefaultFilterLevelLogMsgOnDebug = LvDebug + 1;

        private const bool DefaultExportLog = true;
        /// <summary>
        /// Level used by the overloads that take no level, so those messages pass even the release
        /// filters.
        /// </summary>
        private const int DefaultMessageLevelDebug = LvImportant;
        private const int DefaultMessageLevelLog = LvImportant;

        /// <summary>
        /// Tag used when a caller gives none or passes null; Error uses DefaultTagError for a null
        /// tag instead.
        /// </summary>
        private const string DefaultTag = @"tag0";
        private const string DefaultTagError = @"Error";

        private const bool DefaultShowProcessID = true;
        private const bool DefaultShowFileName = true;
        private const bool DefaultShowTag = true;
        /// <summary>
        /// An empty header adds nothing, because both formatters skip a null or white-space header.
        /// </summary>
        private const string DefaultHeaderMessage = @"";

        private const bool DefaultTimeStamp = true;

        private static System.Text.Encoding DefaultEncoding
        {
            get
            {
                return System.Text.Encoding.UTF8;
            }
        }

        private static string DefaultLogFileDirectory
        {
            get
            {
                // Builds ApplicationData\<LegalTrademarks of the executing assembly>\<exe file
                // name>\Log, evaluated once per constructor call; a derived class may overwrite
                // the directory afterwards.
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(
                System.Reflection.Assembly.GetExecutingAssembly().Location);

                return Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        fileVersionInfo.LegalTrademarks, ExeFileName, "Log"
                        );
            }
        }
        private static string DefaultLogFileName
        {
            get
            {
                // For example, an executable named app.exe logs to app.exe.log.
                string strFileName = string.Concat(ExeFileName, ".log");

                return strFileName;
            }
        }

        private string LogFilePath
        {
            get
            {
                // Read on every write, so changing the file name or directory between calls
                // redirects the later lines.
                return Path.Combine(LogSetting3FileDirectory, LogSetting2FileName);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static string ExeFileName
        {
            get
            {
                string strFileName = @"";
                // Uses the running executable, which can differ from the assembly that holds this
                // class.
                string strExePath = System.Windows.Forms.Application.ExecutablePath;

                if (!(string.IsNullOrWhiteSpace(strExePath) || string.IsNullOrEmpty(strExePath)))
                {
                    try
                    {
                        strFileName = Path.GetFileName(strExePath);
                    }
                    catch (Exception)
                    {
                        // A failure while taking the name gives an empty string instead of an
                        // exception, so the header and the default file name simply lack the name.
                        return @"";
                    }
                }

                return strFileName;
            }
        }

        /// <summary>
        /// Captured once in the constructor, so every line from this instance shows the same
        /// process id and file name.
        /// </summary>
        private string MessageHeader_ProcessId { get; set; }
        private string MessageHeader_FileName { get; set; }

        /// <summary>
        /// Format switches shared by both outputs; the timestamp switch further down applies to the
        /// file only.
        /// </summary>
        public bool FormatParam1ShowProcessId { get; set; }
        public bool FormatParam2ShowFileName { get; set; }
        public bool FormatParam3ShowTag { get; set; }
        public string FormatParam4HeaderMessage { get; set; }

        /// <summary>
        /// When false, _LogOutput returns before touching the file system.
        /// </summary>
        public bool LogSetting1LogExport { get; set; }
        public string LogSetting2FileName { get; set; }
        public string LogSetting3FileDirectory { get; set; }
        public System.Text.Encoding LogSetting4Encording { get; set; }
        public bool LogSetting5TimeStamp { get; set; }

        public int FilterLevelDebugPrint { get; set; }
        public int FilterLevelLogOutput { get; set; }
        
        /// <summary>
        /// Static, so writers from all instances in the process take turns, even when they point at
        /// different files.
        /// </summary>
        private static object logFileLock = new object();

        internal static class NativeMethods
        {
            /// <summary>
            /// FORMAT_MESSAGE_FROM_SYSTEM looks the code up in the system message table, and
            /// FORMAT_MESSAGE_IGNORE_INSERTS leaves %1-style inserts as they are, since no
            /// arguments are passed.
            /// </summary>
            public const uint FormatMessageFromSystem = 0x00001000;
            public const uint FormatMessageIgnoreInserts = 0x00000200;

            /// <summary>
            /// Returns the number of characters written into lpBuffer, or zero on failure; nSize is
            /// the buffer size in characters.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            public static extern uint FormatMessage(
                uint dwFlags,
                IntPtr lpSource,
                uint dwMessageId,
                uint dwLanguageId,
                StringBuilder lpBuffer,
                int nSize,
                IntPtr Arguments);
        }

        public CDebugLogBase()
        {
            Process proc = Process.GetCurrentProcess();
            this.MessageHeader_ProcessId = proc.Id.ToString(CultureInfo.InvariantCulture);
            this.MessageHeader_FileName = ExeFileName;

            this.FormatParam1ShowProcessId = DefaultShowProcessID;
            this.FormatParam2ShowFileName = DefaultShowFileName;
            this.FormatParam3ShowTag = DefaultShowTag;
            this.FormatParam4HeaderMessage = DefaultHeaderMessage;

            this.LogSetting1LogExport = DefaultExportLog;
            this.LogSetting2FileName = DefaultLogFileName;
            this.LogSetting3FileDirectory = DefaultLogFileDirectory;
            this.LogSetting4Encording = DefaultEncoding;
            this.LogSetting5TimeStamp = DefaultTimeStamp;

            this.FilterLevelDebugPrint = DefaultFilterLevelDebugMsgOnRelease;
            // Release filter levels first; a DEBUG build lowers them in setDebugSetting.
            this.FilterLevelLogOutput = DefaultFilterLevelLogMsgOnRelease;
            this.setDebugSetting();
        }



        public void Out(string format, params object[] args)
        {
            int iDebugOutLevel = CDebugLogBase.DefaultMessageLevelDebug;
            int iLogOutputLevel = CDebugLogBase.DefaultMessageLevelLog;
            string strTag = DefaultTag;

            this._DebugPrint(iDebugOutLevel, strTag, format, args);
            this._LogOutput(iLogOutputLevel, strTag, format, args);
        }

        /// <summary>
        /// One level drives both outputs; for example, level 3 in a release build is dropped by
        /// both, because 3 &lt; 10.
        /// </summary>
        public void Out(int messageLevel, string format, params object[] args)
        {
            int debugOutLevel = messageLevel;
            int logOutputLevel = messageLevel;
            string strTag = DefaultTag;

            this._DebugPrint(debugOutLevel, strTag, format, args);
            this._LogOutput(logOutputLevel, strTag, format, args);
        }

        /// <summary>
        /// Lets the two outputs use different levels, for example 1 for the debugger and 10 for the
        /// file.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "debugOutLevel")]
        public void Out(int debugOutLevel, int logOutputLevel, string format, params object[] args)
        {
            string strTag = DefaultTag;

            this._DebugPrint(debugOutLevel, strTag, format, args);
            this._LogOutput(logOutputLevel, strTag, format, args);
        }

        /// <summary>
        /// A null tag is not replaced here; the formatters fall back to DefaultTag on their own.
        /// </summary>
        public void OutWithTag(object tagName, string format, params object[] args)
        {
            int iDebugOutLevel = CDebugLogBase.DefaultMessageLevelDebug;
            int iLogOutputLevel = CDebugLogBase.DefaultMessageLevelLog;

            this._DebugPrint(iDebugOutLevel, tagName, format, args);
            this._LogOutput(iLogOutputLevel, tagName, format, args);
        }

        public void OutWithTag(object tagName, int messageLevel, string format, params object[] args)
        {
            int debugOutLevel = messageLevel;
            int logOutputLevel = messageLevel;

            this._DebugPrint(debugOutLevel, tagName, format, args);
            this._LogOutput(logOutputLevel, tagName, format, args);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "debugOutLevel")]
        public void OutWithTag(object tagName, int debugOutLevel, int logOutputLevel, string format, params object[] args)
        {
            // A null tag falls back to the default tag.
            if (tagName == null)
            {
                tagName = DefaultTag;
            }

            this._DebugPrint(debugOutLevel, tagName, format, args);
            this._LogOutput(logOutputLevel, tagName, format, args);
        }

        /// <summary>
        /// Marshal.GetLastWin32Error returns the code saved by the most recent P/Invoke call
        /// declared with SetLastError = true, so this must run right after that call, before
        /// another one overwrites the code.
        /// </summary>
        public void LastError(object tagName, int debugOutLevel, int logOutputLevel)
        {
            int errCode = 0;

            errCode = Marshal.GetLastWin32Error();

            this.Error(errCode, tagName, debugOutLevel, logOutputLevel);
        }

        public void LastError(object tagName, int messageLevel)
        {
            this.LastError(tagName, messageLevel, messageLevel);
        }

        public void Error(int errCode, object tagName, int debugOutLevel, int logOutputLevel)
        {
            // A null tag becomes "Error" here, unlike in OutWithTag, where it becomes the default
            // tag.
            if (tagName == null)
            {
                tagName = DefaultTagError;
            }

            // Zero is the Win32 code for success, so there is no text to look up and a fixed
            // message is logged instead.
            if (errCode == 0)
            {
                this.OutWithTag(tagName, debugOutLevel, logOutputLevel, @"Not found Last Error.");
                return;
            }

            // FormatMessage writes at most 255 characters; a longer system text fails, and then
            // only the code is logged.
            StringBuilder sb = new StringBuilder(255);

            // Language id 0 lets the system choose the message language by its default search
            // order.
            uint ret = NativeMethods.FormatMessage(
                NativeMethods.FormatMessageFromSystem | NativeMethods.FormatMessageIgnoreInserts,
                IntPtr.Zero,
                (uint)errCode,
                0,
                sb,
                sb.Capacity,
                IntPtr.Zero);

            // Zero means FormatMessage failed, and the error code is logged without its text.
            if (ret > 0)
            {
                this.OutWithTag(tagName, debugOutLevel, logOutputLevel, @"Last Error = {0}", sb.ToString());
            }
            else
            {
                this.OutWithTag(tagName, debugOutLevel, logOutputLevel, @"Last Error = {0}", errCode);
            }
        }

        public void Error(int errCode, object tagName, int messageLevel)
        {
            this.Error(errCode, tagName, messageLevel, messageLevel);
        }

        /// <summary>
        /// Only DEBUG builds keep calls to this; it replaces the release levels that the
        /// constructor sets just before the call.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void setDebugSetting()
        {
            this.FilterLevelDebugPrint = DefaultFilterLevelDebugMsgOnDebug;
            this.FilterLevelLogOutput = DefaultFilterLevelLogMsgOnDebug;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.Conditional("DEBUG")]
        private void _DebugPrint(int debugOutLevel, object tagName, string format, params object[] args)
        {
            // Compares against this output's own filter, which is LvAll in DEBUG builds, so every
            // level passes unless the property is raised.
            if (debugOutLevel < this.FilterLevelDebugPrint)
            {
                return;
            }

            string strText = @"";

            // For example, process 1234, app.exe and tag net give "1234 : 'app.exe' [net] " ahead
            // of the header and the message.
            if (this.FormatParam1ShowProcessId)
            {
                strText = this.MessageHeader_ProcessId + @" : ";
            }

            if (this.FormatParam2ShowFileName)
            {
                strText = strText + @"'" + this.MessageHeader_FileName + @"' ";
            }

            if (this.FormatParam3ShowTag)
            {
                strText = strText + @"[" + (tagName ?? DefaultTag).ToString() + @"] ";
            }

            if (!string.IsNullOrWhiteSpace(this.FormatParam4HeaderMessage))
            {
                strText += this.FormatParam4HeaderMessage;
            }

            // With no arguments the format is used as is, so any literal braces in it are kept.
            if (args.Length == 0)
            {
                //パラメータが指定されていない時はそのまま表示する
                strText += format;
            }
            else
            {
                string msg = format;
                try
                {
                    // Placeholders are replaced by plain text substitution, not string.Format. For
                    // example, "got {0} of {1}" with 2 and 5 gives "got 2 of 5". Format items such
                    // as "{0:X}" stay untouched, and a null argument becomes an empty string.
                    for (int i = 0; i < args.Length; i++)
                    {
                        msg = msg.Replace("{" + i.ToString(CultureInfo.InvariantCulture) + "}", Convert.ToString(args[i], CultureInfo.InvariantCulture));
                    }
                }
                catch (Exception)
                {
                }

                // If a replacement throws, the substitutions made before it are kept and the
                // remaining placeholders stay as written.
                strText += msg;
            }

            // Debug.Print already ends the line, so the second call adds another line break after
            // each message.
            System.Diagnostics.Debug.Print(strText);
            System.Diagnostics.Debug.Print("\n");
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void _LogOutput(int logOutputLevel, object tagName, string format, params object[] args)
        {
            // The export switch and the level filter are checked first, so a dropped message
            // causes no file-system work.
            if (!this.LogSetting1LogExport)
            {
                return;
            }

            if (logOutputLevel < this.FilterLevelLogOutput)
            {
                return;
            }

            //ログフォルダが無い時は作る、さらに失敗したらログを保存できない、という状況になる
            if (!Directory.Exists(this.LogSetting3FileDirectory))
            {
                // This sits outside the try below, so a failure to create the folder propagates to
                // the caller of Out instead of being swallowed.
                Directory.CreateDirectory(this.LogSetting3FileDirectory);
            }

            // File lines are comma-separated: process id, exe name, date, time with milliseconds,
            // tag, then header and message, for example "1234, app.exe, yyyy/MM/dd, HH:mm:ss.fff,
            // net, text".
            string strText = @"";
            if (this.FormatParam1ShowProcessId)
            {
                strText = this.MessageHeader_ProcessId + @", ";
            }
            if (this.FormatParam2ShowFileName)
            {
                strText = strText + this.MessageHeader_FileName + @", ";
            }
            if (this.LogSetting5TimeStamp)
            {
                // Local time is read once, so the date, time and milliseconds all come from the
                // same instant.
                DateTime dt = DateTime.Now;
                // Milliseconds are zero-padded: 7 ms prints as ".007".
                string strMilliSec = dt.Millisecond.ToString("000", CultureInfo.InvariantCulture);
                // The invariant culture keeps "/" and ":" literal, whatever the user's regional
                // settings.
                string strTarget = dt.ToString(
                        @"yyyy/MM/dd, HH:mm:ss",
                        CultureInfo.InvariantCulture);

                string strSave = strTarget + @"." + strMilliSec;
                strText = strText + strSave + @", ";
            }
            if (this.FormatParam3ShowTag)
            {
                strText = strText + (tagName ?? DefaultTag).ToString() + @", ";
            }
            if (!string.IsNullOrWhiteSpace(this.FormatParam4HeaderMessage))
            {
                strText += this.FormatParam4HeaderMessage;
            }

            if (args.Length == 0)
            {
                //パラメータが指定されていない時はそのまま表示する
                strText += format;
            }
            else
            {
                string msg = format;
                try
                {
                    for (int i = 0; i < args.Length; i++)
                    {
                        msg = msg.Replace("{" + i.ToString(CultureInfo.InvariantCulture) + "}", Convert.ToString(args[i], CultureInfo.InvariantCulture));
                    }
                }
                catch (Exception)
                {
                }

                strText += msg;
            }

            // Each line ends with a bare LF, not CRLF.
            strText += "\n";

            try
            {
                // Each write opens the file for appending and closes it while holding the lock, so
                // lines from concurrent threads never interleave and no handle stays open between
                // calls.
                lock (CDebugLogBase.logFileLock)
                {
                    using (StreamWriter stream = new StreamWriter(this.LogFilePath, true, this.LogSetting4Encording))
                    {
                        stream.Write(strText);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure to write, such as a locked file, missing rights or a bad path,
                // silently drops this line.
                return;
            }
        }

    }
}
