/*
 * Marks processes whose goal is already met so that later phases skip them. Run walks
 * appContext.CurrentProcessGrope in order. Entries with state above 0 are logged and left alone,
 * and document-only processes are passed over. For every other entry the current install or
 * uninstall state is probed. A process that needs installing and is found installed is moved to
 * pstate_5_checked, and so is one that needs no install but needs uninstalling and is found
 * uninstalled; any other entry keeps its state. The phase fails only when a definition name cannot
 * be resolved, and otherwise ends with success.
 */
using System;
using DranoLor.Common;
using WinUpGrd.General;

namespace WinUpGrd.FormMainFunctions
{
    class FormPhaseOnCheckCompletedProcess : FormPhaseCommonListView
    {
        public FormPhaseOnCheckCompletedProcess(AppContext _appContext)
            : base(_appContext)
        {
        }

        public override bool Initialize()
        {
            /* 表示を切り替え */
            appContext.FormElements.panel_taskList.Visible = true;
            appContext.FormElements.panel_webBrowser.Visible = false;

            /* タイトルを設定 */
            appContext.FormElements.label_current_task_taskList.Text = Properties.Resources.TaskCheckModulesUpdateStates;

            appContext.FormElements.listView_taskList.Items.Clear();

            // Run never moves the progress bar, so it stays at 0 of 10000 for this whole phase.
            appContext.FormElements.progressBar_taskList.Maximum = 10000;
            appContext.FormElements.progressBar_taskList.Value = 0;

            /* 処理途中のキャンセル処理を有効にする */
            cancelBreakPhaseSoon = true;

            return true;
        }
        public override void Run()
        {
            /* DEBUG */
            debugLog.OutWithTag(this, 10, "Start phase.");

            appContext.FormElements.listView_taskList.Items.Clear();

            debugLog.OutWithTag(this, 10, "Checking completed process...");

            /* 処理 */
            ProjectDefData.ProcessInfo pDefTmp;
            ProcessDefInfo pDefInfoTmp;
            for (int i = 0; i < appContext.CurrentProcessGrope.Length; i++)
            {
                pDefTmp = appContext.CurrentProcessGrope[i];
                // Only entries whose state is 0 or below are examined further.
                if (pDefTmp.state > 0)
                {
                    debugLog.OutWithTag(this, 10, "[{0}] has been checked.", pDefTmp.ProcessDefName);
                    continue;
                }

                pDefInfoTmp = this.GetProcessInfoFromDefName(pDefTmp.ProcessDefName);
                if (pDefInfoTmp == null)
                {
                    // A single unresolvable name ends the phase at once, and the entries after it
                    // are never visited.
                    debugLog.OutWithTag(this, 10, "Error: [{0}] process info is null.", pDefTmp.ProcessDefName);
                    phaseEnd(PhaseResult.Fail);
                    return;
                }
                if (pDefInfoTmp.ProcessType == ProcessDefInfo.tagProcessType.ProcessTypeOnlyDocument)
                {
                    continue;
                }
                if (pDefInfoTmp.InstallInfo.NeedInstall)
                {
                    if (ProcessInfoFunc.CheckInstall(pDefInfoTmp) == ProcessInfoFunc.tagInstallState.Installed)
                    {
                        debugLog.OutWithTag(this, 10, "[{0}] has been installed, skip this process.", pDefTmp.ProcessDefName);

                        /* 後でパラメータファイルを書き換えるためにデータだけ処理済み完了の状態にする。 */
                        /* 処理済み完了として更新 */
                        this.UpdateProcessState(pDefTmp.ProcessDefName, ProjectDefData.ProcessStatus.pstate_5_checked);
                    }
                }
                else if (pDefInfoTmp.UninstallInfo.NeedUninstall)
                {
                    // This branch is reached only when NeedInstall is false, so a process that
                    // needs both steps is judged by its install state alone.
                    if (ProcessInfoFunc.CheckUninstall(pDefInfoTmp) == ProcessInfoFunc.tagUninstallState.Uninstalled)
                    {
                        debugLog.OutWithTag(this, 10, "[{0}] has been uninstalled and not need install, skip this process.", pDefTmp.ProcessDefName);

                        /* 後でパラメータファイルを書き換えるためにデータだけ処理済み完了の状態にする。 */
                        /* 処理済み完了として更新 */
                        this.UpdateProcessState(pDefTmp.ProcessDefName, ProjectDefData.ProcessStatus.pstate_5_checked);
                    }
                }
            }

            phaseEnd(PhaseResult.Success);

            return;
        }
        protected override void additionalFuncOnPhaseSucceededBeforeSaveProject()
        {
            // Records Prjst05UpdateSid as the project's progress stage for a successful run of
            // this phase.
            appContext.CurrentProject.ProjectProgress = ProjectDefData.ProjectStatus.Prjst05UpdateSid;
        }
    }
}
