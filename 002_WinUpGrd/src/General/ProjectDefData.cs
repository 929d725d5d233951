/*
 * Describes one project's definition as XML-serializable data: the per-locale display resources,
 * four lists of process entries grouped by update phase, and the overall progress of the project.
 * Each ProjectResourcesSet holds a locale ID, a display name and a DocumentResourceInfo, whose
 * three URLs are stored raw and passed through ConvertSpetialPath.Convert only when read. Each
 * ProcessInfo pairs a process definition file name with its own ProcessStatus. ProjectProgress
 * records where the whole project stands as a ProjectStatus. ProjectDefDataFunc reads this
 * structure to test process states and to pick the resource set for the running UI culture.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace WinUpGrd.General
{
    /// <summary>
    /// プロジェクト系情報をあらわすクラス。
    /// 各プロジェクトの定義情報をあらわします。
    /// </summary>
    public class ProjectDefData : ProjectInfoBase
    {

        #region コンストラクタ
        /// <summary>
        /// 初期化を行うコンストラクタ
        /// </summary>
        public ProjectDefData()
            : base()
        {
            // The lists are created here because their setters are private. The serializer adds
            // items to these existing instances when reading, so each list has to exist before
            // deserialization starts.
            ListProjectResourcesSet = new List<ProjectResourcesSet>();
            ListProjectResourcesSet.Clear();
            // A new definition starts at Prjst00NotOperated, and a file with no ProjectProgress
            // element keeps this value after deserialization.
            ProjectProgress = ProjectStatus.Prjst00NotOperated;
            ListUpdateSid = new List<ProcessInfo>();
            ListUpdateSid.Clear();
            ListUpdatePrerequisite = new List<ProcessInfo>();
            ListUpdatePrerequisite.Clear();
            ListUpdateMandatory = new List<ProcessInfo>();
            ListUpdateMandatory.Clear();
            ListUpdateOption = new List<ProcessInfo>();
            ListUpdateOption.Clear();
        } 
        #endregion

        #region ミューテーダ

        /// <summary>
        /// GetCurrentLocaleResourceSet picks an entry from this list by LCID. When neither the UI
        /// culture nor 1033 matches, it takes the first entry, so that call throws on an empty
        /// list.
        /// </summary>
        [XmlArray("ListProjectResourcesSet")]
        public List<ProjectResourcesSet> ListProjectResourcesSet { get; private set; }


        /// <summary>
        /// Process entries for the SID phase. ExistProcessOnTargetStatus can test this list, or any
        /// of the other three, for an entry in a given ProcessStatus.
        /// </summary>
        [XmlArray("ListUpdateSid")]
        public List<ProcessInfo> ListUpdateSid { get; private set; }

        [XmlArray("ListUpdatePrerequisite")]
        public List<ProcessInfo> ListUpdatePrerequisite { get; private set; }
        [XmlArray("ListUpdateMandatory")]
        public List<ProcessInfo> ListUpdateMandatory { get; private set; }
        [XmlArray("ListUpdateOption")]
        public List<ProcessInfo> ListUpdateOption { get; private set; }
        /// <summary>
        /// Written as an element holding the enum member's name, so the stored text depends on the
        /// member names in ProjectStatus and not on their numbers.
        /// </summary>
        [XmlElement("ProjectProgress")]
        public ProjectStatus ProjectProgress { get; set; }
        #endregion

        #region 子クラス、次の実行フェーズへの処理情報

        /// <summary>
        /// 各ロケール情報のセットをあらわすクラス
        /// </summary>
        public class ProjectResourcesSet
        {
            /// <summary>
            /// 初期化を行うコンストラクタ
            /// </summary>
            public ProjectResourcesSet()
            {
                // A set left at LocaleId 0 is never chosen as the English fallback, which looks
                // only for 1033. It can still be returned as the first entry.
                LocaleId = 0;
                DisplayName = "";
                // DocResource is created up front, so the URL getters of a fresh set always have
                // an object to read from.
                DocResource = new DocumentResourceInfo();
            }
            /// <summary>
            /// ロケールID
            /// </summary>
            [XmlAttribute("LocaleId")]
            public int LocaleId { get; set; }

            /// <summary>
            /// 表示名
            /// </summary>
            [XmlElement("DisplayName")]
            public string DisplayName { get; set; }

            /// <summary>
            /// 各ロケールの表示資材
            /// </summary>
            [XmlElement("DocResource")]
            public DocumentResourceInfo DocResource { get; set; }

            /// <summary>
            /// 各ロケールの表示資材のクラス
            /// </summary>
            public class DocumentResourceInfo
            {
                public DocumentResourceInfo()
                {
                    UrlLicenseAgreementUnconverted = "";
                    UrlProjectConfirmationUnconverted = "";
                    UrlStartAgreementUnconverted = "";
                }

                /// <summary>
                /// プロジェクトの使用許諾書のURL（未変換文章）
                /// </summary>
                [XmlElement("UrlLicenseAgreementUnconverted")]
                public string UrlLicenseAgreementUnconverted { get; set; }

                /// <summary>
                /// プロジェクトの使用許諾書のURL
                /// </summary>
                [XmlIgnore]
                public string UrlLicenseAgreement
                {
                    get
                    {
                        // This value is converted afresh on every read and never written to XML
                        // (XmlIgnore). The result therefore follows the raw property and the state
                        // of ConvertSpetialPath at the time of the call.
                        return ConvertSpetialPath.Convert(UrlLicenseAgreementUnconverted);
                    }
                }

                /// <summary>
                /// プロジェクトの導入前確認のURL（未変換文章）
                /// </summary>
                [XmlElement("UrlProjectConfirmationUnconverted")]
                public string UrlProjectConfirmationUnconverted { get; set; }

                /// <summary>
                /// プロジェクトの導入前確認のURL
                /// </summary>
                [XmlIgnore]
                public string UrlProjectConfirmation
                {
                    get
                    {
                        // This is the same read-time conversion as UrlLicenseAgreement, applied to
                        // the pre-install confirmation URL.
                        return ConvertSpetialPath.Convert(UrlProjectConfirmationUnconverted);
                    }
                }

                /// <summary>
                /// プロジェクト開始承諾書のURL（未変換文章）
                /// </summary>
                [XmlElement("UrlStartAgreementUnconverted")]
                public string UrlStartAgreementUnconverted { get; set; }

                /// <summary>
                /// プロジェクト開始承諾書のURL
                /// </summary>
                [XmlIgnore]
                public string UrlStartAgreement
                {
                    get
                    {
                        // This is the same read-time conversion, applied to the start agreement
                        // URL.
                        return ConvertSpetialPath.Convert(UrlStartAgreementUnconverted);
                    }
                }
            }
        }

        /// <summary>
        /// プロジェクトのフェーズ別の更新処理を定義するクラス。
        /// </summary>
        public class ProcessInfo
        {
            /// <summary>
            /// 初期化を行うコンストラクタ
            /// </summary>
            public ProcessInfo()
            {
                ProcessDefName = "";
                // Every new entry starts at pstate_0_to_download, and so does any entry whose XML
                // has no state attribute.
                state = ProcessStatus.pstate_0_to_download;
            }

            /// <summary>
            /// プロセス定義ファイルの名前
            /// </summary>
            [XmlAttribute("ProcessDefName")]
            public string ProcessDefName { get; set; }

            /// <summary>
            /// プロジェクトの状態
            /// </summary>
            [XmlAttribute("state")]
            public ProcessStatus state { get; set; }
        }
        #endregion

        #region 状態定義
        
        /// <summary>
        /// ProcessInfo のプロジェクト毎の処理進捗状態列挙型
        /// </summary>
        public enum ProcessStatus
        {
            /// <summary>
            /// Values run 0 to 7 in declaration order, so the last two members are 6 and 7 whatever
            /// digits their names carry. The state attribute of ProcessInfo stores the member name,
            /// so renaming a member changes what existing files must contain.
            /// </summary>
            pstate_0_to_download = 0,	// プロジェクトで必要なプロセス定義ファイルがダウンロードされていない状態
            pstate_1_to_uninstall = 1,	// pstate_0_to_download を踏んだ後、アンインストール処理を実施中
            pstate_2_to_check_uninstall = 2, // アンインストール完了後、プロセスの最終チェック中
            pstate_3_to_install = 3,		// pstate_2_to_check_uninstall を踏んだ後、インストール処理を実施中
            pstate_4_to_check_install = 4,	// インストール実行後、アプリが正常導入されたかどうか確認中
            pstate_5_checked = 5,			// pstate_4_to_check_install を踏んだ後、正常導入を確認
            pstate_8_not_mutching = 6,		// 一致する条件がインストール対象のOSの条件リストにはなかった場合
            pstate_9_not_install_selected = 7,	// オプションプログラム系フェーズにて、条件が一致したのにもかかわらずユーザが導入しなかった場合
        }

        /// <summary>
        /// プロジェクトの状態
        /// </summary>
        public enum ProjectStatus
        {
            /// <summary>
            /// Values run 0 to 12 in declaration order. From Prjst08Download on, each value is one
            /// below the digits in its name; for example, Prjst13Completed is 12.
            /// </summary>
            Prjst00NotOperated = 0,	// ダウンロードしているがプロジェクトはまだ何もしていない（初期状態）
            Prjst01LicenseAgreement = 1,	// 使用許諾書承認済
            Prjst02ConfirmationAgreement = 2, // dataからの接続先、導入直後の凍結の発生を承諾したことを示す（詳細お知らせHTMLや警告の表記のページを提供したのちに承諾したことを示す
            Prjst03StartAgreement = 3,		// アップデート開始承諾済
            Prjst04CheckCompletedProcess = 4,	// アップグレード済み検知チェック終了
            Prjst05UpdateSid = 5,				// 導入前に更新すべき SID 系のアプリケーションをアップデートしたかどうか
            Prjst06CheckDevice = 6,			// OSの機種と HWDIAG フォルダのチェック終了
            Prjst08Download = 7,				// ダウンロード終了。インストーラ交換前
            Prjst09UpdateMandatory = 8,		// 必須アプリをアップデート終了
            Prjst10UpdateCommon = 9,			// 共通アプリをアップデート終了
            Prjst11SelectOption = 10,			// オプション選択終了
            Prjst12UpdateOption = 11,			// 選択したオプションプログラム（機能）をアップデート終了
            Prjst13Completed = 12,			// プロジェクトの更新処理終了
        }
        #endregion
    }
}
