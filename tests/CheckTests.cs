/*
 * Runs the two check phases through Wizard and asserts the saved progress, the state of each
 * process, the listed lines and the messages. The first phase is run from a saved project. The
 * requirement tests run theirs inside Wizard.Serve and change one input (a check path or PATH) to
 * force a failure. The last test calls ProcessInfoFunc.CheckInstall directly on a hand-built
 * ProcessDefInfo to show how the file's write day, the confirm type and the stamp's zone decide
 * Installed.
 */
using System;
using System.Diagnostics;
using System.IO;
using DranoLor.Common;
using WinUpGrd.FormMainFunctions;
using WinUpGrd.General;
using WinUpGrd.Properties;
using Xunit;
using Status = WinUpGrd.General.ProjectDefData.ProcessStatus;

namespace WinUpGrd.Tests
{
    public class CheckTests
    {
        [Fact]
        public void CheckOfCompletedProcessesMarksWhatIsAlreadyDone()
        {
            Wizard wizard = new Wizard("TESTPC-A1", "DriverA");
            wizard.SaveProjectAt(ProjectDefData.ProjectStatus.Prjst04CheckCompletedProcess);
            // A file under util10/apps on the wizard's drive; the asserts expect SidTool and
            // OldTool checked, while DriverA and GuideDoc stay to download.
            Directory.CreateDirectory(wizard.DrivePath("util10/apps"));
            File.WriteAllText(wizard.DrivePath("util10/apps/sidtool.txt"), "installed");

            StringWriter debugger = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(debugger);
            // Debug.Listeners is process-wide, so the listener is removed in finally to keep later
            // tests from writing into this writer.
            Debug.Listeners.Add(listener);
            PhaseEventArgs result;
            try
            {
                result = wizard.RunPhase(context => new FormPhaseOnCheckCompletedProcess(context), Wizard.AllLists);
            }
            finally
            {
                Debug.Listeners.Remove(listener);
            }

            Assert.Equal(PhaseResult.Success, result.Result);
            ProjectDefData project = wizard.SavedProject();
            // A completed check moves progress to Prjst05UpdateSid.
            Assert.Equal(ProjectDefData.ProjectStatus.Prjst05UpdateSid, project.ProjectProgress);
            Assert.Equal(Status.pstate_5_checked, Wizard.State(project, "SidTool"));
            Assert.Equal(Status.pstate_5_checked, Wizard.State(project, "OldTool"));
            Assert.Equal(Status.pstate_0_to_download, Wizard.State(project, "DriverA"));
            Assert.Equal(Status.pstate_0_to_download, Wizard.State(project, "GuideDoc"));
            // A Debug build shows the lowest level, messages without arguments too, in the debugger.
            Assert.Contains("] Change found.", debugger.ToString());
        }

        [Fact]
        public void RequirementCheckRecordsMatchingAndNotMatchingProcesses()
        {
            Wizard wizard = new Wizard("TESTPC-A1");
            wizard.SaveProjectAt(ProjectDefData.ProjectStatus.Prjst06CheckDevice);
            PhaseEventArgs result;
            // The phase runs inside Serve's using block; ServerDownFailsAfterTheRetries runs
            // without it and expects a download failure.
            using (Wizard.Serve())
            {
                result = wizard.RunPhase(context => new FormPhaseOnCheckRequirement(context), Wizard.OtherLists);
            }

            Assert.Equal(PhaseResult.Success, result.Result);
            ProjectDefData project = wizard.SavedProject();
            Assert.Equal(ProjectDefData.ProjectStatus.Prjst08Download, project.ProjectProgress);
            Assert.Equal(Status.pstate_0_to_download, Wizard.State(project, "DriverA"));
            // DriverB gets pstate_8_not_mutching, yet both drivers get the same
            // ListStatesCheckedRequirement line.
            Assert.Equal(Status.pstate_8_not_mutching, Wizard.State(project, "DriverB"));
            Assert.Equal(new[] { "Driver A: " + Resources.ListStatesCheckedRequirement, "Driver B: " + Resources.ListStatesCheckedRequirement }, wizard.LastList);
        }

        [Fact]
        public void MissingCheckFileFailsAfterTheRetries()
        {
            Wizard wizard = new Wizard("TESTPC-A1");
            wizard.SaveProjectAt(ProjectDefData.ProjectStatus.Prjst06CheckDevice);
            // The check path now names a file that is missing; the expected message is the
            // download error, not the check error, and DriverA stays to download.
            wizard.EditProcessTable("check/drivera/", "check/missing/");
            PhaseEventArgs result;
            using (Wizard.Serve())
            {
                result = wizard.RunPhase(context => new FormPhaseOnCheckRequirement(context), Wizard.OtherLists);
            }

            Assert.Equal(PhaseResult.Fail, result.Result);
            Assert.Equal(new[] { Resources.ErrorDownloadFailed }, wizard.Messages);
            Assert.Equal(Status.pstate_0_to_download, Wizard.State(wizard.SavedProject(), "DriverA"));
        }

