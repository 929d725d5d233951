/*
 * Runs the silent installers one at a time for processes that are waiting to be installed. Run
 * narrows appContext.CurrentProcessGrope to the entries at pstate_3_to_install and sets the next
 * state of those that need no run: manual, not needed, or already installed. It then saves the
 * project file and queues the rest in listInstallModules, each with a row in the task list view.
 * startInstallListItem launches the item at currentRunProcessListNum through one reused
 * CRunProcess. Its finish event (runProcFinished) or a launch failure (runProcFailed) advances the
 * index and starts the next item, so the phase carries on across events rather than inside one
 * call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using DranoLor.Common;
using WinUpGrd.General;

namespace WinUpGrd.FormMainFunctions
{
    class FormPhaseOnInstall : FormPhaseCommonListView
    {
        public FormPhaseOnInstall(AppContext _appContext)
            : base(_appContext)
        {
        }

        /// <summary>
        /// Created on the first launch and reused for every later item, so runProcFinished is
        /// attached to its event only once; Dispose releases it.
        /// </summary>
        protected CRunProcess runProc;
        /// <summary>
        /// Counts failed launch attempts for the current item; it is reset to 0 whenever the index
        /// moves on.
        /// </summary>
        protected int runProcessTryNum;
        /// <summary>
        /// Index into listInstallModules of the item being installed; runProcFinished and
        /// runProcFailed both act on the item it points to.
        /// </summary>
        protected int currentRunProcessListNum;
        /// <summary>
        /// List-view row data for one queued process, plus the silent install command that will be
        /// run for it.
        /// </summary>
        protected class InstallItem : ProcessListViewItem
        {
            public ProcessDefInfo.ProcessRunCommandInfo installCommand = new ProcessDefInfo.ProcessRunCommandInfo();
        }

        protected List<InstallItem> listInstallModules = new List<InstallItem>();

        public override bool Initialize()
        {
            /* 表示を切り替え */
            appContext.FormElements.panel_taskList.Visible = true;
            appContext.FormElements.panel_webBrowser.Visible = false;

            /* タイトルを設定 */
            appContext.FormElements.label_current_task_taskList.Text = Properties.Resources.TaskInstalling;

            appContext.FormElements.listView_taskList.Items.Clear();

            // Placeholder range only; Run replaces Maximum with the queued item count once that
            // count is known.
            appContext.FormElements.progressBar_taskList.Maximum = 10000;
            appContext.FormElements.progressBar_taskList.Value = 0;

            /* 処理途中のキャンセル処理を有効にする */
            cancelBreakPhaseSoon = false;

            return true;
        }
        public override void Dispose()
        {
            // runProc exists only after at least one launch has been attempted.
            if (runProc != null)
            {
                runProc.Dispose();
            }

            base.Dispose();
        }
        public override void Run()
        {
            /* DEBUG */
            debugLog.OutWithTag(this, 10, "Start phase.");

            // Clearing both the queue and the view lets Run be entered again without leaving stale
            // items or duplicate rows.
            this.listInstallModules.Clear();

            appContext.FormElements.listView_taskList.Items.Clear();

            /* 処理 */
            ProjectDefData.ProcessInfo pDefTmp;
            ProcessDefInfo pDefInfoTmp;
            ProcessInfoFunc.tagInstallState retInstallState;
            for (int i = 0; i < appContext.CurrentProcessGrope.Length; i++)
            {
                pDefTmp = appContext.CurrentProcessGrope[i];
                // Only entries exactly at pstate_3_to_install are handled. Later states are
                // skipped, and an earlier state is logged as invalid and fails the phase.
                if (pDefTmp.state > ProjectDefData.ProcessStatus.pstate_3_to_install)
                {
                    continue;
                }
                if (pDefTmp.state < ProjectDefData.ProcessStatus.pstate_3_to_install)
                {
                    debugLog.OutWithTag(this, 10, "ProcessStatus is invalid. " + pDefTmp.ProcessDefName + "=" + pDefTmp.state);
                    phaseEnd(PhaseResult.Fail);
                    return;
                }

                pDefInfoTmp = this.GetProcessInfoFromDefName(pDefTmp.ProcessDefName);
                if (pDefInfoTmp == null)
                {
                    phaseEnd(PhaseResult.Fail);
                    return;
                }
                if (pDefInfoTmp.ProcessType == ProcessDefInfo.tagProcessType.ProcessTypeOnlyDocument)
                {
                    /* マニュアルでのインストールが必要なのでインストール未チェックにしておく。 */
                    this.UpdateProcessState(pDefTmp.ProcessDefName, ProjectDefData.ProcessStatus.pstate_4_to_check_install);
                    continue;
                }
                if (!pDefInfoTmp.InstallInfo.NeedInstall)
                {
                    /* インストールの必要が無いので処理済みにする。 */
                    this.UpdateProcessState(pDefTmp.ProcessDefName, ProjectDefData.ProcessStatus.pstate_5_checked);
                    continue;
                }

                // Silent Installの実行が不可能
                if (!pDefInfoTmp.InstallInfo.Detail.Silent.Available)
                {
                    this.UpdateProcessState(pDefTmp.ProcessDefName, ProjectDefData.ProcessStatus.pstate_4_to_check_install);
                    continue;
                }

                /* インストール状態を確認して、行うべき処理を決める。 */
                retInstallState = ProcessInfoFunc.CheckInstall(pDefInfoTmp);
                // NoCheckOption means the installed state cannot be probed, so the installer is
                // queued just as for NotInstalled. Any result not handled here fails the phase.
                if (retInstallState == ProcessInfoFunc.tagInstallState.NoCheckOption)
                {
                    this.addInstallItemList(pDefInfoTmp, this.listInstallModules);
                }
                else if (retInstallState == ProcessInfoFunc.tagInstallState.Installed)
                {
                    this.UpdateProcessState(pDefTmp.ProcessDefName, ProjectDefData.ProcessStatus.pstate_5_checked);
                }
                else if (retInstallState == ProcessInfoFunc.tagInstallState.NotInstalled)
                {
                    this.addInstallItemList(pDefInfoTmp, this.listInstallModules);
                }
                else
                {
                    phaseEnd(PhaseResult.Fail);
                    return;
                }
            }

            // パラメータファイルを書き換えて処理状況を保存する
            if (!AppContextFunc.SaveProjectDefFile(appContext))
            {
                // A failed save ends the phase before any installer has been launched.
                phaseEnd(PhaseResult.Fail);
                return;
            }

            if (listInstallModules.Count > 0)
            {
                // 1つの項目でも自分で処理を進めるなら再起動必要。
                requiredRestart = true;
                currentRunProcessListNum = 0;
                runProcessTryNum = 0;

                // From here the bar counts finished items. For example, with 3 queued items it
                // starts at 0 of 3 and runProcFinished adds one per item.
                appContext.FormElements.progressBar_taskList.Maximum = listInstallModules.Count;
                appContext.FormElements.progressBar_taskList.Value = currentRunProcessListNum;

                // 処理を順に実行
                startInstallListItem(currentRunProcessListNum);
            }
            else
            {
                // すでにインストールされていて、処理の必要がなければそのまま終了。実行すべきプロセスが見つからなければ終了。
                phaseEnd(PhaseResult.Success);
            }
        }
        /// <summary>
        /// Builds the list-view row and the queue entry for one process. If no resource set matches
        /// the current locale, only a log line is written; the item is still queued, with
        /// DisplayName left at the item's default. The listInstallModules parameter hides the field
        /// of the same name, and Run passes the field.
        /// </summary>
        protected void addInstallItemList(ProcessDefInfo pDefInfoTmp, List<InstallItem> listInstallModules)
        {
            InstallItem ListInstalled = new InstallItem();
            ProcessDefInfo.ProcessResourcesSet pResSetTmp = ProcessInfoFunc.GetCurrentLocaleResourceSet(pDefInfoTmp);
            if (pResSetTmp == null)
            {
                debugLog.OutWithTag(this, 10, "Error: Process resource data is invalid.");
            }
            else
            {
                ListInstalled.DisplayName = pResSetTmp.DisplayName;
            }

            ListInstalled.ProcessDefName = pDefInfoTmp.ProcessDefName;
            ListInstalled.installCommand = pDefInfoTmp.InstallInfo.Detail.Silent.Command;

            // The row is placed in the view before its text is set. The sub items become the
            // status column and then the progress column, in the order they are added.
            appContext.FormElements.listView_taskList.Items.Add(ListInstalled.listItem);

            ListInstalled.listItem.Text = ListInstalled.DisplayName;
            ListInstalled.listItem.SubItems.Add(ListInstalled.listsubStatesItem);
            ListInstalled.listsubStatesItem.Text = Properties.Resources.ListStatesInstall;

            ListInstalled.listItem.SubItems.Add(ListInstalled.listsubProgressItem);
            ListInstalled.listsubProgressItem.Text = "";

            /* DEBUG */
            debugLog.OutWithTag(this, 10, "[" + ListInstalled.ProcessDefName + "]" + ListInstalled.DisplayName + "をインストール一覧に追加。");

            listInstallModules.Add(ListInstalled);
            appContext.FormElements.listView_taskList.Refresh();
        }
        /// <summary>
        /// Launches the queued item at list_num without waiting for it; completion arrives later
        /// through runProcFinished. Any failure before or at launch goes to runProcFailed, which
        /// may call this method again, so repeated immediate failures recurse through both methods.
        /// </summary>
        protected void startInstallListItem(int list_num)
        {
            debugLog.OutWithTag(this, 10, "インストールを開始します。:[" + listInstallModules[list_num].ProcessDefName + "] " + listInstallModules[list_num].DisplayName);

            /* 実行ファイルを実行する */
            string strFilename, strCommand;
            strFilename = listInstallModules[list_num].installCommand.File;
            strCommand = listInstallModules[list_num].installCommand.Args;

            /* 処理確認 */
            if (SuspendProject())
            {
                // When SuspendProject returns true the item is not launched, nothing else is
                // called here, and the index stays where it is.
                return;
            }

            // cmd, pnputil and msiexec are bare command names, so they skip the file check. The
            // match is exact and case-sensitive, so "MsiExec" would have to exist as a file path.
            if ((strFilename != "cmd") && (strFilename != "pnputil") && (strFilename != "msiexec") && (!CFileExists.FileExists(strFilename)))
            {
                debugLog.OutWithTag(this, 10, "インストール用実行ファイルの情報が間違っています。");
                runProcFailed();
                return;
            }

            if (runProc == null)
            {
                runProc = new CRunProcess();
                runProc.ProcessFinishedHandler += new CRunProcess.ProcessEventHandler(runProcFinished);
                runProc.SynchronizingObject = appContext.FormElements.listView_taskList;
            }

            if (!runProc.StartProcess(strFilename, strCommand, true, ProcessWindowStyle.Normal))
            {
                debugLog.OutWithTag(this, 10, "インストールが開始出来ませんでした。:List[" + list_num + "]");
                runProcFailed();
                return;
            }

            // The row switches to the installing status only after a successful launch; the
            // progress column shows the full command line.
            listInstallModules[list_num].listsubStatesItem.Text = Properties.Resources.ListStatesInstalling;
            listInstallModules[list_num].listsubProgressItem.Text = strFilename + " " + strCommand;

            return;
        }
        /// <summary>
        /// Retries the current item until DOWNLOAD_TRY_MAX attempts, then skips it.
        /// </summary>
        void runProcFailed()
        {
            // The count starts again for each item.
            runProcessTryNum++;
            // For example, with DOWNLOAD_TRY_MAX at 3, the first and second failures give counts 1
            // and 2, which are below 3, so the item is retried. The third failure moves on, so
            // each item gets DOWNLOAD_TRY_MAX attempts in all.
            if (runProcessTryNum < AppInitialParams.DOWNLOAD_TRY_MAX)
            {
                startInstallListItem(currentRunProcessListNum);
                return;
            }
            else
            {
                // 処理状態を更新して、次の項目へ
                UpdateProcessState(listInstallModules[currentRunProcessListNum].ProcessDefName, ProjectDefData.ProcessStatus.pstate_4_to_check_install);

                // An item that is given up on receives the same pstate_4_to_check_install state
                // that runProcFinished sets for a finished one.
                currentRunProcessListNum++;
                runProcessTryNum = 0;
                if (listInstallModules.Count > currentRunProcessListNum)
                {
                    startInstallListItem(currentRunProcessListNum);
                    return;
                }
            }

            // Reached only when the last item fails for the final time; the phase still ends with
            // success.
            phaseEnd(PhaseResult.Success);
        }

        /// <summary>
        /// Finish handler for the running item. It relies on currentRunProcessListNum still
        /// pointing at that item, so the index must change only here or in runProcFailed. The event
        /// arguments are not examined.
        /// </summary>
        protected void runProcFinished(object sender, CRunProcess.ProcessEventArgs e)
        {
            debugLog.OutWithTag(this, 10, "インストールが完了しました。:[" + listInstallModules[currentRunProcessListNum].ProcessDefName + "] " + listInstallModules[currentRunProcessListNum].DisplayName);
            listInstallModules[currentRunProcessListNum].listsubStatesItem.Text = Properties.Resources.ListStatesInstalled;

            // 処理状態を更新して、次の項目へ
            UpdateProcessState(listInstallModules[currentRunProcessListNum].ProcessDefName, ProjectDefData.ProcessStatus.pstate_4_to_check_install);

            // インストール完了
            currentRunProcessListNum++;
            runProcessTryNum = 0;

            // 進捗度を更新
            appContext.FormElements.progressBar_taskList.Maximum = listInstallModules.Count;
            appContext.FormElements.progressBar_taskList.Value = currentRunProcessListNum;
            appContext.FormElements.panel_taskList.Refresh();

            if (listInstallModules.Count > currentRunProcessListNum)
            {
                // 次の処理を開始し、処理を中止する。
                startInstallListItem(currentRunProcessListNum);

                return;
            }
            // After the last item, control passes to onFinallyWaitSuspendDlgClose with null
            // arguments instead of to phaseEnd.
            onFinallyWaitSuspendDlgClose(null, null);
            return;
        }
    }
}
