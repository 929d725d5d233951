/*
 * Holds the single concrete uninstall phase, which runs the shared uninstall flow over the
 * project's primary process list. It highlights the same header step as the primary install phase,
 * so both show under one step.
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
	///  OSアップデート成功後不具合時のみ実行可能。旧アプリのアンインストール。
	/// </summary>
	//---------------------------------
	class FormPhaseOnUninstallPrimary
		: FormPhaseOnUninstallCommon
	{
		protected override bool setHeaderHighlight (FormElements formElements)
		{
			changeHeaderHighlight (HeaderPhaseStates.FlowOnUpdatePrimaryModulesPhase);
			return true;
		}
		
		protected override bool setListCurrentPhaseProcesses ()
		{
			// ListUpdatePrimary is also the list FormPhaseOnInstallPrimary installs from.
			listOfListCurrentPhaseProcesses.Add (project.ListUpdatePrimary);
			return true;
		}
	}
}
