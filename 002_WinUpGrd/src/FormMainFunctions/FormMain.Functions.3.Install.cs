/*
 * Holds the three concrete install phases: before, during and after the target OS upgrade. Each
 * differs from the shared install base only in the header step it highlights and the one project
 * process list it appends. As a result, Run queues modules from that list alone.
 */
using System.Xml.XPath;
using System.Management;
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
	///  Phase（目的OSアップデート前）
	/// </summary>
	//---------------------------------
	class FormPhaseOnInstallBeforeOSUpgrade
		: FormPhaseOnInstallCommon
	{
		protected override bool setHeaderHighlight (FormElements formElements)
		{
			changeHeaderHighlight (HeaderPhaseStates.FlowOnUpdateModulesBeforeOSUpgradePhase);
			return true;
		}
		
		protected override bool setListCurrentPhaseProcesses ()
		{
			// Appends rather than replaces; the base Run walks every list appended here.
			listOfListCurrentPhaseProcesses.Add (project.ListUpdateBeforeOS);
			return true;
		}
	}

	//---------------------------------
	/// <summary>
	///  Phase（目的OSアップデート）
	/// </summary>
	//---------------------------------
	class FormPhaseOnInstallPrimary
		: FormPhaseOnInstallCommon
	{
		protected override bool setHeaderHighlight (FormElements formElements)
		{
			changeHeaderHighlight (HeaderPhaseStates.FlowOnUpdatePrimaryModulesPhase);
			return true;
		}
		
		protected override bool setListCurrentPhaseProcesses ()
		{
			// This is the same list that FormPhaseOnUninstallPrimary and the primary uninstall
			// check walk, so all three phases cover the same modules.
			listOfListCurrentPhaseProcesses.Add (project.ListUpdatePrimary);
			return true;
		}
	}

	//---------------------------------
	/// <summary>
	///  Phase（目的OSアップデート後）
	/// </summary>
	//---------------------------------
	class FormPhaseOnInstallAfterOSUpgrade
		: FormPhaseOnInstallCommon
	{
		protected override bool setHeaderHighlight (FormElements formElements)
		{
			changeHeaderHighlight (HeaderPhaseStates.FlowOnUpdateModulesAfterOSUpgradePhase);
			return true;
		}
		
		protected override bool setListCurrentPhaseProcesses ()
		{
			// Modules planned for after the upgrade; FormPhaseOnCheckInstallResultAfterOSUpgrade
			// lists the same set.
			listOfListCurrentPhaseProcesses.Add (project.ListUpdateAfterOS);
			return true;
		}
	}
}
