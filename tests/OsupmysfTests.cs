/*
 * Runs osupmysf.exe under Mono against a prepared drive and checks what it starts. prepareDrive
 * writes a setup.exe script that appends its arguments to record.txt. It then runs the helper once
 * without /PID to read, from the log, the path of the program it restarts with, and writes a
 * script there that records "restart". Finally it deletes the log so each test sees only its own
 * run. With /PID, the chain must record uninstall, install and restart in that order. Without
 * /PID, nothing may run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace WinUpGrd.Tests
{
    public class OsupmysfTests
    {
        static readonly string Helper = Path.Combine(Machine.BinFolder, "osupmysf.exe");

        static string prepareDrive()
        {
            string drive = Machine.NewSystemDrive();
            string record = Path.Combine(drive, "record.txt");
            Machine.WriteScript(Path.Combine(drive, "util2/osupgrd/setup.exe"), "echo \"setup $*\" >> " + record);

            // The utility's own folder as the helper names it: a run without /PID: logs its commands.
            Machine.StartMono(Helper, "", drive).WaitForExit();
            // Last throws InvalidOperationException when no line holds "cmdRestart : ", so a
            // changed log format fails here during setup.
            string restartCommand = File.ReadAllLines(logOf(drive)).Last(line => line.Contains("cmdRestart : "));
            // 12 is the length of "start /wait ". With the text `"a\b.exe"` after that marker,
            // quotes are dropped and backslashes turned, giving a/b.exe.
            string utility = restartCommand.Substring(restartCommand.IndexOf("start /wait ") + 12).Replace("\"", "").Replace('\\', '/');
            Machine.WriteScript(utility, "echo restart >> " + record);
            File.Delete(logOf(drive));
            return drive;
        }

        static string logOf(string drive)
        {
            return Path.Combine(drive, "util10/osupgrd/def/osupmysf.exe.log");
        }

        [Fact]
        public void ChainRunsInOrderOnceTheUtilityHasEnded()
        {
            string drive = prepareDrive();
            // The sleep process supplies a live PID that ends after about two seconds, which the
            // helper must wait out.
            Process utility = Process.Start("sleep", "2");
            Process helper = Machine.StartMono(Helper, "/PID:" + utility.Id, drive);
            utility.WaitForExit();
            Assert.True(helper.WaitForExit(20000));

            string record = Path.Combine(drive, "record.txt");
            // Polls up to 100 × 100 ms, about 10 s, because record lines may arrive after the
            // helper itself has exited.
            for (int i = 0; i < 100 && (!File.Exists(record) || File.ReadAllLines(record).Length < 3); i++)
            {
                Thread.Sleep(100);
            }
            string[] lines = File.ReadAllLines(record);
            Assert.Equal(3, lines.Length);
            // The first line must be a silent uninstall whose -f1 response file ends in
            // uninst.iss; it is followed by a plain silent install and then the restart.
            Assert.StartsWith("setup -s -f1", lines[0]);
            Assert.EndsWith("uninst.iss", lines[0]);
            Assert.Equal("setup -s", lines[1]);
            Assert.Equal("restart", lines[2]);
        }

        [Fact]
        public void WithoutPidOnlyTheCommandsAreLogged()
        {
            string drive = prepareDrive();
            Process helper = Machine.StartMono(Helper, "", drive);
            Assert.True(helper.WaitForExit(20000));
            // The pause gives any late child time to write record.txt, so its absence below means
            // something.
            Thread.Sleep(500);

            Assert.False(File.Exists(Path.Combine(drive, "record.txt")));
            string log = File.ReadAllText(logOf(drive));
            Assert.Contains("cmdRestart", log);
            Assert.Contains("invalid args", log);
        }
    }
}
