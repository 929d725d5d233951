/*
 * Sets up list rows for the phases that confirm install results. Each row copies the module's
 * install-detection data from its process definition into its own CheckInstallStates: the
 * detection path, the registry path, name and value with a flag for whether a registry name is
 * given, and the product code. Each row therefore carries its detection data next to its process
 * key. Three subclasses choose the before-OS, after-OS or selected-only process list and the
 * matching header step.
 */
using System.Xml.XPath;
using System.Management;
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
	///  Phase共通処理（Install結果確認）
	/// </summary>
	//------------------------------------
	//　※　インストールリスト追加情報は
	//　FormPhaseOnCheckInstallResultBeforeOSUpgrade等の派生クラスで設定する。
	abstract class FormPhaseOnCheckInstallResultCommon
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
			/// <summary>
			/// A fresh instance for each row, filled field by field in addCheckInstallItemList.
			/// </summary>
			public CheckInstallStates checkStates = new CheckInstallStates ();		// 状態チェック用
		}
		#endregion
		
		#region "メソッド"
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
			// Copies the detection fields first, then adds the ListViewItem to the visible list
			// and fills its two subitems. Finally, the row is appended to the list passed by ref.
			instListTmp.DisplayName = pDefInfoTmp.DisplayName;
			instListTmp.ProcessDefName = pDefInfoTmp.ProcessDefName;
			instListTmp.checkStates.installPath = pDefInfoTmp.InstallDetectPath;
			// hasRegStates takes the definition's HasInstallDetectRegName flag, alongside the
			// registry path, name and value copied below.
			instListTmp.checkStates.hasRegStates = pDefInfoTmp.HasInstallDetectRegName;
			instListTmp.checkStates.regPath = pDefInfoTmp.InstallDetectRegPath;
			instListTmp.checkStates.regName = pDefInfoTmp.InstallDetectRegName;
			instListTmp.checkStates.regValue = pDefInfoTmp.InstallDetectRegValue;
			instListTmp.checkStates.productCode = pDefInfoTmp.InstallDetectProductCode;
			form_elements.listView_taskList.Items.Add (instListTmp.listItem);
			instListTmp.listItem.Text = instListTmp.DisplayName;
			instListTmp.listItem.SubItems.Add (instListTmp.listsubStatesItem);
			instListTmp.listsubStatesItem.Text = Properties.Resources.ListStatesInstallResult;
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
	///  Phase（目的OSアップデート前にインストールするモジュール）
	/// </summary>
	//---------------------------------
	class FormPhaseOnCheckInstallResultBeforeOSUpgrade
		: FormPhaseOnCheckInstallResultCommon
	{
		protected override bool setHeaderHighlight (FormElements formElements)
		{
			changeHeaderHighlight (HeaderPhaseStates.FlowOnUpdateModulesBeforeOSUpgradePhase);
			return true;
		}
		
		protected override bool setListCurrentPhaseProcesses ()
		{
			// Same list as FormPhaseOnInstallBeforeOSUpgrade, so this phase lists every module of
			// the list that phase worked from.
			listOfListCurrentPhaseProcesses.Add (project.ListUpdateBeforeOS);
			return true;
		}
	}

	//---------------------------------
	/// <summary>
	///  Phase（目的OSアップデート後）
	/// </summary>
	//---------------------------------
	class FormPhaseOnCheckInstallResultAfterOSUpgrade
		: FormPhaseOnCheckInstallResultCommon
	{
		protected override bool setHeaderHighlight (FormElements formElements)
		{
			changeHeaderHighlight (HeaderPhaseStates.FlowOnUpdateModulesAfterOSUpgradePhase);
			return true;
		}
		
		protected override bool setListCurrentPhaseProcesses ()
		{
			// Same list that FormPhaseOnInstallAfterOSUpgrade and the after-OS uninstall check
			// use.
			listOfListCurrentPhaseProcesses.Add (project.ListUpdateAfterOS);
			return true;
		}
	}
	
	//---------------------------------
	/// <summary>
	///  Phase（選択したモジュールのみインストール後）
	/// </summary>
	//---------------------------------
	class FormPhaseOnCheckInstallResultSelected
		: FormPhaseOnCheckInstallResultCommon
	{
		protected override bool setHeaderHighlight (FormElements formElements)
		{
			changeHeaderHighlight (HeaderPhaseStates.FlowOnUpdateSelectedModulesPhase);
			return true;
		}
		
		protected override bool setListCurrentPhaseProcesses ()
		{
			// Same list as the selected-only uninstall check, so both phases show the same
			// modules.
			listOfListCurrentPhaseProcesses.Add (project.ListUpdateOnlySelected);
			return true;
		}
	}
}
