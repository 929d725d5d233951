/*
 * Describes the project table file as XML-serializable data: the update utility's latest version
 * and pack paths, a list of conversion string pairs, and one TargetProjectInfo per project holding
 * the download paths of its project and process definition files. Each path is stored in raw form.
 * A matching read-only property runs it through ConvertSpetialPath.Convert on each read.
 * ProjectTableXmlSerializer reads and writes this class, and it hands ListConvertStringSet to
 * ConvertSpetialPath only after a successful load.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace WinUpGrd.General
{
    /// <summary>
    /// プロジェクト管理テーブル UpdateProjects.xml を読むためのシリアライザクラス。
    /// </summary>
    public class ProjectTableData
    {
		/// <summary>
		/// 初期化を行うコンストラクタ
		/// </summary>
        public ProjectTableData()
        {
            // All three members are created up front. The two lists have private setters, so
            // deserialization adds to these instances instead of replacing them.
            UtilityUpdateInfo = new UtilityUpdateInfomation();

            ListTargetProjectInfo = new List<TargetProjectInfo>();
            ListTargetProjectInfo.Clear();

			// The pairs are held here only as data. They take effect when
			// ProjectTableXmlSerializer.SetConvertStrings copies them into
			// ConvertSpetialPath.ListConvertString after a successful read.
			ListConvertStringSet = new List<General.ConvertSpetialPath.ConvertSet>();
			ListConvertStringSet.Clear();
        }

        /// <summary>
        /// 最新のインストーラ更新ユーティリティ情報
        /// </summary>
        [XmlElement("UtilityUpdateInfo")]
        public UtilityUpdateInfomation UtilityUpdateInfo { get; set; }

		/// <summary>
		/// 変換ストリングのペアリスト
		/// </summary>
		[XmlArray("ListConvertString")]
		public List<General.ConvertSpetialPath.ConvertSet> ListConvertStringSet { get; private set; }

		/// <summary>
		/// プロジェクトテーブル
		/// </summary>
        [XmlArray("ListTargetProjectInfo")]
        public List<TargetProjectInfo> ListTargetProjectInfo { get; private set; }

        /// <summary>
        /// プロジェクトテーブルの子
        /// </summary>
        public class TargetProjectInfo : ProjectInfoBase
        {
            /// <summary>
            /// 初期化を行うコンストラクタ
            /// </summary>
            public TargetProjectInfo() : base()
            {
                // The raw paths default to empty strings, so the converted getters receive an
                // empty string, not null, when the XML omits an element.
                DLPathProjectDefFileUnconverted = "";
                DlPathProcessDefFileUnconverted = "";
            }

            /// <summary>
            /// プロジェクト定義ファイルのダウンロード先パス
            /// 未変換文章
            /// </summary>
            [XmlElement("DLPathProjectDefFileUnconverted")]
            public string DLPathProjectDefFileUnconverted { get; set; }

            /// <summary>
            /// プロジェクト定義ファイルのダウンロード先パス
            /// 既変換文章
            /// </summary>
            [XmlIgnore]
            public string DLPathProjectDefFile
            {
                get
                {
                    // Computed on each read and excluded from XML, so only the raw form is written
                    // back when the table is saved.
                    return ConvertSpetialPath.Convert(DLPathProjectDefFileUnconverted);
                }
            }

            /// <summary>
            /// プロセスファイルの情報を記述するファイルのダウンロード先パス
            /// 未変換文章
            /// </summary>
            [XmlElement("DlPathProcessDefFileUnconverted")]
            public string DlPathProcessDefFileUnconverted { get; set; }

            /// <summary>
            /// プロセスファイルの情報を記述するファイルのダウンロード先パス
            /// 既変換文章
            /// </summary>
            [XmlIgnore]
            public string DlPathProcessDefFile
            {
                get
                {
                    // This is the same read-time conversion, applied to the process definition
                    // file's download path.
                    return ConvertSpetialPath.Convert(DlPathProcessDefFileUnconverted);
                }
            }
           
        }// public class TargetProjectInfo　終わり

		/// <summary>
		/// インストーラユーティリティ情報
		/// </summary>
		public class UtilityUpdateInfomation
		{
			/// <summary>
			/// 初期化を行うコンストラクタ
			/// </summary>
			public UtilityUpdateInfomation()
			{
				var version = new System.Version(0, 0, 0, 0);
				LatestVersion = version.ToString();
				// Unlike the TargetProjectInfo paths, which are elements, these raw paths are XML
				// attributes on UtilityUpdateInfo.
				DlPathInstallerPacFileUnconverted = "";
				FolderPathPacExtractUnconverted = "";
			}

            /// <summary>
            /// 最新インストーラのバージョン（フォーマット：数値ドット区切り、２文字以上で表記）
            /// </summary>
            [XmlAttribute("LatestVersion")]
            public string LatestVersion { get; set; }

            /// <summary>
            /// インストーラ更新パックファイルのダウンロード先パス（表記）
            /// </summary>
            [XmlAttribute("DlPathInstallerPacFileUnconverted")]
            public string DlPathInstallerPacFileUnconverted { get; set; }

            /// <summary>
            /// インストーラ更新パックファイルのダウンロード先パス（実際のパス）
            /// </summary>
            [XmlIgnore]
            public string DlPathInstallerPacFileConverted
            {
                get
                {
                    return ConvertSpetialPath.Convert(DlPathInstallerPacFileUnconverted);
                }
            }

            /// <summary>
            /// 実体プログラムファイルを含んだパックファイルを展開するパス（表記）
            /// </summary>
            [XmlAttribute("FolderPathPacExtractUnconverted")]
            public string FolderPathPacExtractUnconverted { get; set; }

            /// <summary>
            /// 実体プログラムファイルを含んだパックファイルを展開するパス（実際のパス）
            /// </summary>
            [XmlIgnore]
            public string FolderPathPacExtractConverted
            {
                get
                {
                    // This is the same read-time conversion, applied to the folder where the pack
                    // is extracted.
                    return ConvertSpetialPath.Convert(FolderPathPacExtractUnconverted);
                }
            }
		}
    }// public class ProjectTableData　終わり
}// namespace WinUpGrd.General　終わり
