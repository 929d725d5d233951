/*
 * Holds the shared base classes for the list-driven phases of the upgrade sequence, mainly the
 * install and uninstall phases that walk a project's process lists and run each needed installer
 * or uninstaller one at a time. Initialize sets up the form, loads the project definition and
 * creates the process runner. It then asks the subclass to pick its process lists and header step.
 * Run sorts every process by its saved state and its definition, records new states, saves the
 * project and starts the first queued command. Each command's finish event, or the failure path
 * with its retries, moves a shared index on until the queue is used up and the phase closes.
 */
using System;
using System.Xml.XPath;
using System.Management;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO.Pipes;
using System.Windows.Forms;
using WinUpGrd.General.ProcessDef;
using WinUpGrd.General.ProjectDef;
using WinUpGrd.General.ProjectTable;
using WinUpGrd.General.UpgradeCfg;
using WinUpGrd.General.HeaderPhase;
using WinUpGrd.Common.DebugLog;
using WinUpGrd.Common.CommonConstants;
using WinUpGrd.Common.WinVersion;
using WinUpGrd.Common.DirectoryOperation;
using WinUpGrd.Common.InstallRegistry;
using WinUpGrd.Common.FileVersion;
using WinUpGrd.Common.FileExists;
using WinUpGrd.Common.DownLoadFile;
using WinUpGrd.Common.RunProcess;
using WinUpGrd.Common.Suspend;
using WinUpGrd.Common.Restart;
using WinUpGrd.Common.Network;
using WinUpGrd.Common.LogFile;
using WinUpGrd.Common.Digest.Sha256;
using WinUpGrd.Common.ProcessMonitor;
using WinUpGrd.Common.Asterisk;
using WinUpGrd.Common.PipeServer;
using WinUpGrd.Common.Dialog.WaitDlg;
using WinUpGrd.Common.ControlInvoke.ControlBorderFlash;
using WinUpGrd.Common.ControlInvoke.ControlEnabled;
using WinUpGrd.Common.ControlInvoke.ControlOperation;
using IniFile;

namespace WinUpGrd.FormMainFunctions
{
	//------------------------------------
	/// <summary>
	///  Phase共通処理（シングルトン用）
	/// </summary>
	//------------------------------------
	class FormPhaseSingletonCommon
		: FormPhaseCommon
	{
		/// <summary>
		/// Only writes the phase name to the debug log, so a subclass that keeps this Run does its
		/// work in Initialize, as FormPhaseOnProjectIdentification does.
		/// </summary>
		[STAThread]
		public override void Run ()
		{
			debugLog.OutWithTag (this, 10, "Run {0} Phase.", ToString());
		}
	}

	//------------------------------------
	/// <summary>
	///  Phase共通処理（Websiteを表示するタイプ）
	/// </summary>
	//------------------------------------
	abstract class FormPhaseCommonWebBrowser
		: FormPhaseCommon
	{
		/// <summary>
		/// Holds the resource string last loaded into the embedded browser. Subclasses set it and
		/// then build a Uri from it, so it must be a string that Uri accepts.
		/// </summary>
		protected string htmlResourceOnMainPanel;

		//------------------------------
		/// <summary>
		///  Main Panelに表示するHTMLをセットする。
		/// </summary>
		/// <param name="formElements">フォームの部品</param>
		/// <returns></returns>
		//------------------------------
		abstract protected bool setHtmlResourceOnMainPanel (FormElements formElements);
	}

