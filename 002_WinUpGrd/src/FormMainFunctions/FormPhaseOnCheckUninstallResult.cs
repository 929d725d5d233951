/*
 * Checks, after an uninstall step, whether each process in the current group that is waiting for
 * an uninstall check was really removed, and sends any that were not to a manual uninstall dialog.
 * Run walks appContext.CurrentProcessGrope and moves removed processes on to pstate_3_to_install.
 * Processes that the install check already finds installed go straight to pstate_5_checked, and
 * the rest are collected in listUninstallFailedModules through addUpdateFailedItemList. The states
 * are saved with AppContextFunc.SaveProjectDefFile before a result is reported. If anything
 * failed, askUserSelfUpdate deals with the first failed process and decides the outcome; otherwise
 * Run ends the phase with Success.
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
    class FormPhaseOnCheckUninstallResult : FormPhaseCommonListView
    {
        /// <summary>
        /// Processes whose removal could not be confirmed, in the order Run met them; it is passed
        /// by reference to addUpdateFailedItemList, so entries land in this field, and
        /// askUserSelfUpdate handles index 0.
        /// </summary>
        protected System.Collections.Generic.List<ProcessListViewItem> listUninstallFailedModules = new System.Collections.Generic.List<ProcessListViewItem>();
        public FormPhaseOnCheckUninstallResult(AppContext _appContext)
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
            appContext.FormElements.label_current_task_taskList.Text = Resources.TaskCheckingUnnstallResult;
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
            listUninstallFailedModules.Clear();
            appContext.FormElements.listView_taskList.Items.Clear();

            foreach (ProjectDefData.ProcessInfo targetInfoTmp in appContext.CurrentProcessGrope)
            {
                // Only states at or below to-check-uninstall are examined; later states are skipped.
                if (targetInfoTmp.state <= ProjectDefData.ProcessStatus.pstate_2_to_check_uninstall)
                {
                    // A state below to-check-uninstall is invalid at this point and fails the whole
                    // phase.
                    if (targetInfoTmp.state < ProjectDefData.ProcessStatus.pstate_2_to_check_uninstall)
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
                    ProcessInfoFunc.tagUninstallState result = ProcessInfoFunc.CheckUninstall(pDefInfoTmp);
                    // With no defined way to confirm removal, a process whose silent uninstall is
                    // available moves on to the install step, and one without it is queued for the
                    // user to confirm.
                    if (result == ProcessInfoFunc.tagUninstallState.NoCheckOption)
                    {
                        if (pDefInfoTmp.UninstallInfo.Detail.Silent.Available)
                        {
                            // 確認方法がなかったものはサイレントでないと失敗を判定できないためエラーにする。
                            UpdateProcessState(targetInfoTmp.ProcessDefName, ProjectDefData.ProcessStatus.pstate_3_to_install);
                        }
                        else
                        {
                            // 確認方法がないものは大丈夫なはずなので、抑制できるが、パターンチェックの為一応設定しておく。その状態でチェックすれば、失敗にはならない。
                            addUpdateFailedItemList(pDefInfoTmp, ref listUninstallFailedModules);
                        }
                        continue;
                    }
                    if (result == ProcessInfoFunc.tagUninstallState.Uninstalled)
                    {
                        // 更新成功
                        UpdateProcessState(targetInfoTmp.ProcessDefName, ProjectDefData.ProcessStatus.pstate_3_to_install);
                        continue;
                    }
                    if (result == ProcessInfoFunc.tagUninstallState.NotUninstalled)
                    {
                        // 更新失敗
                        try
                        {
                            // A process that was not removed but already passes the install check
                            // has both remaining steps skipped and is marked checked. An exception
                            // from CheckInstall is swallowed by the empty catch, so that process
                            // is treated as not installed and goes to the failed list.
                            if (ProcessInfoFunc.CheckInstall(pDefInfoTmp) == ProcessInfoFunc.tagInstallState.Installed)
                            {
                                // アンインストールが漏れただけなので、最新版にしてしまう。
                                UpdateProcessState(targetInfoTmp.ProcessDefName, ProjectDefData.ProcessStatus.pstate_5_checked);
                                continue;
                            }
                        }
                        catch
                        {
                        }
                        // アップデート失敗とみなす。
                        addUpdateFailedItemList(pDefInfoTmp, ref listUninstallFailedModules);
                        continue;
                    }
                    // Any uninstall state other than NoCheckOption, Uninstalled or NotUninstalled
                    // fails the phase without saving.
                    phaseEnd(PhaseResult.Fail);
                    return;
                }
            }

            // チェック結果は記録しておく。 #ProcessStates.dat。
            if (AppContextFunc.SaveProjectDefFile(appContext) == false)
            {
                // A failed save ends the phase as Fail even when every check passed.
                phaseEnd(PhaseResult.Fail);
                return;
            }

            // 失敗項目がなければ、終了する。
            if (listUninstallFailedModules.Count > 0)
            {
                // アップデートが失敗したモジュールがあればユーザーに一つ目のリスト項目を選択させる。
                askUserSelfUpdate(listUninstallFailedModules);
                // askUserSelfUpdate decides the phase result from here on, so Run does not call
                // phaseEnd on this path.
                return;
            }
            phaseEnd(PhaseResult.Success);
        }

        /// <summary>
        /// Builds a three-column row (name, status, empty progress) for a failed process and
        /// appends it to the list passed in; the parameter shares its name with the field and is
        /// the one used here. The count is read before Add, so with two failures row 0 shows
        /// ListStatesUpdating and row 1 shows ListStatesUpdate, marking the item askUserSelfUpdate
        /// handles first.
        /// </summary>
        protected void addUpdateFailedItemList(ProcessDefInfo pDefInfoTmp, ref System.Collections.Generic.List<ProcessListViewItem> listUninstallFailedModules)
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
            if (listUninstallFailedModules.Count == 0)
            {
                listItemTmp.listsubStatesItem.Text = Resources.ListStatesUpdating;
            }
            debugLog.OutWithTag(this, 10, "[" + listItemTmp.ProcessDefName + "]" + listItemTmp.DisplayName + "をアンインストール失敗一覧に追加。");
            listUninstallFailedModules.Add(listItemTmp);
            appContext.FormElements.listView_taskList.Refresh();
        }

        /// <summary>
        /// Handles only the first failed process, looping on a modal dialog until the user picks
        /// Next, confirms a suspension after Back, or the dialog throws. A registry confirm key
        /// containing "[NoCheck]" selects the no-check dialog, whose Next moves the process to
        /// pstate_3_to_install. Otherwise the manual-uninstall dialog is used, whose Next sets
        /// requiredRestart but leaves the stored state unchanged. Next ends the phase with Success,
        /// a dialog exception with Fail.
        /// </summary>
        protected void askUserSelfUpdate(System.Collections.Generic.List<ProcessListViewItem> listUninstallFailedModules)
        {
            appContext.FormElements.label_current_task_taskList.Text = Resources.TaskUninstallUserManual;
            ProcessListViewItem targetItemTmp = listUninstallFailedModules[0];
            ProcessDefInfo pDefInfoTmp = GetProcessInfoFromDefName(targetItemTmp.ProcessDefName);
            // An unknown definition returns without calling phaseEnd.
            if (pDefInfoTmp == null)
            {
                return;
            }
            debugLog.OutWithTag(this, 10, "ユーザーによる手動でのアンインストールを開始します。:[" + listUninstallFailedModules[0].ProcessDefName + "] " + listUninstallFailedModules[0].DisplayName);
            bool checkCountinue = pDefInfoTmp.UninstallInfo.Detail.ConfirmInfo.RegKey.Contains("[NoCheck]");
            if (checkCountinue)
            {
                UserOperationWithoutCheck userOperation;
                // A new dialog is built on each pass because it is disposed right after Selected
                // is read; Back without a confirmed suspension, or any other choice, shows the
                // dialog again.
                do
                {
                    userOperation = new UserOperationWithoutCheck(appContext, pDefInfoTmp, false);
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
                        UpdateProcessState(pDefInfoTmp.ProcessDefName, ProjectDefData.ProcessStatus.pstate_3_to_install);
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
                // The uninstall phase passes false here and to UserOperationWithoutCheck, where
                // the install phase passes true.
                userOperation2 = new UserOperation(appContext, pDefInfoTmp, Resources.TaskUninstallUserManual, false);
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
