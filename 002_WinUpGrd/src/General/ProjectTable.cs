/*
 * Loads the project lookup table from an XML file into a ProjectTableData object and exposes its
 * parts through read-only properties. The data holds the latest utility version, the paths for
 * fetching and extracting the utility installer, a list of ConvertSpetialPath.ConvertSet entries,
 * and ProjectTableForEachOS groups of ProjectInfoForTable rows. LoadProjectTable replaces the
 * whole data object on success, then copies its conversion entries into the shared
 * ConvertSpetialPath.ListConvertString.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Management;

using WinUpGrd.Common.WinVersion;
using WinUpGrd.Common.FileExists;
using WinUpGrd.Common.DebugLog;

namespace WinUpGrd.General
{
    public class ProjectTable
    {
        /// <summary>
        /// Root object of the table XML. Only this class is handed to XmlSerializer, not
        /// ProjectTable itself.
        /// </summary>
        public class ProjectTableData
        {
            public ProjectTableData()
            {
                LatestUtilityVersion = new Version (0, 0, 0, 0).ToString ();
                UtilityUpdateInfo = new UtilityUpdateInfomation();
                ListProjectTable.Clear();
                ListConvertString.Clear();
            }

            [System.Xml.Serialization.XmlElement("LatestUtilityVersion")]
            public string LatestUtilityVersion
            {
                get;
                set;
            }

            [System.Xml.Serialization.XmlElement("UtilityUpdateInfo")]
            public UtilityUpdateInfomation UtilityUpdateInfo
            {
                get;
                set;
            }

            [System.Xml.Serialization.XmlIgnore]
            private ArrayList _listConvertString = new ArrayList();

            /// <summary>
            /// Get-only, so XmlSerializer adds items to the list created by the field initializer.
            /// Every item must be a ConvertSpetialPath.ConvertSet.
            /// </summary>
            [System.Xml.Serialization.XmlArray("ListConvertString")]
            [System.Xml.Serialization.XmlArrayItem("ConvertString", typeof(ConvertSpetialPath.ConvertSet))]
            public ArrayList ListConvertString
            {
                get
                {
                    return _listConvertString;
                }
            }


            [System.Xml.Serialization.XmlIgnore]
            private ArrayList _listProjectTable = new ArrayList();

            /// <summary>
            /// Each element is one ProjectTableForEachOS group, filled in place the same way.
            /// </summary>
            [System.Xml.Serialization.XmlArray("ListOfProjectTable")]
            [System.Xml.Serialization.XmlArrayItem("ProjectTableForEachOS", typeof(ProjectTableForEachOS))]
            public ArrayList ListProjectTable
            {
                get
                {
                    return _listProjectTable;
                }
            }
        }

        /// <summary>
        /// One group of ProjectInfoForTable rows, using the same in-place list mapping.
        /// </summary>
        public class ProjectTableForEachOS
        {
            public ProjectTableForEachOS()
            {
                ListProjectInfo.Clear();
            }

            [System.Xml.Serialization.XmlIgnore]
            private ArrayList _listProjectInfo = new ArrayList();

            [System.Xml.Serialization.XmlArray("ListProjectInfo")]
            [System.Xml.Serialization.XmlArrayItem("ProjectInfoForTable", typeof(ProjectInfoForTable))]
            public ArrayList ListProjectInfo
            {
                get
                {
                    return _listProjectInfo;
                }
            }
        }

        /// <summary>
        /// One table row: the ProjectInfo members plus the path of the project definition file to
        /// download. Only the unconverted path is stored. DLPathProjectDefFileConverted runs it
        /// through ConvertSpetialPath.Convert on every read.
        /// </summary>
        public class ProjectInfoForTable : ProjectInfo
        {
            public ProjectInfoForTable()
            {
                // プロジェクト定義名
                ProjectDefName = null;
                // 選択可能なDLインストーラー名リスト
                ListModelName.Clear();
                // プロジェクト対象アップグレード前OS
                TargetOsBeforeUpdate = CWinVersion.WINDOWS_VERSION.OS_TYPE_UNKNOWN;
                // プロジェクト対象アップグレード後OS
                TargetOsAfterUpdate = CWinVersion.WINDOWS_VERSION.OS_TYPE_UNKNOWN;

                DLPathProjectDefFileUnconverted = null;

            }

            [System.Xml.Serialization.XmlIgnore]
            private String _dlPathProjectDefFile = "";

            /// <summary>
            /// DLするプロジェクト定義ファイルのパス
            /// </summary>
            [System.Xml.Serialization.XmlElement("DLPathProjectDefFileUnconverted")]
            public string DLPathProjectDefFileUnconverted
            {
                get
                {
                    return _dlPathProjectDefFile;
                }
                set
                {
                    _dlPathProjectDefFile = value;
                }
            }

            [System.Xml.Serialization.XmlIgnore]
            public string DLPathProjectDefFileConverted
            {
                get
                {
                    return ConvertSpetialPath.Convert(_dlPathProjectDefFile);
                }
            }
        }

        /// <summary>
        /// Holds the utility installer package path and its extraction folder. Each is kept
        /// unconverted in the XML and converted on read, like the other path pairs.
        /// </summary>
        public class UtilityUpdateInfomation
        {
            public UtilityUpdateInfomation()
            {
                DlPathInstallerPacFileUnconverted = null;
                FolderPathPacExtractUnconverted = null;
            }

            /// <summary>
            /// A private auto-property used as backing storage. Private members are never
            /// serialized, so the value reaches the XML only through the public property below.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore]
            private String _dlPathInstallerPacFile { get; set; }

            [System.Xml.Serialization.XmlElement("DlPathInstallerPacFileUnconverted")]
            public string DlPathInstallerPacFileUnconverted
            {
                get
                {
                    return _dlPathInstallerPacFile;
                }
                set
                {
                    _dlPathInstallerPacFile = value;
                }
            }

            [System.Xml.Serialization.XmlIgnore]
            public string DlPathInstallerPacFileConverted
            {
                get
                {
                    return ConvertSpetialPath.Convert(_dlPathInstallerPacFile);
                }
            }

            /// <summary>
            /// ユーティリティインストーラー解凍
            /// </summary>
            [System.Xml.Serialization.XmlIgnore]
            private String _folderPathPacExtract { get; set; }

            [System.Xml.Serialization.XmlElement("FolderPathPacExtractUnconverted")]
            public string FolderPathPacExtractUnconverted
            {
                get
                {
                    return _folderPathPacExtract;
                }
                set
                {
                    _folderPathPacExtract = value;
                }
            }

            [System.Xml.Serialization.XmlIgnore]
            public string FolderPathPacExtractConverted
            {
                get
                {
                    return ConvertSpetialPath.Convert(_folderPathPacExtract);
                }
            }
        }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProjectTable()
        {
            // projectTableData is created by its field initializer before this body runs, so these
            // calls act on that fresh object.
            ListProjectTable.Clear();

            ListConvertString.Clear();

            debugLog.LogSetting22_FileDirectory = pConst.LOG_FOLDER_PATH;
        }


        /// <summary>
        /// All four properties read through projectTableData. After LoadProjectTable replaces it, a
        /// list fetched earlier still belongs to the old data and no longer reflects the table.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string LatestUtilityVersion
        {
            get { return projectTableData.LatestUtilityVersion; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public UtilityUpdateInfomation UtilityUpdateInfo
        {
            get { return projectTableData.UtilityUpdateInfo; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public ArrayList ListConvertString
        {
            get { return projectTableData.ListConvertString; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public ArrayList ListProjectTable
        {
            get { return projectTableData.ListProjectTable; }
        }



        [System.Xml.Serialization.XmlIgnore]
        private ProjectTableData projectTableData = new ProjectTableData();

        [System.Xml.Serialization.XmlIgnore]
        private ConstantParams pConst = new ConstantParams();
        [System.Xml.Serialization.XmlIgnore]
        private CDebugLog debugLog = new CDebugLog ();

        /// <summary>
        /// プロジェクト判定用テーブルファイルからテーブル内容の取得
        /// DL判定ファイルを結合する
        /// </summary>
        /// <returns></returns>
        public bool LoadProjectTable(String importFilePath)
        {
            // Returns true only when the file exists, opens and deserializes.
            bool _canSerialize = false;

            // ファイルが存在しなければ終了
            if (CFileExists.FileExists(importFilePath))
            {
                // 引数指定のファイルをOPEN
                try
                {
                    using (FileStream fs = new FileStream(importFilePath, FileMode.Open, FileAccess.Read))
                    {
                        _canSerialize = true;

                        // クラスのパブリック項目をIO(逆シリアル化)
                        XmlSerializer xs = new XmlSerializer(typeof(ProjectTableData));
                        try
                        {
                            // On success, the previous data object is replaced whole. On
                            // InvalidOperationException, the previous object is kept and the
                            // method returns false.
                            projectTableData = (ProjectTableData)xs.Deserialize(fs);
                        }
                        catch (InvalidOperationException)
                        {
                            debugLog.OutWithTag(this, 10, "プロジェクト判定用テーブルファイルの逆シリアル化に失敗しました。");
                            _canSerialize = false;
                        }

                        // 変換テーブルを呼んだデータで活性化
                        ConvertSpetialPath.ListConvertString.Clear();
                        // Runs after either outcome of Deserialize, so a failed parse refills the
                        // shared list from the previous data. Clearing first keeps entries from an
                        // earlier load from piling up.
                        ConvertSpetialPath.ListConvertString.AddRange(projectTableData.ListConvertString);

                    }

                }

                catch
                {
                    // Open and read errors, and any exception from the conversion list update, end
                    // here and return false.
                    debugLog.OutWithTag(this, 10, "プロジェクト判定用テーブルファイルの読み込みに失敗しました。");

                    _canSerialize = false;
                }
            }
            else
            {
                // A missing file is only logged; nothing changes and the method returns false.
                debugLog.OutWithTag(this, 10, "指定されたプロジェクト判定用テーブルファイルがありません。");
            }

            return _canSerialize;
        }
    }
}
