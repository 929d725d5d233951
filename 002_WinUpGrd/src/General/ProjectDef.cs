/*
 * Holds one project's upgrade progress and reads and writes it as XML with XmlSerializer. On top
 * of the members inherited from ProjectInfo, it keeps agreement flags, check flags and five lists
 * of ProcessInfo entries, each a process definition name with a ProcessStates step.
 * LoadProjectDefFile deserializes a file into a temporary ProjectDef, copies every member into
 * this instance and also sets ConvertSpetialPath.ManualFolder. UpdateProcessState changes one
 * entry's state in memory only. SaveProjectDefFile writes the whole object back, either directly
 * or through two wrappers that choose the target path.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO ;
using System.Text ;
using System.Collections;
using System.Windows.Forms;
using System.Management;

using WinUpGrd.Common.WinVersion;
using WinUpGrd.Common.DebugLog;
using WinUpGrd.Common.FileExists;


namespace WinUpGrd.General
{
    /// <summary>
    /// 基本的にはプロジェクトアップグレードファイルのデータ
    /// </summary>
    public class ProjectDef : ProjectInfo
    {
        // プロセスの状態
        public enum ProcessStates : int
        {
            /// <summary>
            /// Values are implicit and run 0 to 7, so pstate_8_not_mutching is 6 and
            /// pstate_9_not_install_selected is 7; the digits in the names are not the numeric
            /// values. XmlSerializer writes enum members by name, so renaming a member stops saved
            /// progress files from loading.
            /// </summary>
            pstate_0_to_download,       // ダウンロードして更新する必要のあるプロセス
            pstate_1_to_uninstall,      // 既存バージョンをアンインストールして更新する必要のあるプロセス
            pstate_2_to_check_uninstall,    // 上記プロセスのアンインストールが行われたか確認する必要のあるプロセス
            pstate_3_to_install,            // 新バージョンをインストールして更新する必要のあるプロセス
            pstate_4_to_check_install,      // 上記プロセスのインストールが正常に完了したか確認する必要のあるプロセス
            pstate_5_checked,               // 上記プロセスのチェックが終了したプロセス
            pstate_8_not_mutching,     // 本ユーティリティの対象環境でないので、本ユーティリティは実施しません
            pstate_9_not_install_selected,   // このアプリケーションはインストールしません。として選択されたので、本ユーティリティは実施しません
        }

        /// <summary>
        /// One entry of the process lists: a process definition name and its current step. It is a
        /// class, so an entry read from a list is the list's own object, and changing it changes
        /// the list.
        /// </summary>
        public class ProcessInfo
        {
            /// <summary>
            /// XmlSerializer also runs this constructor, so an XML entry with no state attribute
            /// loads as pstate_0_to_download.
            /// </summary>
            public ProcessInfo()
            {
                ProcessDefName = "";
                state = ProcessStates.pstate_0_to_download;
            }

            [System.Xml.Serialization.XmlAttribute("ProcessDefName")]
            public string ProcessDefName
            {
                get;
                set;
            }

            [System.Xml.Serialization.XmlAttribute("state")]
            public ProcessStates state
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Stores one agreement screen's path or URL as written in the file, plus whether the user
        /// agreed. Only the unconverted form is serialized. UrlConverted runs it through
        /// ConvertSpetialPath.Convert on every read, so no converted value is cached.
        /// </summary>
        public class ProjectAgreementInfomation
        {
            [System.Xml.Serialization.XmlIgnore]
            private string _url = "";

            public ProjectAgreementInfomation()
            {
                UrlUnconverted = "";
                HasAgreed = false;
            }

            [System.Xml.Serialization.XmlElement("url")]
            public string UrlUnconverted
            {
                get { return _url; }
                set { _url = value; }
            }

            [System.Xml.Serialization.XmlIgnore]
            public string UrlConverted
            {
                get { return ConvertSpetialPath.Convert(_url); }
            }

            [System.Xml.Serialization.XmlElement("HasAgreed")]
            public bool HasAgreed
            {
                get;
                set;
            }
        }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProjectDef()
        {
            // プロジェクト定義名
            ProjectDefName = null;
            // 選択可能なDLインストーラー名リスト
            ListModelName.Clear();
            // プロジェクト対象アップグレード前OS
            TargetOsBeforeUpdate = CWinVersion.WINDOWS_VERSION.OS_TYPE_UNKNOWN;
            // プロジェクト対象アップグレード後OS
            TargetOsAfterUpdate = CWinVersion.WINDOWS_VERSION.OS_TYPE_UNKNOWN;
            // DLするプロジェクト定義ファイルのパス
            DlPathProcessDefFileUnconverted = null;

            // プロジェクトのファイルバージョン
            ProjectFileVersion = new Version(0, 0, 0, 0).ToString ();
            // ライセンスが既に同意済みか
            HasAgreedLicenseAgreement = false;
            // プロジェクト規定（各プログラムのアップデートを保証しない等）への同意情報
            ProjectConfirmation = new ProjectAgreementInfomation();
            // プロジェクト実行許諾（プラットフォーム上でのプログラム動作に関する規定）への同意情報
            ProjectStartAgreement = new ProjectAgreementInfomation();

            // プロジェクト状態
            HasCheckedModuleRequirement = false;
            HasCheckedModuleStates = false;

            // OSアップグレード前優先更新プロセスリスト
            ListUpdatePrimary.Clear();
            // OSアップグレード前更新プロセスリスト
            ListUpdateBeforeOS.Clear();
            // OSアップグレード作業状態
            HasCheckedOsUpgrade = false;
            // OSアップグレード作業プロセスリスト
            ListOSUpgradeProcess.Clear();
            // OSアップグレード後更新プロセスリスト
            ListUpdateAfterOS.Clear();

            // 利用アプリケーション選択可能状態
            HasSelectedUpdateApplication = false;
            // 利用アプリケーション選択可能リスト
            ListUpdateOnlySelected.Clear();

            // プロジェクトが存在するユーティリティフォルダのパス
            PathProjectUtilUnconverted = null;

            // プロジェクト対象アップグレード終了可能状態
            HasFinishedProject = false;

            // Field initializers have already created debugLog and pConst when this line runs.
            // XmlSerializer calls this constructor too, so every ProjectDef it builds, including
            // the temporary one in LoadProjectDefFile, starts with the defaults above for anything
            // the XML leaves out.
            debugLog.LogSetting22_FileDirectory = pConst.LOG_FOLDER_PATH;
        }

        [System.Xml.Serialization.XmlElement("ProjectFileVersion")]
        public string ProjectFileVersion
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElement("HasAgreedLicenseAgreement")]
        public bool HasAgreedLicenseAgreement
        {
            get;
            set;
        }

        // 同意画面用
        [System.Xml.Serialization.XmlElement("ProjectConfirmation")]
        public ProjectAgreementInfomation ProjectConfirmation
        {
            get;
            set;
        }

        // アプリケーション実行同意画面用
        [System.Xml.Serialization.XmlElement("ProjectStartAgreement")]
        public ProjectAgreementInfomation ProjectStartAgreement
        {
            get;
            set;
        }

        /// <summary>
        /// These flags are public fields, not properties, but XmlSerializer treats both the same,
        /// so they are saved and loaded with the rest.
        /// </summary>
        [System.Xml.Serialization.XmlElement("HasCheckedModuleRequirement")]
        public bool HasCheckedModuleRequirement;

        [System.Xml.Serialization.XmlElement("HasCheckedModuleStates")]
        public bool HasCheckedModuleStates;

        // ※優先更新しなくてはならないプロセス
        /// <summary>
        /// OSアップグレード前優先更新プロセスリスト
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private ArrayList _listUpdatePrimary = new ArrayList();
        /// <summary>
        /// The property has no setter, so XmlSerializer fills the existing ArrayList in place; this
        /// works because the field is created at construction. XmlArrayItem maps the element type.
        /// Any item that is not a ProcessInfo makes Serialize throw InvalidOperationException,
        /// which SaveProjectDefFile reports as a failure.
        /// </summary>
        [System.Xml.Serialization.XmlArray("ListImportant")]
        [System.Xml.Serialization.XmlArrayItem("ProcessInfo", typeof(ProjectDef.ProcessInfo))]
        public ArrayList ListUpdatePrimary
        {
            get
            {
                return _listUpdatePrimary;
            }
        }


        // 優先更新は済んでいるが、OSアップグレード前に更新するプロセス
        /// <summary>
        /// OSアップグレード前更新プロセスリスト
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private ArrayList _listUpdateBeforeOS = new ArrayList();
        /// <summary>
        /// Same in-place mapping as ListUpdatePrimary. UpdateProcessState searches this list
        /// second.
        /// </summary>
        [System.Xml.Serialization.XmlArray("ListUpdateBeforeOS")]
        [System.Xml.Serialization.XmlArrayItem("ProcessInfo", typeof(ProjectDef.ProcessInfo))]
        public ArrayList ListUpdateBeforeOS
        {
            get
            {
                return _listUpdateBeforeOS;
            }
        }


        /// <summary>
        /// OSアップグレード前の作業が行われたかの状態
        /// </summary>
        [System.Xml.Serialization.XmlElement("HasCheckedOsUpgrade")]
        public bool HasCheckedOsUpgrade;

        /// <summary>
        /// OSアップグレード前作業プロセスリスト
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private ArrayList _listOSUpgradeProcess = new ArrayList();
        /// <summary>
        /// Same in-place mapping. UpdateProcessState searches this list third.
        /// </summary>
        [System.Xml.Serialization.XmlArray("ListOSUpgradeProcess")]
        [System.Xml.Serialization.XmlArrayItem("ProcessInfo", typeof(ProjectDef.ProcessInfo))]
        public ArrayList ListOSUpgradeProcess
        {
            get
            {
                return _listOSUpgradeProcess;
            }
        }

        // 優先更新は済んでいるが、OSアップグレード後に更新するプロセス
        /// <summary>
        /// OSアップグレード後更新プロセスリスト
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private ArrayList _listUpdateAfterOS = new ArrayList();
        /// <summary>
        /// Same in-place mapping. UpdateProcessState searches this list fourth.
        /// </summary>
        [System.Xml.Serialization.XmlArray("ListUpdateAfterOS")]
        [System.Xml.Serialization.XmlArrayItem("ProcessInfo", typeof(ProjectDef.ProcessInfo))]
        public ArrayList ListUpdateAfterOS
        {
            get
            {
                return _listUpdateAfterOS;
            }
        }

        // 更新は済んでいるが、OSアップグレード後に更新を行わず、選択して更新するべきプロセス
        [System.Xml.Serialization.XmlElement("HasSelectedUpdateApplication")]
        public bool HasSelectedUpdateApplication
        {
            get;
            set;
        }

        // 選択できるプロセスリスト：ユーザーが利用する直前まで変わる
        /// <summary>
        /// 利用アプリケーション選択可能リスト
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private ArrayList _listUpdateOnlySelected = new ArrayList();
        /// <summary>
        /// Same in-place mapping. UpdateProcessState searches this list last.
        /// </summary>
        [System.Xml.Serialization.XmlArray("ListUpdateOnlySelected")]
        [System.Xml.Serialization.XmlArrayItem("ProcessInfo", typeof(ProjectDef.ProcessInfo))]
        public ArrayList ListUpdateOnlySelected
        {
            get
            {
                return _listUpdateOnlySelected;
            }
        }


        /// <summary>
        /// プロジェクト定義ファイルが存在するDLフォルダのパス
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private string _pathProjectUtil = "";
        /// <summary>
        /// Stored as written in the file. PathProjectUtilConverted converts it on each read, and
        /// LoadProjectDefFile builds ConvertSpetialPath.ManualFolder from that converted form.
        /// </summary>
        [System.Xml.Serialization.XmlElement("PathProjectUtilUnconverted")]
        public string PathProjectUtilUnconverted
        {
            get
            {
                return _pathProjectUtil;
            }
            set
            {
                _pathProjectUtil = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string PathProjectUtilConverted
        {
            get
            {
                return ConvertSpetialPath.Convert(_pathProjectUtil);
            }
        }

        /// <summary>
        /// Returns the file name of the converted process definition path without its folder or
        /// extension; for example, a path ending in \defs\proc_a.xml gives proc_a. Any exception
        /// from the path call is swallowed, and the empty string is returned instead.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string ProcessFileName
        {
            get
            {
                string processFileName = "";
                try
                {
                    processFileName = Path.GetFileNameWithoutExtension(this.DlPathProcessDefFileConverted);
                }
                catch { }
                return processFileName;
            }
        }

        // プロジェクトが終了しているか
        /// <summary>
        /// プロジェクト対象アップグレード終了可能状態
        /// </summary>
        [System.Xml.Serialization.XmlElement("HasFinishedProject")]
        public bool HasFinishedProject
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnore]
        private ConstantParams pConst = new ConstantParams();
        [System.Xml.Serialization.XmlIgnore]
        private CDebugLog debugLog = new CDebugLog ();


        /// <summary>
        /// プロジェクトファイルから呼んだ値を取得する
        /// </summary>
        /// <param name="importFilePath"></param>
        /// <returns></returns>
        public bool LoadProjectDefFile(String importFilePath)
        {
            // The file is deserialized into this temporary object first, so a failed parse leaves
            // this instance untouched. Values are copied over only after Deserialize succeeds.
            ProjectDef loadPorjectDef = new ProjectDef();

            bool _canSerialize = false;

            // ファイルが存在しなければ終了
            if(CFileExists.FileExists(importFilePath))
            {
                // 引数指定のファイルをOPEN
                try
                {
                    using (FileStream fs = new FileStream(importFilePath, FileMode.Open, FileAccess.Read))
                    {
                        // Set as soon as the file is open, so only the failure paths need to reset
                        // it. The method returns true only when the file exists, opens and
                        // deserializes.
                        _canSerialize = true;

                        // クラスのパブリック項目をIO(逆シリアル化)
                        XmlSerializer xs = new XmlSerializer(typeof(ProjectDef));
                        try
                        {
                            // XmlSerializer reports malformed or mismatched XML as
                            // InvalidOperationException. That case is logged here and changes
                            // nothing. Any other exception goes to the outer catch.
                            loadPorjectDef = (ProjectDef)xs.Deserialize(fs);
                        }
                        catch (InvalidOperationException)
                        {
                            debugLog.OutWithTag(this, "プロジェクト進捗ファイルの逆シリアル化に失敗しました。");
                            _canSerialize = false;
                        }

                        if (_canSerialize)
                        {
                            ProjectDefName = loadPorjectDef.ProjectDefName;
                            DisplayName = loadPorjectDef.DisplayName;
                            // Lists are cleared and refilled rather than replaced, so references
                            // to this instance's lists held elsewhere stay valid. The two
                            // agreement objects, by contrast, are taken over by reference from the
                            // loaded copy.
                            ListModelName.Clear();
                            ListModelName.AddRange(loadPorjectDef.ListModelName);
                            TargetOsBeforeUpdate = loadPorjectDef.TargetOsBeforeUpdate;
                            TargetOsAfterUpdate = loadPorjectDef.TargetOsAfterUpdate;
                            DlPathProcessDefFileUnconverted = loadPorjectDef.DlPathProcessDefFileUnconverted;

                            this.ProjectFileVersion = loadPorjectDef.ProjectFileVersion;
                            this.HasAgreedLicenseAgreement = loadPorjectDef.HasAgreedLicenseAgreement;
                            this.ProjectConfirmation = loadPorjectDef.ProjectConfirmation;
                            this.ProjectStartAgreement = loadPorjectDef.ProjectStartAgreement;

                            this.HasCheckedModuleRequirement = loadPorjectDef.HasCheckedModuleRequirement;
                            this.HasCheckedModuleStates = loadPorjectDef.HasCheckedModuleStates;
                            this.ListUpdatePrimary.Clear();
                            this.ListUpdatePrimary.AddRange(loadPorjectDef.ListUpdatePrimary);
                            this.ListUpdateBeforeOS.Clear();
                            this.ListUpdateBeforeOS.AddRange(loadPorjectDef.ListUpdateBeforeOS);
                            this.HasCheckedOsUpgrade = loadPorjectDef.HasCheckedOsUpgrade;
                            this.ListOSUpgradeProcess.Clear();
                            this.ListOSUpgradeProcess.AddRange(loadPorjectDef.ListOSUpgradeProcess);
                            this.ListUpdateAfterOS.Clear();
                            this.ListUpdateAfterOS.AddRange(loadPorjectDef.ListUpdateAfterOS);
                            this.HasSelectedUpdateApplication = loadPorjectDef.HasSelectedUpdateApplication;
                            this.ListUpdateOnlySelected.Clear();
                            this.ListUpdateOnlySelected.AddRange(loadPorjectDef.ListUpdateOnlySelected);

                            this.PathProjectUtilUnconverted = loadPorjectDef.PathProjectUtilUnconverted;

                            this.HasFinishedProject = loadPorjectDef.HasFinishedProject;

                            // Sets process-wide state in ConvertSpetialPath. This runs after every
                            // member has been copied, so if it throws (for example, when the
                            // converted path is null), the outer catch returns false even though
                            // this instance already holds the loaded values.
                            ConvertSpetialPath.ManualFolder = Path.Combine(PathProjectUtilConverted, pConst.MY_MANUAL_FOLDER_NAME);
                        }
                    }
                }
                catch
                {
                    debugLog.OutWithTag(this, "プロジェクト進捗ファイルが読み込めませんでした。");

                    _canSerialize = false;
                }
            }
            else
            {
                // A missing file is only logged; nothing changes and the method returns false.
                debugLog.OutWithTag(this, 10, "指定されたプロジェクト進捗ファイルがありません。");
            }

            return _canSerialize;
        }

        /// <summary>
        /// フォルダからdef.xmlを検索
        /// 一個だけを想定。
        /// falseはdef.xmlないor複数ある
        /// 複数あった場合は削除を行う。
        /// </summary>
        /// <returns></returns>
        public bool SearchAndOverwriteProjectDefFile()
        {
            // Looks only in the top level of DEF_LOCAL_FOLDER_PATH for names ending in
            // PROJECT_DEF_EXT. Exactly one match is required: no match returns false, and more
            // than one match is treated as unusable.
            string extFilter = "*" + pConst.PROJECT_DEF_EXT;

            string[] filePaths = System.IO.Directory.GetFiles(
                              pConst.DEF_LOCAL_FOLDER_PATH, extFilter, SearchOption.TopDirectoryOnly);

            if (filePaths.Length < 1)
            {
                // ファイルが見つかんなかった時
                return false;
            }
            else if (filePaths.Length > 1)
            {
                // ファイルが複数見つかった場合
                debugLog.OutWithTag(this, "プロジェクト進捗ファイルが複数見つかりました。プロジェクト進捗ファイルを削除します。");
                // The user is told before every matching file is deleted. Errors from File.Delete
                // are not caught here and propagate to the caller.
                MessageBox.Show(Properties.Resources.ErrorDefFileNotFound, Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);
                for (int i = 0; i < filePaths.Length; i++)
                {
                    File.Delete(filePaths[i]);
                }
                return false;
            }

            // ファイルが存在していた場合
            string exportFilePath = Path.Combine(pConst.DEF_LOCAL_FOLDER_PATH, filePaths[0]);
            // GetFiles returns paths that already include the folder, so when that folder path is
            // rooted, the Path.Combine above yields filePaths[0] unchanged. This instance is then
            // written over the single existing file.
            return SaveProjectDefFile(exportFilePath);
        }

        /// <summary>
        /// projectdefに書きこみ。
        /// フラグをもとに、ファイルがあるなら上書きしない
        /// </summary>
        /// <param name="exportFilePath"></param>
        /// <param name="notOverWrite"></param>
        /// <returns></returns>
        public bool SaveProjectDefFileWithDir(string exportFilePath, bool notOverWrite = true)
        {
            // With the default notOverWrite of true, an existing file is left untouched and false
            // is returned. Pass false to always write.
            if (notOverWrite == true && CFileExists.FileExists(exportFilePath))
            {
                // フラグがあり、ファイルが存在していたら上書きしない。
                return false;
            }
            return SaveProjectDefFile(exportFilePath);
        }

        /// <summary>
        /// 引数で指定されたファイルの場所にprojectdef.xmlを保存
        /// </summary>
        /// <param name="exportFilePath"></param>
        /// <returns></returns>
        public bool SaveProjectDefFile(string exportFilePath)
        {
            bool _isSerialize = false;

            // Makes up to five attempts, one second apart. The sleep also follows the last
            // failure, so a call that never succeeds blocks the calling thread for about five
            // seconds.
            for (int i = 0; i < 5; i++)
            {
                // 引数指定のファイルをOPEN
                try
                {
                    // FileMode.Create truncates an existing file before writing, so a
                    // serialization failure can leave the target empty or only partly written.
                    using (FileStream fs = new FileStream(exportFilePath, FileMode.Create))
                    {
                        // クラスのパブリック項目をIO(シリアル化)
                        XmlSerializer xs = new XmlSerializer(typeof(ProjectDef));
                        try
                        {
                            // XmlSerializer throws InvalidOperationException when the object
                            // cannot be written, for instance when a list holds an item of an
                            // unmapped type.
                            xs.Serialize(fs, this);
                            _isSerialize = true;
                        }
                        catch (InvalidOperationException)
                        {
                            debugLog.OutWithTag(this, 10, "プロジェクト進捗データをシリアルか出来ませんでした。");
                            _isSerialize = false;
                        }
                    }
                }
                catch
                {
                    debugLog.OutWithTag(this, 10, "プロジェクト進捗ファイルに書き込めません。{0}", i);
                    _isSerialize = false;
                }

                if (_isSerialize)
                {
                    break;
                }

                // 1秒スリープ
                System.Threading.Thread.Sleep(1000);
            }
            return _isSerialize;
        }

        /// <summary>
        /// Finds the first entry whose ProcessDefName equals the given name, using ordinal,
        /// case-sensitive comparison. It searches the primary, before-OS, OS upgrade, after-OS and
        /// selectable lists in that order, and sets that entry's state. Only that one entry
        /// changes, even if the name appears in several lists. It returns false when no list holds
        /// the name. The change stays in memory until SaveProjectDefFile runs.
        /// </summary>
        public bool UpdateProcessState(String processDefName, ProcessStates nextState)
        {
            // 更新リストのみ対象にする

            // ※優先更新しなくてはならないプロセス
            for (int i = 0; i < this.ListUpdatePrimary.Count; i++)
            {
                ProcessInfo cInfo = (ProcessInfo)this.ListUpdatePrimary[i];
                if (processDefName == cInfo.ProcessDefName)
                {
                    cInfo.state = nextState;
                    // This write-back stores the same object again, because cInfo already refers
                    // to the list element.
                    this.ListUpdatePrimary[i] = cInfo;

                    return true;
                }
            }

            // 優先更新は済んでいるが、OSアップグレード前に更新するプロセス
            for (int i = 0; i < this.ListUpdateBeforeOS.Count; i++)
            {
                ProcessInfo cInfo = (ProcessInfo)this.ListUpdateBeforeOS[i];
                if (processDefName == cInfo.ProcessDefName)
                {
                    cInfo.state = nextState;
                    this.ListUpdateBeforeOS[i] = cInfo;

                    return true;
                }
            }

            // OSアップグレード前に更新する時に行われるプロセス
            for (int i = 0; i < this.ListOSUpgradeProcess.Count; i++)
            {
                ProcessInfo cInfo = (ProcessInfo)this.ListOSUpgradeProcess[i];
                if (processDefName == cInfo.ProcessDefName)
                {
                    cInfo.state = nextState;
                    this.ListOSUpgradeProcess[i] = cInfo;

                    return true;
                }
            }

            // 優先更新は済んでいるが、OSアップグレード後に更新するプロセス
            for (int i = 0; i < this.ListUpdateAfterOS.Count; i++)
            {
                ProcessInfo cInfo = (ProcessInfo)this.ListUpdateAfterOS[i];
                if (processDefName == cInfo.ProcessDefName)
                {
                    cInfo.state = nextState;
                    this.ListUpdateAfterOS[i] = cInfo;

                    return true;
                }
            }

            // 更新は済んでいるが、OSアップグレード後に更新を行わず、選択して更新するべきプロセス
            for (int i = 0; i < this.ListUpdateOnlySelected.Count; i++)
            {
                ProcessInfo cInfo = (ProcessInfo)this.ListUpdateOnlySelected[i];
                if (processDefName == cInfo.ProcessDefName)
                {
                    cInfo.state = nextState;
                    this.ListUpdateOnlySelected[i] = cInfo;

                    return true;
                }
            }

            return false;
        }
    }
}
