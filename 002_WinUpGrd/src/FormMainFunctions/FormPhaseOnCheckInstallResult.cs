/*
 * Checks, after an install step, whether each process in the current group that is waiting for an
 * install check was really installed, and sends any that cannot be confirmed to a manual step.
 * Initialize prepares the task-list panel. Run walks appContext.CurrentProcessGrope, moves
 * confirmed processes to the checked state through UpdateProcessState, and collects the rest in
 * listUpdateFailedModules via addUpdateFailedItemList, which also shows them in the list view. The
 * states are saved with AppContextFunc.SaveProjectDefFile before any result is reported. If
 * anything failed, askUserSelfUpdate shows a dialog for the first failed process and decides the
 * outcome itself; otherwise Run ends the phase with Success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WinUpGrd.Properties;
using System.Windows.Forms;
using WinUpGrd.General;


namespace WinUpGrd.FormMainFunctions
{
    class FormPhaseOnCheckInstallResult : FormPhaseCommonListView
    {
        /// <summary>
        /// Processes whose installation could not be confirmed, in the order Run met them; Run
        /// fills it and askUserSelfUpdate takes index 0 as the process offered for manual install.
        /// </summary>
        protected System.Collections.Generic.List<ProcessListViewItem> listUpdateFailedModules = new System.Collections.Generic.List<ProcessListViewItem>();
        public FormPhaseOnCheckInstallResult(AppContext _appContext)
            : base(_appContext)
        {
        }
        /// <summary>
        /// Switches the main form to the task list and resets the list and progress bar; it has no
        /// failure case and always returns true.
        /// </summary>
        public override bool Initialize()
        {
            appContext.FormElements.panel_taskList.Visible = true;
            appContext.FormElements.panel_webBrowser.Visible = false;
            appContext.FormElements.label_current_task_taskList.Text = Resources.TaskCheckingInstallResult;
            appContext.FormElements.listView_taskList.Items.Clear();
            appContext.FormElements.progressBar_taskList.Maximum = 10000;
            appContext.FormElements.progressBar_taskList.Value = 0;
            cancelBreakPhaseSoon = true; // 中断するとき、すぐに中断する。
            return true;
        }

        public override void Run()
        {
            debugLog.OutWithTag(this, 10, "Start phase.");
            // 前回のphaseでエラーが出たときに戻ってくる事があるので、最初にクリアする。
            listUpdateFailedModules.Clear();
            appContext.FormElements.listView_taskList.Items.Clear();

            foreach (ProjectDefData.ProcessInfo targetInfoTmp in appContext.CurrentProcessGrope)
            {
                // Only processes at pstate_4_to_check_install or below are examined, and later
                // states are skipped; a state below it fails the whole phase at once, before
                // anything is saved.
                if (targetInfoTmp.state <= ProjectDefData.ProcessStatus.pstate_4_to_check_install)
                {
                    if (targetInfoTmp.state < ProjectDefData.ProcessStatus.pstate_4_to_check_install)
                    {
                        debugLog.OutWithTag(this, 10, "ProcessStatus is invalid. " + targetInfoTmp.ProcessDefName + "=" + targetInfoTmp.state);
                        phaseEnd(PhaseResult.Fail);
                        return;
                    }
                    ProcessDefInfo pDefInfoTmp = GetProcessInfoFromDefName(targetInfoTmp.ProcessDefName);
                    if (pDefInfoTmp == null)
                    {
                        phaseEnd(PhaseResult.Fail);
                        return;
                    }
                    // A document-only process has nothing to detect, so it gets the "[NoCheck]"
                    // marker and always goes to the failed list, which routes it to a dialog where
                    // the user confirms by hand.
                    if (pDefInfoTmp.ProcessType == ProcessDefInfo.tagProcessType.ProcessTypeOnlyDocument)
                    {
                        pDefInfoTmp.InstallInfo.Detail.ConfirmInfo.FilePathUnconverted = "[NoCheck]";
                        addUpdateFailedItemList(pDefInfoTmp, listUpdateFailedModules);
                        continue;
                    }
                    ProcessInfoFunc.tagInstallState result = ProcessInfoFunc.CheckInstall(pDefInfoTmp);
                    // With no defined way to confirm the install, a process whose silent install
                    // is available is accepted as checked, and one without it is queued for the
                    // user to confirm.
                    if (result == ProcessInfoFunc.tagInstallState.NoCheckOption)
                    {
                        if (pDefInfoTmp.InstallInfo.Detail.Silent.Available)
                        {
                            // 確認方法がなかったものはサイレントでないと失敗を判定できないためエラーにする。
                            UpdateProcessState(targetInfoTmp.ProcessDefName, ProjectDefData.ProcessStatus.pstate_5_checked);
                        }
                        else
                        {
                            // 確認方法がないものは大丈夫なはずなので、抑制できるが、パターンチェックの為一応設定しておく。その状態でチェックすれば、失敗にはならない。
                            addUpdateFailedItemList(pDefInfoTmp, listUpdateFailedModules);
                        }
                        continue;
                    }
                    if (result == ProcessInfoFunc.tagInstallState.Installed)
                    {
                        // 更新成功
                        UpdateProcessState(targetInfoTmp.ProcessDefName, ProjectDefData.ProcessStatus.pstate_5_checked);
                        continue;
                    }
                    if (result == ProcessInfoFunc.tagInstallState.NotInstalled)
                    {
                        // 更新失敗
                        addUpdateFailedItemList(pDefInfoTmp, listUpdateFailedModules);
                        continue;
                    }
                    // Any install state other than NoCheckOption, Installed or NotInstalled fails
                    // the phase without saving.
                    phaseEnd(PhaseResult.Fail);
                    return;
                }
            }

            // チェック結果は記録しておく。# ProcessStates.dat。
            if (AppContextFunc.SaveProjectDefFile(appContext) == false)
            {
                // A failed save ends the phase as Fail even when every check passed.
                phaseEnd(PhaseResult.Fail);
                return;
            }

            // 失敗項目がなければ、終了する。
            if (listUpdateFailedModules.Count > 0)
            {
                // アップデートが失敗したモジュールがあればユーザーに一つ目のリスト項目を選択させる。
                askUserSelfUpdate(listUpdateFailedModules);
                // askUserSelfUpdate decides the phase result from here on, so Run does not call
                // phaseEnd on this path.
                return;
            }
            phaseEnd(PhaseResult.Success);
        }

        /// <summary>
        /// Builds a three-column row (name, status, empty progress) for a failed process and
        /// appends it to the given list. The count is read before Add, so only the row added while
        /// the list is still empty gets ListStatesUpdating; with three failures, row 0 shows
        /// ListStatesUpdating and rows 1 and 2 show ListStatesUpdate, marking the item
        /// askUserSelfUpdate handles first.
        /// </summary>
        protected void addUpdateFailedItemList(ProcessDefInfo pDefInfoTmp, System.Collections.Generic.List<ProcessListViewItem> ListUpdateFailedModules)
        {
            ProcessListViewItem listItemTmp = new ProcessListViewItem();
            ProcessDefInfo.ProcessResourcesSet RCurrentCulture = ProcessInfoFunc.GetCurrentLocaleResourceSet(pDefInfoTmp);
            // Without a resource set for the current locale the error is only logged, DisplayName
            // keeps the value ProcessListViewItem gives it, and the row is still added.
            if (RCurrentCulture == null)
            {
                debugLog.OutWithTag(this, 10, "Error: Process resource data is invalid.");
            }
            else
            {
                listItemTmp.DisplayName = RCurrentCulture.DisplayName;
            }
            listItemTmp.ProcessDefName = pDefInfoTmp.ProcessDefName;
            // The row is put in the control before its text and sub-items are filled; the Refresh
            // at the end redraws it once all are set.
            appContext.FormElements.listView_taskList.Items.Add(listItemTmp.listItem);
            listItemTmp.listItem.Text = listItemTmp.DisplayName;
            listItemTmp.listItem.SubItems.Add(listItemTmp.listsubStatesItem);
            listItemTmp.listsubStatesItem.Text = Resources.ListStatesUpdate;
            listItemTmp.listItem.SubItems.Add(listItemTmp.listsubProgressItem);
            listItemTmp.listsubProgressItem.Text = "";
            if (ListUpdateFailedModules.Count == 0)
            {
                listItemTmp.listsubStatesItem.Text = Resources.ListStatesUpdating;
            }
            debugLog.OutWithTag(this, 10, "[" + listItemTmp.ProcessDefName + "]" + listItemTmp.DisplayName + "をインストール失敗一覧に追加。");
            ListUpdateFailedModules.Add(listItemTmp);
            appContext.FormElements.listView_taskList.Refresh();
        }

        /// <summary>
        /// Handles only the first failed process, looping on a modal dialog until the user picks
        /// Next, confirms a suspension after Back, or the dialog throws. A confirm path containing
        /// "[NoCheck]" selects the no-check dialog, whose Next marks the process checked; otherwise
        /// the manual-install dialog is used, whose Next sets requiredRestart but leaves the stored
        /// state unchanged. Next ends the phase with Success, a dialog exception with Fail.
        /// </summary>
        protected void askUserSelfUpdate(System.Collections.Generic.List<ProcessListViewItem> listInstallFailedModules)
        {
            appContext.FormElements.label_current_task_taskList.Text = Resources.TaskInstallUserManual;
            ProcessListViewItem targetItemTmp = listInstallFailedModules[0];
            ProcessDefInfo pDefInfoTmp = GetProcessInfoFromDefName(targetItemTmp.ProcessDefName);
            // An unknown definition returns without calling phaseEnd.
            if (pDefInfoTmp == null)
            {
                return;
            }
            debugLog.OutWithTag(this, 10, "ユーザーによる手動でのインストールを開始します。:[" + listInstallFailedModules[0].ProcessDefName + "] " + listInstallFailedModules[0].DisplayName);
            bool checkCountinue = pDefInfoTmp.InstallInfo.Detail.ConfirmInfo.FilePath.Contains("[NoCheck]");
            if (checkCountinue)
            {
                UserOperationWithoutCheck userOperation;
                // A new dialog is built on each pass because it is disposed right after Selected
                // is read; Back without a confirmed suspension, or any other choice, shows the
                // dialog again.
                do
                {
                    userOperation = new UserOperationWithoutCheck(appContext, pDefInfoTmp, true);
                    // ユーザーダイアログを出す。
                    try
                    {
                        userOperation.ShowDialog(appContext.FormMainInstance);
                    }
                    catch (Exception)
                    {
                        debugLog.OutWithTag(this, 10, "UserOperationWithoutCheck Dialog has some error.");
                        phaseEnd(PhaseResult.Fail);
                        break;
                    }
                    UserOperationWithoutCheck.UserSelected UserSelectedTmp = userOperation.Selected;
                    userOperation.Dispose();

                    if (UserSelectedTmp == UserOperationWithoutCheck.UserSelected.Next)
                    {
                        UpdateProcessState(pDefInfoTmp.ProcessDefName, ProjectDefData.ProcessStatus.pstate_5_checked);
                        phaseEnd(PhaseResult.Success);
                        break;
                    }
                    if (UserSelectedTmp == UserOperationWithoutCheck.UserSelected.Back)
                    {
                        // A confirmed suspension leaves the loop without calling phaseEnd.
                        if (ConfirmSuspendProject())
                        {
                            break;
                        }
                    }
                } while (true);
                return;
            }
            UserOperation userOperation2;
            do
            {
                // The install phase passes true here and to UserOperationWithoutCheck; the
                // uninstall phase passes false with its own label text.
                userOperation2 = new UserOperation(appContext, pDefInfoTmp, Resources.TaskInstallUserManual, true);
                // ユーザーダイアログを出す。
                try
                {
                    userOperation2.ShowDialog(appContext.FormMainInstance);
                }
                catch (Exception)
                {
                    debugLog.OutWithTag(this, 10, "UserOperation Dialog has some error.");
                    phaseEnd(PhaseResult.Fail);
                    break;
                }

                UserOperation.UserSelected UserSelectedTmp = userOperation2.Selected;
                userOperation2.Dispose();

                if (UserSelectedTmp == UserOperation.UserSelected.Next)
                {
                    // 一度でもMSIあるいは、setupがインストールされた場合、再起動が必要。
                    requiredRestart = true;
                    phaseEnd(PhaseResult.Success);
                    break;
                }
                if (UserSelectedTmp == UserOperation.UserSelected.Back)
                {
                    if (ConfirmSuspendProject())
                    {
                        break;
                    }
                }
            } while (true);
        }
    }
}
