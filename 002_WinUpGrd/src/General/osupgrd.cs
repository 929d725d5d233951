/*
 * Holds process and project definitions read from XML and checks whether a process's install or
 * uninstall has taken effect. ProcessDef is deserialized from a file into a list of ProcessDefInfo
 * entries. GetProcessDefInfo keeps one shared static ProcessDef as a cache, reloads it only when a
 * different file path is asked for, and then finds an entry by definition name. Each
 * ProcessDefInfo and RunProcessInfo stores raw strings from the XML and exposes converted forms
 * computed by ConvertSpetialPath.Convert on every read. CheckHasUpdated and CheckHasUninstalled
 * return 1 when they judged and set their ref result, 0 when the definition lacks what they need,
 * and -1 when a marker says no check is needed. ProjectInfo is a separate serializable record of a
 * project's names, target models, OS versions and process definition file path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using WinUpGrd.Common.WinVersion;
using System.IO;
using WinUpGrd.Common.FileExists;
using System.Management;
using WinUpGrd.Common.Reg;
using WinUpGrd.Common.DebugLog;
using Microsoft.Win32;
using System.Xml.Serialization;

namespace WinUpGrd.General
{
    #region ProcessDefine
    /// <summary>
    /// Serves both as the XML root type read by LoadProcessDef and as the holder of the shared
    /// lookup cache; only ListProcessDef is serialized, every other field carries XmlIgnore.
    /// </summary>
    public class ProcessDef
    {
        /// <summary>
        /// Shared cache used by GetProcessDefInfo. It is created once for the type, so every
        /// lookup, whichever instance it is called on, reads and reloads this same list.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private static ProcessDef stProcessDef = new ProcessDef();

        /// <summary>
        /// Path of the last file LoadProcessDef read successfully on this instance. It is null
        /// until then and is left unchanged when a load fails.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private string currentLoadedFile = null;
        [System.Xml.Serialization.XmlIgnore]
        private ArrayList _listProcessDef = new ArrayList();
        [System.Xml.Serialization.XmlIgnore]
        private ConstantParams pConst = new ConstantParams();
        /// <summary>
        /// Each ProcessDef has its own logger, so messages from GetProcessDefInfo go through the
        /// instance it was called on, not through the cached static one.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private Common.DebugLog.CDebugLog debugLog
            = new Common.DebugLog.CDebugLog();

        /// <summary>
        /// Get-only: the XmlSerializer fills it through the getter, adding one ProcessDefInfo for
        /// each ProcessDefInfo element inside the ListProcessDef element.
        /// </summary>
        [System.Xml.Serialization.XmlArray("ListProcessDef")]
        [System.Xml.Serialization.XmlArrayItem("ProcessDefInfo", typeof(ProcessDef.ProcessDefInfo))]
        public ArrayList ListProcessDef
        {
            get { return _listProcessDef; }
        }

        public ProcessDef()
        {
            ListProcessDef.Clear();
            this.currentLoadedFile = null;
            // Log files go to the folder given by ConstantParams.LOG_FOLDER_PATH.
            debugLog.LogSetting22_FileDirectory = pConst.LOG_FOLDER_PATH;
        }

        /// <summary>
        /// 素のプロセス定義一覧を、既に指定のファイルから読み込んでいれば、読み込まない。そうでなければ、読み込む。
        /// </summary>
        /// <param name="processName">プロセス名ではない。プロセス定義名である</param>
        /// <param name="processFilePath"></param>
        /// <returns></returns>
        public ProcessDef.ProcessDefInfo GetProcessDefInfo(string processName, string processFilePath)
        {
            // Only the static instance is loaded and searched, never this one. A repeated path
            // string reuses the cached list without reading the file again.
            if (ProcessDef.stProcessDef.currentLoadedFile != processFilePath)
            {
                // On a load failure the lookup returns null at once, and the static instance keeps
                // whatever list it held before.
                if (!ProcessDef.stProcessDef.LoadProcessDef(processFilePath))
                {
                    return null;
                }
            }
            ProcessDefInfo processDef = null;
            // Linear search with an exact, case-sensitive string comparison. The first entry whose
            // ProcessDefName matches wins, so any duplicate after it is never returned.
            for (int countItr2 = 0; countItr2 < ProcessDef.stProcessDef.ListProcessDef.Count; countItr2++)
            {
                processDef = (ProcessDef.ProcessDefInfo)ProcessDef.stProcessDef.ListProcessDef[countItr2];
                if (processName == processDef.ProcessDefName)
                {
                    return processDef;
                }
            }
            // Reached on an empty list or when no entry matches, so callers must treat null as an
            // unknown definition name as well as a failed load.
            debugLog.OutWithTag(this, 10,  "プロセス名がプロセス定義一覧にありませんでした。");
            return null;
        }

        /// <summary>
        /// ファイルパスを指定してプロセス定義をファイルから読み込んで
        /// プロジェクトのプロセスの定義情報を保持する
        /// </summary>
        /// <param name="importFilePath">
        /// 入力ファイル絶対パス
        /// </param>
        /// <returns>
        /// 読み込みに成功した場合は true を返す
        /// 失敗した場合は false を返す
        /// </returns>
        public bool LoadProcessDef(string importFilePath)
        {
            bool retval = false;
            // A missing file only logs and returns false, leaving the current list and
            // currentLoadedFile untouched.
            if (CFileExists.FileExists(importFilePath))
            {
                try
                {
                    // The file is opened for reading only; any I/O failure here is caught by the
                    // outer catch and reported as false.
                    using (System.IO.FileStream fileStream = new System.IO.FileStream(importFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        // This object is only a placeholder, because Deserialize returns a new
                        // ProcessDef built through the same constructor.
                        General.ProcessDef readObject = new ProcessDef();
                        // Set to true before parsing, so that only a deserialization failure below
                        // can turn it false.
                        retval = true;
                        XmlSerializer serializerToRead
                            = new XmlSerializer(typeof(General.ProcessDef));
                        try
                        {
                            System.Xml.XmlReaderSettings readerSettings = new System.Xml.XmlReaderSettings();
                            // DTDs are rejected and no resolver is set, so the reader does not
                            // load external entities or documents that the file refers to.
                            readerSettings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                            readerSettings.XmlResolver = null;
                            using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(fileStream, readerSettings))
                            {
                                // The serializer reads the root ProcessDef element and its
                                // ListProcessDef. Fields marked XmlIgnore are skipped and keep
                                // their constructor values.
                                readObject = (General.ProcessDef)serializerToRead.Deserialize(xmlReader);
                            }
                        }
                        catch (System.InvalidOperationException)
                        {
                            // XmlSerializer reports malformed XML and type mismatches as
                            // InvalidOperationException; any other exception falls through to the
                            // outer catch.
                            debugLog.OutWithTag(this, "プロセス定義ファイルの逆シリアル化に失敗しました。");
                            retval = false;
                        }

                        // The list is replaced only after a full successful parse, so a failed
                        // load keeps the previous entries in memory.
                        if (retval)
                        {
                            // Clear then AddRange copies the parsed entries into this instance's
                            // list, so the ArrayList object that callers get from ListProcessDef
                            // stays the same.
                            this.ListProcessDef.Clear();
                            this.ListProcessDef.AddRange(readObject.ListProcessDef);
                        }
                    }
                }
                catch
                {
                    // Catches everything else, including a failure to open the stream, and reports
                    // it as false.
                    debugLog.OutWithTag(this, "プロセス定義ファイルが読み込めませんでした。");
                    retval = false;
                }
            }
            else
            {
                debugLog.OutWithTag(this, 10,  "指定されたプロセス定義ファイルがありません。");
            }
            if (retval)
            {
                // The path is recorded only on success, so a later GetProcessDefInfo call with a
                // path that failed tries to load it again.
                this.currentLoadedFile = importFilePath;
            }
            return retval;
        }

        /// <summary>
        /// プロセス定義一覧にある、１つのプロセス定義
        /// xmlにシリアライズ、xmlからデシリアライズするためにpublicとした
        /// </summary>
        public class ProcessDefInfo
        {
            [System.Xml.Serialization.XmlIgnore]
            private string _pathUpdatedFile = "";
            [System.Xml.Serialization.XmlIgnore]
            private string _uninstallCheckRegKey = "";
            [System.Xml.Serialization.XmlIgnore]
            private ConstantParams pConst = new ConstantParams();
            [System.Xml.Serialization.XmlIgnore]
            private Common.DebugLog.CDebugLog debugLog
                = new Common.DebugLog.CDebugLog();

            /// <summary>
            /// XmlSerializer runs this constructor before it applies elements, so each value set
            /// here is the default for an element absent from the XML. CanInstallSilently is not
            /// set here and keeps the bool default of false.
            /// </summary>
            public ProcessDefInfo()
            {
                ProcessDefName = "";
                DisplayName                                 = "";

                NeedCheckRequirement                        = false;
                DlPathCheckRequirementUnconverted           = "";

                InstallNeed                                 = false;
                InstallCommand                              = new ProcessDef.RunProcessInfo();
                InstallNeedReboot                           = false;
                UpdatedFilePathUnconverted                  = "";
                // default(DateTime) has Unspecified kind and the earliest possible date. With
                // UpdatedFileJustOrLater true, any existing updated file therefore counts as
                // installed when the XML gives no stamp.
                UpdatedFileLastWriteTimeStamp               = default(DateTime);
                // Defaults to the looser rule: the file's day may equal or follow the stamp's day.
                UpdatedFileJustOrLater                      = true;

                InstallerDownloadNeed                       = false;
                DlPathInstallerPacFileUnconverted           = "";
                FolderPathPacExtractUnconverted             = "";
                AllowReuseExistingFolder                    = false;

                UninstallNeed                               = false;
                CanUninstallSilently                        = false;
                UninstallCommand                            = new ProcessDef.RunProcessInfo();
                UninstallNeedReboot                         = false;
                UninstallCheckRegKeyUnconverted             = "";

                ManualNeed                                  = false;
                DlPathProcessManualUnconverted              = "";
                ExtractPathProcessManualUnconverted         = "";

                debugLog.LogSetting22_FileDirectory = pConst.LOG_FOLDER_PATH;
                debugLog.FormatParam3_ShowTag = true;
            }

            [System.Xml.Serialization.XmlElement("ProcessDefName")]
            public string ProcessDefName { get; set; }
            [System.Xml.Serialization.XmlElement("DisplayName")]
            public string DisplayName { get; set; }
            
            [System.Xml.Serialization.XmlElement("NeedToCheckRequirement")]
            public bool NeedCheckRequirement { get; set; }
            /// <summary>
            /// Backing store for DlPathCheckRequirementUnconverted, kept out of the XML so that the
            /// value is written once, under the public property's element name.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore]
            private String _dlPathCheckRequirement { get; set; }
            [System.Xml.Serialization.XmlElement("DlPathCheckRequirementFile")]
            public String DlPathCheckRequirementUnconverted
            {
                get { return this._dlPathCheckRequirement; }
                set { this._dlPathCheckRequirement = value; }
            }
            /// <summary>
            /// Converted values are recomputed through ConvertSpetialPath.Convert on each read and
            /// never cached, so a change through the setter is seen at once.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore]
            public String DlPathCheckRequirementConverted
            {
                get
                {
                    return ConvertSpetialPath.Convert(this._dlPathCheckRequirement);
                }
            }

            [System.Xml.Serialization.XmlElement("NeedToInstall")]
            public bool InstallNeed { get; set; }
            [System.Xml.Serialization.XmlElement("CanInstallSilently")]
            public bool CanInstallSilently { get; set; }
            [System.Xml.Serialization.XmlElement("InstallCommand")]
            public ProcessDef.RunProcessInfo InstallCommand { get; set; }
            [System.Xml.Serialization.XmlElement("InstallNeedReboot")]
            public bool InstallNeedReboot { get; set; }
            /// <summary>
            /// The raw value as stored in the XML. CheckHasUpdated tests only
            /// UpdatedFilePathConverted, so its marker strings are matched after conversion.
            /// </summary>
            [System.Xml.Serialization.XmlElement("UpdatedFilePathUnconverted")]
            public string UpdatedFilePathUnconverted
            {
                get { return this._pathUpdatedFile; }
                set { this._pathUpdatedFile = value; }
            }
            [System.Xml.Serialization.XmlIgnore]
            public string UpdatedFilePathConverted
            {
                get
                {
                    return ConvertSpetialPath.Convert(this._pathUpdatedFile);
                }
            }
            /// <summary>
            /// The element name says UTC, but the Kind of the parsed value depends on how the XML
            /// text was written. CheckHasUpdated normalizes it to UTC before comparing.
            /// </summary>
            [System.Xml.Serialization.XmlElement("UpdatedFileLastWriteTimeUtc")]
            public DateTime UpdatedFileLastWriteTimeStamp { get; set; }
            /// <summary>
            /// When true, the process counts as installed if the file's day equals or follows the
            /// stamp's day. When false, only the same day counts.
            /// </summary>
            [System.Xml.Serialization.XmlElement("UpdatedFileJustOrLater")]
            public bool UpdatedFileJustOrLater { get; set; }

            [System.Xml.Serialization.XmlElement("NeedToUninstall")]
            public bool UninstallNeed { get; set; }
            [System.Xml.Serialization.XmlElement("CanUninstallSilently")]
            public bool CanUninstallSilently { get; set; }
            [System.Xml.Serialization.XmlElement("UninstallCommand")]
            public ProcessDef.RunProcessInfo UninstallCommand { get; set; }
            [System.Xml.Serialization.XmlElement("UninstallNeedReboot")]
            public bool UninstallNeedReboot { get; set; }
            /// <summary>
            /// After conversion, CheckHasUninstalled reads this as a key path under the
            /// LocalMachine root.
            /// </summary>
            [System.Xml.Serialization.XmlElement("UninstallCheckRegKeyUnconverted")]
            public string UninstallCheckRegKeyUnconverted
            {
                get { return this._uninstallCheckRegKey; }
                set { this._uninstallCheckRegKey = value; }
            }
            [System.Xml.Serialization.XmlIgnore]
            public string UninstallCheckRegKeyConverted
            {
                get
                {
                    return ConvertSpetialPath.Convert(this._uninstallCheckRegKey);
                }
            }

            [System.Xml.Serialization.XmlElement("NeedManual")]
            public bool ManualNeed { get; set; }
            [System.Xml.Serialization.XmlIgnore]
            private String _dlPathProcessManual { get; set; }
            [System.Xml.Serialization.XmlElement("DlPathProcessManual")]
            public String DlPathProcessManualUnconverted
            {
                get { return this._dlPathProcessManual; }
                set { this._dlPathProcessManual = value; }
            }
            [System.Xml.Serialization.XmlIgnore]
            public String DlPathProcessManualConverted
            {
                get
                {
                    return ConvertSpetialPath.Convert(this._dlPathProcessManual);
                }
            }
            [System.Xml.Serialization.XmlIgnore]
            private String _extractPathProcessManual { get; set; }
            [System.Xml.Serialization.XmlElement("ExtractPathProcessManualUnconverted")]
            public String ExtractPathProcessManualUnconverted
            {
                get { return this._extractPathProcessManual; }
                set { this._extractPathProcessManual = value; }
            }
            [System.Xml.Serialization.XmlIgnore]
            public String ExtractPathProcessManualConverted
            {
                get
                {
                    return ConvertSpetialPath.Convert(this._extractPathProcessManual);
                }
            }

            [System.Xml.Serialization.XmlElement("NeedToDownloadInstaller")]
            public bool InstallerDownloadNeed { get; set; }
            [System.Xml.Serialization.XmlIgnore]
            private String _dlPathInstallerPacFile { get; set; }
            [System.Xml.Serialization.XmlElement("DlPathInstallerPacFileUnconverted")]
            public String DlPathInstallerPacFileUnconverted
            {
                get { return this._dlPathInstallerPacFile; }
                set { this._dlPathInstallerPacFile = value; }
            }
            [System.Xml.Serialization.XmlIgnore]
            public String DlPathInstallerPacFileConverted
            {
                get
                {
                    return ConvertSpetialPath.Convert(this._dlPathInstallerPacFile);
                }
            }
            [System.Xml.Serialization.XmlIgnore]
            private String _folderPathPacExtract { get; set; }
            [System.Xml.Serialization.XmlElement("FolderPathPacExtractUnconverted")]
            public String FolderPathPacExtractUnconverted
            {
                get { return this._folderPathPacExtract; }
                set { this._folderPathPacExtract = value; }
            }
            [System.Xml.Serialization.XmlIgnore]
            public String FolderPathPacExtractConverted
            {
                get
                {
                    return ConvertSpetialPath.Convert(this._folderPathPacExtract);
                }
            }
            [System.Xml.Serialization.XmlElement("AllowReuseExistingFolder")]
            public Boolean AllowReuseExistingFolder { get; set; }
            /// <summary>
            /// UpdatedFilePath と、必要なら、UpdatedFileLastWriteTimeStamp を使って、
            ///     プロセスの更新判定を行う。
            /// </summary>
            /// <param name="hasInstalled">
            /// 結果。</param>
            /// <returns>戻り値は「判定が可能だったか」。</returns>
            public int CheckHasUpdated(ref Boolean hasInstalled)
            {
                // 情報不足で、判定が不可能な場合。
                if (string.IsNullOrEmpty(this.UpdatedFilePathConverted) || string.IsNullOrWhiteSpace(this.UpdatedFilePathConverted))
                {
                    // 終了状態。
                    debugLog.OutWithTag(this, 10, "インストール判定不可。:["+ this.ProcessDefName + "] " + this.DisplayName);
                    // Return codes: 0 means not judged, -1 means judging was skipped by a marker,
                    // and 1 means judged. For 0 and -1, hasInstalled keeps the value the caller
                    // passed in.
                    return 0;
                }
                // v24, 成功扱いにするために使う、判定不要化の自由。
                if (this.UpdatedFilePathConverted.Contains("[InstallResult_NoCheck]"))
                {
                    debugLog.OutWithTag(this, 10, "インストール判定不要。:[" + this.ProcessDefName + "] " + this.DisplayName);
                    // The marker may appear anywhere in the converted path. This test runs before
                    // the rooted-path test, so the marker alone is enough.
                    return -1;
                }

                // v31 ad.mc アプリ連携オプションパックインスタール済み判定。
                if (this.UpdatedFilePathConverted.Contains("[OPENMISC]"))
                {
                    debugLog.OutWithTag(this, 10, "インストール判定[OPENMISC]。:[" + this.ProcessDefName + "] " + this.DisplayName);

                    // The helper osupckmc.exe is started from the application folder with no
                    // arguments, and this call blocks until it exits. Exit code 0 is read as
                    // installed; any other code is read as not installed.
                    string installerPath = Path.Combine(this.pConst.MY_APP_FOLDER_PATH, "osupckmc.exe");
                    Process proc = Process.Start(installerPath, "");
                    proc.WaitForExit();
                    int exitCode = proc.ExitCode;
                    proc.Dispose();

                    if (exitCode == 0)
                    {
                        hasInstalled = true;
                    } else
                    {
                        hasInstalled = false;
                    }

                    // An [OPENMISC] path is judged by the helper alone and never reaches the
                    // file-date check below.
                    return 1;
                }

                // フルパスでない文字列が来た場合の終了状態。
                if (!System.IO.Path.IsPathRooted(this.UpdatedFilePathConverted))
                {
                    // 終了状態。
                    debugLog.OutWithTag(this, 10, "判定不可。:[" + this.ProcessDefName + "] " + this.DisplayName);
                    // A relative path is refused rather than resolved against the current
                    // directory.
                    return 0;
                }

                // From here the result defaults to not installed, so a missing file still returns
                // 1 with hasInstalled false.
                hasInstalled = false;

                // 判定ファイルの日付より、新しい(または同じ)ことが必要な場合
                if (CFileExists.FileExists(this.UpdatedFilePathConverted))
                {
                    // 更新日は ユニバーサルタイム・ゾーン / ローカルタイム・ゾーンを統一しないと、誤差がでて、正しく判定できない。 2013/04/23
                    DateTime lwtInstall = File.GetLastWriteTimeUtc(this.UpdatedFilePathConverted);
                    // The stored stamp is converted to UTC so both sides use the same zone. A
                    // stamp parsed with unspecified kind is already UTC, so the machine's offset
                    // does not shift it. Without this, a file written near midnight could land on
                    // different calendar days and the check would fail.
                    DateTime lwtDefined = (this.UpdatedFileLastWriteTimeStamp.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(this.UpdatedFileLastWriteTimeStamp, DateTimeKind.Utc) : this.UpdatedFileLastWriteTimeStamp).ToUniversalTime();
                    // Only calendar days in UTC are compared, so the time of day is ignored. For
                    // example, with a stamp of 23:30 UTC and a file written at 00:10 UTC the next
                    // day, the file's day is one greater. That gives installed when
                    // UpdatedFileJustOrLater is true and not installed when it is false.
                    DateTime dayInstalledFile = lwtInstall.Date;
                    DateTime dayUpdateDefFile = lwtDefined.Date;
                    debugLog.OutWithTag(this, 10, "インストール判定。:["+ this.ProcessDefName + "] " + this.DisplayName
                                                            + "dayInstalledFile=" + dayInstalledFile.ToString()
                                                            + ", dayUpdateDefFile=" + dayUpdateDefFile.ToString());
                    if (this.UpdatedFileJustOrLater)
                    {
                        // dayInstalledFile が、dayUpdateDefFile より大きいか、同じなら、判定。
                        if (dayInstalledFile >= dayUpdateDefFile)
                        {
                            debugLog.OutWithTag(this, 10, "更新済み。:[" + this.ProcessDefName + "] " + this.DisplayName);
                            hasInstalled = true;
                        }
                    }
                    else
                    {
                        // dayInstalledFile が、dayUpdateDefFile と同じなら、判定。
                        if (dayInstalledFile == dayUpdateDefFile)
                        {
                            debugLog.OutWithTag(this, 10, "更新済み。:[" + this.ProcessDefName + "] " + this.DisplayName);
                            hasInstalled = true;
                        }
                    }
                }

                // Reached whether or not the file exists. hasInstalled was set to false above and
                // turns true only when the dates match under the chosen rule.
                return 1;
            }
            /// <summary>
            /// UninstallCheckRegKey を使って、アンインストールされているか否かを調べる
            /// </summary>
            /// <param name="hasUninstalled">
            /// アンインストール済みならtrue, 未アンインストールならfalse</param>
            /// <returns>戻り値は「判定が可能だったか」</returns>
            public int CheckHasUninstalled(ref bool hasUninstalled)
            {
                // 情報不足で、判定が不可能な場合
                if (string.IsNullOrEmpty(this.UninstallCheckRegKeyConverted)
                    || string.IsNullOrWhiteSpace(this.UninstallCheckRegKeyConverted))
                {
                    // 終了状態。
                    debugLog.OutWithTag(this, 10, "アンインストール判定不可。:[" + this.ProcessDefName + "] " + this.DisplayName);
                    // Uses the same return codes as CheckHasUpdated. 0 here means no key is
                    // defined, and hasUninstalled keeps the caller's value.
                    return 0;
                }

                // v24, 成功扱いにするために使う、判定不要化の自由。
                if (this.UninstallCheckRegKeyConverted.Contains("[UninstallResult_NoCheck]"))
                {
                    debugLog.OutWithTag(this, 10, "アンインストール判定不要。:[" + this.ProcessDefName + "] " + this.DisplayName);
                    // The marker may appear anywhere in the converted key string, and
                    // hasUninstalled is left unchanged.
                    return -1;
                }

                CReg creg = new CReg();
                // Only the existence of the key is tested, not any value under it. A present key
                // means the product is still installed.
                if (creg.KeyExists(CReg.RegistryKeyRoot.LocalMachine, this.UninstallCheckRegKeyConverted))
                {
                    // 終了状態。未アンインストール。
                    debugLog.OutWithTag(this, 10, "アンインストールされていない。:[" + this.ProcessDefName + "] " + this.DisplayName);
                    hasUninstalled = false;
                    return 1;
                }
                else
                {
                    // 終了状態。アンインストール済み。
                    debugLog.OutWithTag(this, 10, "アンインストールされている。:[" + this.ProcessDefName + "] " + this.DisplayName);
                    // A key that is absent for any reason, including a wrong path, is reported as
                    // uninstalled.
                    hasUninstalled = true;
                    return 1;
                }
            }
        }

        /// <summary>
        /// A command file and its argument string, used for InstallCommand and UninstallCommand and
        /// written as XML attributes on that element.
        /// </summary>
        public class RunProcessInfo
        {
            [System.Xml.Serialization.XmlIgnore]
            private string _commandFile = "";
            [System.Xml.Serialization.XmlIgnore]
            private string _commandArgs = "";

            /// <summary>
            /// Both values start as empty strings, so an attribute missing from the XML yields ""
            /// rather than null.
            /// </summary>
            public RunProcessInfo()
            {
                this.CommandFileUnconverted = "";
                this._commandArgs = "";
            }

            [System.Xml.Serialization.XmlAttribute("CommandFileUnconverted")]
            public string CommandFileUnconverted
            {
                get { return this._commandFile; }
                set { this._commandFile = value; }
            }
            [System.Xml.Serialization.XmlIgnore]
            public string CommandFileConverted
            {
                get
                {
                    return ConvertSpetialPath.Convert(this._commandFile);
                }
            }
            [System.Xml.Serialization.XmlAttribute("CommandArgsUnconverted")]
            public string CommandArgsUnconverted
            {
                get { return this._commandArgs; }
                set { this._commandArgs = value; }
            }
            [System.Xml.Serialization.XmlIgnore]
            public string CommandArgsConverted
            {
                get
                {
                    return ConvertSpetialPath.Convert(this._commandArgs);
                }
            }
        }

    }
    #endregion

    #region ProjectInfo
    /// <summary>
    /// One project definition, covering its names, target model names, the OS before and after the
    /// update, and the location of its process definition file. Only the public properties are
    /// serialized.
    /// </summary>
    public class ProjectInfo
    {
        /// <summary>
        /// 本ソフトの対象機種名リスト。
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private ArrayList _listModelName = new ArrayList();
        [System.Xml.Serialization.XmlIgnore]
        private string _dlPathProcessDefFile = "";

        /// <summary>
        /// プロジェクト定義を初期化する。
        /// </summary>
        public ProjectInfo()
        {
            // Unlike ProcessDefInfo, the names and the path default to null, which overrides the
            // empty-string initializer of _dlPathProcessDefFile. If the XML leaves out
            // DlPathProcessDefFileUnconverted, DlPathProcessDefFileConverted passes null to the
            // converter.
            this.ProjectDefName = null;
            this.DisplayName = null;
            this.ListModelName.Clear();
            // Both OS targets stay OS_TYPE_UNKNOWN until the XML sets them.
            this.TargetOsBeforeUpdate = WinUpGrd.Common.WinVersion.CWinVersion.WINDOWS_VERSION.OS_TYPE_UNKNOWN;
            this.TargetOsAfterUpdate = WinUpGrd.Common.WinVersion.CWinVersion.WINDOWS_VERSION.OS_TYPE_UNKNOWN;
            this.DlPathProcessDefFileUnconverted = null;
        }

        [System.Xml.Serialization.XmlAttribute("ProjectDefName")]
        public string ProjectDefName { get; set; }

        [System.Xml.Serialization.XmlElement("DisplayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Get-only: the serializer adds the text of each ModelName element to the existing list,
        /// which the constructor has emptied.
        /// </summary>
        [System.Xml.Serialization.XmlArray("ListTargetModelName")]
        [System.Xml.Serialization.XmlArrayItem("ModelName", typeof(string))]
        public ArrayList ListModelName
        {
            get { return this._listModelName; }
        }

        /// <summary>
        /// Stored as an attribute, so the XML carries the enum member's name rather than its
        /// number.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("TargetOsBeforeUpdate")]
        public Common.WinVersion.CWinVersion.WINDOWS_VERSION TargetOsBeforeUpdate { get; set; }

        [System.Xml.Serialization.XmlAttribute("TargetOsAfterUpdate")]
        public Common.WinVersion.CWinVersion.WINDOWS_VERSION TargetOsAfterUpdate { get; set; }

        [System.Xml.Serialization.XmlElement("DlPathProcessDefFileUnconverted")]
        public string DlPathProcessDefFileUnconverted
        {
            get { return this._dlPathProcessDefFile; }
            set { this._dlPathProcessDefFile = value; }
        }
        /// <summary>
        /// Recomputed from the raw value on every read, like the converted paths in ProcessDef.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string DlPathProcessDefFileConverted
        {
            get
            {
                return ConvertSpetialPath.Convert(this._dlPathProcessDefFile);
            }
        }
    }
    #endregion

}
