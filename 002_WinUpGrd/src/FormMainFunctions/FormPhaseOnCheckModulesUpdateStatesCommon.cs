/*
 * Before updating, finds the modules that are already up to date and takes them out of the work.
 * Initialize prepares the task-list panel and loads the project definition. It then lets the
 * subclass set the header highlight and the lists to scan. Run checks each module still at or
 * below pstate_0_start with CheckHasUpdated and moves confirmed ones to pstate_5_checked. Only a
 * missing process definition stops the phase, and Run itself saves nothing.
 */
using System;
using System.Collections;

using WinUpGrd.Common.DebugLog;
using WinUpGrd.General;
using WinUpGrd.General.ProjectDef;
using WinUpGrd.General.ProcessDef;


namespace WinUpGrd.FormMainFunctions
{
    /// <summary>
    /// 各モジュールの更新状態の確認処理の共通部分。
    /// </summary>
    abstract class FormPhaseOnCheckModulesUpdateStatesCommon : FormPhaseCommonListView
    {

        /// <summary>
        /// Here the header is highlighted before the lists are chosen, the reverse of the install
        /// and uninstall checks. A failure in either step returns false.
        /// </summary>
        public override Boolean Initialize(FormElements formElements)
        {
            // 共通
            form_elements = formElements;
            form_elements.panel_taskList.Visible = true;
            form_elements.panel_webBrowser.Visible = false;
            form_elements.label_current_task_taskList.Text = Properties.Resources.TaskCheckModulesUpdateStates;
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

            // ヘッダーの項目に色を付ける
            if (setHeaderHighlight(formElements) == false)
            {
                return false;
            }

            // このフェーズで使用されるリストを取得する。
            if (setListCurrentPhaseProcesses() == false)
            {
                return false;
            }


            return true;
        }


        public override void Run()
        {
            debugLog.OutWithTag(this, 10, "Run {0} Phase.", this.ToString());

            // Only the list view is cleared; this phase adds no rows to it.
            form_elements.listView_taskList.Items.Clear();


            // 使用する各リストを走査して実行
            for (int i = 0; i < listOfListCurrentPhaseProcesses.Count; i++)
            {
                ArrayList currentList = (ArrayList)listOfListCurrentPhaseProcesses[i];
                for (int j = 0; j < currentList.Count; j++)
                {
                    ProcessInfo processInfo = (ProcessInfo)currentList[j];

                    // Modules already past the start state are left alone, so states set by other
                    // phases are not overwritten.
                    if (processInfo.state <= ProcessStates.pstate_0_start)
                    {
                        // ProcessDefにアクセスできるようにする。
                        ProcessDefInfo pDefInfo = GetProcessInfoFromDefName(processInfo.ProcessDefName);
                        if (pDefInfo == null)
                        {
                            phaseFailed(true);
                            return;
                        }


                        // インストールがすでに終了して、アップデートが必要ない状態かどうかを調べる。
                        Boolean commandExecuted = false;
                        int ret = pDefInfo.CheckHasUpdated(ref commandExecuted);

                        // Only a result of 1 with the check command actually run marks a module as
                        // done. Results of -1, 0, any other value, or 1 without execution all
                        // leave the module in its current state, without failing the phase.
                        if (ret != -1)
                        {
                            if (ret == 1)
                            {
                                if (commandExecuted == true)
                                {
                                    // 更新済みの場合は更新対象から外す
                                    UpdateProcessState(processInfo.ProcessDefName, ProcessStates.pstate_5_checked);
                                }
                            }
                        }
                    }
                }
            }

            //フェーズの完了
            phaseSucceeded(true);
        }
    }
}