	//------------------------------------
	/// <summary>
	///  Phase共通処理（ListViewを表示するタイプ）
	/// </summary>
	//------------------------------------
	abstract class FormPhaseCommonListView
		: FormPhaseCommon
	{
		//------------------------------
		/// <summary>
		///  個々の処理リストのクラスの外部キーをリストのフェースに
		// ※　ListViewのサブアイテムを継承してデータを含ませた独自クラスが利用する。
		/// </summary>
		//------------------------------
		protected interface IListInstall
		{
			/// <summary>
			/// Key passed to UpdateProcessState when a row's process changes state, so it must
			/// match the name used in the project's process lists.
			/// </summary>
			string ProcessDefName{ 
				get; 
				set; 	// 処理定義ファイル(ProcessDef)の<PROCESS name="">にインストールプログラムの管理名を入力
			}
		}

		//------------------------------
		/// <summary>
		///  処理リストのクラスの基本
		/// </summary>
		//------------------------------
		protected abstract class ProcessListViewItem
			: IListInstall
		{
			/// <summary>
			/// Each row owns one ListViewItem plus two subitems: the status (second column) and the
			/// progress text (third column). The add methods attach the subitems in that order, so
			/// the column positions depend on it.
			/// </summary>
			public System.Windows.Forms.ListViewItem listItem = new System.Windows.Forms.ListViewItem ();
			public System.Windows.Forms.ListViewItem.ListViewSubItem listsubStatesItem = new System.Windows.Forms.ListViewItem.ListViewSubItem ();
			public System.Windows.Forms.ListViewItem.ListViewSubItem listsubProgressItem = new System.Windows.Forms.ListViewItem.ListViewSubItem ();
			
			/// <summary>
			/// DisplayName and ProcessDefName keep no fields of their own. They read and write the
			/// ListViewItem's Text and Tag, so the visible row itself carries its process key.
			/// </summary>
			public string DisplayName {
				set { listItem.Text = value;  }
				get { return listItem.Text; }
			}

			/// <summary>
			/// Stored in Tag. The getter casts back to string and returns null until a name has
			/// been set.
			/// </summary>
			public string ProcessDefName {
				set { listItem.Tag = value; }
				get { return (string)listItem.Tag; }
			}
		}
	}

