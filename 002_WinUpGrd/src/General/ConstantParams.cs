/*
 * Gathers the application's fixed names, timings and file locations behind read-only instance
 * properties. Paths are built on every read from three bases and are never cached: the running
 * assembly's folder, a subfolder of the user's temp folder, and a work folder on the system drive.
 * The only changeable value is the project table server address, a static field that
 * SetConstantParams can assign; the change is seen through every instance.
 */
using System;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;


namespace WinUpGrd.General
{

    /// <summary>
    /// アプリケーションで使用する定数パラメータ
    /// </summary>
    public class ConstantParams
    {
        #region アプリケーションガード用定数
        /// <summary>
        /// Reused as the temp subfolder name and as both registry names below.
        /// </summary>
        private const string _app_abbreviation = "osupgrd";
        /// <summary>
        /// The concatenation puts "Global\" in front of the name, which places the mutex in the
        /// namespace shared by all sessions instead of the current session's.
        /// </summary>
        private const string _my_mutex = "Global" + @"\" + "Lorvolin_WindowsUpgradeUtility_Mutex";
        #endregion アプリケーションガード用定数


        #region アプリケーション略式名
        public string MY_MUTEX_NAME { get { return _my_mutex; } }
        public string REG_KEY_NAME { get { return _app_abbreviation; } }
        public string REG_KEY_RUN_VALUE_NAME { get { return _app_abbreviation; } }
        #endregion アプリケーション略式名


        #region Registory
        /// <summary>
        /// These are subkey paths only; the code that opens them chooses the hive. They name the
        /// 32-bit view under Wow6432Node explicitly.
        /// </summary>
        private const string _reg_run_once = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\RunOnce";
        private const string _reg_run = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run";
        private const string _reg_app_key = @"Software\Wow6432Node\Lorvolin\OsUpgrd";
        private const string _reg_value_version_text = "VersionText";
        private const string _reg_value_version = "Version";
        private const string _reg_value_copyright = "Copyright";


        public string REG_KEY_RUN_ONCE { get { return _reg_run_once; } }
        public string REG_KEY_RUN { get { return _reg_run; } }
        public string REG_APP_KEY { get { return _reg_app_key; } }
        public string REG_VALUE_VERSION_TEXT { get { return _reg_value_version_text; } }
        public string REG_VALUE_VERSION { get { return _reg_value_version; } }
        public string REG_VALUE_COPYRIGHT { get { return _reg_value_copyright; } }
        #endregion Registory


        #region ウェイト数定義
        // ダウンロードが失敗した場合のリトライ回数上限
        private const int _download_try_max = 5;

        // HTML表示ウェイトループ間隔
        private const int _wait_step_html = 1000;

        // HTML表示ウェイト上限回数
        private const int _wait_times_max_html = 30;

        // サスペンド検出時のウェイトステップ
        private const int _wait_step_suspend_dlg = 1000;

        // ダウンロード進捗ループウェイト間隔
        private const int _check_download_stop_loop_step = 1000 * 60 * 10;
        

        /// <summary>
        /// Limit on download attempts after a failure: 5.
        /// </summary>
        public int DOWNLOAD_TRY_MAX { get { return _download_try_max; } }
        /// <summary>
        /// A step of 1000 repeated at most 30 times gives a total wait of 30000 in the same unit.
        /// </summary>
        public int HTML_WAIT_LOOP_STEP { get { return _wait_step_html; } }
        public int HTML_WAIT_LOOP_MAX { get { return _wait_times_max_html; } }
        public int WAIT_STEP_SUSPEND_DLG { get { return _wait_step_suspend_dlg; } }
        /// <summary>
        /// 1000 * 60 * 10 evaluates to 600000.
        /// </summary>
        public int CHECK_DOWNLOAD_STOP_LOOP_STEP { get { return _check_download_stop_loop_step; } }
        #endregion ウェイト数定義

        #region フォルダ定義
        // パラメータ定義－リソースフォルダ名
        private const string _resources_folder_name = "resources";

        // コンテンツ定義－マニュアルフォルダ名
        private const string _my_manual_folder_name = "Manual";

        // 復元用snsファイルのフォルダ名（osupgrd）
        private const string _my_pac_folder_name = "PacTemp";

        // プログラム自己更新用フォルダ名（osupgrd）
        private const string _own_update_folder_name = "OwnUpdate";
        
