/*
 * Tests the module download phase from a project saved at Prjst08Download. othersDone settles
 * every process except DriverA and GuideDoc. download runs FormPhaseOnDownloadModules inside
 * Serve. downloadFails repeats the same setup after one change and expects ErrorDownloadFailed
 * with DriverA still to download. A successful run moves DriverA and GuideDoc to
 * pstate_1_to_uninstall, extracts DriverA under util10/pac and writes the manuals and an
 * index.html into the manual folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using WinUpGrd.FormMainFunctions;
using WinUpGrd.General;
using WinUpGrd.Properties;
using Xunit;
using Status = WinUpGrd.General.ProjectDefData.ProcessStatus;

namespace WinUpGrd.Tests
{
    public class DownloadTests
    {
        /// <summary>
        /// Leaves DriverA and GuideDoc as the only processes still to download.
        /// </summary>
        static readonly string[] othersDone = { "CommonLib=pstate_5_checked", "OldTool=pstate_5_checked", "DriverB=pstate_8_not_mutching", "OptionX=pstate_5_checked", "OptionY=pstate_5_checked" };

        static PhaseEventArgs download(Wizard wizard)
        {
            using (Wizard.Serve())
            {
                PhaseEventArgs result = wizard.RunPhase(context => new FormPhaseOnDownloadModules(context), Wizard.OtherLists);
                // The result is taken before Serve's using block disposes it.
                return result;
            }
        }

        [Fact]
        public void ModulesAreDownloadedExtractedAndIndexed()
        {
            Wizard wizard = new Wizard();
            wizard.SaveProjectAt(ProjectDefData.ProjectStatus.Prjst08Download, othersDone);

            PhaseEventArgs result = download(wizard);

            Assert.Equal(PhaseResult.Success, result.Result);
            ProjectDefData project = wizard.SavedProject();
            Assert.Equal(Status.pstate_1_to_uninstall, Wizard.State(project, "DriverA"));
            Assert.Equal(Status.pstate_1_to_uninstall, Wizard.State(project, "GuideDoc"));
            Assert.True(File.Exists(wizard.DrivePath("util10/pac/drivera/setup.exe")));
            Assert.True(File.Exists(Path.Combine(AppInitialPath.MY_MANUAL_FOLDER_PATH, "drivera.html")));
            string index = File.ReadAllText(Path.Combine(AppInitialPath.MY_MANUAL_FOLDER_PATH, "index.html"));
            // The index links each manual file under its display name.
            Assert.Contains("<a href=\"drivera.html\">Driver A</a>", index);
            Assert.Contains("<a href=\"guidedoc.html\">Setup guide</a>", index);
            Assert.Contains("<title>Test update</title>", index);
            // Three lines in this order: DriverA's instruction, DriverA itself, then GuideDoc's
            // instruction, which is GuideDoc's only line.
            Assert.Equal(new[] { "Instruction of Driver A: " + Resources.ListStatesExtracted, "Driver A: " + Resources.ListStatesExtracted, "Instruction of Setup guide: " + Resources.ListStatesExtracted }, wizard.LastList);
        }

        [Fact]
        public void IndexListsOnlyTheManualsThatExist()
        {
            Wizard wizard = new Wizard();
            // Same as othersDone plus DriverA already checked, so only GuideDoc is downloaded.
            wizard.SaveProjectAt(ProjectDefData.ProjectStatus.Prjst08Download, "DriverA=pstate_5_checked", "CommonLib=pstate_5_checked", "OldTool=pstate_5_checked", "DriverB=pstate_8_not_mutching", "OptionX=pstate_5_checked", "OptionY=pstate_5_checked");

            Assert.Equal(PhaseResult.Success, download(wizard).Result);

            string index = File.ReadAllText(Path.Combine(AppInitialPath.MY_MANUAL_FOLDER_PATH, "index.html"));
            Assert.Contains("guidedoc.html", index);
            // DriverA downloaded nothing, so its manual is absent from the index.
            Assert.DoesNotContain("drivera.html", index);
        }

        /// <summary>
        /// The download from a project saved at Prjst08 after the change fails with its message
        /// and leaves Driver A to download.
        /// </summary>
        static void downloadFails(Action<Wizard> change)
        {
            Wizard wizard = new Wizard();
            wizard.SaveProjectAt(ProjectDefData.ProjectStatus.Prjst08Download, othersDone);
            change(wizard);

            PhaseEventArgs result = download(wizard);

            Assert.Equal(PhaseResult.Fail, result.Result);
            Assert.Equal(new[] { Resources.ErrorDownloadFailed }, wizard.Messages);
            Assert.Equal(Status.pstate_0_to_download, Wizard.State(wizard.SavedProject(), "DriverA"));
        }

        [Fact]
        public void MissingModuleOnTheServerFailsAndKeepsItToDownload()
        {
            // The module path now names a file the server does not have.
            downloadFails(wizard => wizard.EditProcessTable("test/pac/drivera.exe", "test/pac/missing.exe"));
        }

        [Fact]
        [Trait("Process", "Own")]
        public void ModuleThatFailsToExtractFailsAndKeepsItToDownload()
        {
            downloadFails(wizard => wizard.EditProcessTable("test/pac/drivera.exe", "test/pac/broken.exe"));
        }

        [Fact]
        [Trait("Process", "Own")]
        public void ManualFolderThatCannotBeMadeFailsTheDownload()
        {
            // A file at the manual folder's path stops the folder from being made, and this still
            // reports the download error.
            downloadFails(wizard => File.WriteAllText(AppInitialPath.MY_MANUAL_FOLDER_PATH, "a file where the folder belongs"));
        }
    }
}
