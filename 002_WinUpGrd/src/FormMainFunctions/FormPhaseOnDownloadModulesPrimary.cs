/*
 * Restricts the module download phase to the primary modules. Only project.ListUpdatePrimary is
 * handed to the common download code, and the header highlights the primary-modules update step.
 */
using System;

using WinUpGrd.Common.DebugLog;
using WinUpGrd.General;
using WinUpGrd.General.ProjectDef;

namespace WinUpGrd.FormMainFunctions
{
    /// <summary>
    /// 各モジュールのダウンロード処理の、プライマリフェーズ対応クラス
    /// </summary>
    class FormPhaseOnDownloadModulesPrimary : FormPhaseOnDownloadModulesCommon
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