        // ターゲットファイル一時フォルダ名（osupgrd）
        private const string _target_files_folder_name = "target";

        // ターゲットファイルチェックモジュール名
        private const string _target_check_tool_name = @"_prein\chktools\chkonly.js";
        #endregion フォルダ定義


        #region HTMLファイル名定義
        // パラメータ定義－HTMLファイル名
        private const string _header_html = "WindowsUpgradeUtility_Header.html";
        private const string _initial_display_html = "InitialDisplay.html";
        private const string _license_agreement_html = "LicenseAgreement.html";
        private const string _confirmation_agreement_html = "ProjectConfirmation.html";
        private const string _project_start_agreement_html = "ProjectStartAgreement.html";
        private const string _os_upgrade_html = "OSUpgrade.html";
        private const string _os_upgrade_store_html = "UpdateOS_Win81_Store.html";
        #endregion HTMLファイル名定義


        #region プロジェクト定義定数
        // パラメータ定義－設定ファイル名
        private const string _project_table_server_destination_file = "osupdate.txt";

        // パラメータ定義－規定値
        private const string _project_table_fileName = "projectTable.wut";
        /// <summary>
        /// The extensions below are given separately from these file names, so a renamed file needs
        /// its extension constant changed as well.
        /// </summary>
        private const string _project_def_fileName = "project.wup";
        private const string _project_def_fileExt = ".wup";
        private const string _process_def_fileName = "process.wum";
        private const string _process_def_fileExt = ".wum";

        /// <summary>
        /// Static rather than const, so a value assigned through SetConstantParams is shared by
        /// every instance for the life of the process.
        /// </summary>
        private static string _project_table_server_url = "http:hogehoge";
        #endregion プロジェクト定義定数

        #region 処理結果定数
        private const int _result_failed_unpack_exe = 0;
        #endregion 処理結果定数

        #region Model/01.PatchProcess/PackUnPack
        public int RESULT_FAILED_UNPACK_EXE { get { return _result_failed_unpack_exe; } }
        #endregion Model/01.PatchProcess/PackUnPack



        #region フォルダパス


        /// <summary>
        /// アプリケーション実行ファイルパス
        /// </summary>
        public string MY_APP_FILE_PATH {                
            get{
                // The location of the assembly that holds this class, which is the executable when
                // this code is compiled into it.
                return Assembly.GetExecutingAssembly().Location;
            }
        }

        /// <summary>
        /// アプリケーション実行ファイル格納ディレクトリパス
        /// </summary>
        public string MY_APP_FOLDER_PATH {
            get {
                return Path.GetDirectoryName(MY_APP_FILE_PATH);
            }
         }

        /// <summary>
        /// 一時フォルダのパス</br>
        /// ダウンロードファイルなどをここに保存する
        /// </summary>
        public string TEMP_FOLDER_PATH {
            get {
                // GetTempPath returns the user's temp folder; downloads and working files go into
                // its osupgrd subfolder, which this property does not create.
                String str_TempFolderPath = System.IO.Path.GetTempPath();	// テンポラリフォルダパス取得
                str_TempFolderPath = System.IO.Path.Combine(str_TempFolderPath, _app_abbreviation);
                return str_TempFolderPath;
            }
        }

        public string WORK_FOLDER_PATH {
            get {
                string systemDrive = Directory.GetDirectoryRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
                String str_WorkFolderPath = Path.Combine(systemDrive, @"util81up\osupgrd");  //作業フォルダ定義
                return str_WorkFolderPath;
            }
        }

        /// <summary>
        /// 定義ファイル配置フォルダパス（local）
        /// </summary>
        public string DEF_LOCAL_FOLDER_PATH { get { return Path.Combine(WORK_FOLDER_PATH, "def"); } }
        
        /// <summary>
        /// 定義ファイル配置一時フォルダパス（temp）
        /// </summary>
        public string DEF_TEMP_FOLDER_PATH { get { return Path.Combine(TEMP_FOLDER_PATH, "def"); } }

        /// <summary>
        /// リソースフォルダパス
        /// </summary>
        public string RESOURCES_FOLDER_NAME { get { return _resources_folder_name; } }
        public string RESOURCES_FOLDER_PATH {
            get {
                // Lies under the executable's folder, so the HTML pages and the server definition
                // file are read from beside the program.
                return Path.Combine(MY_APP_FOLDER_PATH, RESOURCES_FOLDER_NAME);
            }
        }

