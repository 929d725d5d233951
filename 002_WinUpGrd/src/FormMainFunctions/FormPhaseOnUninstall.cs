/*
 * Runs the silent uninstallers one at a time for processes that are waiting to be uninstalled. Run
 * keeps only the entries at pstate_1_to_uninstall. It moves entries that need no run straight to a
 * later state: install check, waiting to install, or uninstall check. It then saves the project
 * file and queues the rest in listUninstallModules, each with a row in the task list view.
 * startUninstallListItem launches the item at currentRunProcessListNum through one reused
 * CRunProcess. runProcFinished or runProcFailed then advances the index and starts the next item,
 * so the phase spans several events. Every launched or abandoned item ends at
 * pstate_2_to_check_uninstall.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using DranoLor.Common;
using WinUpGrd.General;

namespace WinUpGrd.FormMainFunctions
{
    class FormPhaseOnUninstall : FormPhaseCommonListView
    {
        public FormPhaseOnUninstall(AppContext _appContext)
            : base(_appContext)
        {
        }

        /// <summary>
        /// Made on the first launch and reused for every item, so the finish handler is attached to
        /// its event just once; Dispose releases it.
        /// </summary>
        protected CRunProcess runProc;
        /// <summary>
        /// Counts failed launch attempts for the current item only; it returns to 0 whenever the
        /// index advances.
        /// </summary>
        protected int runProcessTryNum;
        /// <summary>
        /// Position in listUninstallModules of the running item, shared by the start, finish and
        /// failure methods.
        /// </summary>
        protected int currentRunProcessListNum;
        /// <summary>
        /// List-view row data for one queued process, plus the silent uninstall command that will
        /// be run for it.
        /// </summary>
        protected class UninstallItem : ProcessListViewItem
        {
            public ProcessDefInfo.ProcessRunCommandInfo uninstCommand = new ProcessDefInfo.ProcessRunCommandInfo();
        }

        protected List<UninstallItem> listUninstallModules = new List<UninstallItem>();

        public override bool Initialize()
        {
            /* 表示を切り替え */
            appContext.FormElements.panel_taskList.Visible = true;
            appContext.FormElements.panel_webBrowser.Visible = false;

            /* タイトルを設定 */
            appContext.FormElements.label_current_task_taskList.Text = Properties.Resources.TaskUninstalling;

            appContext.FormElements.listView_taskList.Items.Clear();

            // Temporary range only; Run resets Maximum to the number of queued items.
            appContext.FormElements.progressBar_taskList.Maximum = 10000;
            appContext.FormElements.progressBar_taskList.Value = 0;

            /* 処理途中のキャンセル処理を有効にする */
            cancelBreakPhaseSoon = false;

            return true;
        }

        public override void Dispose()
        {
            // runProc is null until the first launch attempt.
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

            // Both the queue and the view are emptied so that a repeated Run does not add
            // duplicate rows.
            this.listUninstallModules.Clear();

            appContext.FormElements.listView_taskList.Items.Clear();

            /* 処理 */
            ProjectDefData.ProcessInfo pDefTmp;
            ProcessDefInfo pDefInfoTmp;
            ProcessInfoFunc.tagUninstallState retUninstallState;
            for (int i = 0; i < appContext.CurrentProcessGrope.Length; i++)
            {
                pDefTmp = appContext.CurrentProcessGrope[i];
                // Only entries exactly at pstate_1_to_uninstall are handled. Higher states are
                // skipped, and a lower state is logged as invalid and fails the phase.
                if (pDefTmp.state > ProjectDefData.ProcessStatus.pstate_1_to_uninstall)
                {
                    continue;
                }
                if (pDefTmp.state < ProjectDefData.ProcessStatus.pstate_1_to_uninstall)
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
                    /* マニュアルでの処理が必要なのでインストール未チェックにしておく。 */
                    this.UpdateProcessState(pDefTmp.ProcessDefName, ProjectDefData.ProcessStatus.pstate_4_to_check_install);
                    continue;
                }
                if (!pDefInfoTmp.UninstallInfo.NeedUninstall)
                {
                    /* アンインストールの必要が無いのでインストール待ちにする。 */
                    this.UpdateProcessState(pDefTmp.ProcessDefName, ProjectDefData.ProcessStatus.pstate_3_to_install);
                    continue;
                }

                // Silent Uninstallの実行が不可能
                if (!pDefInfoTmp.UninstallInfo.Detail.Silent.Available)
                {
                    // Without a silent uninstaller the entry is left for the uninstall check
                    // instead of being run.
                    this.UpdateProcessState(pDefTmp.ProcessDefName, ProjectDefData.ProcessStatus.pstate_2_to_check_uninstall);
                    continue;
                }

                /* アンインストール状態を確認して、行うべき処理を決める。 */
                retUninstallState = ProcessInfoFunc.CheckUninstall(pDefInfoTmp);
                // NoCheckOption means uninstallation cannot be probed, so the uninstaller is
                // queued exactly as for NotUninstalled. A process found already uninstalled goes
                // on to wait for install, and any other result fails the phase.
                if (retUninstallState == ProcessInfoFunc.tagUninstallState.NoCheckOption)
                {
                    this.addUninstallItemList(pDefInfoTmp, this.listUninstallModules);
                }
                else if (retUninstallState == ProcessInfoFunc.tagUninstallState.Uninstalled)
                {
                    this.UpdateProcessState(pDefTmp.ProcessDefName, ProjectDefData.ProcessStatus.pstate_3_to_install);
                }
                else if (retUninstallState == ProcessInfoFunc.tagUninstallState.NotUninstalled)
                {
                    this.addUninstallItemList(pDefInfoTmp, this.listUninstallModules);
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
                // When saving fails, the phase ends before any uninstaller has been started.
                phaseEnd(PhaseResult.Fail);
                return;
            }

            if (listUninstallModules.Count > 0)
            {
                // 1つの項目でも自分で処理を進めるなら再起動必要。
                requiredRestart = true;

                currentRunProcessListNum = 0;
                runProcessTryNum = 0;
                // For example, with 2 queued items the bar reads 0 of 2 now, and runProcFinished
                // raises it to 1 and then 2.
                appContext.FormElements.progressBar_taskList.Maximum = listUninstallModules.Count;
                appContext.FormElements.progressBar_taskList.Value = currentRunProcessListNum;

                // 処理を順に実行
                startUninstallListItem(currentRunProcessListNum);
            }
            else
            {
                // すでにアンインストール済であるか、処理の必要がないので期待通り終了。
                phaseEnd(PhaseResult.Success);
            }
        }
        /// <summary>
        /// Creates one queue entry and its list-view row. If there is no resource set for the
        /// current locale, the failure is only logged and the entry is still queued, keeping the
        /// item's default DisplayName. The parameter shares its name with the field it is given.
        /// </summary>
        protected void addUninstallItemList(ProcessDefInfo pDefInfoTmp, List<UninstallItem> listUninstallModules)
        {
            UninstallItem listUninstalled = new UninstallItem();
            ProcessDefInfo.ProcessResourcesSet pResSetTmp = ProcessInfoFunc.GetCurrentLocaleResourceSet(pDefInfoTmp);
            if (pResSetTmp == null)
            {
                debugLog.OutWithTag(this, 10, "Error: Process resource data is invalid.");
            }
            else
            {
                listUninstalled.DisplayName = pResSetTmp.DisplayName;
            }

            listUninstalled.ProcessDefName = pDefInfoTmp.ProcessDefName;
            listUninstalled.uninstCommand = pDefInfoTmp.UninstallInfo.Detail.Silent.Command;

            // The row joins the view first. Its two sub items are then added as the status column
            // and the progress column, in that order.
            appContext.FormElements.listView_taskList.Items.Add(listUninstalled.listItem);

            listUninstalled.listItem.Text = listUninstalled.DisplayName;
            listUninstalled.listItem.SubItems.Add(listUninstalled.listsubStatesItem);
            listUninstalled.listsubStatesItem.Text = Properties.Resources.ListStatesUninstall;

            listUninstalled.listItem.SubItems.Add(listUninstalled.listsubProgressItem);
            listUninstalled.listsubProgressItem.Text = "";

            /* DEBUG */
            debugLog.OutWithTag(this, 10, "[" + listUninstalled.ProcessDefName + "]" + listUninstalled.DisplayName + "をアンインストール一覧に追加。");

            listUninstallModules.Add(listUninstalled);
            appContext.FormElements.listView_taskList.Refresh();
        }

        /// <summary>
        /// Starts the queued item at list_num and returns at once; the end of the run is reported
        /// by runProcFinished. Failures before or during launch call runProcFailed, which can call
        /// back into this method, so immediate failures recurse between the two.
        /// </summary>
        protected void startUninstallListItem(int list_num)
        {
            debugLog.OutWithTag(this, 10, "アンインストールを開始します。:[" + listUninstallModules[list_num].ProcessDefName + "] " + listUninstallModules[list_num].DisplayName);

            /* 実行ファイルを実行する */
            string strFilename, strCommand;
            strFilename = listUninstallModules[list_num].uninstCommand.File;
            strCommand = listUninstallModules[list_num].uninstCommand.Args;

            /* 処理確認 */
            if (SuspendProject())
            {
                // If SuspendProject returns true nothing is launched and the current index is
                // kept.
                return;
            }

            // The bare command names cmd, pnputil and msiexec bypass the file check. Any other
            // value, including a different spelling or case of those names, must exist as a file.
            if ((strFilename != "cmd") && (strFilename != "pnputil") && (strFilename != "msiexec") && (!CFileExists.FileExists(strFilename)))
            {
                debugLog.OutWithTag(this, 10, "アンインストール用実行ファイルの情報が間違っている");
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
                debugLog.OutWithTag(this, "アンインストールが開始出来なかった");
                runProcFailed();
                return;
            }

            // The uninstalling status and the command line are shown only after a successful
            // launch.
            listUninstallModules[list_num].listsubStatesItem.Text = Properties.Resources.ListStatesUninstalling;
            listUninstallModules[list_num].listsubProgressItem.Text = strFilename + " " + strCommand;

            return;
        }
        /// <summary>
        /// Retries the current item until DOWNLOAD_TRY_MAX attempts, then skips it.
        /// </summary>
        void runProcFailed()
        {
            // The count starts again for each item.
            runProcessTryNum++;
            // For example, if DOWNLOAD_TRY_MAX is 2, the first failure makes the count 1, which is
            // below 2, so the item is retried. The second failure gives up on it, so each item
            // gets DOWNLOAD_TRY_MAX attempts.
            if (runProcessTryNum < AppInitialParams.DOWNLOAD_TRY_MAX)
            {
                startUninstallListItem(currentRunProcessListNum);
                return;
            }
            else
            {
                // プロジェクトパラメータファイルを書き換えて、次からは強制アンインストールにしない。
                // その後、次の項目へ
                UpdateProcessState(listUninstallModules[currentRunProcessListNum].ProcessDefName, ProjectDefData.ProcessStatus.pstate_2_to_check_uninstall);

                // The abandoned item keeps pstate_2_to_check_uninstall, the same state a finished
                // item receives.
                currentRunProcessListNum++;
                runProcessTryNum = 0;
                if (listUninstallModules.Count > currentRunProcessListNum)
                {
                    startUninstallListItem(currentRunProcessListNum);
                    return;
                }
            }

            // Reached only after the last queued item has failed its final attempt; the phase
            // still reports success.
            phaseEnd(PhaseResult.Success);
        }

        /// <summary>
        /// Handles the end of the running uninstaller. currentRunProcessListNum must still point at
        /// that item, so only this method and runProcFailed advance it. The event arguments are
        /// ignored.
        /// </summary>
        protected void runProcFinished(object sender, CRunProcess.ProcessEventArgs e)
        {
            debugLog.OutWithTag(this, 10, "アンインストールが完了しました。:[" + listUninstallModules[currentRunProcessListNum].ProcessDefName + "] " + listUninstallModules[currentRunProcessListNum].DisplayName);
            listUninstallModules[currentRunProcessListNum].listsubStatesItem.Text = Properties.Resources.ListStatesUninstalled;

            // プロジェクトパラメータファイルを書き換えて、次からは強制アンインストールにしない。
            // その後、次の項目へ
            this.UpdateProcessState(listUninstallModules[currentRunProcessListNum].ProcessDefName, ProjectDefData.ProcessStatus.pstate_2_to_check_uninstall);

            // アンインストール完了
            currentRunProcessListNum++;
            runProcessTryNum = 0;

            // 進捗度を更新
            appContext.FormElements.progressBar_taskList.Maximum = listUninstallModules.Count;
            appContext.FormElements.progressBar_taskList.Value = currentRunProcessListNum;
            appContext.FormElements.panel_taskList.Refresh();

            if (listUninstallModules.Count > currentRunProcessListNum)
            {
                // 次の処理を開始し、処理を中止する。
                startUninstallListItem(currentRunProcessListNum);

                return;
            }
            // Once every queued item has finished, control goes to onFinallyWaitSuspendDlgClose
            // with null arguments instead of to phaseEnd.
            onFinallyWaitSuspendDlgClose(null, null);
            return;
        }
    }
}
