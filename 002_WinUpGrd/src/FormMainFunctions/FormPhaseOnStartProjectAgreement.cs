/*
 * Shows the project's start agreement page and chooses the resource set for the current UI culture
 * itself instead of calling ProjectDefDataFunc. It requests a network check and needs the agree
 * checkbox and the next button. It ignores the open button, and on success it records
 * Prjst04CheckCompletedProcess as the project's progress.
 */
using System.Threading;
using System.Windows.Forms;
using WinUpGrd.General;

namespace WinUpGrd.FormMainFunctions
{
    class FormPhaseOnStartProjectAgreement : FormPhaseOnAskAgreementCommon
    {
        public FormPhaseOnStartProjectAgreement(AppContext _appContext)
            : base(_appContext)
        {
        }

        protected override bool needCheckNetwork()
        {
            return true;
        }
        protected override bool setHtmlResourceOnMainPanel()
        {
            ProjectDefData.ProjectResourcesSet pResSetTmp;
            try
            {
                // Defaults to the first set; an empty or null list throws here and is caught below
                // as a display failure.
                pResSetTmp = appContext.CurrentProject.ListProjectResourcesSet[0];
                // The loop has no break, so the last set whose LocaleId equals the UI LCID wins.
                // For example, with sets for 1033 and 1041 and a UI LCID of 1041, the second set
                // is used; with no match, the first stays.
                foreach (ProjectDefData.ProjectResourcesSet pResLoop in appContext.CurrentProject.ListProjectResourcesSet)
                {
                    if (Thread.CurrentThread.CurrentUICulture.LCID == pResLoop.LocaleId)
                    {
                        pResSetTmp = pResLoop;
                    }
                }

                htmlResourceOnMainPanel = pResSetTmp.DocResource.UrlStartAgreement;
                appContext.FormElements.webBrowser_mainPanel.Url = new System.Uri(htmlResourceOnMainPanel);
            }
            catch
            {
                debugLog.OutWithTag(this, htmlResourceOnMainPanel + "が表示できません。");
                MessageBox.Show(Properties.Resources.ErrorResourceFileNotFound, Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);
                return false;
            }

            return true;
        }
        protected override bool checkNeedHtmlElement(AgreementHtmlElements agreementHtmlElements)
        {
            if ((agreementHtmlElements.checkbox_agree == null) || (agreementHtmlElements.button_next == null))
            {
                return false;
            }

            return true;
        }

        protected override void onMyHandlerClickOnButtonOpen()
        {
            /* ライセンスの．．．画面で使わないボタン。 */ 
        }

        protected override void additionalFuncOnPhaseSucceededBeforeSaveProject()
        {
            appContext.CurrentProject.ProjectProgress = ProjectDefData.ProjectStatus.Prjst04CheckCompletedProcess;
        }
    }
}