        /// <summary>
        /// ログフォルダパス
        /// </summary>
        public string LOG_FOLDER_PATH { get { return Path.Combine(WORK_FOLDER_PATH, "log"); } }

        /// <summary>
        /// マニュアルファイル格納フォルダ　フォルダ名
        /// </summary>
        public string MY_MANUAL_FOLDER_NAME { get { return _my_manual_folder_name; } }
        
        
        /// <summary>
        /// 復元用SNSファイル格納フォルダパス
        /// </summary>
        public string MY_PAC_FOLDER_NAME { get { return _my_pac_folder_name; } }
        public string MY_PAC_FOLDER_PATH {
            get {
                // The PacTemp, OwnUpdate and target folders all sit under TEMP_FOLDER_PATH.
                return Path.Combine(TEMP_FOLDER_PATH, MY_PAC_FOLDER_NAME);
            }
        }

        /// <summary>
        /// プログラム自己更新格納フォルダパス
        /// </summary>
        public string OWN_UPDATE_FOLDER_NAME { get { return _own_update_folder_name; } }
        public string OWN_UPDATE_FOLDER_PATH {
            get {
                return Path.Combine(TEMP_FOLDER_PATH, OWN_UPDATE_FOLDER_NAME);
            }
        }

        #region ターゲットファイルチェック用定数
        /// <summary>
        /// ターゲットファイル格納フォルダパス
        /// </summary>
        public string TARGET_FILES_FOLDER_NAME { get { return _target_files_folder_name; } }

        public string TARGET_FILES_FOLDER_PATH {
            get {
                return Path.Combine(TEMP_FOLDER_PATH, TARGET_FILES_FOLDER_NAME);
            }
        }
        
        public string TARGET_CHECK_TOOL_NAME { get { return _target_check_tool_name; } }
        
        public string TARGET_CHECK_TOOL_PATH {
            get {
                // The tool name includes subfolders, so the result is <app
                // folder>\_prein\chktools\chkonly.js.
                return Path.Combine(MY_APP_FOLDER_PATH, TARGET_CHECK_TOOL_NAME);
            }
        }
        #endregion ターゲットファイルチェック用定義

        /// <summary>
        /// HTML関連　格納ディレクトリパス
        /// </summary>
        private string HTML_RESOURCES_DIRECTORY { get { return RESOURCES_FOLDER_PATH; } }

        /// <summary>
        /// ヘッダー画面HTMLファイルパス
        /// </summary>
        public string HTML_HEADER {
            get {
                return Path.Combine(HTML_RESOURCES_DIRECTORY, _header_html);
            }
         }
        /// <summary>
        /// 初期画面HTMLファイルパス
        /// </summary>
        public string HTML_INITIAL_DISPLAY {
            get {
                return Path.Combine(HTML_RESOURCES_DIRECTORY, _initial_display_html);
            }
         }
        /// <summary>
        /// プロジェクトファイルダウンロード中HTMLファイルパス
        /// </summary>
        public string HTML_PROJECT_FILE_DOWNLOADING {
            get {
                // Resolves to InitialDisplay.html, the same file as HTML_INITIAL_DISPLAY.
                return Path.Combine(HTML_RESOURCES_DIRECTORY, _initial_display_html);
            }
         }
        /// <summary>
        /// 使用許諾書HTMLファイルパス
        /// </summary>
        public string HTML_LICENSE_AGREEMENT {
            get {
                return Path.Combine(HTML_RESOURCES_DIRECTORY, _license_agreement_html);
            }
         }
        /// <summary>
        /// 確認事項HTMLファイルパス
        /// </summary>
        public string HTML_CONFIRMATION_AGREEMENT {
            get {
                return Path.Combine(HTML_RESOURCES_DIRECTORY, _confirmation_agreement_html);
            }
         }
        /// <summary>
        /// アップデート開始許諾書画面HTMLファイルパス
        /// </summary>
        public string HTML_PROJECT_START_AGREEMENT {
            get {
                return Path.Combine(HTML_RESOURCES_DIRECTORY, _project_start_agreement_html);
            }
         }
        /// <summary>
        /// Windows8.１アップデートページHTMLファイルパス（ＯＳアップデートサイト経由）
        /// </summary>
        public string HTML_OS_UPGRADE {
            get {
                return Path.Combine(HTML_RESOURCES_DIRECTORY, _os_upgrade_html);
            }
         }