	//------------------------------------
	/// <summary>
	///  Phase共通処理（Install Phase共通）
	/// </summary>
	//------------------------------------
	abstract class FormPhaseOnInstallCommon
		: FormPhaseCommonListView
	{
		#region "プロパティ"
		//------------------------------
		/// <summary>
		///  処理リストのクラスの基本
		/// </summary>
		//------------------------------
		protected class InstallItem 
			: ProcessListViewItem
		{
			/// <summary>
			/// Replaced by the definition's InstallCommand in addInstallItemList; the instance
			/// created here is only a default.
			/// </summary>
			public RunProcessInfo installCommand = new RunProcessInfo();	// インストールプログラム用情報
		}
		#endregion

		#region "変数"
		/// <summary>
		/// Queue of modules to install in this Run, in the order the project lists give them. It is
		/// cleared at the start of every Run and walked by currentRunProcessListNum.
		/// </summary>
		protected List<InstallItem> listInstallModules = new List<InstallItem> ();	// インストールリスト
		/// <summary>
		/// Created on first need and kept across calls. It is always created together with its
		/// finish-handler subscription, so each instance has runProcFinished attached once.
		/// </summary>
		protected CRunProcess runProc;						// 別プロセス用管理インスタンス
		/// <summary>
		/// Index into listInstallModules of the command now running. Both the finish and the
		/// failure handler read it, so only one command may run at a time.
		/// </summary>
		protected int currentRunProcessListNum;   			// 現在のインストール処理番号
		/// <summary>
		/// Attempts made for the current item. It is reset to 0 whenever the index moves and is
		/// compared with pConst.DOWNLOAD_TRY_MAX.
		/// </summary>
		protected int runProcessTryNum;						// インストールを実行した回数
		#endregion

		#region "メソッド"
		/// <summary>
		/// Prepares the task-list view and the runner before Run; any step returning false stops
		/// initialization with false. The progress bar gets a placeholder range of 10000 here
		/// because the real item count is only known in Run.
		/// </summary>
		public override bool Initialize (FormElements formElements)
		{
			// フォーム部品の読み込み
			form_elements = formElements;
			form_elements.panel_taskList.Visible = true;
			form_elements.panel_webBrowser.Visible = false;
			form_elements.label_current_task_taskList.Text = Properties.Resources.TaskInstalling;
			form_elements.listView_taskList.Items.Clear ();
			form_elements.progressBar_taskList.Maximum = 10000;
			form_elements.progressBar_taskList.Value = 0;
			cancelBreakPhaseSoon = false;
			
			// ProjectDefの読み込み
			if (loadProjectDefFile (pConst.PROJECT_DEF_LOCAL_PATH) == false) {
				return false;
			}
			
			// インストール用インスタンス生成
			if (runProc == null) {
				runProc = new CRunProcess ();
				runProc.ProcessFinishedHandler += new WinUpGrd.Common.RunProcess.CRunProcess.ProcessEventHandler (runProcFinished);	// プロセスの終了を補足
			}
			
			// このフェーズ用の ProcessInfoの ArrayList.を作成
			if (setListCurrentPhaseProcesses () == false) {
				return false;
			}

			// Header部分のハイライトを処理名に変更
			if (setHeaderHighlight (formElements) == false) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sorts every process of the phase lists by state. States above pstate_3_to_install are
		/// skipped, states below it fail the phase, and processes at it are marked done, left for
		/// an install check, or queued. The project is saved after sorting and before any command
		/// starts, so the states set here are stored first.
		/// </summary>
		public override void Run ()
		{
			debugLog.OutWithTag (this, 10, "Run {0} Phase.", ToString());
			listInstallModules.Clear ();	//インストールリストをクリアー
			form_elements.listView_taskList.Items.Clear ();	//リストビューをクリアー

			// ProcessInfoのリストから各工程の処理状態を読み込みインストールをリストに追加
			// ProcessDefから各工程の情報を読み込み
			// インストールが必要かを確認
			for (int num = 0; num < listOfListCurrentPhaseProcesses.Count; num ++) {
				ArrayList listTmp = (ArrayList)listOfListCurrentPhaseProcesses [num];
				for (int i=0; i<listTmp.Count; i++) {
					ProcessInfo pInfoTmp = (ProcessInfo)listTmp[i];
					// Only processes at pstate_3_to_install or below are handled; any later state
					// is skipped without change.
					if ((int)pInfoTmp.state <= (int)ProcessStates.pstate_3_to_install) {
						// アンインストールは完了しているか、アップデートされているのは自明
						if ((int)pInfoTmp.state < (int)ProcessStates.pstate_3_to_install) {
							debugLog.OutWithTag (this, 10, "ProcessStates is invalid. " + pInfoTmp.ProcessDefName + "=" + pInfoTmp.state);
							phaseFailed (true);
							return;
						}

						// ProcessDefから各工程の情報を読み込み
						ProcessDefInfo pDefInfoTmp = GetProcessInfoFromDefName (pInfoTmp.ProcessDefName);
						// A process name with no definition fails the whole phase, not just that
						// item.
						if (pDefInfoTmp == null) {
							phaseFailed (true);
							return;
						}
						// Modules that need no install go straight to pstate_5_checked and skip
						// both the install and the check.
						if (pDefInfoTmp.InstallNeed == false) {
							// インストールが不要のモジュールはチェック可能とする
							UpdateProcessState (pInfoTmp.ProcessDefName, ProcessStates.pstate_5_checked);
							continue;
						} 

						// ここからインストール処理
						// コマンドサイレントインストール不可ならチェック不可
						if (pDefInfoTmp.CanInstallSilently == false) {
							// Not queued: the module is left at pstate_4_to_check_install without
							// running any command.
							UpdateProcessState (pInfoTmp.ProcessDefName, ProcessStates.pstate_4_to_check_install);
							continue;
						}

						// インストールされているかチェック
						// ※継続中のアップデートに影響するのでバージョンチェック必須
						bool isVersionOK = false;
						// Results traced: -1 and 0 both fall through to the queue. 1 with
						// isVersionOK set marks the module checked, and 1 without it is queued.
						// Any value of 2 or more fails the phase. Example: checkRes=1 with
						// isVersionOK=false means the module is queued for install.
						int checkRes = pDefInfoTmp.CheckHasUpdated (ref isVersionOK);
						if (checkRes != -1) {	// -1:インストール状態不明
							if (checkRes == 0) {	// 0:規定バージョンと同じ
								// do nothig.
							} else if (checkRes == 1) {	// 1:規定バージョンと違う
								if (isVersionOK == true) {
									// アップデート完成済みとみなす
									UpdateProcessState (pInfoTmp.ProcessDefName, ProcessStates.pstate_5_checked);
									continue;
								}
							} else {	// 2over: 確認失敗
								phaseFailed (true);
								return;
							}
						}
						// ProcessDef Updateへ
						addInstallItemList (pDefInfoTmp, ref listInstallModules);
					}
				}
			}

			// ProjectFileを保存
			if (saveProjectProgress (true) == false) {
				// If saving fails, the phase stops before any command runs.
				phaseFailed (true);
				return;
			}	
			
			// 結果処理へ
			if (listInstallModules.Count > 0) {
				// リスト処理数を0に
				needRestart = true;
				// The counters restart at the first item, and the progress bar switches from the
				// placeholder 10000 to item units. For example, 4 queued items give Maximum 4 and
				// Value 0, rising by one for each finished item.
				currentRunProcessListNum = 0;
				runProcessTryNum = 0;
				form_elements.progressBar_taskList.Maximum = listInstallModules.Count;
				form_elements.progressBar_taskList.Value = currentRunProcessListNum;
				// インストール実行開始
				startInstallListItem (currentRunProcessListNum);
			} else {
				// Nothing to install, so the phase succeeds at once and needRestart is not
				// touched.
				phaseSucceeded (true);
			}
		}

		//------------------------------
		/// <summary>
		///  インストールをリストに追加
		/// </summary>
		/// <param name="pDefInfoTmp">インストールアプリケーションのインストール情報</param>
		/// <param name="listInstallModules">インストールリスト（追加先）</param>
		//------------------------------
		protected void addInstallItemList (ProcessDefInfo pDefInfoTmp, ref List<InstallItem> listInstallModules)
		{
			// Builds one row. The ListViewItem is added to the visible list first, then its text
			// and subitems are filled, and the row is appended to the queue passed by ref, which
			// Run supplies as the listInstallModules field itself.
			InstallItem instListTmp = new InstallItem ();
			instListTmp.DisplayName = pDefInfoTmp.DisplayName;
			instListTmp.ProcessDefName = pDefInfoTmp.ProcessDefName;
			// Overwrites the default command info with the definition's InstallCommand.
			instListTmp.installCommand = pDefInfoTmp.InstallCommand;
			form_elements.listView_taskList.Items.Add (instListTmp.listItem);
			instListTmp.listItem.Text = instListTmp.DisplayName;
			instListTmp.listItem.SubItems.Add (instListTmp.listsubStatesItem);
			instListTmp.listsubStatesItem.Text = Properties.Resources.ListStatesInstall;
			instListTmp.listItem.SubItems.Add (instListTmp.listsubProgressItem);
			instListTmp.listsubProgressItem.Text = "";

			debugLog.OutWithTag (this, 10, "[" + instListTmp.ProcessDefName + "]" + instListTmp.DisplayName + "をインストール一覧に追加。");
			listInstallModules.Add (instListTmp);
			form_elements.listView_taskList.Refresh ();
		}

		//------------------------------
		/// <summary>
		///  インストールの開始（list_num番目）
		/// </summary>
		/// <param name="list_num">インストール処理番号</param>
		//------------------------------
		protected void startInstallListItem (int list_num)
		{
			// Starts the command at queue position list_num. Its end is reported later through
			// runProcFinished, while a failed start goes to runProcFailed, which retries or moves
			// on. The converted command file and arguments are read before the suspend check.
			debugLog.OutWithTag (this, 10, "インストールを開始します。:[" + listInstallModules [list_num].ProcessDefName + "] " + listInstallModules [list_num].DisplayName);
			string installCommand = listInstallModules [list_num].installCommand.CommandFileConverted;
			string installArgv = listInstallModules [list_num].installCommand.CommandArgsConverted;
			// プロジェクト一時中断
			if (this.SuspendProject () == true) {
				// When the project is suspended, the item is not started and nothing here resumes
				// it; the index stays on this item.
				return;
			}
			// 実行ファイルチェック
			if (installCommand != "cmd" && installCommand != "pnputil" && installCommand != "msiexec") {
				// cmd, pnputil and msiexec are taken as bare names and skip the existence check.
				// Any other command must be an existing file, or the attempt counts as a failure.
				if (CFileExists.FileExists (installCommand) == false) {
					debugLog.OutWithTag (this, 10, "インストール用実行ファイルの情報が間違っています。");
					runProcFailed ();
					return;
				}
			}

			// runProc instance create
			if (runProc == null) {
				// Created here only if Initialize has not done so already; the finish handler is
				// attached along with it.
				runProc = new CRunProcess ();
				runProc.ProcessFinishedHandler += new WinUpGrd.Common.RunProcess.CRunProcess.ProcessEventHandler (runProcFinished);	// プロセスの終了を補足
			}

			// 別プロセスの実行開始
			if (runProc.StartProcess (installCommand, installArgv, form_elements.listView_taskList) == false) {
				// インストールが開始できなかった・・・
				debugLog.OutWithTag (this, 10, "インストールが開始出来ませんでした。:List[" + list_num + "]");
				// A failed start counts as one attempt. runProcFailed calls back into this method,
				// so repeated failures nest calls until the limit moves the index on.
				runProcFailed ();
				return;
			} else {
				// The status column shows "installing" and the progress column shows the full
				// command line that was run.
				listInstallModules [list_num].listsubStatesItem.Text = Properties.Resources.ListStatesInstalling;
				listInstallModules [list_num].listsubProgressItem.Text = installCommand + " " + installArgv;
			} 
		}
	 
		
		//------------------------------
		/// <summary>
		/// インストールプロセスのエラー終了時のハンドラ(インストール終了時処理)
		/// </summary>
		//------------------------------
		private void runProcFailed ()
		{
			// リトライ数カウント
			runProcessTryNum ++;
			// リトライ数オーバーなら終了
			if (runProcessTryNum >= pConst.DOWNLOAD_TRY_MAX) {
				// プロセス状態を更新
				UpdateProcessState (listInstallModules [currentRunProcessListNum].ProcessDefName, ProcessStates.pstate_4_to_check_install);
				
				// インストール実行カウントアップ
				currentRunProcessListNum ++;
				// With a limit of 3, failures one and two restart the same item, and the third
				// lands here after the item has been left at pstate_4_to_check_install. The next
				// item then starts with a fresh attempt count.
				runProcessTryNum = 0;
				// When the given-up item was the last one, the phase ends through
				// phaseSucceeded(true), not through onFinallyWaitSuspendDlgClose as a normal
				// finish does.
				if ( listInstallModules.Count > currentRunProcessListNum ) {
					// 次のプロセス
					startInstallListItem (currentRunProcessListNum);
				} else {
					// 終了処理
					phaseSucceeded (true);
				}
			}
			// リトライ
			else {
				// A retry uses the same index, so the same command is started again.
				startInstallListItem (currentRunProcessListNum);
			}
		}

		//------------------------------
		/// <summary>
		/// インストールプロセスがインストール終了時の終了処理
		/// </summary>
		/// <param name="sender">未使用</param>
		/// <param name="e">未使用</param>
		//------------------------------
		protected void runProcFinished (object sender, CRunProcess.ProcessEventArgs e)
		{
			// Handles the runner's finish event for the item at currentRunProcessListNum. sender
			// and e are not read, so every finish moves the module to pstate_4_to_check_install,
			// however the installer ended.
			debugLog.OutWithTag (this, 10, "インストールが完了しました。:[" + listInstallModules [currentRunProcessListNum].ProcessDefName + "] " + listInstallModules [currentRunProcessListNum].DisplayName);
			// 画面更新用
			listInstallModules [currentRunProcessListNum].listsubStatesItem.Text = Properties.Resources.ListStatesInstalled;
			// プロセス状態を更新
			UpdateProcessState (listInstallModules [currentRunProcessListNum].ProcessDefName, ProcessStates.pstate_4_to_check_install);
			
			// インストール実行カウントアップ
			currentRunProcessListNum ++;
			runProcessTryNum = 0;
			// Progress counts finished items: after the second of 3 items, Value is 2 and Maximum
			// is 3.
			form_elements.progressBar_taskList.Maximum = listInstallModules.Count;
			form_elements.progressBar_taskList.Value = currentRunProcessListNum;
			form_elements.panel_taskList.Refresh();

			// The last finish closes the phase through onFinallyWaitSuspendDlgClose with null
			// arguments instead of calling phaseSucceeded directly.
			if ( listInstallModules.Count > currentRunProcessListNum ) {
				// 次のプロセス
				startInstallListItem (currentRunProcessListNum);
			} else {
				// 終了処理
				onFinallyWaitSuspendDlgClose (null, null);
			}
		}
		#endregion
	}

	//------------------------------------
	/// <summary>
	///  Phase共通処理（Uninstall Phase）
	/// </summary>
	//------------------------------------
	abstract class FormPhaseOnUninstallCommon
		: FormPhaseCommonListView
	{
		#region "プロパティ"
		//------------------------------
		/// <summary>
		///  処理リストのクラスの基本
		/// </summary>
		//------------------------------
		protected class UninstallItem 
			: ProcessListViewItem
		{
			/// <summary>
			/// Replaced by the definition's UninstallCommand when the row is added.
			/// </summary>
			public RunProcessInfo uninstCommand = new RunProcessInfo();		// アンインストールプログラム用情報
		}
		#endregion

		#region "変数"
		/// <summary>
		/// Uninstall queue, cleared on every Run and walked by currentRunProcessListNum, in the
		/// same way as the install base's queue.
		/// </summary>
		protected List<UninstallItem> listUninstallModules = new List<UninstallItem> ();	// アンインストールリスト
		/// <summary>
		/// A runner separate from the install base's, created together with its runProcFinished
		/// subscription.
		/// </summary>
		protected CRunProcess runProc;															// 別プロセス用管理インスタンス
		protected int currentRunProcessListNum;   										// 現在のアンインストール処理番号
		protected int runProcessTryNum;						// アンインストールを実行した回数
		#endregion

		#region "メソッド"
		/// <summary>
		/// Same setup as the install base except for the task label. The placeholder range 10000 is
		/// replaced in Run once the queue length is known.
		/// </summary>
		public override bool Initialize (FormElements formElements)
		{
			// フォーム部品の読み込み
			form_elements = formElements;
			form_elements.panel_taskList.Visible = true;
			form_elements.panel_webBrowser.Visible = false;
			form_elements.label_current_task_taskList.Text = Properties.Resources.TaskUninstalling;
			form_elements.listView_taskList.Items.Clear ();
			form_elements.progressBar_taskList.Maximum = 10000;
			form_elements.progressBar_taskList.Value = 0;
			cancelBreakPhaseSoon = false;

			// ProjectDefの読み込み
			if (loadProjectDefFile (pConst.PROJECT_DEF_LOCAL_PATH) == false) {
				return false;
			}
			
			// アンインストール用インスタンス生成
			if (runProc == null) {
				runProc = new CRunProcess ();
				runProc.ProcessFinishedHandler += new WinUpGrd.Common.RunProcess.CRunProcess.ProcessEventHandler (runProcFinished);	// プロセスの終了を補足
			}
			
			// このフェーズ用の ProcessInfoの ArrayList.を作成
			if (setListCurrentPhaseProcesses () == false) {
				return false;
			}
			
			// Header部分のハイライトを処理名に変更
			if (setHeaderHighlight (formElements) == false) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sorts the processes of the phase lists. States below pstate_1_to_set_install_settings
		/// fail the phase and states above it are skipped. Processes at it are passed on to
		/// pstate_3_to_install, left at pstate_2_to_check_uninstall, or queued for uninstall.
		/// </summary>
		public override void Run ()
		{
			debugLog.OutWithTag (this, 10, "Run {0} Phase.", ToString());
			listUninstallModules.Clear ();	//アンインストールリストをクリアー
			form_elements.listView_taskList.Items.Clear ();	//リストビューをクリアー

			// ProcessInfoのリストから各工程の処理状態を読み込みアンインストールをリストに追加
			// ProcessDefから各工程の情報を読み込み
			// アンインストールが必要かを確認
			for (int num = 0; num < listOfListCurrentPhaseProcesses.Count; num ++) {
				ArrayList listTmp = (ArrayList)listOfListCurrentPhaseProcesses [num];
				for (int i=0; i<listTmp.Count; i++) {
					ProcessInfo pInfoTmp = (ProcessInfo)listTmp[i];
					if ((int)pInfoTmp.state <= (int)ProcessStates.pstate_1_to_set_install_settings) {
						// ダウンロードは完了しているのは自明
						// 未アンインストールなら時系列順なら順に
						if ((int)pInfoTmp.state < (int)ProcessStates.pstate_1_to_set_install_settings) {
							debugLog.OutWithTag (this, 10, "ProcessStates is invalid. " + pInfoTmp.ProcessDefName + "=" + pInfoTmp.state);
							phaseFailed (true);
							return;
						}

						// ProcessDefから各工程の情報を読み込み
						ProcessDefInfo pDefInfoTmp = GetProcessInfoFromDefName (pInfoTmp.ProcessDefName);
						if (pDefInfoTmp == null) {
							phaseFailed (true);
							return;
						}
						// No uninstall needed, so the module jumps straight to the install state.
						if (pDefInfoTmp.UninstallNeed == false) {
							// アンインストールが不要のモジュールは次の工程へ
							UpdateProcessState (pInfoTmp.ProcessDefName, ProcessStates.pstate_3_to_install);
							continue;
						} 

						// ここからアンインストール処理
						// コマンドサイレントアンインストール不可ならスキップ
						if (pDefInfoTmp.CanUninstallSilently == false) {
							// Cannot run silently, so the module is left at the uninstall-check
							// state without running anything.
							UpdateProcessState (pInfoTmp.ProcessDefName, ProcessStates.pstate_2_to_check_uninstall);
							continue;
						}
						// アンインストール済みかチェック
						bool isVersionOK = false;
						// Results traced: -1 and 0 queue the uninstall. 1 with isVersionOK moves
						// the module on to pstate_3_to_install, and 1 without it is queued. 2 or
						// more fails the phase.
						int checkRes = pDefInfoTmp.CheckHasUninstalled (ref isVersionOK);
						if (checkRes != -1) {	// -1:状態不明
							if (checkRes == 0) {	// 0:アンインストールされていない
								// アンインストール一覧へ
							} else if (checkRes == 1) {	// 1:アンインストールされている
								if (isVersionOK == true) {
									// アンインストール済みなので次の工程へ
									UpdateProcessState (pInfoTmp.ProcessDefName, ProcessStates.pstate_3_to_install);
									continue;
								}
							} else {	// 2over: 確認失敗
								phaseFailed (true);
								return;
							}
						}
						addUninstallItemList (pDefInfoTmp, ref listUninstallModules);
					}
				}
			}

			// ProjectFileを保存
			if (saveProjectProgress (true) == false) {
				phaseFailed (true);
				return;
			}	
			
			// 結果処理へ
			if (listUninstallModules.Count > 0) {
				// リスト処理数を0に
				needRestart = true;
				// Counters restart at the first queued item; with 2 items the bar becomes Maximum
				// 2, Value 0.
				currentRunProcessListNum = 0;
				runProcessTryNum = 0;
				form_elements.progressBar_taskList.Maximum = listUninstallModules.Count;
				form_elements.progressBar_taskList.Value = currentRunProcessListNum;
				// アンインストール実行開始
				startUninstallListItem (currentRunProcessListNum);
			} else {
				// With nothing to uninstall, the phase succeeds passing false, where the install
				// base passes true.
				phaseSucceeded (false);
			}
		}

		//------------------------------
		/// <summary>
		/// アンインストールをリストに追加
		/// </summary>
		/// <param name="pDefInfoTmp">アンインストールアプリケーションのインストール情報</param>
		/// <param name="listUninstallModules">アンインストールリスト（追加先）</param>
		//------------------------------
		protected void addUninstallItemList (ProcessDefInfo pDefInfoTmp, ref List<UninstallItem> listUninstallModules)
		{
			// アンインストールリストに追加
			UninstallItem instListTmp = new UninstallItem ();
			// Builds a row in the same way as addInstallItemList, but with the uninstall command
			// and the uninstall status text.
			instListTmp.DisplayName = pDefInfoTmp.DisplayName;
			instListTmp.ProcessDefName = pDefInfoTmp.ProcessDefName;
			instListTmp.uninstCommand = pDefInfoTmp.UninstallCommand;
			form_elements.listView_taskList.Items.Add (instListTmp.listItem);
			instListTmp.listItem.Text = instListTmp.DisplayName;
			instListTmp.listItem.SubItems.Add (instListTmp.listsubStatesItem);
			instListTmp.listsubStatesItem.Text = Properties.Resources.ListStatesUninstall;
			instListTmp.listItem.SubItems.Add (instListTmp.listsubProgressItem);
			instListTmp.listsubProgressItem.Text = "";
			debugLog.OutWithTag (this, 10, "[" + instListTmp.ProcessDefName + "]" + instListTmp.DisplayName + "をアンインストール一覧に追加。");
			listUninstallModules.Add (instListTmp);
			form_elements.listView_taskList.Refresh ();
		}

		//------------------------------
		/// <summary>
		///  アンインストールの開始（list_num番目）
		/// </summary>
		/// <param name="list_num">アンインストール処理番号</param>
		//------------------------------
		protected void startUninstallListItem (int list_num)
		{
			// Starts the uninstall at list_num. The finish arrives through runProcFinished, and a
			// failed start goes to runProcFailed.
			debugLog.OutWithTag (this, 10, "アンインストールを開始します。:[" + listUninstallModules [list_num].ProcessDefName + "] " + listUninstallModules [list_num].DisplayName);
			string uninstCommand = listUninstallModules [list_num].uninstCommand.CommandFileConverted;
			string uninstArgv = listUninstallModules [list_num].uninstCommand.CommandArgsConverted;
			// プロジェクト一時中断
			if (this.SuspendProject () == true) {
				// Suspended project: nothing is started and the index stays on this item.
				return;
			}
			// 実行ファイルチェック
			if (uninstCommand != "cmd" && uninstCommand != "pnputil" && uninstCommand != "msiexec") {
				// Same rule as for installs: only cmd, pnputil and msiexec skip the existence
				// check.
				if (CFileExists.FileExists (uninstCommand) == false) {
					debugLog.OutWithTag (this, 10, "アンインストール用実行ファイルの情報が間違っている");
					runProcFailed ();
					return;
				}
			}
			
			// runProc instance create
			if (runProc == null) {
				runProc = new CRunProcess ();
				runProc.ProcessFinishedHandler += new WinUpGrd.Common.RunProcess.CRunProcess.ProcessEventHandler (runProcFinished);	// プロセスの終了を補足
			}
			
			// 別プロセスの実行開始
			if (runProc.StartProcess (uninstCommand, uninstArgv, form_elements.listView_taskList) == false) {
				// アンインストールが開始できなかった・・・
				debugLog.OutWithTag (this, "アンインストールが開始出来なかった");
				// A failed start counts as one attempt and re-enters this method through
				// runProcFailed.
				runProcFailed ();
				return;
			} else {
				listUninstallModules [list_num].listsubStatesItem.Text = Properties.Resources.ListStatesUninstalling;
				listUninstallModules [list_num].listsubProgressItem.Text = uninstCommand + " " + uninstArgv;
			}
		}
		
		//------------------------------
		/// <summary>
		/// アンインストールプロセスのエラー終了時のハンドラ
		/// </summary>
		//------------------------------
		private void runProcFailed ()
		{
			// リトライ数カウント
			runProcessTryNum ++;
			// リトライ数オーバーなら終了
			if (runProcessTryNum >= pConst.DOWNLOAD_TRY_MAX) {
				// プロセス状態を更新
				UpdateProcessState (listUninstallModules [currentRunProcessListNum].ProcessDefName, ProcessStates.pstate_2_to_check_uninstall);
				
				// アンインストール実行カウントアップ
				currentRunProcessListNum ++;
				// After the limit, the item is left at pstate_2_to_check_uninstall and the next
				// one starts with a fresh attempt count.
				runProcessTryNum = 0;
				if ( listUninstallModules.Count > currentRunProcessListNum ) {
					// 次のプロセス
					startUninstallListItem (currentRunProcessListNum);
				} else {
					// 終了処理
					phaseSucceeded (true);
				}
			}
			// リトライ
			else {
				// A retry starts the same index again.
				startUninstallListItem (currentRunProcessListNum);
			}
		}

		//------------------------------
		/// <summary>
		/// アンインストールプロセスがアンインストール終了時のハンドラ
		/// </summary>
		/// <param name="sender">未使用</param>
		/// <param name="e">未使用</param>
		//------------------------------
		protected void runProcFinished (object sender, CRunProcess.ProcessEventArgs e)
		{
			// Each finish moves the module to pstate_3_to_install without reading e, so how the
			// uninstaller exited does not change the outcome.
			debugLog.OutWithTag (this, 10, "アンインストールが完了しました。:[" + listUninstallModules [currentRunProcessListNum].ProcessDefName + "] " + listUninstallModules [currentRunProcessListNum].DisplayName);
			// 画面更新用
			listUninstallModules [currentRunProcessListNum].listsubStatesItem.Text = Properties.Resources.ListStatesUninstalled;
			// プロセス状態を更新
			UpdateProcessState (listUninstallModules [currentRunProcessListNum].ProcessDefName, ProcessStates.pstate_3_to_install);

			// アンインストール実行カウントアップ
			currentRunProcessListNum ++;
			runProcessTryNum = 0;
			form_elements.progressBar_taskList.Maximum = listUninstallModules.Count;
			form_elements.progressBar_taskList.Value = currentRunProcessListNum;
			form_elements.panel_taskList.Refresh();

			// Last item: the phase closes through onFinallyWaitSuspendDlgClose, as the install
			// base does.
			if ( listUninstallModules.Count > currentRunProcessListNum ) {
				// 次のプロセス
				startUninstallListItem (currentRunProcessListNum);
			} else {
				// 終了処理
				onFinallyWaitSuspendDlgClose (null, null);
			}
		}

		#endregion
	}
}
