using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using WinUpGrd.FormMainFunctions;
using WinUpGrd.General;

namespace WinUpGrd.Tests
{
    /// <summary>
    /// Runs osupgrd's main window as the program does, on a system drive of the test's own, with
    /// the stand-in update server and the registry values Windows would keep. Message boxes are
    /// answered with their first button (OK) and their texts kept; other dialogs go to the test.
    /// </summary>
    class Wizard
    {
        public const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        static readonly string www = Path.Combine(Path.GetTempPath(), "osupgrd-tests-www");
        static bool wwwBuilt;

        public readonly string Drive = Machine.UseNewSystemDrive();
        public readonly List<string> Messages = new List<string>();
        public Func<Form, bool> AnswerDialog = dialog => false;
        public Func<FormMain, bool> StopWhen = form => false;

        public Wizard(string model = "TESTPC-A1", params string[] installedApplications)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
            {
                key.SetValue("SystemProductName", model);
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                key.SetValue("CurrentMajorVersionNumber", 10, RegistryValueKind.DWord);
                key.SetValue("CurrentVersion", "6.3");
            }
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            foreach (string application in installedApplications)
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey + @"\" + application))
                {
                    key.SetValue("DisplayName", application);
                }
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(AppInitialRegistry.REG_KEY_RUN))
            {
                key.DeleteValue(AppInitialRegistry.REG_KEY_RUN_VALUE_NAME, false);
            }
        }

        /// <summary>
        /// Serves the test definitions and modules on the address of the shipped osupdate.txt.
        /// </summary>
        public static IDisposable Serve()
        {
            if (!wwwBuilt)
            {
                Process make = Process.Start("bash", "\"" + Path.Combine(Machine.Stubs, "make-server") + "\" \"" + www + "\"");
                make.WaitForExit();
                wwwBuilt = make.ExitCode == 0;
            }
            Process server = Process.Start(new ProcessStartInfo("python3", "-m http.server 8765 --bind 127.0.0.1 --directory \"" + www + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 8765))
                    {
                        return new Server(server);
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            return new Server(server);
        }

        sealed class Server : IDisposable
        {
            readonly Process process;

            public Server(Process process)
            {
                this.process = process;
            }

            public void Dispose()
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Puts the test project's definitions into the definition folder, saved at the given step.
        /// </summary>
        public void SaveProjectAt(ProjectDefData.ProjectStatus progress, params string[] processStates)
        {
            Directory.CreateDirectory(AppInitialPath.DEF_LOCAL_FOLDER_PATH);
            string server = Path.Combine(Machine.Stubs, "server");
            File.Copy(Path.Combine(server, "projectTable.wut"), AppInitialPath.WUT_LOCAL_PATH, true);
            File.Copy(Path.Combine(server, "test/process.wum"), AppInitialPath.WUM_LOCAL_PATH, true);
            string project = File.ReadAllText(Path.Combine(server, "test/project.wup"))
                .Replace("Prjst00NotOperated", progress.ToString());
            foreach (string processState in processStates)
            {
                string[] nameAndState = processState.Split('=');
                project = project.Replace("\"" + nameAndState[0] + "\" state=\"pstate_0_to_download\"", "\"" + nameAndState[0] + "\" state=\"" + nameAndState[1] + "\"");
            }
            File.WriteAllText(AppInitialPath.WUP_LOCAL_PATH, project);
        }

        public static IEnumerable<ProjectDefData.ProcessInfo> AllLists(ProjectDefData project)
        {
            return project.ListUpdateSid.Concat(OtherLists(project));
        }

        public static IEnumerable<ProjectDefData.ProcessInfo> OtherLists(ProjectDefData project)
        {
            return project.ListUpdatePrerequisite.Concat(project.ListUpdateMandatory).Concat(project.ListUpdateOption);
        }

        /// <summary>
        /// Changes the saved process definition table, e.g. to point a path at a missing file.
        /// </summary>
        public void EditProcessTable(string from, string into)
        {
            File.WriteAllText(AppInitialPath.WUM_LOCAL_PATH, File.ReadAllText(AppInitialPath.WUM_LOCAL_PATH).Replace(from, into));
        }

        public string DrivePath(string relativePath)
        {
            return Path.Combine(Drive, relativePath);
        }

        public ProjectDefData SavedProject()
        {
            ProjectDefData project = new ProjectDefData();
            return new ProjectDefXmlSerializer().XmlDeserialize(AppInitialPath.WUP_LOCAL_PATH, ref project) ? project : null;
        }

        public static ProjectDefData.ProcessStatus State(ProjectDefData project, string processDefName)
        {
            return AllLists(project).First(process => process.ProcessDefName == processDefName).state;
        }

        /// <summary>
        /// A timer on the test's thread that answers what opens over the main window: message
        /// boxes with their first button (their texts kept), other modal dialogs through
        /// AnswerDialog; it also runs inside the dialogs' own message loops.
        /// </summary>
        System.Windows.Forms.Timer answering(Form main, Action onTick)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += (sender, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (open.GetType().Name == "MessageBoxForm")
                    {
                        FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        Messages.Add((string)text.GetValue(open));
                        open.Controls.OfType<Button>().First().PerformClick();
                    }
                    else if (open != main && open.Modal)
                    {
                        AnswerDialog(open);
                    }
                }
                onTick();
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// One start of the program: returns when the run ends and the window closes, or when
        /// StopWhen says so.
        /// </summary>
        public void Start(int timeoutSeconds = 120)
        {
            FormMain form = new FormMain();
            DateTime deadline = DateTime.Now.AddSeconds(timeoutSeconds);
            using (System.Windows.Forms.Timer timer = answering(form, () =>
            {
                if (!form.IsDisposed && (StopWhen(form) || DateTime.Now > deadline))
                {
                    form.Dispose();
                }
            }))
            {
                Application.Run(form);
            }
        }

        /// <summary>
        /// Runs one phase as the main form does: on the main window's context, with the
        /// definitions of the definition folder loaded and the group set, saving the project when
        /// the phase succeeds. Returns how the phase ended (null when it never did).
        /// </summary>
        public PhaseEventArgs RunPhase(Func<AppContext, FormPhaseCommon> newPhase, Func<ProjectDefData, IEnumerable<ProjectDefData.ProcessInfo>> group, Action<FormPhaseCommon> afterRun = null, int timeoutSeconds = 60)
        {
            using (FormMain form = new FormMain())
            {
                AppContext context = (AppContext)typeof(FormMain).GetField("appContext", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                IntPtr listHandle = context.FormElements.listView_taskList.Handle;
                ProjectTableData table = new ProjectTableData();
                new ProjectTableXmlSerializer().XmlDeserialize(AppInitialPath.WUT_LOCAL_PATH, ref table);
                context.ProjectTable = table;
                ProcessDefTableData processes = new ProcessDefTableData();
                new ProcessDefTableXmlSerializer().XmlDeserialize(AppInitialPath.WUM_LOCAL_PATH, ref processes);
                context.ProcessDefTable = processes;
                AppContextFunc.LoadProjectDefFile(context);
                context.CurrentProcessGrope = group(context.CurrentProject).ToArray();

                PhaseEventArgs result = null;
                FormPhaseCommon phase = newPhase(context);
                phase.PhaseFinishedHandler = (sender, e) =>
                {
                    if (e.Result == PhaseResult.Success)
                    {
                        AppContextFunc.SaveProjectDefFile(context);
                    }
                    result = e;
                };
                DateTime deadline = DateTime.Now.AddSeconds(timeoutSeconds);
                using (System.Windows.Forms.Timer timer = answering(form, () => { }))
                {
                    if (phase.Initialize())
                    {
                        phase.Run();
                        if (afterRun != null)
                        {
                            afterRun(phase);
                        }
                    }
                    while (result == null && DateTime.Now < deadline)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                }
                phase.CloseWaitDialog();
                phase.Dispose();
                LastList = context.FormElements.listView_taskList.Items.Cast<ListViewItem>()
                    .Select(item => item.Text + ": " + item.SubItems[1].Text).ToList();
                return result;
            }
        }

        /// <summary>
        /// The rows of the task list as RunPhase left them, "name: state".
        /// </summary>
        public List<string> LastList;
    }
}
