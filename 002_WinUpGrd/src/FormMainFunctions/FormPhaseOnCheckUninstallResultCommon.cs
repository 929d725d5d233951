/*
 * Verifies that modules scheduled for uninstall were really removed, and sends the ones that were
 * not to a manual uninstall by the user. Initialize matches the install-result check but sets
 * isInstall to false. Run takes modules in pstate_2_to_unnstall, checks them with
 * CheckHasUninstalled and moves confirmed removals to pstate_3_to_install. When that check returns
 * 1 without its command having run, CheckHasUpdated decides whether the module can skip straight
 * to pstate_5_checked. Remaining modules are collected in listUninstallFailedModules. After
 * progress is saved, the first of them is offered to the user through askUserSelfUpdate.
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
    abstract class FormPhaseOnCheckUninstallResultCommon : FormPhaseCommonListView
    {
        // アンインストール処理に失敗した対象を格納するリスト
        protected List<ProcessListViewItem> listUninstallFailedModules = new List<ProcessListViewItem>();

        /// <summary>
        /// Set to false in Initialize. The shared manual-operation dialogs receive it and so treat
        /// this flow as uninstall rather than install.
        /// </summary>
        protected Boolean isInstall { get; set; }

        public override Boolean Initialize(FormElements formElements)
        {
            this.isInstall = false;

            form_elements = formElements;
            form_elements.panel_taskList.Visible = true;
            form_elements.panel_webBrowser.Visible = false;
            form_elements.label_current_task_taskList.Text = Properties.Resources.TaskCheckingUnnstallResult;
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

            // Both lists are emptied first so that a repeated Run starts from the saved states
            // without duplicate rows.
            listUninstallFailedModules.Clear();
            form_elements.listView_taskList.Items.Clear();


            // 使用する各リストを走査して実行
            for (int i = 0; i < listOfListCurrentPhaseProcesses.Count; i++)
            {
                ArrayList currentList = (ArrayList)listOfListCurrentPhaseProcesses[i];
                for (int j = 0; j < currentList.Count; j++)
                {
                    ProcessInfo processInfo = (ProcessInfo)currentList[j];

                    // Only modules at or below the to-uninstall state are examined, and later
                    // states are skipped. A state below it is logged as invalid and fails the
                    // phase before anything is saved.
                    if (processInfo.state <= ProcessStates.pstate_2_to_unnstall)
                    {
                        if (processInfo.state < ProcessStates.pstate_2_to_unnstall)
                        {
                            debugLog.OutWithTag(this, 10, "ProcessStates is invalid. " + processInfo.ProcessDefName + "=" + processInfo.state);
                            phaseFailed(true);
                            return;
                        }

                        // ProcessDefにアクセスできるようにする。
                        ProcessDefInfo pDefInfo = GetProcessInfoFromDefName(processInfo.ProcessDefName);
                        if (pDefInfo == null)
                        {
                            phaseFailed(true);
                            return;
                        }


                        // アンインストールが成功してることを確かめる
                        Boolean commandExecuted = false;
                        // CheckHasUninstalled follows the same -1, 0 or 1 contract as the install
                        // check, with commandExecuted telling whether its command ran.
                        int ret = pDefInfo.CheckHasUninstalled(ref commandExecuted);

                        // For -1 the outcome depends on CanUninstallSilently: modules barred from
                        // silent uninstall go to the manual list, and the others move on to the
                        // install step.
                        if (ret == -1)
                        {
                            if (pDefInfo.CanUninstallSilently == false)
                            {
                                // サイレントアンインストールが禁止されている場合は、ユーザによるアンインストール処理に回す

                                addUpdateFailedItemList(pDefInfo, ref listUninstallFailedModules);
                            }
                            else
                            {
                                // サイレントアンインストールが許可されている場合は、
                                // 上記チェックは信用せず成功したことにしておく
                                UpdateProcessState(processInfo.ProcessDefName, ProcessStates.pstate_3_to_install);
                            }
                        }
                        else if (ret == 0)
                        {
                            // A result of 0 always queues the module for manual uninstall.
                            addUpdateFailedItemList(pDefInfo, ref listUninstallFailedModules);
                        }
                        else if (ret == 1)
                        {
                            // A result of 1 with the command run counts as removed, and the module
                            // moves on to the install step via pstate_3_to_install.
                            if (commandExecuted == true)
                            {
                                // アンインストールが正常に成功した時のみ
                                UpdateProcessState(processInfo.ProcessDefName, ProcessStates.pstate_3_to_install);
                            }
                            else
                            {
                                Boolean commandExecuted2 = false;
                                // Example: CheckHasUninstalled gives 1, but its command did not
                                // run. If CheckHasUpdated then gives 1 with its command run, the
                                // module is taken as already installed and jumps to
                                // pstate_5_checked, skipping both uninstall and install. Any other
                                // pair of results queues it for manual uninstall.
                                int ret2 = pDefInfo.CheckHasUpdated(ref commandExecuted2);

                                if ((ret2 == 1) && (commandExecuted2 == true))
                                {
                                    // インストールがすでに完了している場合は、done(5-checked)へ
                                    UpdateProcessState(processInfo.ProcessDefName, ProcessStates.pstate_5_checked);
                                }
                                else
                                {
                                    // アンインストール、インストール完了チェックどちらも失敗ならば、アンインストール失敗リストへ登録する
                                    addUpdateFailedItemList(pDefInfo, ref listUninstallFailedModules);
                                }
                            }
                        }
                        else
                        {
                            // Any return value other than -1, 0 or 1 aborts the phase.
                            phaseFailed(true);
                            return;
                        }
                    }
                }
            }


            // 内容を保存する。
            if (saveProjectProgress(true) == false)
            {
                // State changes made above are saved before any dialog appears. A failed save
                // fails the phase with false.
                phaseFailed(false);
                return;
            }

            // 失敗更新一覧が1つでもあればユーザによるアンインストールを行うように促すダイアログを出現させる
            if (listUninstallFailedModules.Count > 0)
            {
                // Only the first failed module is handed to the dialog, and the phase result is
                // settled inside askUserSelfUpdate.
                askUserSelfUpdate(listUninstallFailedModules);

                return;
            }


            //フェーズの完了
            phaseSucceeded(true);
        }


        /// <summary>
        /// The parameter shares the field's name and hides it inside this method. Every caller
        /// passes the field itself by ref, so both names refer to the same list. The row is added
        /// to the ListView before being filled in, and Refresh at the end redraws it with its final
        /// text.
        /// </summary>
        protected void addUpdateFailedItemList(ProcessDefInfo pDefInfoTmp, ref List<ProcessListViewItem> listUninstallFailedModules)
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
            if (listUninstallFailedModules.Count == 0)
            {
                tmpItem.listsubStatesItem.Text = Properties.Resources.ListStatesUpdating;
            }

            debugLog.OutWithTag(this, 10, "[" + tmpItem.ProcessDefName + "]" + tmpItem.DisplayName + "をアンインストール失敗一覧に追加。");

            // 失敗リストに追加
            listUninstallFailedModules.Add(tmpItem);

            //ListViewを再描画する
            form_elements.listView_taskList.Refresh();
        }

        /// <summary>
        /// アンインストールに失敗したアプリに対して、ユーザによる手動のアンインストールを促す。
        /// </summary>
        /// <param name="listUninstallFailedModules"></param>
        protected void askUserSelfUpdate(List<ProcessListViewItem> listUninstallFailedModules)
        {
            form_elements.label_current_task_taskList.Text = Properties.Resources.TaskUninstallUserManual;

            // Run calls this method only with a non-empty list, and only index 0 is handled. A
            // missing definition returns without settling the phase.
            ProcessListViewItem currentModule = listUninstallFailedModules[0];
            ProcessDefInfo pDefInfo = GetProcessInfoFromDefName(currentModule.ProcessDefName);
            if (pDefInfo == null)
            {
                return;
            }

            debugLog.OutWithTag(this, 10, "ユーザーによる手動でのアンインストールを開始します。:[" + listUninstallFailedModules[0].ProcessDefName + "] " + listUninstallFailedModules[0].DisplayName);

            // UninstallCheckRegKeyの値に[UninstallResult_NoCheck]が入ってたら、確認のための入力を求めない。
            if (pDefInfo.UninstallCheckRegKeyConverted.Contains("[UninstallResult_NoCheck]"))
            {
                UserOperationWithoutCheck userOperationWithoutCheck;

                // The dialog is recreated and disposed on each pass until the user presses Next,
                // or presses Cancel and confirms the suspension. A confirmed suspension breaks
                // out, and the method returns without calling phaseSucceeded or phaseFailed.
                do
                {
                    userOperationWithoutCheck = new UserOperationWithoutCheck(pDefInfo, Properties.Resources.TaskUninstallUserManual, this.isInstall);
                    userOperationWithoutCheck.ShowDialog();

                    UserOperationWithoutCheck.UserSelected selected = userOperationWithoutCheck.Selected;

                    userOperationWithoutCheck.Dispose();

                    if (selected == UserOperationWithoutCheck.UserSelected.Next)
                    {
                        UpdateProcessState(pDefInfo.ProcessDefName, ProcessStates.pstate_3_to_install);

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
                    userOperation = new UserOperation(pDefInfo, Properties.Resources.TaskUninstallUserManual, this.isInstall);
                    userOperation.ShowDialog();

                    UserOperation.UserSelected selected = userOperation.Selected;

                    userOperation.Dispose();

                    if (selected == UserOperation.UserSelected.Next)
                    {
                        // Next here leaves the module's state unchanged; it only sets needRestart
                        // and reports success.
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
