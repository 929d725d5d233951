/*
 * Downloads one definition file for this phase and ends the phase with the result. A subclass
 * fills dlFileInfo through setDownloadDefFileInfo, and Run passes it to startDownloadListItem,
 * which starts an asynchronous download on a CDownloadFiles client. downloadFinished disposes that
 * client and then ends the phase as Success, or sends errors and cancellations back through
 * retryDownloadForLimit until downloadTryNum reaches AppInitialParams.DOWNLOAD_TRY_MAX.
 * dlFileInfo, dlClient and downloadTryNum are shared by every attempt. findTargetProject is a
 * helper for subclasses: it picks the project entry that matches the running OS version, its
 * bitness and the start of the model name.
 */
using DranoLor.Common;
using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;
using WinUpGrd.General;
using WinUpGrd.Common.DownloadFiles;

namespace WinUpGrd.FormMainFunctions
{
    abstract class FormPhaseOnDownloadDefCommon : FormPhaseCommonWebBrowser
    {
        #region public メソッド

        #endregion

        #region private メソッド

        /// <summary>
        /// Holds the target of the single download. The subclass fills it, and
        /// startDownloadListItem checks it on every attempt.
        /// </summary>
        protected class DownloadFileInfo
        {
            public string savePath;
            public Uri url;
        }
        /// <summary>
        /// The same instance is handed by ref to the subclass once and then read again on every
        /// retry, so the URL and path are fixed after the first setup.
        /// </summary>
        private DownloadFileInfo dlFileInfo = new DownloadFileInfo();

        #endregion

        #region protected メソッド

        /// <summary>
        /// Subclasses fill dlItem's url and savePath here. Returning false ends the phase as Fail
        /// before any network check or download.
        /// </summary>
        protected abstract bool setDownloadDefFileInfo(ref DownloadFileInfo dlItem);

        #endregion

        #region メンバ変数

        /// <summary>
        /// Created on first use and disposed and set to null after each completion or failed start,
        /// so each retry builds a new client with its own event subscriptions.
        /// </summary>
        CDownloadFiles dlClient;
        /// <summary>
        /// Counts failed attempts, either download errors or failed starts. It starts at zero and
        /// this class never resets it.
        /// </summary>
        int downloadTryNum;
        #endregion

        #region コンストラクタ
        public FormPhaseOnDownloadDefCommon(AppContext _appContext) : base(_appContext) { }

        ~FormPhaseOnDownloadDefCommon() {
            if (dlClient != null)
            {
                dlClient.Dispose();
                dlClient = null;
            }
        }
        #endregion

        // Operation of FormMainwindow
        #region オーバーライドメソッド
        public override bool Initialize()
        {
            // Initialize settings of UI
            appContext.FormElements.panel_taskList.Visible = false;
            appContext.FormElements.panel_webBrowser.Visible = true;

            appContext.FormElements.label_current_task_taskList.Text = Properties.Resources.TaskInitialize;
            appContext.FormElements.listView_taskList.Items.Clear();
            // The progress bar works on a 0–10000 scale.
            appContext.FormElements.progressBar_taskList.Maximum = 10000;
            appContext.FormElements.progressBar_taskList.Value = 0;

            cancelBreakPhaseSoon = true;

            // Initialization returns false when no network is detected, before the downloading
            // page is loaded into the browser.
            if (!checkNetworkAvailable())
            {
                return false;
            }

            if (!setHtmlResourceOnMainPanel())
            {
                return false;
            }

            return true;
        }

        protected override bool setHtmlResourceOnMainPanel()
        {
            try
            {
                // Any exception from building the Uri or setting it on the browser is reported as
                // the page file not being found.
                appContext.FormElements.webBrowser_mainPanel.Url = new Uri(AppInitialPath.HTML_DEF_FILE_DOWNLOADING);
            }
            catch
            {
                debugLog.OutWithTag(this, "AppInitialPath.HTML_DEF_FILE_DOWNLOADINGが表示できません。");
                MessageBox.Show(Properties.Resources.ErrorDefFileNotFound, Properties.Resources.AppName, MessageBoxButtons.OK);
                return false;
            }

            return true;
        }

        public override void onClick_cancel()
        {
            debugLog.OutWithTag(this, CDebugLog.LogLevel.LV_10, "Exit Application.");
            phaseEnd(PhaseResult.Abort);
        }

