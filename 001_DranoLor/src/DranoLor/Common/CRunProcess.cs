using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;


namespace DranoLor.Common
{
    /// <summary>
    /// Starts a program without waiting for it and reports its end with the exit code. A script
    /// (.js) runs through the Windows Script Host.
    /// </summary>
    public class CRunProcess : IDisposable
    {
        public class ProcessEventArgs : EventArgs
        {
            public ProcessEventArgs(int exitCode)
            {
                this.ExitCode = exitCode;
            }

            public int ExitCode { get; private set; }
        }

        public delegate void ProcessEventHandler(object sender, ProcessEventArgs e);

        /// <summary>
        /// Raised once for each started process, on the SynchronizingObject's thread when one is
        /// set.
        /// </summary>
        public event ProcessEventHandler ProcessFinishedHandler;

        public ISynchronizeInvoke SynchronizingObject { get; set; }

        private CDebugLog cDebLog = new CDebugLog();
        private Process process;

        /// <summary>
        /// With runAs the program is started through the shell with elevation, as installers
        /// need. False when it cannot be started.
        /// </summary>
        public bool StartProcess(string fileName, string arguments, bool runAs, ProcessWindowStyle windowStyle)
        {
            if (string.Equals(Path.GetExtension(fileName), ".js", StringComparison.OrdinalIgnoreCase))
            {
                arguments = "\"" + fileName + "\" " + arguments;
                fileName = "wscript.exe";
            }

            Process starting = new Process();
            starting.StartInfo.FileName = fileName;
            starting.StartInfo.Arguments = arguments;
            starting.StartInfo.UseShellExecute = runAs;
            if (runAs)
            {
                starting.StartInfo.Verb = "runas";
            }
            starting.StartInfo.WindowStyle = windowStyle;
            starting.EnableRaisingEvents = true;
            starting.SynchronizingObject = this.SynchronizingObject;
            starting.Exited += this.onExited;

            try
            {
                this.cDebLog.OutWithTag(this, CDebugLogBase.LvImportant, @"Start {0} {1}", fileName, arguments);
                starting.Start();
            }
            catch (Exception ex)
            {
                this.cDebLog.OutWithTag(this, CDebugLogBase.LvImportant, @"Could not start {0} : {1}", fileName, ex.Message);
                starting.Dispose();
                return false;
            }
            this.process = starting;
            return true;
        }

        private void onExited(object sender, EventArgs e)
        {
            Process exited = (Process)sender;
            int exitCode = exited.ExitCode;
            exited.Exited -= this.onExited;
            exited.Dispose();
            if (this.process == exited)
            {
                this.process = null;
            }

            this.cDebLog.OutWithTag(this, CDebugLogBase.LvImportant, @"Exit code {0}", exitCode);
            ProcessEventHandler handler = this.ProcessFinishedHandler;
            if (handler != null)
            {
                handler(this, new ProcessEventArgs(exitCode));
            }
        }

        /// <summary>
        /// A process still running is left to run; only its end is no longer reported.
        /// </summary>
        public void Dispose()
        {
            if (this.process != null)
            {
                this.process.Exited -= this.onExited;
                this.process.Dispose();
                this.process = null;
            }
        }
    } /* class CRunProcess */
} /* namespace DranoLor.Common */
