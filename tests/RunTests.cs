/*
 * Drives whole starts of the main window through Wizard and checks what each start leaves behind.
 * The Task helper reads the current-task label, RunValueSet reports whether the program's Run
 * registry value exists, and backups lists the folders under the log folder. The tests cover:
 * repeated starts from the completed-process check to the end; a suspend by Back that the next
 * start resumes; a cancel during installs that stops before the next install; and a cancel on the
 * agreement page, which moves the definition folder into one backup.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using WinUpGrd.General;
using WinUpGrd.Properties;
using Xunit;
using Status = WinUpGrd.General.ProjectDefData.ProcessStatus;

namespace WinUpGrd.Tests
{
    public class RunTests
    {
        internal static string Task(Form form)
        {
            // Find searches nested controls; [0] throws IndexOutOfRangeException if the label is
            // not found.
            return form.Controls.Find("label_current_task_taskList", true)[0].Text;
        }

        internal static bool RunValueSet()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(AppInitialRegistry.REG_KEY_RUN))
            {
                // True only when both the Run key and the named value exist.
                return key != null && key.GetValue(AppInitialRegistry.REG_KEY_RUN_VALUE_NAME) != null;
            }
        }

        static string[] backups()
        {
            // Returns an empty array when the log folder is missing, so the Single and count
            // checks fail on the count instead of throwing DirectoryNotFoundException.
            return Directory.Exists(AppInitialPath.LOG_FOLDER_PATH) ? Directory.GetDirectories(AppInitialPath.LOG_FOLDER_PATH) : new string[0];
        }

        [Fact]
        public void RunsStartAfterStartFromTheCheckOfCompletedProcessesToTheEnd()
        {
            // These names become uninstall keys, so the program sees SidTool, DriverA, DriverB and
            // OptionX as installed.
            Wizard wizard = new Wizard("TESTPC-A1", "SidTool", "DriverA", "DriverB", "OptionX");
            wizard.SaveProjectAt(ProjectDefData.ProjectStatus.Prjst04CheckCompletedProcess);
            wizard.AnswerDialog = dialog => UpdateTests.Click(dialog, Resources.ButtonNext);
            // Each start ends once the task label reaches the final task, or when the window
            // closes.
            wizard.StopWhen = form => Task(form) == Resources.TaskFinally;
            int starts = 0;
            using (Wizard.Serve())
            {
                // Starts continue while a project file remains. The cap of 12 turns a run that
                // never finishes into a failed count instead of a hang.
                while (File.Exists(AppInitialPath.WUP_LOCAL_PATH) && starts < 12)
                {
                    wizard.Start();
                    starts++;
                    // After every start, the Run value must be set exactly when a project file
                    // still exists, so the program is registered to start again only while work
                    // remains.
                    Assert.Equal(File.Exists(AppInitialPath.WUP_LOCAL_PATH), RunValueSet());
                }
            }

            // Seven starts are needed from Prjst04CheckCompletedProcess to the project file
            // disappearing.
            Assert.Equal(7, starts);
            Assert.False(Directory.Exists(AppInitialPath.DEF_LOCAL_FOLDER_PATH));
            // Single throws unless exactly one backup folder exists; that folder holds the final
            // project file.
            string backup = backups().Single();
            ProjectDefData project = new ProjectDefData();
            Assert.True(new ProjectDefXmlSerializer().XmlDeserialize(Path.Combine(backup, AppInitialPath.WUP_FILE_NAME), ref project));
            Assert.Equal(ProjectDefData.ProjectStatus.Prjst13Completed, project.ProjectProgress);
            Assert.Equal(Status.pstate_5_checked, Wizard.State(project, "OptionX"));
            // OptionY ends as not selected because the constructor gave it no uninstall key.
            Assert.Equal(Status.pstate_9_not_install_selected, Wizard.State(project, "OptionY"));
            Assert.Equal(Status.pstate_8_not_mutching, Wizard.State(project, "DriverB"));
            // The uninstall keys for SidTool, DriverA and OptionX are gone, while DriverB's key,
            // marked not matching, stays.
            Assert.False(UpdateTests.KeyExists("SidTool") || UpdateTests.KeyExists("DriverA") || UpdateTests.KeyExists("OptionX"));
            Assert.True(UpdateTests.KeyExists("DriverB"));
            Assert.Equal(new[] { "commonlib.txt", "drivera.txt", "optionx.txt", "sidtool.txt" }, Directory.GetFiles(wizard.DrivePath("util10/apps")).Select(Path.GetFileName).OrderBy(name => name));
        }

        [Fact]
        public void SuspendedRunKeepsItsStepAndTheNextStartGoesOn()
        {
            Wizard wizard = new Wizard();
            // Each "name=state" pair replaces that process's default pstate_0_to_download in the
            // saved project.
            wizard.SaveProjectAt(ProjectDefData.ProjectStatus.Prjst09UpdateMandatory, "SidTool=pstate_5_checked", "OldTool=pstate_5_checked", "DriverA=pstate_5_checked", "CommonLib=pstate_5_checked", "DriverB=pstate_8_not_mutching", "GuideDoc=pstate_4_to_check_install", "OptionX=pstate_1_to_uninstall", "OptionY=pstate_1_to_uninstall");
            // Back on every dialog makes this start suspend.
            wizard.AnswerDialog = dialog => UpdateTests.Click(dialog, Resources.ButtonBack);
            wizard.Start();

            ProjectDefData suspended = wizard.SavedProject();
            Assert.Equal(ProjectDefData.ProjectStatus.Prjst09UpdateMandatory, suspended.ProjectProgress);
            Assert.Equal(Status.pstate_4_to_check_install, Wizard.State(suspended, "GuideDoc"));
            // Exactly one message box opened, and it showed the suspend text.
            Assert.Equal(new[] { Resources.SuspendProject }, wizard.Messages);

            wizard.AnswerDialog = dialog => UpdateTests.Click(dialog, Resources.ButtonNext);
            wizard.StopWhen = form => Task(form) == Resources.TaskFinally;
            wizard.Start();

            Assert.False(File.Exists(AppInitialPath.WUP_LOCAL_PATH));
            // The resumed start ran to the end, so the project file is gone and exactly one backup
            // folder exists.
            Assert.Single(backups());
        }

        [Fact]
        public void CancelDuringInstallsStopsBeforeTheNextOneAndTheNextStartContinues()
        {
            Wizard wizard = new Wizard();
            wizard.SaveProjectAt(ProjectDefData.ProjectStatus.Prjst09UpdateMandatory, "DriverA=pstate_3_to_install", "CommonLib=pstate_3_to_install", "DriverB=pstate_8_not_mutching", "GuideDoc=pstate_5_checked");
            // Each setup.exe sleeps one second, which keeps the installing task on screen long
            // enough to cancel during it.
            Machine.WriteScript(wizard.DrivePath("util10/pac/drivera/setup.exe"), "sleep 1");
            Machine.WriteScript(wizard.DrivePath("util10/pac/commonlib/setup.exe"), "sleep 1");
            bool cancelled = false;
            wizard.StopWhen = form =>
            {
                // The flag limits the cancel to a single click; setting it before the second start
                // keeps that start from cancelling.
                if (!cancelled && Task(form) == Resources.TaskInstalling)
                {
                    cancelled = true;
                    // Clicked after this tick, so that the timer can answer the question it asks.
                    form.BeginInvoke(new System.Action(((Button)form.Controls.Find("button_cancel", true)[0]).PerformClick));
                }
                // Returning false means Start ends only when the window closes or the timeout
                // passes.
                return false;
            };
            wizard.Start();

            Assert.Equal(new[] { Resources.SuspendProject }, wizard.Messages);
            ProjectDefData suspended = wizard.SavedProject();
            Assert.Equal(ProjectDefData.ProjectStatus.Prjst09UpdateMandatory, suspended.ProjectProgress);
            // DriverA's install had run, so it moved to the install check, while CommonLib is
            // still waiting to install.
            Assert.Equal(Status.pstate_4_to_check_install, Wizard.State(suspended, "DriverA"));
            Assert.Equal(Status.pstate_3_to_install, Wizard.State(suspended, "CommonLib"));
            // After a cancel, no Run value is left to start the program again.
            Assert.False(RunValueSet());

            cancelled = true;
            wizard.Start();

            // The second start installed CommonLib, and the Run value is set for the next start.
            Assert.Equal(Status.pstate_4_to_check_install, Wizard.State(wizard.SavedProject(), "CommonLib"));
            Assert.True(RunValueSet());
        }

        [Fact]
        public void CancelOnAnAgreementPageDropsTheWork()
        {
            Wizard wizard = new Wizard();
            wizard.SaveProjectAt(ProjectDefData.ProjectStatus.Prjst02ConfirmationAgreement);
            // A file in a subfolder shows that the backup copies the whole folder tree.
            Directory.CreateDirectory(Path.Combine(AppInitialPath.DEF_LOCAL_FOLDER_PATH, "sub"));
            File.WriteAllText(Path.Combine(AppInitialPath.DEF_LOCAL_FOLDER_PATH, "sub", "kept.txt"), "kept");
            wizard.StopWhen = form =>
            {
                // No flag is used here: Cancel is clicked on every tick while the agreement task
                // is shown.
                if (Task(form) == Resources.TaskAskAgreement)
                {
                    ((Button)form.Controls.Find("button_cancel", true)[0]).PerformClick();
                }
                return false;
            };
            wizard.Start();

            Assert.False(Directory.Exists(AppInitialPath.DEF_LOCAL_FOLDER_PATH));
            Assert.True(File.Exists(Path.Combine(backups().Single(), AppInitialPath.WUP_FILE_NAME)));
            Assert.True(File.Exists(Path.Combine(backups().Single(), "sub", "kept.txt")));
            Assert.False(RunValueSet());
        }
    }
}
