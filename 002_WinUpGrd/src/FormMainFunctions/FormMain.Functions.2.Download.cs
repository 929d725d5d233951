/*
 * Declares the abstract bases for the phases that fetch the project table, project definition and
 * process definition files. They hold only protected path fields, empty by default, which the
 * concrete phase constructors fill with temporary paths. The table base shows a browser panel; the
 * two definition bases show a task list.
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
using IniFile;

namespace WinUpGrd.FormMainFunctions
{
	//------------------------------------
	/// <summary>
	///  Phase共通処理（Projectファイル取得）
	/// </summary>
	//------------------------------------
	abstract class FormPhaseOnDownloadProjectTableCommon
		: FormPhaseCommonWebBrowser
		, IProjectTablePath
		, ILoadProjectTableFile
	{
		#region "プロパティ"
		/// <summary>
		/// Location of the project table file; it stays empty until a concrete constructor sets it.
		/// </summary>
		protected string ProjectTablePath = "";			// 実行アプリケーション用ローカルパス		
		#endregion
	}

	//------------------------------------
	/// <summary>
	///  Phase共通処理（ProjectDefファイル取得）
	/// </summary>
	//------------------------------------
	abstract class FormPhaseOnDownloadProjectDefCommon
		: FormPhaseCommonListView
		, IProjectDefPath
	{
		#region "プロパティ"
		/// <summary>
		/// The definition phases carry the table path as well as their own definition path.
		/// </summary>
		protected string ProjectTablePath = "";			// Project Table用ローカルパス
		protected string ProjectDefPath = "";			// 実行アプリケーション用ローカルパス
		#endregion
	}

	//------------------------------------
	/// <summary>
	///  Phase共通処理（ProcessDefファイル取得）
	/// </summary>
	//------------------------------------
	abstract class FormPhaseOnDownloadProcessDefCommon
		: FormPhaseCommonListView
		, IProcessDefPath
	{
		#region "プロパティ"
		/// <summary>
		/// Holds the project definition path next to the process definition path, both set by the
		/// concrete constructor.
		/// </summary>
		protected string ProjectDefPath = "";			// Project Def用ローカルパス
		protected string ProcessDefPath = "";			// 実行アプリケーション用ローカルパス
		#endregion
	}
}