        [Fact]
        public void CheckToolThatCannotStartFailsAfterTheRetries()
        {
            Wizard wizard = new Wizard("TESTPC-A1");
            wizard.SaveProjectAt(ProjectDefData.ProjectStatus.Prjst06CheckDevice);
            string path = Environment.GetEnvironmentVariable("PATH");
            // The Machine.Stubs entry and its ":" separator are taken out of PATH; PATH is
            // process-wide, so it is put back in finally.
            Environment.SetEnvironmentVariable("PATH", path.Replace(Machine.Stubs + ":", ""));
            PhaseEventArgs result;
            try
            {
                using (Wizard.Serve())
                {
                    result = wizard.RunPhase(context => new FormPhaseOnCheckRequirement(context), Wizard.OtherLists);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            Assert.Equal(PhaseResult.Fail, result.Result);
            Assert.Equal(new[] { Resources.ErrorCheckRequirementFailed }, wizard.Messages);
        }

        [Fact]
        public void InstallCheckComparesTheDayOfTheFile()
        {
            // Every CheckInstall below looks at one file written under this drive path.
            string drive = Machine.UseNewSystemDrive();
            ProcessDefInfo process = new ProcessDefInfo();
            process.InstallInfo.NeedInstall = true;
            ProcessDefInfo.ProcessInstallInfo.ProcessInstallInfoDetail.InstallConfirmInfo confirm = process.InstallInfo.Detail.ConfirmInfo;
            confirm.FilePathUnconverted = Path.Combine(drive, "app.txt");
            File.WriteAllText(confirm.FilePath, "installed");
            // The write time is 02:00 UTC; the stamps below are measured against that day.
            File.SetLastWriteTimeUtc(confirm.FilePath, new DateTime(2024, 5, 10, 2, 0, 0, DateTimeKind.Utc));
            var justOrLater = ProcessDefInfo.ProcessInstallInfo.ProcessInstallInfoDetail.InstallConfirmInfo.tagConfirmFileTimeType.JustOrLater;
            var justOnly = ProcessDefInfo.ProcessInstallInfo.ProcessInstallInfoDetail.InstallConfirmInfo.tagConfirmFileTimeType.JustOnly;

            confirm.ConfirmType = justOrLater;
            // Under JustOrLater a stamp at 23:00 on the same day, 21 hours after the write, still
            // gives Installed, so the comparison uses the day rather than the instant.
            confirm.TimeStamp = new DateTime(2024, 5, 10, 23, 0, 0, DateTimeKind.Utc);
            Assert.Equal(ProcessInfoFunc.tagInstallState.Installed, ProcessInfoFunc.CheckInstall(process));
            // JustOrLater accepts a stamp from the day before the write.
            confirm.TimeStamp = new DateTime(2024, 5, 9, 0, 0, 0, DateTimeKind.Utc);
            Assert.Equal(ProcessInfoFunc.tagInstallState.Installed, ProcessInfoFunc.CheckInstall(process));
            // It rejects a stamp from the day after.
            confirm.TimeStamp = new DateTime(2024, 5, 11, 0, 0, 0, DateTimeKind.Utc);
            Assert.Equal(ProcessInfoFunc.tagInstallState.NotInstalled, ProcessInfoFunc.CheckInstall(process));

            confirm.ConfirmType = justOnly;
            // JustOnly rejects the day before, which JustOrLater accepted.
            confirm.TimeStamp = new DateTime(2024, 5, 9, 0, 0, 0, DateTimeKind.Utc);
            Assert.Equal(ProcessInfoFunc.tagInstallState.NotInstalled, ProcessInfoFunc.CheckInstall(process));
            // A stamp at 20:00 on the write's day matches under JustOnly.
            confirm.TimeStamp = new DateTime(2024, 5, 10, 20, 0, 0, DateTimeKind.Utc);
            Assert.Equal(ProcessInfoFunc.tagInstallState.Installed, ProcessInfoFunc.CheckInstall(process));
            // A stamp read without a zone is UTC whatever this PC's zone is.
            confirm.TimeStamp = new DateTime(2024, 5, 10, 0, 0, 0, DateTimeKind.Unspecified);
            string zone = Environment.GetEnvironmentVariable("TZ");
            try
            {
                // Tokyo is nine hours ahead of UTC; the local zone is cached, so the cache is
                // cleared for TZ to take effect. Read as Tokyo midnight, the stamp would be 15:00
                // UTC on the previous day and would fail JustOnly.
                Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
                TimeZoneInfo.ClearCachedData();
                Assert.Equal(ProcessInfoFunc.tagInstallState.Installed, ProcessInfoFunc.CheckInstall(process));
            }
            finally
            {
                // The cache is cleared again so later tests see the host's zone.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }

            // With JustOnly and a matching day, a missing file alone gives NotInstalled.
            File.Delete(confirm.FilePath);
            Assert.Equal(ProcessInfoFunc.tagInstallState.NotInstalled, ProcessInfoFunc.CheckInstall(process));
            // This path value gives NoCheckOption rather than a file check.
            confirm.FilePathUnconverted = "[NoCheck]";
            Assert.Equal(ProcessInfoFunc.tagInstallState.NoCheckOption, ProcessInfoFunc.CheckInstall(process));
        }
    }
}
