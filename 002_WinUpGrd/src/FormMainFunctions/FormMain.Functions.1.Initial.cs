/*
 * Holds the concrete phases that open the sequence and the one that ends it. They record the
 * project's last run date, point the project table, project definition and process definition
 * downloads at temporary paths, check whether the current OS lies inside the upgrade window, and
 * mark the project finished. Each phase's Initialize sets up the form panels, loads the project
 * definition where needed and sets its header step. Run then either finishes the phase at once or,
 * for the OS check, leaves it open on a browser page behind a wait dialog.
 */
using System;
using System.Xml.XPath;
using System.Management;
using System.Diagnostics;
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

namespace WinUpGrd.FormMainFunctions
{
	//---------------------------------
	/// <summary>
	/// Project最終実行日時保存
	/// </summary>
	//---------------------------------
	class FormPhaseOnProjectIdentification
		: FormPhaseSingletonCommon
	{
		public override bool Initialize (FormElements formElements)
		{
			// フォーム部品の読み込み
			form_elements = formElements;
			form_elements.panel_taskList.Visible = true;
			form_elements.panel_webBrowser.Visible = false;
			form_elements.label_current_task_taskList.Text = Properties.Resources.TaskProjectIdentification;		// クラス上書きに備え
			form_elements.listView_taskList.Items.Clear ();
			cancelBreakPhaseSoon = true;
			
			// ProjectDefの読み込み
			if (loadProjectDefFile (pConst.PROJECT_DEF_LOCAL_PATH) == false) {
				return false;
			}

			// The last-run date is stored during Initialize. The inherited Run only logs, so this
			// phase has nothing left to do in Run.
			updateLastProjectDate (project, true);	// 最終実行日時保存を行う

			// Header部分のハイライトを処理名に変更
			if (setHeaderHighlight (formElements) == false) {
				return false;
			}
			return true;
		}
		
		protected override bool setHeaderHighlight (FormElements formElements)
		{
			changeHeaderHighlight (HeaderPhaseStates.FlowOnProjectIdentificationPhase);
			return true;
		}
	}

	//---------------------------------
	/// <summary>
	/// Project Table取得Phase
	/// </summary>
	//---------------------------------
	class FormPhaseOnDownloadNewProjectTable
		: FormPhaseOnDownloadProjectTableCommon
	{
		/// <summary>
		/// Points the table download at the temporary project-table path.
		/// </summary>
		public FormPhaseOnDownloadNewProjectTable ()
		{
			// 処理定義ファイルのパス
			this.ProjectTablePath = pConst.PROJECT_TABLE_TEMP_PATH;
		}
	}

	//---------------------------------
	/// <summary>
	/// Project Def取得Phase
	/// </summary>
	//---------------------------------
	class FormPhaseOnDownloadNewProjectDef
		: FormPhaseOnDownloadProjectDefCommon
	{
		/// <summary>
		/// The definition phase needs two paths: the table's temporary path and the definition
		/// file's temporary path.
		/// </summary>
		public FormPhaseOnDownloadNewProjectDef ()
		{
			// 処理定義ファイルのパス
			this.ProjectTablePath = pConst.PROJECT_TABLE_TEMP_PATH;
			this.ProjectDefPath = pConst.PROJECT_DEF_TEMP_PATH;
		}
	}

	//---------------------------------
	/// <summary>
	/// Process Def取得Phase
	/// </summary>
	//---------------------------------
	class FormPhaseOnDownloadNewProcessDef
		: FormPhaseOnDownloadProcessDefCommon
	{
		/// <summary>
		/// Holds the temporary project definition path alongside the temporary process definition
		/// path.
		/// </summary>
		public FormPhaseOnDownloadNewProcessDef ()
		{
			// 処理定義ファイルのパス
			this.ProjectDefPath = pConst.PROJECT_DEF_TEMP_PATH;
			this.ProcessDefPath = pConst.PROCESS_DEF_TEMP_PATH;
		}
	}

