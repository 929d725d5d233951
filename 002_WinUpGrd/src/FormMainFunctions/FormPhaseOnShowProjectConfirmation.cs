/*
 * Shows the project confirmation page from a fixed AppInitialPath location rather than from
 * project data, so no network check is requested up front. Unlike the other agreement pages it
 * also requires an open button. Pressing that button opens the locale's project confirmation URL
 * through the shell and then enables the agree checkbox. On success it records
 * Prjst03StartAgreement as the project's progress.
 */
using System.Windows.Forms;
using WinUpGrd.General;

namespace WinUpGrd.FormMainFunctions
{
    class FormPhaseOnShowProjectConfirmation : FormPhaseOnAskAgreementCommon
    {
        public FormPhaseOnShowProjectConfirmation(AppContext _appContext)
            : base(_appContext)
        {
        }

        protected override bool needCheckNetwork()
        {
            return false;
        }
        protected override bool setHtmlResourceOnMainPanel()
        {
            try
            {
                htmlResourceOnMainPanel = AppInitialPath.HTML_CONFIRMATION_AGREEMENT;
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
            // All three elements must be present in the page, including the open button that the
            // other agreement pages do not need.
            if ((agreementHtmlElements.button_open == null) || (agreementHtmlElements.checkbox_agree == null) || (agreementHtmlElements.button_next == null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The network is checked at click time, because this handler opens a URL taken from the
        /// project resources. If that check fails, or no resource set matches the locale, the
        /// checkbox is left as it was.
        /// </summary>
        protected override void onMyHandlerClickOnButtonOpen()
        {
            /* OPENボタンが押されたときの処理 */
            if (!checkNetworkAvailable())
            {
                return;
            }

            // 最初に条件を満たすHTMLパスを取得
            ProjectDefData.ProjectResourcesSet pResSetTmp = ProjectDefDataFunc.GetCurrentLocaleResourceSet(appContext.CurrentProject);
            if (pResSetTmp == null)
            {
                debugLog.OutWithTag(this, "Error: Project resource data is invalid.");
                return;
            }

            // 確認用URLを取得
            string DwUrl = pResSetTmp.DocResource.UrlProjectConfirmation;

            // 条件記載のサイトを開く。
            System.Diagnostics.Process.Start(DwUrl);
            // This handler enables the agree checkbox only after the confirmation URL has been
            // handed to Process.Start.
            agreementHtmlElements.checkbox_agree.Enabled = true;
            return;
        }
        protected override void additionalFuncOnPhaseSucceededBeforeSaveProject()
        {
            appContext.CurrentProject.ProjectProgress = ProjectDefData.ProjectStatus.Prjst03StartAgreement;
        }
    }
}
