/*
 * Decides automatically which processes to update by checking whether each one is installed. Run
 * walks the current process group and skips entries that are not-matching, at or past
 * pstate_5_checked, or documents only. It lists the rest in the ListView and then calls
 * startSelectUpdateModule. That method checks, for each listed process, whether its uninstall
 * registry key exists, and marks missing ones pstate_9_not_install_selected. It then ends the
 * phase with Success. Invalid uninstall confirm data throws InvalidDataException, which this class
 * does not catch.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
// デバッグログとか使用しているパブリッククラス使用する
using DranoLor.Common;
// AppContext使用のため
using WinUpGrd;
using WinUpGrd.General;

namespace WinUpGrd.FormMainFunctions
{
    /// <summary>
    /// メインフォーム処理フェーズ処理:更新対象自動判定処理クラス
    /// </summary>
    class FormPhaseOnSelectUpdateAutomatic :
        FormPhaseCommonListView
    {
        /// <summary>
        /// Row i of this list matches item i in startSelectUpdateModule, which reads ProcessDefName
        /// back from it.
        /// </summary>
        List<FormPhaseCommonListView.ProcessListViewItem> listCheckModules = new List<ProcessListViewItem>();

        #region コンスラクタ
        /// <summary>
        /// 初期化処理。
        /// </summary>
        /// <param name="_appContext"></param>
        public FormPhaseOnSelectUpdateAutomatic(AppContext _appContext)
            : base(_appContext)
        {
        }
        #endregion

        #region パブリック メソッド

        /// <summary>
        /// フェーズ処理初期化。フェーズの最初で呼ばれる。
        /// </summary>
        /// <returns>初期化完了した</returns>
        public override bool Initialize()
        {
            // UI Initialization
            // 初期化インターフェース処理。
            appContext.FormElements.panel_taskList.Visible = true;
            appContext.FormElements.panel_webBrowser.Visible = false;
            appContext.FormElements.label_current_task_taskList.Text = Properties.Resources.TaskSelectApplication;
            appContext.FormElements.listView_taskList.Items.Clear();
            // プログレスバーの横幅スケールが狭いため こちらでもスケールを作る
            appContext.FormElements.progressBar_taskList.Maximum = 10000;
            appContext.FormElements.progressBar_taskList.Value = 0;
            cancelBreakPhaseSoon = true;

            // 初期化処理終了
            return true;
        }

        /// <summary>
        /// フェーズ処理実行。フェーズの中で呼ばれる。
        /// </summary>
        public override void Run()
        {
            debugLog.OutWithTag(this, 10, "Start phase.");

            this.listCheckModules.Clear();
            appContext.FormElements.listView_taskList.Items.Clear();

            // Example: an entry at pstate_8_not_mutching, or at or past pstate_5_checked, is
            // skipped silently and keeps its state.
            foreach (ProjectDefData.ProcessInfo procInfo in appContext.CurrentProcessGrope)
            {
                // 処理定義毎の状態のうち、条件不一致でなく更新完了前の状態なら次の処理に進む
                if (
                    (procInfo.state != ProjectDefData.ProcessStatus.pstate_8_not_mutching) &&
                    (procInfo.state < ProjectDefData.ProcessStatus.pstate_5_checked)
                    )
                {
                    // Any remaining entry whose state is not above zero ends the phase with Fail,
                    // and later entries are not examined.
                    if (procInfo.state <= 0)
                    {
                        // 不正な状態のためフェーズを失敗で終了する
                        debugLog.OutWithTag(this, 10,
                            "ProcessStatus is invalid. " +
                            procInfo.ProcessDefName + "=" + procInfo.state);
                        this.phaseEnd(PhaseResult.Fail);
                        return;
                    }

                    // 処理定義を取得する
                    ProcessDefInfo pDefInfoTmp = this.GetProcessInfoFromDefName(procInfo.ProcessDefName);
                    if (pDefInfoTmp == null)
                    {
                        // A missing definition ends the phase with Fail, without a log line of its
                        // own.
                        this.phaseEnd(PhaseResult.Fail);
                        return;
                    }

                    // この処理定義がドキュメント(マニュアル)であればリストに登録しない
                    if (pDefInfoTmp.ProcessType == ProcessDefInfo.tagProcessType.ProcessTypeOnlyDocument)
                    {
                        // Document-only processes get no row and no registry check, so their state
                        // is left unchanged.
                        continue;
                    }

                    this.addSelectItemList(pDefInfoTmp, ref this.listCheckModules);
                }
            }

            if (this.listCheckModules.Count > 0)
            {
                appContext.FormElements.progressBar_taskList.Maximum = this.listCheckModules.Count;
                appContext.FormElements.progressBar_taskList.Value = 0;
                // Everything runs synchronously; startSelectUpdateModule itself calls phaseEnd
                // when all items pass.
                this.startSelectUpdateModule();
            }
            else
            {
                // Nothing to check, so the phase succeeds at once.
                this.phaseEnd(PhaseResult.Success);
            }
        }
        #endregion

        #region プロテクト メソッド

        /// <summary>
        /// クラス メソッド: アプリケーション選択リストアイテム追加。
        /// </summary>
        /// <param name="pDefInfoTmp">登録する項目の処理定義</param>
        /// <param name="ListAppSelect">追加先の選択アプリケーションリスト</param>
        protected void addSelectItemList(ProcessDefInfo pDefInfoTmp, ref List<FormPhaseCommonListView.ProcessListViewItem> ListAppSelect)
        {
            ProcessListViewItem item = new ProcessListViewItem();
            // The item is added before the resource check, so a null resource set still gives a
            // row with DisplayName unset.
            ListAppSelect.Add(item);

            ProcessDefInfo.ProcessResourcesSet resourceSet =
                ProcessInfoFunc.GetCurrentLocaleResourceSet(pDefInfoTmp);
            if (resourceSet == null)
            {
                // This only logs; processing continues with the item.
                debugLog.OutWithTag(this, 10, "Error: Process resource data is invalid.");
            }
            else
            {
                item.DisplayName = resourceSet.DisplayName;
            }
            item.ProcessDefName = pDefInfoTmp.ProcessDefName;

            // ListView表示用設定
            this.appContext.FormElements.listView_taskList.Items.Add(item.listItem);
            item.listItem.Text = item.DisplayName;
            // Sub-items added in this order become the status column and then the progress column.
            item.listItem.SubItems.Add(item.listsubStatesItem);
            item.listsubStatesItem.Text = Properties.Resources.ListStatesSelectApplication;
            item.listItem.SubItems.Add(item.listsubProgressItem);
            item.listsubProgressItem.Text = "";
        }

        /// <summary>
        /// 選択された対象のバージョンアップ削除チェックモジュールを呼び出す
        /// </summary>
        private void startSelectUpdateModule()
        {
            // リストの各アプリケーションについて、アンインストール情報のレジストリキーの有無を確認する
            for (int i = 0; i < this.listCheckModules.Count; i++)
            {
                ProcessDefInfo pDefInfoTmp = this.GetProcessInfoFromDefName(listCheckModules[i].ProcessDefName);

                debugLog.OutWithTag(pDefInfoTmp, 10,
                    "Checking uninstall result... [" + pDefInfoTmp.ProcessDefName + "] ");
                // The confirm info holds the registry root, view and key that decide whether the
                // process counts as installed.
                ProcessDefInfo.ProcessUninstallInfo.ProcessUninstallInfoDetail.UninstallConfirmInfo uninstallDataConfirm =
                    pDefInfoTmp.UninstallInfo.Detail.ConfirmInfo;
                if (uninstallDataConfirm == null)
                {
                    debugLog.OutWithTag(pDefInfoTmp, 10, "Failed. Detail info is null.");
                    // Null confirm info is a definition error; the exception leaves Run without
                    // phaseEnd being called here.
                    throw new InvalidDataException("Detail info is null.");
                }
                if (String.IsNullOrEmpty(uninstallDataConfirm.RegKey) ||
                    String.IsNullOrWhiteSpace(uninstallDataConfirm.RegKey))
                {
                    debugLog.OutWithTag(pDefInfoTmp, 10, "Failed. Reg Key is null.");
                    throw new InvalidDataException("Reg Key is null.");
                }
                // Entries checked here may not skip the installed check, so the [NoCheck] marker
                // is rejected as invalid data.
                if (uninstallDataConfirm.RegKey.Contains("[NoCheck]"))
                {
                    debugLog.OutWithTag(pDefInfoTmp, 10, "Not Confirmed. [NoCheck] keyword was found.");
                    debugLog.OutWithTag(pDefInfoTmp, 10, "Exception: Option group can not have [Nocheck] option.");
                    throw new InvalidDataException("Option group can not have [Nocheck] uninstall option.");
                }
                CReg registryControl = new CReg();
                // A missing key means the process is not installed and is marked
                // pstate_9_not_install_selected; when the key exists the state is left unchanged.
                if (!registryControl.KeyExists(
                    uninstallDataConfirm.RegRoot,
                    uninstallDataConfirm.RegView,
                    uninstallDataConfirm.RegKey))
                {
                    UpdateProcessState(
                        this.listCheckModules[i].ProcessDefName,
                        ProjectDefData.ProcessStatus.pstate_9_not_install_selected);
                }

                // プログレスバーの最大値を listCheckModules.Count に設定
                appContext.FormElements.progressBar_taskList.Maximum = this.listCheckModules.Count;
                // プログレスバーの値を現在の値に設定
                appContext.FormElements.progressBar_taskList.Value = i + 1;
            }

            // Reached only when every listed item passed the data checks above.
            this.phaseEnd(PhaseResult.Success);
        }
        #endregion

        #region 協約メソッド

        /// <summary>
        /// 終了条件に沿ってプロジェクトを保存する 更新：終了に伴う情報の更新と保存
        /// </summary>
        protected override void additionalFuncOnPhaseSucceededBeforeSaveProject()
        {
            // データファイル 処理フェーズが前進するので状態を更新する
            appContext.CurrentProject.ProjectProgress = WinUpGrd.General.ProjectDefData.ProjectStatus.Prjst12UpdateOption;
        }
        #endregion

    }
}