        public override void Run()
        {
            debugLog.OutWithTag(this, CDebugLog.LogLevel.LV_10, "Start phase.");
            // Run only starts the download. The phase ends later from downloadFinished or from one
            // of the failure paths.
            downloadDefFile();
        }

        /// <summary>
        /// Returns the first project whose pre-update OS equals the running OS, whose bitness
        /// matches the running OS, and that lists a model name matching the start of the current
        /// model name. It shows a message and returns null when nothing matches or when a bitness
        /// value is unknown.
        /// </summary>
        protected ProjectTableData.TargetProjectInfo findTargetProject() {

            /************ initialize params ***************/
            ProjectTableData projectTable = appContext.ProjectTable;

            CModelNumber modelNumber = new CModelNumber();

            string currentModelName = modelNumber.ModelNumber;
            debugLog.OutWithTag(this, CDebugLog.LogLevel.LV_10, "Current model name= {0}", currentModelName);

            WinVersion currentWinVersion = new WinVersion();

            WinVersion.WINDOWS_OS_TYPE eCurrentWinVer = currentWinVersion.OSType;
            debugLog.OutWithTag(this, CDebugLog.LogLevel.LV_10, "Current OS version= {0}:{1}", (int)eCurrentWinVer, eCurrentWinVer);

            /*********** find target model and OS ***************/
            ProjectTableData.TargetProjectInfo foundTargetProject = null;

            bool doMatch = false;
            // The order of ListTargetProjectInfo decides which project wins when several would
            // match.
            foreach (ProjectTableData.TargetProjectInfo targetProject in projectTable.ListTargetProjectInfo)
            {
                //  Check target OS
                if (targetProject.TargetOsBeforeUpdate == eCurrentWinVer)
                {
                    // A 32-bit project is skipped on a 64-bit OS, and a 64-bit project is skipped
                    // on a 32-bit OS.
                    if (targetProject.TargetOSBit == ProjectInfoBase.tagTargetOSBitType.Type32Bit)
                    {
                        //  continue both 64bit os.
                        if (Environment.Is64BitOperatingSystem)
                        {
                            continue;
                        }
                    }
                    else if (targetProject.TargetOSBit == ProjectInfoBase.tagTargetOSBitType.Type64Bit)
                    {
                        //  continue both 32bit os.
                        if (!Environment.Is64BitOperatingSystem)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // An unknown bitness on any project with the matching OS ends the whole
                        // search with null, even if a later project would have matched.
                        debugLog.OutWithTag(this, CDebugLog.LogLevel.LV_10, Properties.Resources.ErrorDownloadInfoWrong + ", OS bit type is unknown.");
                        MessageBox.Show(Properties.Resources.ErrorDownloadInfoWrong, Properties.Resources.AppName, MessageBoxButtons.OK);
                        return null;
                    }

                    //  Fetch model from list
                    for (int i = 0; i < targetProject.ListTargetModelName.Count; i++)
                    {
                        string targetModelName = targetProject.ListTargetModelName[i];

                        string tmpCurrentModelName = currentModelName;
                        // This is a prefix match: the current name is cut to the target's length.
                        // For example, target "ABC12" and current "ABC12XY" compare as "ABC12" ==
                        // "ABC12". A current name shorter than the target is left whole and so
                        // cannot equal it.
                        if (tmpCurrentModelName.Length > targetModelName.Length)
                        {
                            tmpCurrentModelName = currentModelName.Remove(targetModelName.Length);
                        }

                        //  System target model name that not contains extend info.
                        if (targetModelName == tmpCurrentModelName)
                        {
                            debugLog.OutWithTag(this, "match project : " + targetProject.ProjectDefName);
                            foundTargetProject = targetProject;
                            doMatch = true;
                            break;
                        }

                        if (doMatch)
                        {
                            break;
                        }
                    }

                    if (doMatch)
                    {
                        break;
                    }
                }
            }

            if (!doMatch || foundTargetProject == null)
            {
                debugLog.OutWithTag(this, CDebugLog.LogLevel.LV_10, "対象の機種およびOSリストに該当しませんでした。");
                MessageBox.Show(Properties.Resources.ErrorInvalidModelOrOS, Properties.Resources.AppName, MessageBoxButtons.OK);
                return null;
            }

            return foundTargetProject;
        }
        
        #endregion

