/*
 * Restricts the install-result check to the primary modules: Run walks only
 * project.ListUpdatePrimary, and the header highlights the primary-modules update step.
 */
using System;

using WinUpGrd.General;

namespace WinUpGrd.FormMainFunctions
{
    /// <summary>
    /// インストール結果の確認処理の、プライマリフェーズ対応クラス
    /// </summary>
    class FormPhaseOnCheckInstallResultPrimary : FormPhaseOnCheckInstallResultCommon
    {
        protected override Boolean setHeaderHighlight(FormElements formElements)
        {
            changeHeaderHighlight(HeaderPhase.FlowOnUpdatePrimaryModulesPhase);

            return true;
        }

        protected override Boolean setListCurrentPhaseProcesses()
        {
            listOfListCurrentPhaseProcesses.Add(project.ListUpdatePrimary);

            return true;
        }
    }
}
