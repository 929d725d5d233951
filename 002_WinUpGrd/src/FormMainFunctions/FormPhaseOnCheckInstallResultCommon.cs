/*
 * Verifies, after modules were installed, that each install really took effect, and sends the ones
 * that did not to a manual install by the user. Initialize switches the form to the task-list
 * panel and loads the project definition. It then lets the subclass choose the process lists and
 * the header highlight. Run walks those lists and checks each module in the installed state with
 * CheckHasUpdated. Confirmed modules are marked checked, and the rest are queued in
 * listUpdateFailedModules and shown as list-view rows. After progress is saved, an empty failure
 * list ends the phase successfully; otherwise askUserSelfUpdate opens a dialog for the first
 * failed module.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using WinUpGrd.Common.DebugLog;
using WinUpGrd.General;
using WinUpGrd.General.ProjectDef;
using WinUpGrd.General.ProcessDef;



namespace WinUpGrd.FormMainFunctions
{
    /// <summary>
    /// Subclasses supply setListCurrentPhaseProcesses and setHeaderHighlight. Initialize must run
    /// before Run, because it sets form_elements, loads the project and fills
    /// listOfListCurrentPhaseProcesses.
    /// </summary>
    abstract class FormPhaseOnCheckInstallResultCommon : FormPhaseCommonListView
    {
        // インストールに失敗した対象を格納するリスト
        protected List<ProcessListViewItem> listUpdateFailedModules = new List<ProcessListViewItem>();

        /// <summary>
        /// Handed to the manual-operation dialogs. Initialize sets it to true here, while the
        /// uninstall-result check sets false on its own copy, so the same dialogs can tell the two
        /// flows apart.
        /// </summary>
        protected Boolean isInstall { get; set; }

        /// <summary>
        /// Returns false at the first failing step: the project definition load, the list choice or
        /// the header highlight. By then the panels and the label have already been switched.
        /// </summary>
        public override Boolean Initialize(FormElements formElements)
        {
            this.isInstall = true;

            form_elements = formElements;
            form_elements.panel_taskList.Visible = true;
            form_elements.panel_webBrowser.Visible = false;
            form_elements.label_current_task_taskList.Text = Properties.Resources.TaskCheckingInstallResult;
            form_elements.listView_taskList.Items.Clear();


            // ProgressBar初期値
            form_elements.progressBar_taskList.Maximum = 10000;
            form_elements.progressBar_taskList.Value = 0;

            //ここまで来たらフェーズ強制中断
            cancelBreakPhaseSoon = true;

            // プロジェクト定義ファイルを読み込む
            if (loadProjectDefFile(pConst.PROJECT_DEF_LOCAL_PATH) == false)
            {
                return false;
            }

            // このフェーズで使用されるリストを取得する。
            if (setListCurrentPhaseProcesses() == false)
            {
                return false;
            }

            // ヘッダーの項目に色を付ける
            if (setHeaderHighlight(formElements) == false)
            {
                return false;
            }

            return true;
        }


        public override void Run()
        {
            debugLog.OutWithTag(this, 10, "Run {0} Phase.", this.ToString());

            // Both the failure list and the list view are emptied first. A repeated Run therefore
            // rebuilds them from the current states instead of adding duplicate rows.
            this.listUpdateFailedModules.Clear();
            form_elements.listView_taskList.Items.Clear();


            // 使用する各リストを走査して実行
            for (int i = 0; i < listOfListCurrentPhaseProcesses.Count; i++)
            {
                ArrayList currentList = (ArrayList)listOfListCurrentPhaseProcesses[i];
                for (int j = 0; j < currentList.Count; j++)
                {
                    ProcessInfo processInfo = (ProcessInfo)currentList[j];

                    // Only modules at or below the installed state are examined. States ordered
                    // after it are skipped, so modules already marked checked are not checked
                    // again.
                    if (processInfo.state <= ProcessStates.pstate_4_installed)
                    {
                        // A state below installed is logged as invalid and fails the whole phase
                        // at once, before anything is saved.
                        if (processInfo.state < ProcessStates.pstate_4_installed)
                        {
                            debugLog.OutWithTag(this, 10, "ProcessStates is invalid. " + processInfo.ProcessDefName + "=" + processInfo.state);
                            phaseFailed(true);
                            return;
                        }

                        // ProcessDefにアクセスできるようにする。
                        ProcessDefInfo pDefInfo = GetProcessInfoFromDefName(processInfo.ProcessDefName);
                        // A process name with no matching definition fails the phase immediately.
                        if (pDefInfo == null)
                        {
                            phaseFailed(true);
                            return;
                        }


                        // インストールが成功してることを確かめる
                        Boolean commandExecuted = false;
                        // CheckHasUpdated returns -1, 0 or 1, and commandExecuted reports
                        // separately whether the check command ran. Any other return value fails
                        // the phase further down.
                        int ret = pDefInfo.CheckHasUpdated(ref commandExecuted);

                        if (ret == -1)
                        {
                            if (pDefInfo.CanInstallSilently == false)
                            {
                                // サイレントインストールが禁止されている場合は失敗一覧へ回す

                                addUpdateFailedItemList(pDefInfo, ref listUpdateFailedModules);
                            }
                            else
                            {
                                // サイレントインストールが許可されている場合は、
                                // 上記チェックは信用せず成功したことにしておく
                                UpdateProcessState(processInfo.ProcessDefName, ProcessStates.pstate_5_checked);
                            }
                        }
                        else if (ret == 0)
                        {
                            // A result of 0 always sends the module to the manual-install list.
                            addUpdateFailedItemList(pDefInfo, ref listUpdateFailedModules);
                        }
                        else if (ret == 1)
                        {
                            // A result of 1 counts as confirmed only when the check command
                            // actually ran. A 1 without execution is handled like a failure.
                            if (commandExecuted == true)
                            {
                                // 更新済みであることが確認できた場合はチェック済みにする
                                UpdateProcessState(processInfo.ProcessDefName, ProcessStates.pstate_5_checked);
                            }
                            else
                            {
                                addUpdateFailedItemList(pDefInfo, ref listUpdateFailedModules);
                            }
                        }
                        else
                        {
                            // Any return value other than -1, 0 or 1 aborts the phase without
                            // saving.
                            phaseFailed(true);
                            return;
                        }
                    }
                }
            }


            // 内容を保存する。
            if (saveProjectProgress(true) == false)
            {
                // Progress, including the pstate_5_checked updates made above, is saved before any
                // dialog appears. A failed save fails the phase with false, unlike the other
                // failures in this method.
                phaseFailed(false);
                return;
            }

            // 失敗更新一覧が1つでもあればユーザによる手動の更新を行うように促すダイアログを出現させる
            if (listUpdateFailedModules.Count > 0)
            {
                // Only the first failed module gets a dialog. The phase result is settled inside
                // askUserSelfUpdate, so Run returns here instead of calling phaseSucceeded.
                askUserSelfUpdate(listUpdateFailedModules);

                return;
            }


            //フェーズの完了
            phaseSucceeded(true);
        }


        /// <summary>
        /// Builds a list-view row for a module that failed the check and appends it to the given
        /// list. Every caller in this class passes the field listUpdateFailedModules by ref. The
        /// row is added to the ListView before its text and subitems are filled in. Because the
        /// same ListViewItem object is edited afterwards, those values show after the Refresh at
        /// the end.
        /// </summary>
        protected void addUpdateFailedItemList(ProcessDefInfo pDefInfoTmp, ref List<ProcessListViewItem> ListUpdateFailedModules)
        {
            ProcessListViewItem tmpItem = new ProcessListViewItem();
            tmpItem.DisplayName = pDefInfoTmp.DisplayName;
            tmpItem.ProcessDefName = pDefInfoTmp.ProcessDefName;


            // リストアイテムに追加していって、親（表示）を更新させる
            form_elements.listView_taskList.Items.Add(tmpItem.listItem);
            tmpItem.listItem.Text = tmpItem.DisplayName;
            tmpItem.listItem.SubItems.Add(tmpItem.listsubStatesItem);
            tmpItem.listsubStatesItem.Text = Properties.Resources.ListStatesUpdate;
            tmpItem.listItem.SubItems.Add(tmpItem.listsubProgressItem);
            tmpItem.listsubProgressItem.Text = "";


            // 先頭のアイテムはStatesが更新中になる
            if (ListUpdateFailedModules.Count == 0)
            {
                tmpItem.listsubStatesItem.Text = Properties.Resources.ListStatesUpdating;
            }

            debugLog.OutWithTag(this, 10, "[" + tmpItem.ProcessDefName + "]" + tmpItem.DisplayName + "をインストール失敗一覧に追加。");

            // 失敗リストに追加
            ListUpdateFailedModules.Add(tmpItem);

            //ListViewを再描画する
            form_elements.listView_taskList.Refresh();
        }


        /// <summary>
        /// インストールに失敗したアプリがあった際に、ユーザによる手動のインストールを促す。
        /// </summary>
        /// <param name="listInstallFailedModules"></param>
        protected void askUserSelfUpdate(List<ProcessListViewItem> listInstallFailedModules)
        {
            form_elements.label_current_task_taskList.Text = Properties.Resources.TaskInstallUserManual;

            // Only index 0 is used, and Run calls this method only when the list has at least one
            // entry. If that module's definition cannot be found, the method returns without
            // settling the phase.
            ProcessListViewItem currentModule = listInstallFailedModules[0];
            ProcessDefInfo pDefInfo = GetProcessInfoFromDefName(currentModule.ProcessDefName);
            if (pDefInfo == null)
            {
                return;
            }

            debugLog.OutWithTag(this, 10, "ユーザーによる手動でのインストールを開始します。:[" + listInstallFailedModules[0].ProcessDefName + "] " + listInstallFailedModules[0].DisplayName);

            // UpdatedFilePathの値に[InstallResult_NoCheck]が入ってたら、確認のための入力を求めない。
            if (pDefInfo.UpdatedFilePathConverted.Contains("[InstallResult_NoCheck]"))
            {
                UserOperationWithoutCheck userOperationWithoutCheck;

                // The dialog is recreated and shown again until the user presses Next, or presses
                // Cancel and confirms the suspension; any other choice loops back. Each instance
                // is disposed right after its Selected value is read. After a confirmed suspension
                // the loop breaks, and the method returns without calling phaseSucceeded or
                // phaseFailed.
                do
                {
                    userOperationWithoutCheck = new UserOperationWithoutCheck(pDefInfo, Properties.Resources.TaskInstallUserManual, this.isInstall);
                    userOperationWithoutCheck.ShowDialog();

                    UserOperationWithoutCheck.UserSelected selected = userOperationWithoutCheck.Selected;

                    userOperationWithoutCheck.Dispose();

                    if (selected == UserOperationWithoutCheck.UserSelected.Next)
                    {
                        UpdateProcessState(pDefInfo.ProcessDefName, ProcessStates.pstate_5_checked);

                        phaseSucceeded(true);
                        return;
                    }
                    else if (selected == UserOperationWithoutCheck.UserSelected.Cancel)
                    {
                        // ユーザによる手動作業を中断する場合の
                        // 更新作業を中断するかどうかの確認処理
                        if (ConfirmSuspendProject())
                        {
                            // OKの場合はループを抜けて終了
                            break;
                        }
                    }
                } while (true);
            }
            else
            {
                // 自動確認可能アプリの場合
                UserOperation userOperation;

                do
                {
                    userOperation = new UserOperation(pDefInfo, Properties.Resources.TaskInstallUserManual, this.isInstall);
                    userOperation.ShowDialog();

                    UserOperation.UserSelected selected = userOperation.Selected;

                    userOperation.Dispose();

                    if (selected == UserOperation.UserSelected.Next)
                    {
                        // Next here leaves the module's state unchanged. It only sets needRestart
                        // and reports the phase as succeeded.
                        needRestart = true;
                        phaseSucceeded(true);
                        return;
                    }
                    else if (selected == UserOperation.UserSelected.Cancel)
                    {
                        // ユーザによる手動作業を中断する場合の
                        // 更新作業を中断するかどうかの確認処理
                        if (ConfirmSuspendProject())
                        {
                            // OKの場合はループを抜けて終了
                            break;
                        }
                    }
                } while (true);
            }
        }
    }
}
