/*
 * Confirms uninstall results by listing every module of the phase's process lists and then
 * requiring each row of the task list to be checked. Initialize loads the project definition and
 * lets the subclass choose the lists and header step. Run builds the rows, fills the progress bar
 * and walks the rows in order. The first unchecked row is saved as pstate_2_to_check_uninstall,
 * the project file is written and the phase fails; if every row is checked, the phase succeeds.
 * Four subclasses pick the before-OS, primary, after-OS or selected-only list.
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

namespace WinUpGrd.FormMainFunctions
{
	//------------------------------------
	/// <summary>
	///  Phase共通処理（Uninstall結果確認）
	/// </summary>
	//------------------------------------
	abstract class FormPhaseOnCheckUninstallResultCommon
		: FormPhaseCommonListView
	{
		#region "プロパティ"
		//------------------------------
		/// <summary>
		///  処理リストのクラスの基本
		/// </summary>
		//------------------------------
		protected class CheckInstallItem 
			: ProcessListViewItem
		{
		}
		#endregion
		
		#region "変数"
		/// <summary>
		/// Rows of this phase in the order they were added. Run pairs entry n with ListView item n,
		/// which holds because Initialize clears the view and each row is added to both in step.
		/// </summary>
		protected List<CheckInstallItem> listCheckInstallModules = new List<CheckInstallItem> ();	// チェックリスト
		protected int nCheckModuleNum;		// 現在のチェック処理番号
		#endregion

		#region "メソッド"
		public override bool Initialize (FormElements formElements)
		{
			// フォーム部品の読み込み
			form_elements = formElements;
			form_elements.panel_taskList.Visible = true;
			form_elements.panel_webBrowser.Visible = false;
			form_elements.label_current_task_taskList.Text = Properties.Resources.TaskCheckUninstall;
			form_elements.listView_taskList.Items.Clear ();
			cancelBreakPhaseSoon = true;

			// ProjectDefの読み込み
			if (loadProjectDefFile (pConst.PROJECT_DEF_LOCAL_PATH) == false) {
				return false;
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
		/// Unlike the install phases, no state filter is applied: every process in the lists gets a
		/// row, whatever its saved state. With empty lists the check loop never runs and the phase
		/// succeeds.
		/// </summary>
		[STAThread]
		public override void Run ()
		{
			debugLog.OutWithTag (this, 10, "Run {0} Phase.", ToString());

			// ProcessInfoのリストから各工程の処理状態を読み込みチェックリストに追加
			// ProcessDefから各工程の情報を読み込み
			for (int num = 0; num < listOfListCurrentPhaseProcesses.Count; num ++) {
				ArrayList listTmp = (ArrayList)listOfListCurrentPhaseProcesses [num];
				for (int i=0; i<listTmp.Count; i++) {
					ProcessInfo pInfoTmp = (ProcessInfo)listTmp[i];
					// ProcessDefから各工程の情報を読み込み
					ProcessDefInfo pDefInfoTmp = GetProcessInfoFromDefName (pInfoTmp.ProcessDefName);
					// A missing definition fails the phase before any row is checked.
					if (pDefInfoTmp == null) {
						phaseFailed (true);
						return;
					}
					// チェック対象に追加
					addCheckInstallItemList (pDefInfoTmp, ref listCheckInstallModules);
				}
			}

			// チェック用速度調整
			form_elements.listView_taskList.Refresh ();
			// The bar is set straight to full, and DoEvents lets the form repaint the new rows
			// before the check loop reads them.
			form_elements.progressBar_taskList.Maximum = 10000;
			form_elements.progressBar_taskList.Value = 10000;
			Application.DoEvents ();

			// リストのチェックボックスを調べ、未クリックの物がないか厳密に調べる。
			for (int num = 0; num < listCheckInstallModules.Count; num ++) {
				// Checked is read from the ListView item, not from the row object. The loop stops
				// at the first unchecked row, so later rows are not examined.
				if (form_elements.listView_taskList.Items [num].Checked == false) {
					// 状態が未確認として保存し、以後、再試行不能の状態へ
					UpdateProcessState (
						listCheckInstallModules [num].ProcessDefName,
						ProcessStates.pstate_2_to_check_uninstall
					);
					// プロジェクト進捗情報保存
					project.UpdateProjectFile (project, ProjectFilePath);
					// The project file is written explicitly just before this, so the
					// pstate_2_to_check_uninstall state is stored; phaseFailed is then passed
					// false.
					phaseFailed (false);
					return;
				}
			}
			
			// 通過した
			phaseSucceeded (true);
		}

		//------------------------------
		/// <summary>
		/// Project File中のアプリリストに登録
		/// </summary>
		/// <param name="pDefInfoTmp">アプリケーションのインストール情報</param>
		/// <param name="listCheckInstallModules">チェックリスト（追加先）</param>
		//------------------------------
		protected void addCheckInstallItemList (ProcessDefInfo pDefInfoTmp, ref List<CheckInstallItem> listCheckInstallModules)
		{
			// チェックリストに追加
			CheckInstallItem instListTmp = new CheckInstallItem ();
			// These rows carry only the name and the key; their status column shows the
			// uninstall-result text.
			instListTmp.DisplayName = pDefInfoTmp.DisplayName;
			instListTmp.ProcessDefName = pDefInfoTmp.ProcessDefName;
			form_elements.listView_taskList.Items.Add (instListTmp.listItem);
			instListTmp.listItem.Text = instListTmp.DisplayName;
			instListTmp.listItem.SubItems.Add (instListTmp.listsubStatesItem);
			instListTmp.listsubStatesItem.Text = Properties.Resources.ListStatesUninstallResult;
			instListTmp.listItem.SubItems.Add (instListTmp.listsubProgressItem);
			instListTmp.listsubProgressItem.Text = "";

			debugLog.OutWithTag (this, 10, "[" + instListTmp.ProcessDefName + "]" + instListTmp.DisplayName + "を問い合わせリストに追加。");
			listCheckInstallModules.Add (instListTmp);
			form_elements.listView_taskList.Refresh ();
		}
		#endregion
	}

	//---------------------------------
	/// <summary>
	///  OS upgrade後のみの対象モジュール
	/// </summary>
	//---------------------------------
	class FormPhaseOnCheckUninstallResultAfterOSUpgrade
		: FormPhaseOnCheckUninstallResultCommon
	{
		protected override bool setHeaderHighlight (FormElements formElements)
		{
			changeHeaderHighlight (HeaderPhaseStates.FlowOnUpdateModulesAfterOSUpgradePhase);
			return true;
		}
		
		protected override bool setListCurrentPhaseProcesses ()
		{
			// Each subclass appends exactly one project list, and setHeaderHighlight picks the
			// matching header step.
			listOfListCurrentPhaseProcesses.Add (project.ListUpdateAfterOS);
			return true;
		}
	}

	//---------------------------------
	/// <summary>
	///  OSアップデート前に対象となるモジュールのアンインストール確認。
	/// </summary>
	//---------------------------------
	class FormPhaseOnCheckUninstallResultBeforeOSUpgrade
		: FormPhaseOnCheckUninstallResultCommon
	{
		protected override bool setHeaderHighlight (FormElements formElements)
		{
			changeHeaderHighlight (HeaderPhaseStates.FlowOnUpdateModulesBeforeOSUpgradePhase);
			return true;
		}
		
		protected override bool setListCurrentPhaseProcesses ()
		{
			listOfListCurrentPhaseProcesses.Add (project.ListUpdateBeforeOS);
			return true;
		}
	}
	
	//---------------------------------
	/// <summary>
	///  選択モジュールのみのアンインストールチェック
	/// </summary>
	//---------------------------------
	class FormPhaseOnCheckUninstallResultSelected
		: FormPhaseOnCheckUninstallResultCommon
	{
		protected override bool setHeaderHighlight (FormElements formElements)
		{
			changeHeaderHighlight (HeaderPhaseStates.FlowOnUpdateSelectedModulesPhase);
			return true;
		}
		
		protected override bool setListCurrentPhaseProcesses ()
		{
			// ListUpdateOnlySelected is shared with FormPhaseOnCheckInstallResultSelected, so both
			// checks cover the same modules.
			listOfListCurrentPhaseProcesses.Add (project.ListUpdateOnlySelected);
			return true;
		}
	}

	//---------------------------------
	/// <summary>
	///  Phase（目的OSアップデート前の旧アプリアンインストール後の確認）
	/// </summary>
	//---------------------------------
	class FormPhaseOnCheckUninstallResultPrimary
		: FormPhaseOnCheckUninstallResultCommon
	{
		protected override bool setHeaderHighlight (FormElements formElements)
		{
			changeHeaderHighlight (HeaderPhaseStates.FlowOnUpdatePrimaryModulesPhase);
			return true;
		}

		protected override bool setListCurrentPhaseProcesses ()
		{
			listOfListCurrentPhaseProcesses.Add (project.ListUpdatePrimary);
			return true;
		}
	}
}
