/*
 * Runs the whole wizard from Start and checks the definition files saved under AppInitialPath, the
 * saved project and the messages. The two runs inside Serve differ only in the model name; the run
 * without Serve checks failure after the retries.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using WinUpGrd.General;
using WinUpGrd.Properties;
using Xunit;

namespace WinUpGrd.Tests
{
    public class DefinitionsTests
    {
        /// <summary>
        /// Searches child controls recursively; with no match, [0] throws.
        /// </summary>
        static string task(Form form)
        {
            return form.Controls.Find("label_current_task_taskList", true)[0].Text;
        }

        [Fact]
        public void DownloadsTheDefinitionsOfThisPcsProject()
        {
            Wizard wizard = new Wizard("TESTPC-A1");
            // The run stops once the task label shows the agreement task, before any agreement
            // step.
            wizard.StopWhen = form => task(form) == Resources.TaskAskAgreement;
            using (Wizard.Serve())
            {
                wizard.Start();
            }

            Assert.True(File.Exists(AppInitialPath.WUT_LOCAL_PATH));
            Assert.True(File.Exists(AppInitialPath.WUM_LOCAL_PATH));
            ProjectDefData project = wizard.SavedProject();
            Assert.Equal("P-TEST", project.ProjectDefName);
            Assert.Equal(ProjectDefData.ProjectStatus.Prjst00NotOperated, project.ProjectProgress);
            Assert.Empty(wizard.Messages);
        }

        [Fact]
        public void UnknownModelEndsTheRunWithItsMessage()
        {
            Wizard wizard = new Wizard("UNKNOWN-9");
            using (Wizard.Serve())
            {
                wizard.Start();
            }

            Assert.Equal(new[] { Resources.ErrorInvalidModelOrOS }, wizard.Messages);
            Assert.True(File.Exists(AppInitialPath.WUT_LOCAL_PATH));
            // The WUT file is fetched, but an unknown model stops the run before the WUP file.
            Assert.False(File.Exists(AppInitialPath.WUP_LOCAL_PATH));
        }

        [Fact]
        public void ServerDownFailsAfterTheRetries()
        {
            // No Serve here, so every download attempt fails.
            Wizard wizard = new Wizard();
            wizard.Start();

            Assert.Equal(new[] { Resources.ErrorDownloadFailed }, wizard.Messages);
            Assert.False(File.Exists(AppInitialPath.WUP_LOCAL_PATH));
        }
    }
}
