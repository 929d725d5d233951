/*
 * Drives the upgrade wizard as a chain of phase objects that share one AppContext holding the
 * form's controls and the loaded definitions. On Shown, startProject either resumes from the three
 * local definition files or runs three download phases in a chain, each loading its file before
 * starting the next. runNextStep then switches on the saved ProjectProgress and starts a phase
 * through runPhase together with a continuation. A phase reports back through
 * PhaseFinishedHandler, and afterPhase saves the progress and then continues, ends the run or
 * registers a restart. The fields currentPhase, afterPhaseSucceeded and runEnded decide where
 * button, browser and closing events go.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DranoLor.Common;
using WinUpGrd.FormMainFunctions;
using WinUpGrd.General;
using WinUpGrd.Properties;

namespace WinUpGrd
{
    /// <summary>
    /// The wizard window. It runs the project's phases one at a time in the order of the saved
    /// progress: each success is saved and the next phase starts, a suspend or a failure ends the
    /// run keeping what is saved, an abort ends it dropping the work, and a phase that needs a
    /// restart registers the launcher and ends the run.
    /// </summary>
    public partial class FormMain : Form
    {
        private CDebugLog debugLog = new CDebugLog();
        /// <summary>
        /// This single context is passed to every phase, so a phase sees the definitions and
        /// progress that the previous phases left in it.
        /// </summary>
        private AppContext appContext = new AppContext();

        /// <summary>
        /// Set only while a phase is running, and cleared when it reports or fails to initialize;
        /// UI events are forwarded to it only while it is non-null.
        /// </summary>
        private FormPhaseCommon currentPhase;
        /// <summary>
        /// Called only after a Success result without a restart request.
        /// </summary>
        private Action afterPhaseSucceeded;
        /// <summary>
        /// Set by endRun and completeProject. It lets FormClosing go through, and it lets Cancel
        /// close the window once no phase is running.
        /// </summary>
        private bool runEnded;
        /// <summary>
        /// Remembered so the highlight can be applied once the header page has loaded.
        /// </summary>
        private HeaderPhase currentHeaderPhase = HeaderPhase.FlowOnInitialize;

        public FormMain()
        {
            InitializeComponent();

            this.Text = Resources.AppName;
            button_cancel.Text = Resources.ButtonCancel;
            button_manual.Text = Resources.ButtonManual;
            columnHeader_name.Text = Resources.ColumnName;
            columnHeader_state.Text = Resources.ColumnState;
            columnHeader_progress.Text = Resources.ColumnProgress;

            // The phases reach the form's controls only through this bundle.
            FormElements elements = new FormElements();
            elements.webBrowser_headerPanel = webBrowser_headerPanel;
            elements.panel_footer_button = panel_footer_button;
            elements.button_cancel = button_cancel;
            elements.button_manual = button_manual;
            elements.panel_taskList = panel_taskList;
            elements.listView_taskList = listView_taskList;
            elements.label_current_task_taskList = label_current_task_taskList;
            elements.label_remainingTime_taskList = label_remainingTime_taskList;
            elements.progressBar_taskList = progressBar_taskList;
            elements.panel_webBrowser = panel_webBrowser;
            elements.webBrowser_mainPanel = webBrowser_mainPanel;

            appContext.FormElements = elements;
            appContext.FormMainInstance = this;
        }

        private void FormMain_Shown(object sender, EventArgs e)
        {
            try
            {
                // A header that fails to load is only logged, and the project still starts.
                webBrowser_headerPanel.Url = new Uri(AppInitialPath.HTML_HEADER);
            }
            catch (Exception exp)
            {
                debugLog.OutWithTag(this, 10, "Header is not shown: " + exp.Message);
            }
            startProject();
        }

        /// <summary>
        /// A project saved in the definition folder is resumed; otherwise the definitions are
        /// downloaded and the project starts from its beginning.
        /// </summary>
        private void startProject()
        {
            // A resume needs all three files; if any one is missing, the definitions are
            // downloaded again.
            if (File.Exists(AppInitialPath.WUT_LOCAL_PATH) && File.Exists(AppInitialPath.WUP_LOCAL_PATH) && File.Exists(AppInitialPath.WUM_LOCAL_PATH))
            {
                debugLog.OutWithTag(this, 10, "Resume the local project.");
                // The && stops at the first failing load. Each of the two table loaders has
                // already shown its own message by then.
                if (loadProjectTable() && AppContextFunc.LoadProjectDefFile(appContext) && loadProcessDefTable())
                {
                    runNextStep();
                }
                else
                {
                    endRun();
                }
                return;
            }
            // Each download continuation loads the file just fetched before it starts the next
            // download: project table, then project definition, then process definitions.
            runPhase(new FormPhaseOnDownloadProjectTable(appContext), onProjectTableDownloaded);
        }

        private void onProjectTableDownloaded()
        {
            if (!loadProjectTable())
            {
                endRun();
                return;
            }
            runPhase(new FormPhaseOnDownloadProjectDefCommon(appContext), onProjectDefDownloaded);
        }

        private void onProjectDefDownloaded()
        {
            if (!AppContextFunc.LoadProjectDefFile(appContext))
            {
                endRun();
                return;
            }
            runPhase(new FormPhaseOnDownloadProcessDef(appContext), onProcessDefDownloaded);
        }

        private void onProcessDefDownloaded()
        {
            if (loadProcessDefTable())
            {
                runNextStep();
            }
            else
            {
                endRun();
            }
        }

        /// <summary>
        /// Reading the table also sets the strings that the converted paths use.
        /// </summary>
        private bool loadProjectTable()
        {
            ProjectTableData table = new ProjectTableData();
            // The deserializer fills a fresh table, so on failure the previous ProjectTable stays
            // in the context.
            if (!new ProjectTableXmlSerializer().XmlDeserialize(AppInitialPath.WUT_LOCAL_PATH, ref table))
            {
                MessageBox.Show(Resources.ErrorDefFileNotFound, Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);
                return false;
            }
            appContext.ProjectTable = table;
            return true;
        }

        private bool loadProcessDefTable()
        {
            ProcessDefTableData table = new ProcessDefTableData();
            if (!new ProcessDefTableXmlSerializer().XmlDeserialize(AppInitialPath.WUM_LOCAL_PATH, ref table))
            {
                MessageBox.Show(Resources.ErrorDefFileNotFound, Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);
                return false;
            }
            appContext.ProcessDefTable = table;
            return true;
        }

        /// <summary>
        /// Starts the phase of the project's next step.
        /// </summary>
        private void runNextStep()
        {
            ProjectDefData project = appContext.CurrentProject;
            // The non-Sid lists in the order prerequisite, mandatory, option; this set is used for
            // the device check and the download step.
            List<ProjectDefData.ProcessInfo> otherLists = new List<ProjectDefData.ProcessInfo>();
            otherLists.AddRange(project.ListUpdatePrerequisite);
            otherLists.AddRange(project.ListUpdateMandatory);
            otherLists.AddRange(project.ListUpdateOption);

            debugLog.OutWithTag(this, 10, "Next step: " + project.ProjectProgress);
            // The header is marked before the phase starts, so the user sees the step during that
            // phase.
            changeHeaderHighlight(headerPhaseOf(project.ProjectProgress));
            switch (project.ProjectProgress)
            {
                // Each case passes runNextStep as its continuation. That call re-reads
                // ProjectProgress, which afterPhase has just saved, so the next case is picked by
                // whatever progress the phase left in CurrentProject.
                case ProjectDefData.ProjectStatus.Prjst00NotOperated:
                case ProjectDefData.ProjectStatus.Prjst01LicenseAgreement:
                    runPhase(new FormPhaseOnLicenseAgreement(appContext), runNextStep);
                    break;
                case ProjectDefData.ProjectStatus.Prjst02ConfirmationAgreement:
                    runPhase(new FormPhaseOnShowProjectConfirmation(appContext), runNextStep);
                    break;
                case ProjectDefData.ProjectStatus.Prjst03StartAgreement:
                    runPhase(new FormPhaseOnStartProjectAgreement(appContext), runNextStep);
                    break;
                case ProjectDefData.ProjectStatus.Prjst04CheckCompletedProcess:
                    // The Sid processes come first, followed by all the others, and the check
                    // phase works on this combined group.
                    List<ProjectDefData.ProcessInfo> allLists = new List<ProjectDefData.ProcessInfo>(project.ListUpdateSid);
                    allLists.AddRange(otherLists);
                    appContext.CurrentProcessGrope = allLists.ToArray();
                    runPhase(new FormPhaseOnCheckCompletedProcess(appContext), runNextStep);
                    break;
                case ProjectDefData.ProjectStatus.Prjst05UpdateSid:
                    runGroupUpdate(project.ListUpdateSid, ProjectDefData.ProjectStatus.Prjst06CheckDevice);
                    break;
                case ProjectDefData.ProjectStatus.Prjst06CheckDevice:
                    appContext.CurrentProcessGrope = otherLists.ToArray();
                    runPhase(new FormPhaseOnCheckRequirement(appContext), runNextStep);
                    break;
                case ProjectDefData.ProjectStatus.Prjst08Download:
                    // All non-Sid groups are downloaded in one pass before any of them is
                    // installed.
                    runGroupUpdate(otherLists, ProjectDefData.ProjectStatus.Prjst09UpdateMandatory);
                    break;
                case ProjectDefData.ProjectStatus.Prjst09UpdateMandatory:
                    runGroupUpdate(project.ListUpdateMandatory, ProjectDefData.ProjectStatus.Prjst10UpdateCommon);
                    break;
                case ProjectDefData.ProjectStatus.Prjst10UpdateCommon:
                    // Prjst10UpdateCommon works on the prerequisite list.
                    runGroupUpdate(project.ListUpdatePrerequisite, ProjectDefData.ProjectStatus.Prjst11SelectOption);
                    break;
                case ProjectDefData.ProjectStatus.Prjst11SelectOption:
                    appContext.CurrentProcessGrope = project.ListUpdateOption.ToArray();
                    runPhase(new FormPhaseOnSelectUpdateAutomatic(appContext), runNextStep);
                    break;
                case ProjectDefData.ProjectStatus.Prjst12UpdateOption:
                    runGroupUpdate(project.ListUpdateOption, ProjectDefData.ProjectStatus.Prjst13Completed);
                    break;
                // Prjst13Completed and any value not listed above finish the project.
                default:
                    completeProject();
                    break;
            }
        }

        /// <summary>
        /// Runs the phase that the group's earliest process state needs: download, uninstall, its
        /// check, install, its check. With nothing left the progress moves on to nextProgress. At
        /// the download step only the download runs.
        /// </summary>
        private void runGroupUpdate(List<ProjectDefData.ProcessInfo> group, ProjectDefData.ProjectStatus nextProgress)
        {
            appContext.CurrentProcessGrope = group.ToArray();
            // At Prjst08 only downloads run. For example, once no process is left at pstate_0, the
            // progress moves on to Prjst09 even though processes are still at pstate_3, and those
            // are installed when their own group's step runs.
            bool downloadOnly = appContext.CurrentProject.ProjectProgress == ProjectDefData.ProjectStatus.Prjst08Download;

            // The checks go from the earliest state to the latest. For example, with one process
            // at pstate_3 and one at pstate_0, the download runs first; runNextStep then comes
            // back here and, finding none at pstate_0, runs the install.
            if (ProjectDefDataFunc.ExistProcessOnTargetStatus(group, ProjectDefData.ProcessStatus.pstate_0_to_download))
            {
                runPhase(new FormPhaseOnDownloadModules(appContext), runNextStep);
            }
            else if (!downloadOnly && ProjectDefDataFunc.ExistProcessOnTargetStatus(group, ProjectDefData.ProcessStatus.pstate_1_to_uninstall))
            {
                runPhase(new FormPhaseOnUninstall(appContext), runNextStep);
            }
            else if (!downloadOnly && ProjectDefDataFunc.ExistProcessOnTargetStatus(group, ProjectDefData.ProcessStatus.pstate_2_to_check_uninstall))
            {
                runPhase(new FormPhaseOnCheckUninstallResult(appContext), runNextStep);
            }
            else if (!downloadOnly && ProjectDefDataFunc.ExistProcessOnTargetStatus(group, ProjectDefData.ProcessStatus.pstate_3_to_install))
            {
                runPhase(new FormPhaseOnInstall(appContext), runNextStep);
            }
            else if (!downloadOnly && ProjectDefDataFunc.ExistProcessOnTargetStatus(group, ProjectDefData.ProcessStatus.pstate_4_to_check_install))
            {
                runPhase(new FormPhaseOnCheckInstallResult(appContext), runNextStep);
            }
            else
            {
                // The new progress is saved before continuing, so a resumed run starts at
                // nextProgress.
                appContext.CurrentProject.ProjectProgress = nextProgress;
                if (AppContextFunc.SaveProjectDefFile(appContext))
                {
                    runNextStep();
                }
                else
                {
                    endRun();
                }
            }
        }

        /// <summary>
        /// Shows the end, takes the launcher out of the Run key and backs up and clears the
        /// definition folder; the window stays open until the user closes it.
        /// </summary>
        private void completeProject()
        {
            // This phase runs synchronously outside runPhase, so currentPhase stays null and
            // onPhaseFinished is not hooked to it.
            FormPhaseOnFinally phase = new FormPhaseOnFinally(appContext);
            phase.Initialize();
            phase.Run();
            phase.Dispose();

            new RegisterLuncher().UnregisterLuncherInRun();
            AppContextFunc.ClearCurrentDefFiles();
            // The window is not closed here. With runEnded set and no phase running, Cancel closes
            // it and FormClosing does not block the close.
            runEnded = true;
        }

        private void runPhase(FormPhaseCommon phase, Action onSucceeded)
        {
            debugLog.OutWithTag(this, 10, "Run phase " + phase.GetType().Name);
            // These fields are set before Initialize, so any report the phase raises from that
            // point on matches currentPhase in onPhaseFinished.
            currentPhase = phase;
            afterPhaseSucceeded = onSucceeded;
            phase.PhaseFinishedHandler = onPhaseFinished;
            // Cancel is enabled again at the start of every phase.
            button_cancel.Enabled = true;

            // A phase that fails to initialize never runs or reports; it is detached and disposed
            // here, and the run ends without calling the continuation.
            if (!phase.Initialize())
            {
                currentPhase = null;
                phase.CloseWaitDialog();
                phase.Dispose();
                endRun();
                return;
            }
            // Run may return before the phase ends, and the end then arrives through
            // PhaseFinishedHandler.
            phase.Run();
        }

        /// <summary>
        /// The result is handled once the phase has left its own call stack; a second report of
        /// the same phase is ignored.
        /// </summary>
        private void onPhaseFinished(object sender, PhaseEventArgs e)
        {
            // A report from a phase that has already been handled, or from some other object, does
            // not match and is dropped.
            if (sender != currentPhase)
            {
                return;
            }
            FormPhaseCommon phase = currentPhase;
            // Clearing the field here, before the deferred call runs, makes a repeated report fail
            // the check above and stops UI events from reaching the finished phase.
            currentPhase = null;
            // BeginInvoke posts the call to the form's message loop, so the phase is closed and
            // disposed only after its reporting call has returned.
            BeginInvoke(new Action(() => afterPhase(phase, e)));
        }

        private void afterPhase(FormPhaseCommon phase, PhaseEventArgs e)
        {
            debugLog.OutWithTag(this, 10, phase.GetType().Name + " ended: " + e.Result + (e.RequiredRestart ? ", restart required" : ""));
            phase.CloseWaitDialog();
            phase.Dispose();

            // Abort drops the saved definition files. Fail and Suspend keep them, so a later start
            // can resume from the last saved progress.
            if (e.Result == PhaseResult.Abort)
            {
                AppContextFunc.ClearCurrentDefFiles();
                endRun();
                return;
            }
            if (e.Result != PhaseResult.Success)
            {
                endRun();
                return;
            }
            // Before the project is loaded there is nothing to save.
            if (!string.IsNullOrEmpty(appContext.CurrentProject.ProjectDefName) && !AppContextFunc.SaveProjectDefFile(appContext))
            {
                endRun();
                return;
            }
            // The progress is already saved at this point. The restart message is shown only when
            // the launcher was registered, and the run ends either way.
            if (e.RequiredRestart)
            {
                if (new RegisterLuncher().RegisterLuncherInRun())
                {
                    MessageBox.Show(Resources.RestartRequired, Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);
                }
                endRun();
                return;
            }
            // Usually runNextStep, or the next download step during startup.
            afterPhaseSucceeded();
        }

        private void endRun()
        {
            // Form.Close() called from code also reports UserClosing, so runEnded must be set
            // first or FormClosing would cancel the close.
            runEnded = true;
            Close();
        }

        private void button_cancel_Click(object sender, EventArgs e)
        {
            // While no phase runs and the run has not ended, for example while afterPhase is still
            // queued, a click does nothing.
            if (currentPhase != null)
            {
                currentPhase.onClick_cancel();
            }
            else if (runEnded)
            {
                Close();
            }
        }

        /// <summary>
        /// A manual that cannot be opened is reported, as the manual-operation dialog does.
        /// </summary>
        private void button_manual_Click(object sender, EventArgs e)
        {
            try
            {
                // A running phase decides which manual page to open; otherwise the manual index
                // opens.
                if (currentPhase != null)
                {
                    currentPhase.onClick_manual();
                }
                else
                {
                    new LocalManual().OpenManualIndex();
                }
            }
            catch (Exception exp)
            {
                debugLog.OutWithTag(this, 10, "Manual is not opened: " + exp.Message);
                MessageBox.Show(Resources.ErrorResourceFileNotFound, Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);
            }
        }

        /// <summary>
        /// Closing the window during a phase is a cancel of that phase.
        /// </summary>
        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is blocked only while a phase is running and the run has not ended; between
            // phases, or for other close reasons, the window closes.
            if (e.CloseReason == CloseReason.UserClosing && !runEnded && currentPhase != null)
            {
                e.Cancel = true;
                currentPhase.onClick_cancel();
            }
        }

        /// <summary>
        /// The browser's events reach only the running phase and are ignored between phases.
        /// </summary>
        private void webBrowser_mainPanel_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (currentPhase != null)
            {
                currentPhase.onNavigating(e);
            }
        }

        private void webBrowser_mainPanel_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (currentPhase != null)
            {
                currentPhase.onDocumentCompleted(e);
            }
        }

        private void webBrowser_headerPanel_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // One slot exists for each HeaderPhase below FlowOnMax, and the page element whose id
            // equals the enum name fills it. An id missing from the page leaves null, which
            // changeHeaderHighlight skips.
            HtmlElement[] elements = new HtmlElement[(int)HeaderPhase.FlowOnMax];
            for (int i = 0; i < elements.Length; i++)
            {
                elements[i] = webBrowser_headerPanel.Document.GetElementById(((HeaderPhase)i).ToString());
            }
            appContext.FormElements.headerElementUpdate = elements;
            // A step chosen before the page loaded is applied now.
            changeHeaderHighlight(currentHeaderPhase);
        }

        /// <summary>
        /// Marks the step in the header page; until the page is ready (it never is where the
        /// browser control renders nothing) only the step is kept.
        /// </summary>
        private void changeHeaderHighlight(HeaderPhase phase)
        {
            currentHeaderPhase = phase;
            HtmlElement[] elements = appContext.FormElements.headerElementUpdate;
            if (elements == null)
            {
                return;
            }
            for (int i = 0; i < elements.Length; i++)
            {
                if (elements[i] != null)
                {
                    // In this browser control the "className" attribute sets the HTML class.
                    // Exactly the chosen step gets "current", and every other step has its class
                    // cleared.
                    elements[i].SetAttribute("className", i == (int)phase ? "current" : "");
                }
            }
        }

        /// <summary>
        /// Prjst06 and Prjst08 share the download step, Prjst11 and Prjst12 share the option step,
        /// and anything before Prjst05 shows the initialize step.
        /// </summary>
        private static HeaderPhase headerPhaseOf(ProjectDefData.ProjectStatus progress)
        {
            switch (progress)
            {
                case ProjectDefData.ProjectStatus.Prjst05UpdateSid:
                    return HeaderPhase.FlowOnUpdateSid;
                case ProjectDefData.ProjectStatus.Prjst06CheckDevice:
                case ProjectDefData.ProjectStatus.Prjst08Download:
                    return HeaderPhase.FlowOnDownload;
                case ProjectDefData.ProjectStatus.Prjst09UpdateMandatory:
                    return HeaderPhase.FlowOnUpdateModulesMandatory;
                case ProjectDefData.ProjectStatus.Prjst10UpdateCommon:
                    return HeaderPhase.FlowOnUpdateModulesCommon;
                case ProjectDefData.ProjectStatus.Prjst11SelectOption:
                case ProjectDefData.ProjectStatus.Prjst12UpdateOption:
                    return HeaderPhase.FlowOnUpdateSelectedOption;
                case ProjectDefData.ProjectStatus.Prjst13Completed:
                    return HeaderPhase.FlowOnEnd;
                default:
                    return HeaderPhase.FlowOnInitialize;
            }
        }
    }
}
