/*
 * Tests updating a group of processes, one phase at a time through Wizard.RunPhase or across whole
 * starts served with definitions. Click and KeyExists are shared with RunTests. The tests check
 * how states move between to-uninstall, to-install and their checks, what the install-check dialog
 * opens, option selection by uninstall key, and how installers and uninstallers that cannot start
 * are retried.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using WinUpGrd.FormMainFunctions;
using WinUpGrd.General;
using WinUpGrd.Properties;
using Xunit;
using Status = WinUpGrd.General.ProjectDefData.ProcessStatus;

namespace WinUpGrd.Tests
{
    public class UpdateTests
    {
        internal static bool Click(Form dialog, string buttonText)
        {
            // First throws InvalidOperationException when no button has that text. Returning true
            // lets answers chain with &&, so each click happens only after the one before it.
            dialog.Controls.OfType<Button>().First(button => button.Text == buttonText).PerformClick();
            return true;
        }

        internal static bool KeyExists(string application)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Wizard.UninstallKey + @"\" + application))
            {
                return key != null;
            }
        }

        [Fact]
        public void GroupIsUninstalledInstalledAndCheckedStartAfterStart()
        {
            // DriverA and OldTool get uninstall keys; every process not listed in the next call
            // stays at pstate_0_to_download.
            Wizard wizard = new Wizard("TESTPC-A1", "DriverA", "OldTool");
            wizard.SaveProjectAt(ProjectDefData.ProjectStatus.Prjst08Download, "SidTool=pstate_5_checked", "DriverB=pstate_8_not_mutching", "GuideDoc=pstate_5_checked");
            using (Wizard.Serve())
            {
                // Three starts; after each one the Run value must be set because work remains.
                for (int start = 0; start < 3; start++)
                {
                    wizard.Start();
                    Assert.True(RunTests.RunValueSet());
                }
            }

            ProjectDefData project = wizard.SavedProject();
            // After three starts, progress has reached Prjst10UpdateCommon, with DriverA and
            // CommonLib installed and checked.
            Assert.Equal(ProjectDefData.ProjectStatus.Prjst10UpdateCommon, project.ProjectProgress);
            Assert.Equal(Status.pstate_5_checked, Wizard.State(project, "DriverA"));
            Assert.Equal(Status.pstate_5_checked, Wizard.State(project, "CommonLib"));
            // DriverA's uninstall key is gone even though its file was written under util10/apps.
            Assert.False(KeyExists("DriverA"));
            Assert.True(File.Exists(wizard.DrivePath("util10/apps/drivera.txt")));
            Assert.True(File.Exists(wizard.DrivePath("util10/apps/commonlib.txt")));
        }

        [Fact]
        public void InstallThatLeftNoFileAsksTheUserBackSuspendsNextGoesOn()
        {
            Wizard wizard = new Wizard();
            wizard.SaveProjectAt(ProjectDefData.ProjectStatus.Prjst09UpdateMandatory, "DriverA=pstate_4_to_check_install", "CommonLib=pstate_5_checked", "DriverB=pstate_8_not_mutching", "GuideDoc=pstate_5_checked");
            // The manual page and package folder give the dialog's Open Manual and Open Folder
            // buttons real targets.
            Directory.CreateDirectory(AppInitialPath.MY_MANUAL_FOLDER_PATH);
            File.WriteAllText(Path.Combine(AppInitialPath.MY_MANUAL_FOLDER_PATH, "drivera.html"), "manual");
            Directory.CreateDirectory(wizard.DrivePath("util10/pac/drivera/"));
            Func<ProjectDefData, System.Collections.Generic.IEnumerable<ProjectDefData.ProcessInfo>> mandatory = project => project.ListUpdateMandatory;

            // Click returns true or throws, so all three buttons are pressed, ending with Back.
            wizard.AnswerDialog = dialog => Click(dialog, Resources.ButtonOpenManual) && Click(dialog, Resources.ButtonOpenFolder) && Click(dialog, Resources.ButtonBack);
            PhaseEventArgs back = wizard.RunPhase(context => new FormPhaseOnCheckInstallResult(context), mandatory);
            // On the second run, only a UserOperation that is not a UserOperationWithoutCheck gets
            // Next; other modal dialogs are left unanswered.
            wizard.AnswerDialog = dialog => dialog is UserOperation && !(dialog is UserOperationWithoutCheck) && Click(dialog, Resources.ButtonNext);
            PhaseEventArgs next = wizard.RunPhase(context => new FormPhaseOnCheckInstallResult(context), mandatory);

            Assert.Equal(PhaseResult.Suspend, back.Result);
            Assert.Equal(new[] { Resources.SuspendProject }, wizard.Messages);
            Assert.Equal(PhaseResult.Success, next.Result);
            // Choosing Next ends the phase with success and asks for a restart.
            Assert.True(next.RequiredRestart);
            // DriverA's saved state stays at the install check after both runs.
            Assert.Equal(Status.pstate_4_to_check_install, Wizard.State(wizard.SavedProject(), "DriverA"));
            // stubs.log records what the stub programs were called with: the manual opened with an
            // #inst anchor, and the package folder opened in the explorer.
            Assert.Contains("IExplore.exe " + Path.Combine(AppInitialPath.MY_MANUAL_FOLDER_PATH, "drivera.html") + "#inst", File.ReadAllText(wizard.DrivePath("stubs.log")));
            Assert.Contains("EXPLORER.EXE /e, " + wizard.DrivePath("util10/pac/drivera/"), File.ReadAllText(wizard.DrivePath("stubs.log")));
        }

        [Fact]
        public void OptionWithoutItsUninstallKeyIsNotSelected()
        {
            Wizard wizard = new Wizard("TESTPC-A1", "OptionX");
            // Both options are set to uninstall, but only OptionX has an uninstall key.
            wizard.SaveProjectAt(ProjectDefData.ProjectStatus.Prjst11SelectOption, "OptionX=pstate_1_to_uninstall", "OptionY=pstate_1_to_uninstall");

            PhaseEventArgs result = wizard.RunPhase(context => new FormPhaseOnSelectUpdateAutomatic(context), project => project.ListUpdateOption);

            Assert.Equal(PhaseResult.Success, result.Result);
            ProjectDefData saved = wizard.SavedProject();
            Assert.Equal(ProjectDefData.ProjectStatus.Prjst12UpdateOption, saved.ProjectProgress);
            Assert.Equal(Status.pstate_1_to_uninstall, Wizard.State(saved, "OptionX"));
            // OptionY has no uninstall key, so the automatic selection marks it not selected while
            // OptionX keeps its state.
            Assert.Equal(Status.pstate_9_not_install_selected, Wizard.State(saved, "OptionY"));
        }

        /// <summary>
        /// How many times the program's log in the definition folder holds the text.
        /// </summary>
        static int logged(string text)
        {
            // Splitting on the text yields one more piece than there are matches. For example, "a
            // X b X" split on "X" gives 3 pieces, so 2 matches. Counts are summed over every .log
            // file, and GetFiles throws if the definition folder is missing.
            return Directory.GetFiles(AppInitialPath.DEF_LOCAL_FOLDER_PATH, "*.log").Sum(log => File.ReadAllText(log).Split(new[] { text }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void InstallerThatCannotStartIsRetriedThenLeftToItsCheck()
        {
            Wizard wizard = new Wizard();
            // No setup.exe scripts are written for these packages, so their installers cannot
            // start.
            wizard.SaveProjectAt(ProjectDefData.ProjectStatus.Prjst09UpdateMandatory, "DriverA=pstate_3_to_install", "CommonLib=pstate_3_to_install", "DriverB=pstate_8_not_mutching", "GuideDoc=pstate_5_checked");

            PhaseEventArgs result = wizard.RunPhase(context => new FormPhaseOnInstall(context), project => project.ListUpdateMandatory);

            Assert.Equal(PhaseResult.Success, result.Result);
            Assert.Equal(Status.pstate_4_to_check_install, Wizard.State(wizard.SavedProject(), "DriverA"));
            Assert.Equal(Status.pstate_4_to_check_install, Wizard.State(wizard.SavedProject(), "CommonLib"));
            // No installer ran, so DriverA's file never appeared.
            Assert.False(File.Exists(wizard.DrivePath("util10/apps/drivera.txt")));
            // Each of the two gets all its attempts.
            Assert.Equal(2 * AppInitialParams.DOWNLOAD_TRY_MAX, logged("インストール用実行ファイルの情報が間違っています。"));
        }

        [Fact]
        public void UninstallerThatCannotStartIsRetriedThenLeftToItsCheck()
        {
            Wizard wizard = new Wizard("TESTPC-A1", "DriverA", "DriverB");
            // DriverA and DriverB both have uninstall keys and are set to uninstall, so the phase
            // tries both uninstallers.
            wizard.SaveProjectAt(ProjectDefData.ProjectStatus.Prjst09UpdateMandatory, "DriverA=pstate_1_to_uninstall", "CommonLib=pstate_5_checked", "DriverB=pstate_1_to_uninstall", "GuideDoc=pstate_5_checked");

            PhaseEventArgs result = wizard.RunPhase(context => new FormPhaseOnUninstall(context), project => project.ListUpdateMandatory);

            Assert.Equal(PhaseResult.Success, result.Result);
            Assert.Equal(Status.pstate_2_to_check_uninstall, Wizard.State(wizard.SavedProject(), "DriverA"));
            Assert.Equal(Status.pstate_2_to_check_uninstall, Wizard.State(wizard.SavedProject(), "DriverB"));
            // Each of the two uninstallers logs its error once per attempt, giving 2 ×
            // DOWNLOAD_TRY_MAX.
            Assert.Equal(2 * AppInitialParams.DOWNLOAD_TRY_MAX, logged("アンインストール用実行ファイルの情報が間違っている"));
        }
    }
}