	//---------------------------------
	/// <summary>
	/// OS Upgrade（とりあえずは現在のOSでのアプリケーションのアップデートのみ）
	/// </summary>
	//---------------------------------
	class FormPhaseOnOSUpgradeSimple
		: FormPhaseCommonWebBrowser
	{
		/// <summary>
		/// Shows the browser panel in place of the task list. A failure to load the initial page
		/// returns false after a message box.
		/// </summary>
		public override bool Initialize (FormElements formElements)
		{
			// フォーム部品の読み込み
			form_elements = formElements;
			form_elements.panel_taskList.Visible = false;
			form_elements.panel_webBrowser.Visible = true;
			form_elements.label_current_task_taskList.Text = Properties.Resources.TaskOSUpgrade;  // クラス上書きに備え
			cancelBreakPhaseSoon = true;

			// ProjectDefの読み込み
			if (loadProjectDefFile (pConst.PROJECT_DEF_LOCAL_PATH) == false) {
				return false;
			}
			
			// Header部分のハイライトを処理名に変更
			if (setHeaderHighlight (formElements) == false) {
				return false;
			}
			// Main部分のHello Pageを表示
			if (setHtmlResourceOnMainPanel (formElements) == false) {
				return false;
			}
			
			return true;
		}
		
		protected override bool setHeaderHighlight (FormElements formElements)	
		{
			changeHeaderHighlight (HeaderPhaseStates.FlowOnOSUpgradePhase);
			return true;
		}

		protected override bool setHtmlResourceOnMainPanel (FormElements formElements)
		{
			// Main部分のHello Pageを表示（Browser Control直接比較&操作）;
			try {
				// A string that Uri cannot parse throws, and the catch turns that into a message
				// box and a false return.
				this.htmlResourceOnMainPanel = pConst.HTML_INITIAL_DISPLAY;	// Initial Display;
				form_elements.webBrowser_mainPanel.Url = new Uri (htmlResourceOnMainPanel);
			} catch {
				debugLog.OutWithTag (this, "this.pConst.HTML_INITIAL_DISPLAYが表示できません。");
				System.Windows.Forms.MessageBox.Show (Properties.Resources.ErrorResourceFileNotFound, Properties.Resources.AppName, MessageBoxButtons.OK);
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Three outcomes: if the OS upgrade was already checked, the phase succeeds with false. If
		/// the current OS lies inside the upgrade window, it is marked checked and succeeds with
		/// true. Otherwise askOSUpgrade leaves the phase open.
		/// </summary>
		public override void Run ()
		{
			debugLog.OutWithTag (this, 10, "Run {0} Phase.", ToString());
			
			// まだの事は無いはず
			if (project.HasCheckedOsUpgrade == true) {
				phaseSucceeded (false);
				return;
			}
			
			// 目的OSかチェック
			if (checkOSUpgrade () == true) {
				// 目的OSと合致
				project.HasCheckedOsUpgrade = true;
				phaseSucceeded (true);
				return;
			}
			
			// OSアップデートか問う
			askOSUpgrade ();
		}
		
		//------------------------------
		/// <summary>
		///  Windowsバージョンが指定バージョン間にあるならばOSアップデートを行うとして進む
		/// </summary>
		/// <returns>指定バージョン間にあるならtrue</returns>
		//------------------------------
		private bool checkOSUpgrade ()
		{
			// Compares the running OS with the project's two bounds as enum integers.
			CWinVersion winVersion = new CWinVersion ();
			CWinVersion.WINDOWS_VERSION osType = winVersion.OSType;
			debugLog.OutWithTag (this, "OSversion={0}:{1}", (int)osType, osType);
			// The lower bound is exclusive and the upper bound inclusive. For example, with before
			// 6 and after 8, values 7 and 8 return true, while 6 and 9 return false.
			if ((int)project.TargetOsBeforeUpdate < (int)osType && (int)osType <= (int)project.TargetOsAfterUpdate) {
				return true;	// OSアップデートを行うべきWindowsバージョン
			} else {
				return false;	// ターゲットOS以外
			}
		}

		//------------------------------
		/// <summary>
		/// 再起動して続きを行うか
		/// </summary>
		//------------------------------
		private void askOSUpgrade ()
		{
			// ネットワークチェック
			if (checkNetworkAvailable () == false) {
				// No network, so the phase fails before any page is shown.
				phaseFailed (true);
				return;
			}
			
			// Main部分を表示（Browser Control直接比較&操作）;
			try {
				this.htmlResourceOnMainPanel = pConst.HTML_OS_UPGRADE_STORE;
				// Switches the browser to the OS upgrade page. If that string cannot be parsed,
				// the phase fails after a message box.
				form_elements.webBrowser_mainPanel.Url = new Uri (htmlResourceOnMainPanel);
			} catch {
				debugLog.OutWithTag (this, htmlResourceOnMainPanel + "が表示できません。");
				System.Windows.Forms.MessageBox.Show (Properties.Resources.ErrorResourceFileNotFound, Properties.Resources.AppName, MessageBoxButtons.OK);
				phaseFailed (true);
				return;
			}
			// ウェイトダイアログ
			form_elements.panel_webBrowser.Enabled = false;
			// Run ends here without success or failure. The browser panel stays disabled behind
			// the wait dialog, and the form-element attempt counter restarts at 0.
			showWaitDialog ();
			// フォーム部取得試行回数をクリアー
			nTryToGetFormElements = 0;
		}
	}

	//---------------------------------
	/// <summary>
	/// Project完了記録
	/// </summary>
	//---------------------------------
	class FormPhaseOnFinallyHasFinished
		: FormPhaseCommon
	{
		/// <summary>
		/// Final phase: shows the finished label and the end-of-flow header step; Run and Dispose
		/// do nothing.
		/// </summary>
		public override bool Initialize (FormElements formElements)
		{
			// フォーム部品の読み込み
			form_elements = formElements;
			form_elements.panel_taskList.Visible = true;
			form_elements.panel_webBrowser.Visible = false;
			form_elements.label_current_task_taskList.Text = Properties.Resources.ProjectHasFinished;
			form_elements.listView_taskList.Items.Clear ();
			cancelBreakPhaseSoon = true;
			
			// Header部分のハイライトを処理名に変更
			if (setHeaderHighlight (formElements) == false) {
				return false;
			}
			return true;
		}

		protected override bool setHeaderHighlight (FormElements formElements)
		{
			changeHeaderHighlight (HeaderPhaseStates.FlowOnEndPhase);
			return true;
		}

		public override void Run ()
		{}	// process sequencer will be quit.

		public override void Dispose ()
		{}
	}
}