        /// <summary>
        /// Windows8.１アップデートページHTMLファイルパス（Windowsストア経由）
        /// </summary>
        public string HTML_OS_UPGRADE_STORE {
            get {
                return Path.Combine(HTML_RESOURCES_DIRECTORY, _os_upgrade_store_html);
            }
        }
        #endregion フォルダパス


        #region プロジェクト定義パス
        /// <summary>
        /// Read from the resources folder beside the program, unlike the table itself, which has
        /// the local and temp copies below.
        /// </summary>
        public string PROJECT_TABLE_SERVER_DEFINITION_FILE { get { return Path.Combine(RESOURCES_FOLDER_PATH, _project_table_server_destination_file); } }

        /// <summary>
        /// GetExtension keeps the dot, giving ".wut".
        /// </summary>
        public string PROJECT_TABLE_EXT { get{ return Path.GetExtension(PROJECT_TABLE_FILE_NAME); } }
        public string PROJECT_TABLE_FILE_NAME { get { return _project_table_fileName; } }
        public string PROJECT_TABLE_DL_PATH { get { return Path.Combine(PROJECT_TABLE_DL_SERVER, PROJECT_TABLE_FILE_NAME); } }
        /// <summary>
        /// Reads the static field directly, so it reflects any value set through SetConstantParams.
        /// </summary>
        public string PROJECT_TABLE_DL_SERVER { get { return _project_table_server_url; } }
        /// <summary>
        /// Protected, so only derived classes can assign the address; the write goes to the static
        /// field and is seen by every instance.
        /// </summary>
        protected string Set_PROJECT_TABLE_DL_SERVER { 
            get { return _project_table_server_url; } 
            set { _project_table_server_url = value; } 
        }
        /// <summary>
        /// Local copies go in the work folder's def subfolder and temp copies in the temp folder's
        /// def subfolder; the project and process files follow the same pattern.
        /// </summary>
        public string PROJECT_TABLE_LOCAL_PATH { get { return Path.Combine(DEF_LOCAL_FOLDER_PATH, PROJECT_TABLE_FILE_NAME); } }

        public string PROJECT_TABLE_TEMP_PATH { get { return Path.Combine(DEF_TEMP_FOLDER_PATH, PROJECT_TABLE_FILE_NAME); } }
        
        // プロジェクト定義関連
        public string PROJECT_DEF_EXT { get{ return _project_def_fileExt; } }
        public string PROJECT_DEF_FILE_NAME { get { return _project_def_fileName; } }
        public string PROJECT_DEF_LOCAL_PATH { get { return Path.Combine(DEF_LOCAL_FOLDER_PATH, PROJECT_DEF_FILE_NAME); } }
        public string PROJECT_DEF_TEMP_PATH { get { return Path.Combine(DEF_TEMP_FOLDER_PATH, PROJECT_DEF_FILE_NAME); } }

        // プロセス定義関連
        public string PROCESS_DEF_EXT { get{ return _process_def_fileExt; } }
        public string PROCESS_DEF_FILE_NAME { get { return _process_def_fileName; } }
        public string PROCESS_DEF_LOCAL_PATH { get { return Path.Combine(DEF_LOCAL_FOLDER_PATH, PROCESS_DEF_FILE_NAME); } }
        public string PROCESS_DEF_TEMP_PATH { get { return Path.Combine(DEF_TEMP_FOLDER_PATH, PROCESS_DEF_FILE_NAME); } }
        #endregion プロジェクト定義パス
		

		/// <summary>
		/// Holds no state: every value comes from constants, the static server field or the
		/// environment at read time.
		/// </summary>
		public ConstantParams()
		{
		}
	}

    /// <summary>
    /// Adds a settable server address on top of the read-only constants.
    /// </summary>
    public class SetConstantParams : ConstantParams
    {
        /// <summary>
        /// Hides the base read-only property; a reference typed as ConstantParams still calls the
        /// base getter, but both read the same static field and return the same value.
        /// </summary>
        public string PROJECT_TABLE_DL_SERVER {
            get { return Set_PROJECT_TABLE_DL_SERVER; }
            set { Set_PROJECT_TABLE_DL_SERVER = value; }
        }

        public SetConstantParams(){
        }
    }
}
