/*
 * Provides the paths and process launching that every test shares. The repository root is the
 * nearest folder above the test assembly that contains stubs/. Each system drive is a fresh
 * GUID-named folder under the temp directory. Scripts are written as sh files and marked
 * executable. Programs start under mono with SystemDrive, MONO_IOMAP=all and a PATH that begins
 * with stubs/.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace WinUpGrd.Tests
{
    /// <summary>
    /// This machine's stand-ins for Windows: a system drive folder of the test's own, the stubs/
    /// folder on the PATH, and Mono with MONO_IOMAP=all for the programs the tests start.
    /// </summary>
    static class Machine
    {
        /// <summary>
        /// Static fields initialise in declaration order, so RepoRoot must stay above Stubs, which
        /// is built from it.
        /// </summary>
        public static readonly string RepoRoot = findRepoRoot();
        public static readonly string Stubs = Path.Combine(RepoRoot, "stubs");
        public static readonly string BinFolder = Path.GetDirectoryName(typeof(Machine).Assembly.Location);

        static string findRepoRoot()
        {
            string dir = Path.GetDirectoryName(typeof(Machine).Assembly.Location);
            // If no ancestor holds stubs/, GetDirectoryName eventually returns null and
            // Path.Combine throws ArgumentNullException, so the type initialiser fails.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }

        public static string NewSystemDrive()
        {
            string drive = Path.Combine(Path.GetTempPath(), "osupgrd-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(drive);
            return drive;
        }

        /// <summary>
        /// Points the program's system drive (read from %SystemDrive%) at a new folder.
        /// </summary>
        public static string UseNewSystemDrive()
        {
            // The prefix check stops repeated calls from stacking stubs/ onto PATH again; ':' is
            // the Unix PATH separator.
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(Stubs))
            {
                Environment.SetEnvironmentVariable("PATH", Stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
            }
            string drive = NewSystemDrive();
            Environment.SetEnvironmentVariable("SystemDrive", drive);
            return drive;
        }

        public static void WriteScript(string path, string body)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            // Waiting for chmod ensures the script is executable before the caller starts it.
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        public static Process StartMono(string exe, string args, string systemDrive)
        {
            // Only the exe path is quoted, so a path with spaces survives; args are passed through
            // exactly as given.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
            info.UseShellExecute = false;
            info.EnvironmentVariables["SystemDrive"] = systemDrive;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The child always gets stubs/ first, whatever the test process's own PATH holds.
            info.EnvironmentVariables["PATH"] = Stubs + ":" + Environment.GetEnvironmentVariable("PATH");
            return Process.Start(info);
        }
    }
}
