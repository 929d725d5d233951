using System.Windows.Forms;
using WinUpGrd.FormMainFunctions;
using WinUpGrd.General;

namespace WinUpGrd
{
    /// <summary>
    /// How a phase ended.
    /// </summary>
    public enum PhaseResult
    {
        Success,
        Fail,
        Abort,
        Suspend,
    }

    /// <summary>
    /// What the phases share with the main form: its controls, the loaded definitions and the
    /// group of processes the current phase works on.
    /// </summary>
    public class AppContext
    {
        public AppContext()
        {
            CurrentProject = new ProjectDefData();
            ProjectTable = new ProjectTableData();
            ProcessDefTable = new ProcessDefTableData();
            CurrentProcessGrope = new ProjectDefData.ProcessInfo[0];
        }

        public FormElements FormElements { get; set; }

        /// <summary>
        /// Owner of the dialogs the phases show.
        /// </summary>
        public Form FormMainInstance { get; set; }

        public ProjectDefData CurrentProject { get; set; }
        public ProjectTableData ProjectTable { get; set; }
        public ProcessDefTableData ProcessDefTable { get; set; }
        public ProjectDefData.ProcessInfo[] CurrentProcessGrope { get; set; }
    }
}
