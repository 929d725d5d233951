/*
 * Runs a download phase: for each process still waiting to be downloaded, it queues that process's
 * manual and/or installer package, then handles the queue one entry at a time. Each entry is
 * downloaded, and then either the downloaded exe is run to extract itself or the file is copied
 * into place. Control moves by events: startDownloadListItem starts an asynchronous download,
 * downloadFinished hands off to startExtractOrMoveListItem, and the copy result or extractFinished
 * reaches onExtractOrMoveSuccessed, which starts the next index. A Forms timer cancels downloads
 * that stop growing so they are retried. The index, a retry counter shared by download and
 * extraction, and byte totals that drive the progress bar are shared state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;
using WinUpGrd.General;
using WinUpGrd.Common.DownloadFiles;
using WinUpGrd.Common.RunProcess;
using WinUpGrd.Common.FileSize;
using WinUpGrd.Common.FileExists;

namespace WinUpGrd.FormMainFunctions
{
    /// <summary>
    /// The base class supplies form_elements, project data, process-state updates, dialogs and the
    /// phaseSucceeded/phaseFailed outcomes used throughout.
    /// </summary>
    abstract class FormPhaseOnDownloadModulesCommon : FormPhaseCommonListView
    {
        /// <summary>
        /// One queued file: where it comes from, where it is saved, and what happens to it after
        /// download.
        /// </summary>
        protected class DownloadExtractItem : FormPhaseCommonListView.DownloadListItem
        {
            /// <summary>
            /// When not blank, this process is set to pstate_1_to_uninstall once this entry has
            /// been extracted or copied. Only the last entry needed for a process carries it, so
            /// the state advances only after all of that process's files are in place.
            /// </summary>
            public string endedProcessDefName = "";
            /// <summary>
            /// True sends the file through startCopyListItem; false runs it as a self-extracting
            /// exe in startExtractListItem.
            /// </summary>
            public bool moveOnly;
            /// <summary>
            /// Passed to the extractor as the -f: argument; used only when moveOnly is false.
            /// </summary>
            public string extractDirectory;
            /// <summary>
            /// Full destination file path for the copy; used only when moveOnly is true.
            /// </summary>
            public string moveDestinationPath;
        }

        /// <summary>
        /// Ordered work queue built by Run; entries are processed strictly in order, indexed by
        /// currentDLListNum.
        /// </summary>
        List<DownloadExtractItem> listDounloadModules = new List<DownloadExtractItem>();

        /// <summary>
        /// Created on first use and then reused, so its event handlers are attached only once.
        /// </summary>
        CDownloadFiles dlClient;
        /// <summary>
        /// Also created lazily and reused, for the same reason as dlClient.
        /// </summary>
        CRunProcess runProc;

        /// <summary>
        /// Attempts counted for the current entry; download failures, stalls and extract/copy
        /// failures all add to it, and it is reset to 0 after a successful download and when moving
        /// to the next entry.
        /// </summary>
        int downloadTryNum;
        int currentDLListNum;

        /// <summary>
        /// Sum of the expected sizes of all queued files; it grows in downloadProgressChanged when
        /// a size was not known in advance.
        /// </summary>
        private long totalDownloadSize { get; set; }
        /// <summary>
        /// Sum of the sizes of downloads that have finished.
        /// </summary>
        private long totalDownloadedFileSize { get; set; }
        /// <summary>
        /// Finished downloads plus the bytes received so far for the current one; the stall timer
        /// compares successive values of it.
        /// </summary>
        private long totalDownloadedBytes { get; set; }
        /// <summary>
        /// Sum of the sizes of entries already extracted or copied; together with
        /// totalDownloadedFileSize it gives the bar its two halves.
        /// </summary>
        private long totalExtractedFileSize { get; set; }

        /// <summary>
        /// Prepares the task-list view and loads the data Run needs; each check returns false at
        /// the first failure and skips the steps after it.
        /// </summary>
        public override bool Initialize(FormElements formElements)
        {
            this.form_elements = formElements;

            this.form_elements.panel_taskList.Visible = true;
            this.form_elements.panel_webBrowser.Visible = false;
            this.form_elements.label_current_task_taskList.Text = Properties.Resources.TaskDownloadListing;

            this.form_elements.listView_taskList.Items.Clear();

            // The bar works in hundredths of a percent, so 10000 means 100%.
            this.form_elements.progressBar_taskList.Maximum = 10000;
            this.form_elements.progressBar_taskList.Value = 0;

            this.cancelBreakPhaseSoon = false;

            // ネットワークが使用可能かチェックする
            if (!this.checkNetworkAvailable())
            {
                return false;
            }

            // プロジェクト定義情報を取得する
            if (!this.loadProjectDefFile(pConst.PROJECT_DEF_LOCAL_PATH))
            {
                return false;
            }

            // ヘッダ情報を設定する
            if (!this.setHeaderHighlight(formElements))
            {
                return false;
            }

            // 行程ステータスの取得
            if (!this.setListCurrentPhaseProcesses())
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Builds the queue from the current phase's processes and starts the first download, or
        /// ends the phase at once when nothing needs downloading.
        /// </summary>
        public override void Run()
        {
            debugLog.OutWithTag(this, 10, "Run {0} Phase.", this.ToString());

            // Same list object as the field, passed by ref to addDownloadItemList; clearing it
            // empties the queue from any earlier run.
            List<DownloadExtractItem> refListDounloadModules = listDounloadModules;
            refListDounloadModules.Clear();

            this.form_elements.listView_taskList.Items.Clear();

            totalDownloadSize = 0;
            totalDownloadedFileSize = 0;
            totalExtractedFileSize = 0;

            // Cancel stays disabled while file sizes are fetched over the network for every entry.
            this.form_elements.button_cancel.Enabled = false;

            // ダウンロードモジュール一覧の取得
            showWaitDialog();
            // The outer list groups processes; each inner ArrayList holds ProjectDef.ProcessInfo
            // objects.
            for (int i = 0; i < listOfListCurrentPhaseProcesses.Count; i++)
            {
                ArrayList listCurrentProcesses = (ArrayList)listOfListCurrentPhaseProcesses[i];

                for (int j = 0; j < listCurrentProcesses.Count; j++)
                {
                    ProjectDef.ProcessInfo currentProcessTmp = (ProjectDef.ProcessInfo)listCurrentProcesses[j];

                    // States above pstate_0_to_download are already past this phase and are
                    // skipped.
                    if (currentProcessTmp.state <= ProjectDef.ProcessStates.pstate_0_to_download)
                    {
                        // A state below the first valid one means the project data is
                        // inconsistent, so the whole phase fails.
                        if (currentProcessTmp.state < ProjectDef.ProcessStates.pstate_0_to_download)
                        {
                            debugLog.OutWithTag(this, 10, "ProcessStates is invalid. " + currentProcessTmp.ProcessDefName + "=" + currentProcessTmp.state);

                            phaseFailed(true);

                            return;
                        }

                        ProcessDef.ProcessDefInfo pDefInfoTmp = GetProcessInfoFromDefName(currentProcessTmp.ProcessDefName);
                        if (pDefInfoTmp == null)
                        {
                            phaseFailed(true);

                            return;
                        }

                        // With nothing to fetch, the process goes straight to the next state
                        // without a queue entry.
                        if (!pDefInfoTmp.ManualNeed && !pDefInfoTmp.InstallerDownloadNeed)
                        {
                            UpdateProcessState(currentProcessTmp.ProcessDefName, ProjectDef.ProcessStates.pstate_1_to_uninstall);
                            continue;
                        }

                        if (!addDownloadItemList(pDefInfoTmp, ref refListDounloadModules))
                        {
                            phaseFailed(true);

                            return;
                        }
                    }
                }
            }
            CloseWaitDialog();

            this.form_elements.button_cancel.Enabled = true;

            // ダウンロードモジュール一覧からダウンロード
            if (refListDounloadModules.Count > 0)
            {
                // Shows the grand total, e.g. 1234567 bytes becomes "(1,234,567 bytes)".
                this.form_elements.label_current_task_taskList.Text = Properties.Resources.TaskDownloading + " (" + string.Format("{0:#,0} bytes)", totalDownloadSize);

                currentDLListNum = 0;

                this.form_elements.progressBar_taskList.Maximum = 10000;
                this.form_elements.progressBar_taskList.Value = 0;

                downloadTryNum = 0;

                // Only the first download is started here; every later one is started from
                // onExtractOrMoveSuccessed.
                startDownloadListItem(currentDLListNum);
            }
            else
            {
                // An empty queue needs no timer or callbacks, so the phase succeeds directly.
                phaseSucceeded(true);
                return;
            }
        }

        /// <summary>
        /// Queues the manual (when ManualNeed) before the installer (when InstallerDownloadNeed)
        /// for one process, fetching each size up front. Returns false after showing a message when
        /// a size cannot be read or the definition data throws.
        /// </summary>
        bool addDownloadItemList(ProcessDef.ProcessDefInfo pDefInfoTmp, ref List<DownloadExtractItem> refListDounloadModules)
        {
            DownloadExtractItem procManual = new DownloadExtractItem();
            DownloadExtractItem procInstaller = new DownloadExtractItem();

            DownloadFileSize dlFileSize = new DownloadFileSize();

            // The process-ending marker goes on the installer when there is one, since it is
            // queued last; otherwise it goes on the manual.
            if (pDefInfoTmp.InstallerDownloadNeed)
            {
                procInstaller.endedProcessDefName = pDefInfoTmp.ProcessDefName;
            }
            else if (pDefInfoTmp.ManualNeed)
            {
                procManual.endedProcessDefName = pDefInfoTmp.ProcessDefName;
            }
            else
            {
                return true;
            }

            // Bad definition strings can throw here, e.g. from new Uri or Path.GetFileName; such
            // errors are reported as a broken definition file.
            try
            {
                // プロセス手順書をダウンロードリストに追加
                if (pDefInfoTmp.ManualNeed)
                {
                    procManual.ProcessDefName = pDefInfoTmp.ProcessDefName;
                    procManual.DisplayName = "｢" + pDefInfoTmp.DisplayName + "｣の手順書";
                    // The file is saved under MY_PAC_FOLDER_PATH with the file name taken from the
                    // download path.
                    procManual.savePath = Path.Combine(pConst.MY_PAC_FOLDER_PATH, Path.GetFileName(pDefInfoTmp.DlPathProcessManualConverted));
                    procManual.url = new Uri(pDefInfoTmp.DlPathProcessManualConverted);

                    long dlFileSizeTmp = 0;

                    // The size is needed before download so the overall byte total and progress
                    // ratio are known; a failed lookup stops the whole phase.
                    if (dlFileSize.GetDownloadFileSize(procManual.url, out dlFileSizeTmp))
                    {
                        procManual.fileSize = dlFileSizeTmp;
                        totalDownloadSize += procManual.fileSize;
                    }
                    else
                    {
                        MessageBox.Show(WinUpGrd.Properties.Resources.ErrorDownloadFailed, WinUpGrd.Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);

                        return false;
                    }

                    // The comparison is exact, so only ".exe" selects extraction; every other
                    // extension is copied to ExtractPathProcessManualConverted.
                    string procManualExt = Path.GetExtension(procManual.savePath);

                    // An exe manual is run as a self-extractor into the manual folder.
                    if (procManualExt == ".exe")
                    {
                        procManual.moveOnly = false;
                        procManual.extractDirectory = ConvertSpetialPath.ManualFolder;
                    }
                    else if (procManualExt == ".html")
                    {
                        procManual.moveOnly = true;
                        procManual.moveDestinationPath = pDefInfoTmp.ExtractPathProcessManualConverted;
                    }
                    else
                    {
                        procManual.moveOnly = true;
                        procManual.moveDestinationPath = pDefInfoTmp.ExtractPathProcessManualConverted;
                    }

                    // Status and progress sub-items are added in column order: name, status, then
                    // "0 / size bytes".
                    this.form_elements.listView_taskList.Items.Add(procManual.listItem);
                    procManual.listItem.Text = procManual.DisplayName;
                    procManual.listItem.SubItems.Add(procManual.listsubStatesItem);
                    procManual.listsubStatesItem.Text = Properties.Resources.ListStatesDownload;
                    procManual.listItem.SubItems.Add(procManual.listsubProgressItem);
                    procManual.listsubProgressItem.Text = "0 / " + string.Format("{0:#,0} bytes", procManual.fileSize);

                    debugLog.OutWithTag(this, 10, "[" + procManual.ProcessDefName + "]" + procManual.DisplayName + "をダウンロードします。");
                    refListDounloadModules.Add(procManual);
                }
            }
            catch (Exception ex)
            {
                string message = "[" + procManual.ProcessDefName + "]" + procManual.DisplayName + "のダウンロード情報が不正です。\n定義ファイルが壊れています。";

                debugLog.OutWithTag(this, 10, message + "エラーコード:" + ex.ToString());

                MessageBox.Show(WinUpGrd.Properties.Resources.ErrorFileInvalid, WinUpGrd.Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);

                return false;
            }

            try
            {
                // プロセスインストーラをダウンロードリストに追加
                if (pDefInfoTmp.InstallerDownloadNeed)
                {
                    procInstaller.ProcessDefName = pDefInfoTmp.ProcessDefName;
                    procInstaller.DisplayName = pDefInfoTmp.DisplayName;
                    // Same naming rule as the manual: the file name from the download path under
                    // MY_PAC_FOLDER_PATH.
                    procInstaller.savePath = Path.Combine(pConst.MY_PAC_FOLDER_PATH, Path.GetFileName(pDefInfoTmp.DlPathInstallerPacFileConverted));
                    procInstaller.url = new Uri(pDefInfoTmp.DlPathInstallerPacFileConverted);

                    long dlFileSizeTmp = 0;

                    if (dlFileSize.GetDownloadFileSize(procInstaller.url, out dlFileSizeTmp))
                    {
                        procInstaller.fileSize = dlFileSizeTmp;
                        totalDownloadSize += procInstaller.fileSize;
                    }
                    else
                    {
                        MessageBox.Show(WinUpGrd.Properties.Resources.ErrorDownloadFailed, WinUpGrd.Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);

                        return false;
                    }

                    string procInstallerExt = Path.GetExtension(procInstaller.savePath);

                    // An exe installer extracts into the parent of FolderPathPacExtractConverted;
                    // any other file is copied inside that folder, keeping its name.
                    if (procInstallerExt == ".exe")
                    {
                        procInstaller.moveOnly = false;
                        procInstaller.extractDirectory = Path.GetDirectoryName(pDefInfoTmp.FolderPathPacExtractConverted);
                    }
                    else
                    {
                        procInstaller.moveOnly = true;
                        procInstaller.moveDestinationPath = Path.Combine(pDefInfoTmp.FolderPathPacExtractConverted, Path.GetFileName(pDefInfoTmp.DlPathInstallerPacFileConverted));
                    }

                    // When the extract folder may be reused and already exists, the installer is
                    // not queued at all, although its size has already been added to
                    // totalDownloadSize.
                    if (pDefInfoTmp.AllowReuseExistingFolder && Directory.Exists(pDefInfoTmp.FolderPathPacExtractConverted))
                    {
                        // The manual entry was already added to the list by reference, so setting
                        // its marker here makes the manual's completion advance the process.
                        if (pDefInfoTmp.ManualNeed)
                        {
                            // Without this, the process would never leave its download state,
                            // since no installer entry exists to carry the marker.
                            procManual.endedProcessDefName = pDefInfoTmp.ProcessDefName;
                        }
                        else
                        {
                            // 再利用するので、ダウンロードなしで処理済みにする
                            UpdateProcessState(pDefInfoTmp.ProcessDefName, ProjectDef.ProcessStates.pstate_1_to_uninstall);
                        }
                    }
                    else
                    {
                        // Only an installer that is actually going to be downloaded gets a row and
                        // a queue entry.
                        this.form_elements.listView_taskList.Items.Add(procInstaller.listItem);
                        procInstaller.listItem.Text = procInstaller.DisplayName;
                        procInstaller.listItem.SubItems.Add(procInstaller.listsubStatesItem);
                        procInstaller.listsubStatesItem.Text = Properties.Resources.ListStatesDownload;
                        procInstaller.listItem.SubItems.Add(procInstaller.listsubProgressItem);
                        procInstaller.listsubProgressItem.Text = "0 / " + string.Format("{0:#,0} bytes", procInstaller.fileSize);

                        debugLog.OutWithTag(this, 10, "[" + procInstaller.ProcessDefName + "]" + procInstaller.DisplayName + "をダウンロードします。");
                        refListDounloadModules.Add(procInstaller);
                    }
                }
            }
            catch (Exception ex)
            {
                string message = "[" + procInstaller.ProcessDefName + "]" + procInstaller.DisplayName + "のダウンロード情報が不正です。\n定義ファイルが壊れています。";

                debugLog.OutWithTag(this, 10, message + "エラーコード:" + ex.ToString());

                MessageBox.Show(WinUpGrd.Properties.Resources.ErrorFileInvalid, WinUpGrd.Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);

                return false;
            }

            // Repaints the list so the new rows show while the wait dialog is still open.
            this.form_elements.listView_taskList.Refresh();

            return true;
        }

        /// <summary>
        /// Logs the fields of the entry at currentDLListNum when a download or extraction fails.
        /// </summary>
        void debuglogDownloadModuleInfo(int list_num)
        {
            debugLog.OutWithTag(this, 10, "\tProcessDefName : " + listDounloadModules[currentDLListNum].ProcessDefName);
            debugLog.OutWithTag(this, 10, "\tDisplayName : " + listDounloadModules[currentDLListNum].DisplayName);
            debugLog.OutWithTag(this, 10, "\turl : " + listDounloadModules[currentDLListNum].url);
            debugLog.OutWithTag(this, 10, "\tsavePath : " + listDounloadModules[currentDLListNum].savePath);
            debugLog.OutWithTag(this, 10, "\textractDirectory : " + listDounloadModules[currentDLListNum].extractDirectory);
            debugLog.OutWithTag(this, 10, "\tmoveDestinationPath : " + listDounloadModules[currentDLListNum].moveDestinationPath);
        }

        /// <summary>
        /// Starts one asynchronous download; the result arrives later in downloadFinished, and
        /// progress in downloadProgressChanged.
        /// </summary>
        void startDownloadListItem(int list_num)
        {
            // When SuspendProject returns true, nothing more happens for this entry.
            if (SuspendProject())
            {
                return;
            }

            // Closes the wait dialog that the stall check opens before cancelling, since a retry
            // also enters here.
            CloseWaitDialog();

            if (!checkNetworkAvailable())
            {
                phaseFailed(true);

                return;
            }

            // An entry without a URL or save path cannot be retried, so the phase fails at once.
            if (listDounloadModules[list_num].url == null || string.IsNullOrWhiteSpace(listDounloadModules[list_num].savePath) || string.IsNullOrEmpty(listDounloadModules[list_num].savePath))
            {
                string message = "[" + listDounloadModules[list_num].ProcessDefName + "]" + listDounloadModules[list_num].DisplayName + "のダウンロード情報が不正です。\n定義ファイルが壊れています。";

                debugLog.OutWithTag(this, 10, message);

                MessageBox.Show(WinUpGrd.Properties.Resources.ErrorFileInvalid, WinUpGrd.Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);

                phaseFailed(true);

                return;
            }

            // Attaching handlers only on creation keeps each event from firing a handler twice on
            // later entries.
            if (this.dlClient == null)
            {
                this.dlClient = new CDownloadFiles();
                this.dlClient.DownloadFinished += downloadFinished;
                this.dlClient.DownloadProgressChanged += downloadProgressChanged;
            }

            if (this.dlClient.StartDownload(listDounloadModules[list_num].url, listDounloadModules[list_num].savePath))
            {
                listDounloadModules[list_num].listsubStatesItem.Text = Properties.Resources.ListStatesDownloading;

                this.form_elements.button_cancel.Enabled = true;

                // Clears the stall baseline so the first timer tick compares against zero.
                preTotalExtractedFileSize = 0;
                // Called directly to arm the watchdog; with the timer not yet enabled it is
                // treated as the first call and only starts the timer.
                onTimerCheckDownloadStop(null, null);
            }
            else
            {
                // A download that does not start counts as a failed attempt and goes through the
                // retry limit.
                debugLog.OutWithTag(this, 10, "[" + listDounloadModules[list_num].ProcessDefName + "]" + listDounloadModules[list_num].DisplayName + "のダウンロードが開始できませんでした。");

                onDownloadFailed();
            }
        }

        /// <summary>
        /// A Windows Forms timer, so its ticks run on the UI thread together with the download
        /// events.
        /// </summary>
        Timer checkDLTimer;
        /// <summary>
        /// Holds the totalDownloadedBytes seen at the previous tick, not an extracted size.
        /// </summary>
        private long preTotalExtractedFileSize { get; set; }

        /// <summary>
        /// Stall watchdog: on each tick it stops the timer and checks whether totalDownloadedBytes
        /// has grown since the last tick. If it has not, the download is cancelled and the timer is
        /// not re-armed; the cancellation returns through downloadFinished as Cancelled and then
        /// retries.
        /// </summary>
        void onTimerCheckDownloadStop(object sender, EventArgs e)
        {
            debugLog.OutWithTag(this, 10, "ダウンロードが停止していないかどうかチェックします。");

            // An enabled timer means this is a tick; any other call is the arming call from
            // startDownloadListItem and skips the comparison.
            bool firstTime = false;

            if (checkDLTimer != null && checkDLTimer.Enabled)
            {
                checkDLTimer.Stop();
            }
            else
            {
                firstTime = true;
            }

            if (!firstTime)
            {
                // E.g. at one tick 500,000 bytes are stored; if the next tick still sees 500,000,
                // the download is treated as stalled.
                if (preTotalExtractedFileSize >= totalDownloadedBytes)
                {
                    // The attempt is counted here because onDownloadCanceled does not count it.
                    downloadTryNum++;

                    // The wait dialog and disabled Cancel cover the gap until downloadFinished
                    // reports the cancel and startDownloadListItem retries.
                    dlClient.DownloadCancel();

                    showWaitDialog();

                    this.form_elements.button_cancel.Enabled = false;

                    return;
                }

                // Progress was seen, so the current value becomes the baseline for the next tick.
                preTotalExtractedFileSize = totalDownloadedBytes;
            }

            if (checkDLTimer == null)
            {
                try
                {
                    checkDLTimer = new Timer();
                    checkDLTimer.Tick += new System.EventHandler(onTimerCheckDownloadStop);
                    // CHECK_DOWNLOAD_STOP_LOOP_STEP is the time between stall checks.
                    checkDLTimer.Interval = pConst.CHECK_DOWNLOAD_STOP_LOOP_STEP;
                }
                catch (Exception ex)
                {
                    debugLog.OutWithTag(this, 10, "checkDLTimer new Timer() failed. : " + ex.ToString());

                    this.dlClient.DownloadCancel();

                    showWaitDialog();

                    this.form_elements.button_cancel.Enabled = false;

                    return;
                }
            }

            // Re-arms for the next check; the tick stopped the timer above, so each check runs
            // exactly once per interval.
            checkDLTimer.Enabled = true;
        }

        /// <summary>
        /// An error or a failed start counts one attempt and retries the same entry.
        /// </summary>
        void onDownloadFailed()
        {
            debuglogDownloadModuleInfo(currentDLListNum);

            downloadTryNum++;
            retryDownloadForLimit();
        }

        /// <summary>
        /// Adds no attempt: a stall cancel has already counted one. A cancel from
        /// additionalFuncOnConfirmSuspendProject also ends up here, and the SuspendProject check in
        /// startDownloadListItem handles it.
        /// </summary>
        void onDownloadCanceled()
        {
            retryDownloadForLimit();
        }

        /// <summary>
        /// With a limit of 3, attempts counted 1 and 2 retry and the third ends the phase with an
        /// error message.
        /// </summary>
        void retryDownloadForLimit()
        {
            if (downloadTryNum < pConst.DOWNLOAD_TRY_MAX)
            {
                startDownloadListItem(currentDLListNum);
            }
            else
            {
                MessageBox.Show(WinUpGrd.Properties.Resources.ErrorDownloadFailed, WinUpGrd.Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);

                phaseFailed(true);
            }
        }

        /// <summary>
        /// Handles the download's completion; cancel and error go to the retry paths, and success
        /// moves the entry on to extraction or copy.
        /// </summary>
        void downloadFinished(object sender, AsyncCompletedEventArgs e)
        {
            // Stops the watchdog so it cannot cancel a download that has already ended.
            if (checkDLTimer != null && checkDLTimer.Enabled)
            {
                checkDLTimer.Stop();
            }

            if (e.Cancelled)
            {
                debugLog.OutWithTag(this, 10, "[" + listDounloadModules[currentDLListNum].ProcessDefName + "]" + listDounloadModules[currentDLListNum].DisplayName + "のダウンロードがキャンセルされました。");

                onDownloadCanceled();

                return;
            }

            if (e.Error != null)
            {
                debugLog.OutWithTag(this, 10, "[" + listDounloadModules[currentDLListNum].ProcessDefName + "]" + listDounloadModules[currentDLListNum].DisplayName + "のダウンロードに失敗しました。エラーコード : " + e.Error.ToString());

                onDownloadFailed();

                return;
            }

            debugLog.OutWithTag(this, 10, "[" + listDounloadModules[currentDLListNum].ProcessDefName + "]" + listDounloadModules[currentDLListNum].DisplayName + "のダウンロードが完了しました。");

            // The row shows the full size as received, since the download is complete.
            listDounloadModules[currentDLListNum].listsubStatesItem.Text = Properties.Resources.ListStatesExtracting;
            listDounloadModules[currentDLListNum].listsubProgressItem.Text = string.Format("{0:#,0} / ", listDounloadModules[currentDLListNum].fileSize) + string.Format("{0:#,0} bytes", listDounloadModules[currentDLListNum].fileSize);

            // Counts the expected size, not the bytes actually received.
            totalDownloadedFileSize += listDounloadModules[currentDLListNum].fileSize;

            this.form_elements.label_current_task_taskList.Text = Properties.Resources.TaskDownloading + " (" + string.Format("{0:#,0} / ", totalDownloadedFileSize) + string.Format("{0:#,0} bytes", totalDownloadSize) + ")";

            // Download and extraction each make up half of the bar. E.g. total 1000, downloaded
            // 1000, extracted 0: 1000 / 2000 * 100 = 50, times 100 gives 5000 of 10000.
            double progress = ((double)totalDownloadedFileSize + (double)totalExtractedFileSize) / ((double)totalDownloadSize * 2) * 100;
            int progressBarValue = (int)(progress * 100);
            this.form_elements.progressBar_taskList.Value = progressBarValue;

            // Extract or copy retries start with a fresh count.
            downloadTryNum = 0;

            startExtractOrMoveListItem(currentDLListNum);
        }

        /// <summary>
        /// Updates live byte counts, the label, the row and the bar while a download runs.
        /// </summary>
        void downloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // E.g. 1000 bytes from earlier files plus 500 received now gives 1500; the stall timer
            // watches this value.
            totalDownloadedBytes = totalDownloadedFileSize + e.BytesReceived;

            // A size not known in advance is taken from the download itself and added to the grand
            // total once.
            if (listDounloadModules[currentDLListNum].fileSize <= 0)
            {
                listDounloadModules[currentDLListNum].fileSize = e.TotalBytesToReceive;
                totalDownloadSize += e.TotalBytesToReceive;
            }

            this.form_elements.label_current_task_taskList.Text = Properties.Resources.TaskDownloading + " (" + string.Format("{0:#,0} / ", totalDownloadedBytes) + string.Format("{0:#,0} bytes", totalDownloadSize) + ")";
            listDounloadModules[currentDLListNum].listsubProgressItem.Text = string.Format("{0:#,0} / ", e.BytesReceived) + string.Format("{0:#,0} bytes", listDounloadModules[currentDLListNum].fileSize);

            // Same half-and-half formula as in downloadFinished, using live bytes. E.g. total
            // 2000, downloaded 1500, extracted 1000 gives 2500 / 4000, which is 6250 on the bar.
            double progress = ((double)totalDownloadedBytes + (double)totalExtractedFileSize) / ((double)totalDownloadSize * 2) * 100;
            int progressBarValue = (int)(progress * 100);
            this.form_elements.progressBar_taskList.Value = progressBarValue;

            this.form_elements.label_current_task_taskList.Refresh();
        }

        /// <summary>
        /// Every caller passes currentDLListNum, so list_num and the index used in log messages
        /// name the same entry.
        /// </summary>
        void startExtractOrMoveListItem(int list_num)
        {
            if (listDounloadModules[list_num].moveOnly)
            {
                startCopyListItem(list_num);
            }
            else
            {
                startExtractListItem(list_num);
            }
        }

        /// <summary>
        /// Copies a downloaded non-exe file to moveDestinationPath; failure goes through the shared
        /// retry counter.
        /// </summary>
        void startCopyListItem(int list_num)
        {
            string src = listDounloadModules[list_num].savePath;
            string dest = listDounloadModules[list_num].moveDestinationPath;

            // An entry with blank paths cannot succeed on retry, so the phase fails at once
            // instead of retrying.
            if (string.IsNullOrEmpty(src) || string.IsNullOrWhiteSpace(src) || string.IsNullOrEmpty(dest) || string.IsNullOrWhiteSpace(dest))
            {
                string message = "[" + listDounloadModules[currentDLListNum].ProcessDefName + "]" + listDounloadModules[currentDLListNum].DisplayName + "のコピーするファイルの情報が不正です。\n定義ファイルが壊れています。";

                debugLog.OutWithTag(this, 10, message);

                MessageBox.Show(WinUpGrd.Properties.Resources.ErrorFileInvalid, WinUpGrd.Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);

                phaseFailed(true);

                return;
            }

            // A missing downloaded file also fails the phase directly rather than retrying.
            if (!CFileExists.FileExists(listDounloadModules[list_num].savePath))
            {
                string message = "[" + listDounloadModules[currentDLListNum].ProcessDefName + "]" + listDounloadModules[currentDLListNum].DisplayName + "のコピーするファイル " + listDounloadModules[list_num].savePath + " がありません。";

                debugLog.OutWithTag(this, 10, message);

                MessageBox.Show(WinUpGrd.Properties.Resources.ErrorFileInvalid, WinUpGrd.Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);

                phaseFailed(true);

                return;
            }

            if (copyFile(src, dest))
            {
                debugLog.OutWithTag(this, 10, "[" + listDounloadModules[currentDLListNum].ProcessDefName + "]" + listDounloadModules[currentDLListNum].DisplayName + "のコピーが完了しました。");

                onExtractOrMoveSuccessed();
            }
            else
            {
                debugLog.OutWithTag(this, 10, "[" + listDounloadModules[currentDLListNum].ProcessDefName + "]" + listDounloadModules[currentDLListNum].DisplayName + "のコピーに失敗しました。");

                onExtractOrMoveFailed();
            }
        }

        /// <summary>
        /// Returns false for blank paths, a missing source, or any exception from the copy; an
        /// existing destination is overwritten.
        /// </summary>
        bool copyFile(string srcFile, string destFile)
        {
            if (string.IsNullOrEmpty(srcFile) || string.IsNullOrWhiteSpace(srcFile) || string.IsNullOrEmpty(destFile) || string.IsNullOrWhiteSpace(destFile))
            {
                debugLog.OutWithTag(this, 10, "コピーするファイルの情報が間違っています。");
                return false;
            }

            if (!CFileExists.FileExists(srcFile))
            {
                debugLog.OutWithTag(this, 10, "コピーするファイルがありません。");
                return false;
            }

            // The destination's parent folder is created first, since File.Copy does not create
            // folders.
            string destDir = Directory.GetParent(destFile).ToString();

            if (!System.IO.Directory.Exists(destDir))
            {
                System.IO.Directory.CreateDirectory(destDir);
            }

            try
            {
                File.Copy(srcFile, destFile, true);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the downloaded exe with silent-extraction arguments; the outcome arrives in
        /// extractFinished.
        /// </summary>
        void startExtractListItem(int list_num)
        {
            if (string.IsNullOrEmpty(listDounloadModules[list_num].savePath) || string.IsNullOrWhiteSpace(listDounloadModules[list_num].savePath) || string.IsNullOrEmpty(listDounloadModules[list_num].extractDirectory) || string.IsNullOrWhiteSpace(listDounloadModules[list_num].extractDirectory))
            {
                string message = "[" + listDounloadModules[currentDLListNum].ProcessDefName + "]" + listDounloadModules[currentDLListNum].DisplayName + "の展開するファイルの情報が不正です。\n定義ファイルが壊れています。";

                debugLog.OutWithTag(this, 10, message);

                MessageBox.Show(WinUpGrd.Properties.Resources.ErrorFileInvalid, WinUpGrd.Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);

                phaseFailed(true);

                return;
            }

            if (!CFileExists.FileExists(listDounloadModules[list_num].savePath))
            {
                string message = "[" + listDounloadModules[currentDLListNum].ProcessDefName + "]" + listDounloadModules[currentDLListNum].DisplayName + "の展開するファイル " + listDounloadModules[list_num].savePath + " がありません。";

                debugLog.OutWithTag(this, 10, message);

                MessageBox.Show(WinUpGrd.Properties.Resources.ErrorFileInvalid, WinUpGrd.Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);

                phaseFailed(true);

                return;
            }

            // Ensures the project's util folder exists before the extractor runs.
            if (!Directory.Exists(project.PathProjectUtilConverted))
            {
                Directory.CreateDirectory(project.PathProjectUtilConverted);
            }

            // Created once so extractFinished is attached only once across entries.
            if (this.runProc == null)
            {
                this.runProc = new CRunProcess();
                this.runProc.ProcessFinishedHandler += this.extractFinished;
            }

            // E.g. extractDirectory C:\Pac\App gives -silent -f:"C:\Pac\App"; the quotes keep
            // paths with spaces as one argument.
            string args = "-silent -f:\"" + listDounloadModules[list_num].extractDirectory + "\"";

            // A failed start is retried like a failed extraction.
            if (!this.runProc.StartProcess(listDounloadModules[list_num].savePath, args, this.form_elements.listView_taskList))
            {
                debugLog.OutWithTag(this, 10, "[" + listDounloadModules[currentDLListNum].ProcessDefName + "]" + listDounloadModules[currentDLListNum].DisplayName + "の展開が開始できませんでした。");
                onExtractOrMoveFailed();
            }
        }

        /// <summary>
        /// Only an exit code equal to RESULT_FAILED_UNPACK_EXE counts as failure; any other code is
        /// treated as success.
        /// </summary>
        void extractFinished(object sender, CRunProcess.ProcessEventArgs e)
        {
            // エラー判定
            if (e.ExitCode == pConst.RESULT_FAILED_UNPACK_EXE)
            {
                debugLog.OutWithTag(this, 10, "[" + listDounloadModules[currentDLListNum].ProcessDefName + "]" + listDounloadModules[currentDLListNum].DisplayName + "の展開に失敗しました。エラーコード:{0}", e.ExitCode);
                onExtractOrMoveFailed();
                return;
            }

            debugLog.OutWithTag(this, 10, "[" + listDounloadModules[currentDLListNum].ProcessDefName + "]" + listDounloadModules[currentDLListNum].DisplayName + "の展開が完了しました。");

            onExtractOrMoveSuccessed();
        }

        /// <summary>
        /// Repeats the extraction or copy from the saved file without downloading again, until the
        /// shared attempt limit is reached.
        /// </summary>
        void onExtractOrMoveFailed()
        {
            debuglogDownloadModuleInfo(currentDLListNum);

            // Starts from 0 after the successful download, so extraction gets its own set of
            // attempts up to DOWNLOAD_TRY_MAX.
            downloadTryNum++;

            if (downloadTryNum < pConst.DOWNLOAD_TRY_MAX)
            {
                startExtractOrMoveListItem(currentDLListNum);
            }
            else
            {
                MessageBox.Show(WinUpGrd.Properties.Resources.ErrorListStatesExtractFailed, WinUpGrd.Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);

                phaseFailed(true);
            }
        }

        /// <summary>
        /// Finishes the current entry, then starts the next download or, after the last entry, ends
        /// the phase.
        /// </summary>
        void onExtractOrMoveSuccessed()
        {
            listDounloadModules[currentDLListNum].listsubStatesItem.Text = Properties.Resources.ListStatesExtracted;
            listDounloadModules[currentDLListNum].listsubProgressItem.Text = string.Format("{0:#,0} / ", listDounloadModules[currentDLListNum].fileSize) + string.Format("{0:#,0} bytes", listDounloadModules[currentDLListNum].fileSize);

            string endedProcessDefName = listDounloadModules[currentDLListNum].endedProcessDefName;

            // Only the entry that carries the marker advances its process; for a process with both
            // files, that is the installer.
            if (!string.IsNullOrEmpty(endedProcessDefName) && !string.IsNullOrWhiteSpace(endedProcessDefName))
            {
                UpdateProcessState(endedProcessDefName, ProjectDef.ProcessStates.pstate_1_to_uninstall);
            }

            // After the last entry, downloaded and extracted both equal the total when sizes were
            // known up front, so the bar reaches 10000.
            totalExtractedFileSize += listDounloadModules[currentDLListNum].fileSize;

            this.form_elements.label_current_task_taskList.Text = Properties.Resources.TaskDownloading + " (" + string.Format("{0:#,0} / ", totalDownloadedFileSize) + string.Format("{0:#,0} bytes", totalDownloadSize) + ")";

            double progress = ((double)totalDownloadedFileSize + (double)totalExtractedFileSize) / ((double)totalDownloadSize * 2) * 100;
            int progressBarValue = (int)(progress * 100);
            this.form_elements.progressBar_taskList.Value = progressBarValue;

            this.form_elements.panel_taskList.Refresh();

            // The index moves only here, so a failing entry keeps being retried and is never
            // skipped.
            currentDLListNum++;

            // Each new entry starts with a fresh attempt count.
            if (listDounloadModules.Count > currentDLListNum)
            {
                downloadTryNum = 0;
                startDownloadListItem(currentDLListNum);
            }
            else
            {
                // Runs only once, after every entry has been downloaded and placed.
                MakeManualIndex();

                onFinallyWaitSuspendDlgClose(null, null);
            }
        }

        /// <summary>
        /// Cancels an active download when the project is being suspended; the result comes back
        /// through downloadFinished as cancelled.
        /// </summary>
        protected override void additionalFuncOnConfirmSuspendProject()
        {
            if (dlClient != null)
            {
                this.dlClient.DownloadCancel();
            }
        }
    }
}
