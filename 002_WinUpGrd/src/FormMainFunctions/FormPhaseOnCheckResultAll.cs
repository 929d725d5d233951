/*
 * Runs the already-updated check over every module list in a fixed order: primary, before-OS, OS
 * upgrade, after-OS and selected-only. The header highlights the download step, and the project is
 * flagged once the phase succeeds.
 */
using System;

using WinUpGrd.General;

namespace WinUpGrd.FormMainFunctions
{
    /// <summary>
    /// 全体の更新状態を確認するフェーズ
    /// </summary>
    class FormPhaseOnCheckResultAll : FormPhaseOnCheckModulesUpdateStatesCommon
    {
        protected override Boolean setHeaderHighlight(FormElements formElements)
        {
            changeHeaderHighlight(HeaderPhase.FlowOnDownloadPhase);
            return true;
        }

        protected override Boolean setListCurrentPhaseProcesses()
        {
            // Run walks these lists in the order they are added here.
            listOfListCurrentPhaseProcesses.Add(project.ListUpdatePrimary);
            listOfListCurrentPhaseProcesses.Add(project.ListUpdateBeforeOS);
            listOfListCurrentPhaseProcesses.Add(project.ListOSUpgradeProcess);
            listOfListCurrentPhaseProcesses.Add(project.ListUpdateAfterOS);
            listOfListCurrentPhaseProcesses.Add(project.ListUpdateOnlySelected);

            return true;
        }

        /// <summary>
        /// Marks the project as having had its module states checked by setting
        /// HasCheckedModuleStates.
        /// </summary>
        protected override void additionalFuncOnPhaseSucceededBeforeSaveProject()
        {
            // 状態確認完了フラグを立てる
            project.HasCheckedModuleStates = true;
        }
    }
}
