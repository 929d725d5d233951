using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using WinUpGrd.General;
using WinUpGrd.Properties;
using Xunit;

namespace WinUpGrd.Tests
{
    public class FlowTests
    {
        static string task(Form form)
        {
            return form.Controls.Find("label_current_task_taskList", true)[0].Text;
        }

        static bool runValueSet()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(AppInitialRegistry.REG_KEY_RUN))
            {
                return key != null && key.GetValue(AppInitialRegistry.REG_KEY_RUN_VALUE_NAME) != null;
            }
        }

        static bool clickNext(Form dialog)
        {
            dialog.Controls.OfType<Button>().First(button => button.Text == Resources.ButtonNext).PerformClick();
            return true;
        }

        [Fact]
        public void RunsStartAfterStartFromTheCheckOfCompletedProcessesToTheEnd()
        {
            Wizard wizard = new Wizard("TESTPC-A1", "SidTool", "DriverA", "DriverB", "OptionX");
            wizard.SaveProjectAt(ProjectDefData.ProjectStatus.Prjst04CheckCompletedProcess);
            wizard.AnswerDialog = clickNext;
            wizard.StopWhen = form => task(form) == Resources.TaskFinally;
            int starts = 0;
            using (Process server = Wizard.Serve())
            {
                while (File.Exists(AppInitialPath.WUP_LOCAL_PATH) && starts < 12)
                {
                    wizard.Start();
                    starts++;
                    System.Console.WriteLine("start " + starts + ": " + (File.Exists(AppInitialPath.WUP_LOCAL_PATH) ? wizard.SavedProject().ProjectProgress.ToString() : "done") + " run=" + runValueSet() + " msgs=" + string.Join("|", wizard.Messages));
                }
                server.Kill();
            }
            Assert.False(Directory.Exists(AppInitialPath.DEF_LOCAL_FOLDER_PATH));
            Assert.False(runValueSet());
        }
    }
}
