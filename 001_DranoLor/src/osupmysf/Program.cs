/*
 * Replaces an installed program after another process exits. Main takes a session-local named
 * mutex so that only one copy runs. updateOneProgram then reads the id of the process to wait for
 * from a /PID: argument and builds silent uninstall, install and restart commands. It polls until
 * that process is gone and then launches one hidden cmd that runs the three commands in order.
 * Each step is logged through CDebugLog, and invalid input or a process that outlives the wait
 * ends the run before anything is launched.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using DranoLor.Common;

namespace osupmysf
{
    class Program
    {
        private const string OPTION_PID = "/PID:";

        private const string MUTEX_EXCLUSIVE_LOCAL = "UpdateMyself_Execute_Mutex";

        static void Main(string[] args)
        {
            // The name has no Global\ prefix and IsGlobal is false, so a second copy in the same
            // session finds the mutex taken and exits; disposing closes the handle in both cases.
            using (CMultipleInstancePreventer MultiInstPre = new CMultipleInstancePreventer(MUTEX_EXCLUSIVE_LOCAL, false))
            {
                if (MultiInstPre.GetMutex() == true)
                {
                    updateOneProgram(args);

                    MultiInstPre.ReleaseMutex();
                }
            }
        }

        private static void updateOneProgram(string[] args)
        {
            CDebugLog Log = new CDebugLog();

            string strCmdFolderName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

            strCmdFolderName = System.IO.Path.Combine(strCmdFolderName, @"Lorvolin", @"UpdateOwn");

            int pid_win = 0;

            string cmdexe = @"cmd";
            string optexe = @"/c ";
            string cmdStart = @"start /wait ";
            string cmdUninst = null;
            string cmdInstall = null;
            string cmdRestart = null;
            string pid;

            foreach (string arg in args)
            {
                if (true == arg.Contains(OPTION_PID))
                {
                    // Every argument containing /PID: is used and the last one wins; for example,
                    // "/PID:4321" gives 4321, and a non-numeric value makes Convert.ToInt32 throw
                    // out of this method.
                    pid = arg.Replace(OPTION_PID, "");
                    pid_win = Convert.ToInt32(pid);
                    Log.OutWithTag(@"args", CDebugLog.LvImportant, @"pid :" + pid_win);
                }
            }

            // osupgrd removal / install / restart
            string strPathCur = Environment.GetEnvironmentVariable("SystemDrive") + System.IO.Path.DirectorySeparatorChar;


            // Setup and its response file sit under util2 on the system drive; the uninstall
            // command puts the .iss path directly after -f1, with no space.
            string strPathDef = strPathCur + @"util2\osupgrd\";
            string strPathExe = strPathDef + @"setup.exe";
            string strPathIss = strPathDef + @"uninst.iss";

            cmdUninst = cmdStart + strPathExe + @" -s -f1" + strPathIss;
            Log.OutWithTag(@"args", CDebugLog.LvImportant, @"cmdUninst : " + cmdUninst);

            cmdInstall = cmdStart + strPathExe + @" -s";
            Log.OutWithTag(@"args", CDebugLog.LvImportant, @"cmdInstall : " + cmdInstall);

            string strPathWin = Environment.GetEnvironmentVariable("SystemDrive") + System.IO.Path.DirectorySeparatorChar;
            string strPathPf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

            // For example, "C:\Program Files (x86)" loses its "C:\" and is quoted, which gives
            // C:\"Program Files (x86)" so that the spaces survive cmd parsing.
            strPathPf = "\"" + strPathPf.Replace(strPathWin, "") + "\"";
            cmdRestart = cmdStart + strPathWin + strPathPf + @"\Panasonic\osupgrd\osupgrd.exe";
            Log.OutWithTag(@"args", CDebugLog.LvImportant, @"cmdRestart : " + cmdRestart);

            if (pid_win == 0)
            {
                Log.OutWithTag(@"invalid args", CDebugLog.LvImportant, @"pid : " + pid_win);
                return;
            }
            if (cmdUninst == null || cmdUninst == cmdStart)
            {
                Log.OutWithTag(@"invalid args", CDebugLog.LvImportant, @"cmdUninst : " + cmdUninst);
                return;
            }
            if (cmdInstall == null || cmdInstall == cmdStart)
            {
                Log.OutWithTag(@"invalid args", CDebugLog.LvImportant, @"cmdInstall : " + cmdInstall);
                return;
            }
            if (cmdRestart == null || cmdRestart == cmdStart)
            {
                Log.OutWithTag(@"invalid args", CDebugLog.LvImportant, @"cmdRestart : " + cmdRestart);
                return;
            }

            // The commands are joined with &, so cmd runs them one after another whatever each one
            // returns, and start /wait makes each command wait for its program.
            optexe = optexe + cmdUninst + @" & " + cmdInstall + @" & " + cmdRestart;
            Log.OutWithTag(@"", CDebugLog.LvImportant, @"cmdArg : " + optexe);

            bool f = false;
            // Polls once a second for up to 30 tries, about 30 seconds; GetProcessById throws once
            // no process has that id, and that exception is taken as the sign that the process has
            // exited.
            for (int trycount = 0; trycount < 30; trycount++)
            {
                try
                {
                    System.Diagnostics.Process current = System.Diagnostics.Process.GetProcessById(pid_win);
                    if (current == null)
                    {
                        f = true;
                        break;
                    }
                    // Frees the handle, so that the next poll looks the process up anew.
                    current.Dispose();
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception)
                {
                    f = true;
                    break;
                }
            }
            if (f == false)
            {
                Log.OutWithTag(@"error", CDebugLog.LvImportant, @"current process still running.");

                return;
            }

            // Disposing the Process object only frees its handle; the hidden cmd keeps running
            // after this program ends.
            using (System.Diagnostics.Process process = new System.Diagnostics.Process())
            {
                process.StartInfo.FileName = cmdexe;
                process.StartInfo.Arguments = optexe;
                process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                process.Start();
            }

        }
    }
}
