/*
 * Shows the project's license agreement page for the current locale in the main web browser panel,
 * as one variant of FormPhaseOnAskAgreementCommon. It asks for a network check and needs only the
 * agree checkbox and the next button in the page. It ignores the open button, and on success it
 * records Prjst02ConfirmationAgreement as the project's progress.
 */
using System.Windows.Forms;
using WinUpGrd.General;

namespace WinUpGrd.FormMainFunctions
{
    class FormPhaseOnLicenseAgreement : FormPhaseOnAskAgreementCommon
    {
        public FormPhaseOnLicenseAgreement(AppContext _appContext)
            : base(_appContext)
        {
        }

        protected override bool needCheckNetwork()
        {
            return true;
        }
        protected override bool setHtmlResourceOnMainPanel()
        {
            // 最初に条件を満たすHTMLパスを取得
            ProjectDefData.ProjectResourcesSet pResSetTmp = ProjectDefDataFunc.GetCurrentLocaleResourceSet(appContext.CurrentProject);
            if (pResSetTmp == null)
            {
                debugLog.OutWithTag(this, "Error: Project resource data is invalid.");
                // Without a resource set for the current locale there is no URL to show, so the
                // page load is reported as failed.
                return false;
            }

            try
            {
                htmlResourceOnMainPanel = pResSetTmp.DocResource.UrlLicenseAgreement;
                // The Uri constructor throws on a null or malformed address; the catch below turns
                // that into an error dialog and a false result.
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
            /* ライセンスの．．．画面では使わないボタン。 */
        }
        protected override void additionalFuncOnPhaseSucceededBeforeSaveProject()
        {
            appContext.CurrentProject.ProjectProgress = ProjectDefData.ProjectStatus.Prjst02ConfirmationAgreement;
        }
    }
}