        #region メソッド
        void downloadDefFile()
        {
            // dlFileInfo is passed by ref, so the subclass may fill the shared instance or replace
            // it. Retries read the field afterwards.
            bool isSetupDlItemOk = setDownloadDefFileInfo(ref dlFileInfo);
            if (isSetupDlItemOk)
            {
                startDownloadListItem(dlFileInfo);
            }
            else
            {
                phaseEnd(PhaseResult.Fail);
                return;
            }
        }


        /// <summary>
        /// Each attempt checks the network again. A missing network fails the phase at once instead
        /// of counting as a retry.
        /// </summary>
        void startDownloadListItem(DownloadFileInfo dlItem)
        {
            if (!checkNetworkAvailable())
            {
                phaseEnd(PhaseResult.Fail);
                return;
            }

            // A null URL, or a null, empty or whitespace savePath, counts as a definition error.
            // It fails the phase without any retry.
            if (dlItem.url == null
                || String.IsNullOrWhiteSpace(dlItem.savePath)
                || String.IsNullOrEmpty(dlItem.savePath))
            {
                debugLog.OutWithTag(this, CDebugLog.LogLevel.LV_10, Properties.Resources.ErrorDownloadInfoWrong);
                MessageBox.Show(Properties.Resources.ErrorFileInvalid, Properties.Resources.AppName, MessageBoxButtons.OK);
                phaseEnd(PhaseResult.Fail);
                return;
            }

            // A client is built only when none exists, and the two handlers are attached once for
            // each new client.
            if (dlClient == null)
            {
                dlClient = new CDownloadFiles();

                dlClient.DownloadFinished += new AsyncCompletedEventHandler(downloadFinished);
                dlClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloadProgressChanged);
            }

            // True means the download runs asynchronously and ends in downloadFinished. False
            // disposes the client and counts as one failed attempt.
            if (dlClient.StartDownload(dlItem.url, dlItem.savePath))
            {
                return;
            }
            else
            {
                if (dlClient != null)
                {
                    dlClient.Dispose();
                    dlClient = null;
                }

                debugLog.OutWithTag(this, CDebugLog.LogLevel.LV_10, Properties.Resources.ErrorDownloadInfoWrong);
                onDownloadFailed();
            }
        }

        void downloadProgressChanged(Object sender, DownloadProgressChangedEventArgs e)
        {
            return;
        }

        void onDownloadFailed()
        {
            // Example with a limit of 3: failures raise the count to 1, 2 and 3. The first two
            // restart the download, and the third shows the error and fails the phase, so there
            // are three attempts in total.
            downloadTryNum += 1;
            retryDownloadForLimit();
        }

        void onDownloadCanceled()
        {
            // A cancelled download is retried without raising downloadTryNum.
            retryDownloadForLimit();
        }

        /// <summary>
        /// Retries reuse the stored dlFileInfo, so the subclass is not asked for the URL and path
        /// again.
        /// </summary>
        void retryDownloadForLimit()
        {
            if (downloadTryNum < AppInitialParams.DOWNLOAD_TRY_MAX)
            {
                startDownloadListItem(dlFileInfo);
            }
            else
            {
                MessageBox.Show(Properties.Resources.ErrorDownloadFailed, Properties.Resources.AppName, MessageBoxButtons.OK);
                phaseEnd(PhaseResult.Fail);
            }
        }
        /// <summary>
        /// The client is disposed before the result is examined, so a retry through
        /// startDownloadListItem creates a fresh one.
        /// </summary>
        void downloadFinished(Object sender, AsyncCompletedEventArgs e)
        {
            if (dlClient != null)
            {
                dlClient.Dispose();
                dlClient = null;
            }

            // Cancelled is tested before Error, so a cancelled download takes the retry path
            // without counting as a failure.
            if (e.Cancelled)
            {
                debugLog.OutWithTag(this, CDebugLog.LogLevel.LV_10, "定義ファイルのダウンロードがキャンセルされました。");
                onDownloadCanceled();
                return;
            }
            if (e.Error != null)
            {
                debugLog.OutWithTag(this, CDebugLog.LogLevel.LV_10, "定義ファイルのダウンロードが失敗しました。" + e.Error.ToString());
                onDownloadFailed();
                return;
            }

            debugLog.OutWithTag(this, CDebugLog.LogLevel.LV_10, "定義ファイルのダウンロードが完了しました。");
            phaseEnd(PhaseResult.Success);
        }

        #endregion

        #region Controller methods
        #endregion
    }
}
