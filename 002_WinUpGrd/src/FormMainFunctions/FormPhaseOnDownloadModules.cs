/*
 * Builds and runs the module download phase for the current process group. Run queues download
 * items for each process still marked to download: a manual document for update and document-only
 * types, and a package for the update type. Each item is sized by a remote size query, and each
 * gets a row in the task list view. AsyncDownloadModules then downloads the queued items and
 * reports back through onDownloadProgressChange, called repeatedly, and onDownloadCompleted,
 * called at the end. These callbacks update the rows, the label and a 0–10000 progress bar, mark
 * processes whose items have completed as to-uninstall, and end the phase. listListViewItems,
 * totalDownloadSize and asyncDownload are the state that Run shares with those callbacks and with
 * the suspend hook.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using DranoLor.Common;
using System.Threading;
using WinUpGrd.General;
using System.IO;
using System.Resources;
using System;
using WinUpGrd.Properties;

namespace WinUpGrd.FormMainFunctions
{
    class FormPhaseOnDownloadModules : FormPhaseCommonListView
    {
        #region 定数

        #endregion

        #region 変数

        /// <summary>
        /// Rows shown in the task list, one for each queued item. Each row is paired with its
        /// progress entry by ItemID. The list is created on first need in Run.
        /// </summary>
        private List<DownloadListViewItem> listListViewItems { get; set; }

        /// <summary>
        /// The sum of FileSize over all queued items. It is the total shown in the label and the
        /// denominator of the progress bar.
        /// </summary>
        private long totalDownloadSize { get; set; }
        /// <summary>
        /// Kept as a field so additionalFuncOnConfirmSuspendProject can cancel the running
        /// download. It is created once and reused.
        /// </summary>
        private AsyncDownloadModules asyncDownload { get; set; }

        #endregion

        #region メソッド

        public FormPhaseOnDownloadModules(AppContext _appContext) : base(_appContext) { }

        // Operation of FormMainwindow
        public override bool Initialize()
        {
            // Initialize settings of UI
            appContext.FormElements.panel_taskList.Visible = true;
            appContext.FormElements.panel_webBrowser.Visible = false;

            appContext.FormElements.label_current_task_taskList.Text = Properties.Resources.TaskDownloadListing;
            appContext.FormElements.listView_taskList.Items.Clear();
            appContext.FormElements.progressBar_taskList.Maximum = 10000;
            appContext.FormElements.progressBar_taskList.Value = 0;

            cancelBreakPhaseSoon = false;

            if (!checkNetworkAvailable())
            {
                return false;
            }

            return true;
        }

        public override void Run()
        {
            debugLog.OutWithTag(this, CDebugLog.LogLevel.LV_10, "Start phase.");

            appContext.FormElements.listView_taskList.Items.Clear();

            totalDownloadSize = 0;
            // Cancel is disabled while the sizes are queried and the list is built, and enabled
            // again once the wait dialog closes.
            appContext.FormElements.button_cancel.Enabled = false;

            showWaitDialog();

            List<AsyncDownloadModules.DownloadItemInfo> listDownloadModules = new List<AsyncDownloadModules.DownloadItemInfo>();
            // Only processes in pstate_0_to_download are queued. Other non-negative states are
            // skipped, and a negative state fails the phase.
            foreach (ProjectDefData.ProcessInfo processInfo in appContext.CurrentProcessGrope)
            {
                if (processInfo.state == ProjectDefData.ProcessStatus.pstate_0_to_download)
                {
                    // A process name with no definition fails the whole phase, even when earlier
                    // processes were already queued.
                    ProcessDefInfo info = GetProcessInfoFromDefName(processInfo.ProcessDefName);
                    if (info == null)
                    {
                        phaseEnd(PhaseResult.Fail);
                        return;
                    }
                    if(listListViewItems == null)
                    {
                        listListViewItems = new List<DownloadListViewItem>();
                    }
                    if (!addDownloadItemList(info, listDownloadModules, listListViewItems))
                    {
                        phaseEnd(PhaseResult.Fail);
                        return;
                    }
                }
                else if (processInfo.state < 0)
                {
                    debugLog.OutWithTag(this, CDebugLog.LogLevel.LV_10,
                        "ProcessStatus is invalid. " + processInfo.ProcessDefName + "=" + processInfo.state);
                    phaseEnd(PhaseResult.Fail);
                    return;
                }
            }

            // ダウンロードファイルサイズ計算
            foreach (AsyncDownloadModules.DownloadItemInfo itemInfo in listDownloadModules)
            {
                // FileSize was filled by the size query made while queuing, so the total is known
                // before any byte is downloaded.
                totalDownloadSize += itemInfo.FileSize;
            }

            // ダウンロードリスト作成
            if (listListViewItems != null)
            {
                foreach (DownloadListViewItem  listViewItem in listListViewItems)
                {
                    appContext.FormElements.listView_taskList.Items.Add(listViewItem.listItem);
                }
            }

            this.CloseWaitDialog();
            appContext.FormElements.button_cancel.Enabled = true;

            // ダウンロード実行
            if (listDownloadModules.Count > 0)
            {
                // The total is shown with thousands separators; for example, 1234567 is shown as
                // "1,234,567 bytes".
                appContext.FormElements.label_current_task_taskList.Text = Properties.Resources.TaskDownloading + " (" + String.Format("{0:#,0} bytes)", totalDownloadSize);

                appContext.FormElements.progressBar_taskList.Maximum = 10000;
                appContext.FormElements.progressBar_taskList.Value = 0;

                if (checkNetworkAvailable() == false)
                {
                    phaseEnd(PhaseResult.Fail);
                    return;
                }

                // An existing downloader is reused.
                if (asyncDownload == null)
                {
                    asyncDownload = new AsyncDownloadModules();
                }
                // DownloadModules receives onDownloadCompleted and onDownloadProgressChange as
                // callbacks, along with the task panel. A false return fails the phase; otherwise
                // the phase ends later from one of the callbacks. With nothing queued, the else
                // branch ends the phase as Success at once.
                if (!asyncDownload.DownloadModules(
                    listDownloadModules,
                    new AsyncDownloadModules.AsyncDownloadProgressEventHandler(onDownloadCompleted),
                    new AsyncDownloadModules.AsyncDownloadProgressEventHandler(onDownloadProgressChange),
                    appContext.FormElements.panel_taskList
                    ))
                {
                    phaseEnd(PhaseResult.Fail);
                    return;

                }
            }
            else
            {
                // ダウンロードがなければ終了
                phaseEnd(PhaseResult.Success);
            }
        }
        
        /// <summary>
        /// 対象機種および対象OSからのダウンロードモジュール取得と取得結果の集合を行います。
        /// </summary>
        /// <param name="processInfo">処理情報</param>
        /// <param name="ListDounloadModules">ダウンロード情報リスト</param>
        /// <param name="ListListViewItems">リスビューアイテムリスト</param>
        /// <returns>対象なしの場合はfalse、エラーの場合はfalse</returns>
        private static bool addDownloadItemList(ProcessDefInfo processInfo, List<AsyncDownloadModules.DownloadItemInfo> ListDounloadModules, List<DownloadListViewItem> ListListViewItems)
        {
            // The method is static, so it logs through its own CDebugLog under the tag
            // "addDownloadItemList" instead of the phase's debugLog.
            CDebugLog debugLog = new CDebugLog();

            AsyncDownloadModules.DownloadItemInfo itemInfo = new AsyncDownloadModules.DownloadItemInfo();
            DownloadFileSize dlFileSize = new DownloadFileSize();


            bool doProcessResFile = false;
            bool doManualFileExtract = false;

            // Update processes queue both a manual and a package. Document-only processes queue
            // only the manual. Any other type shows an error and returns false.
            if (processInfo.ProcessType == ProcessDefInfo.tagProcessType.ProcessTypeUpdate)
            {
                doProcessResFile = true;
                doManualFileExtract = true;
            }
            else if (processInfo.ProcessType == ProcessDefInfo.tagProcessType.ProcessTypeOnlyDocument)
            {
                doProcessResFile = false;
                doManualFileExtract = true;
            }
            else
            {
                debugLog.OutWithTag(
                        "addDownloadItemList",CDebugLog.LogLevel.LV_10,"ProcessType is invalid. " + processInfo.ProcessDefName
                    );
                MessageBox.Show(Properties.Resources.ErrorDownloadFailed, Properties.Resources.AppName, MessageBoxButtons.OK);
                return false;
            }

            // The current-locale resource set supplies the manual's URL, its file name and the
            // display name. Null rejects the process.
            ProcessDefInfo.ProcessResourcesSet processResourcesSetOfCurrentLocale = ProcessInfoFunc.GetCurrentLocaleResourceSet(
                processInfo
            );
            if (processResourcesSetOfCurrentLocale == null)
            {
                debugLog.OutWithTag(
                        "addDownloadItemList",CDebugLog.LogLevel.LV_10,
                        "Error: Process resource data is invalid."
                    );
                MessageBox.Show(Properties.Resources.ErrorDownloadFailed, Properties.Resources.AppName, MessageBoxButtons.OK);
                return false;
            }

            // 手順書をリストに追加する
            if (doManualFileExtract)
            {
                try
                {
                    // The manual item is downloaded to the temp folder and then copied into the
                    // manual folder under the same file name, without extraction. Its ItemID is
                    // the process name plus "Manual".
                    itemInfo = new AsyncDownloadModules.DownloadItemInfo();
                    itemInfo.ProcessDefName = processInfo.ProcessDefName;
                    itemInfo.ItemID = processInfo.ProcessDefName + "Manual";
                    itemInfo.SrcUrl = processResourcesSetOfCurrentLocale.DocInfo.DlPath;
                    itemInfo.DestTmpPath = Path.Combine(AppInitialPath.PAC_DL_TEMP_FOLDER_PATH, processResourcesSetOfCurrentLocale.DocInfo.ExtractName);
                    debugLog.OutWithTag(
                        "addDownloadItemList", CDebugLog.LogLevel.LV_10,"Add download list: Manual for [" + itemInfo.ProcessDefName + "] from " + itemInfo.SrcUrl
                    );
                    itemInfo.CopyFile.DoWork = true;
                    itemInfo.CopyFile.DestPath = Path.Combine(AppInitialPath.MY_MANUAL_FOLDER_PATH, processResourcesSetOfCurrentLocale.DocInfo.ExtractName);
                    itemInfo.ExtractFile.DoWork = false;

                    long fileSize = 0;
                    // If the size query fails, the process is rejected and this item is not added.
                    if (dlFileSize.GetDownloadFileSize(itemInfo.SrcUrl, out fileSize))
                    {
                        itemInfo.FileSize = fileSize;
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.ErrorDownloadFailed, Properties.Resources.AppName, MessageBoxButtons.OK);
                        return false;
                    }

                    // The manual is appended before this process's package, which keeps both items
                    // of one process next to each other in the queued list.
                    ListDounloadModules.Add(itemInfo);

                    DownloadListViewItem listViewItem = new DownloadListViewItem();
                    listViewItem.ProcessDefName = processInfo.ProcessDefName;
                    listViewItem.ItemID = processInfo.ProcessDefName + "Manual";
                    // LCID 1041 is Japanese (ja-JP). Every other UI culture gets the English
                    // label.
                    if (Thread.CurrentThread.CurrentUICulture.LCID == 1041)
                    {
                        listViewItem.DisplayName = "｢" + processResourcesSetOfCurrentLocale.DisplayName + "｣の手順書";
                    }
                    else
                    {
                        listViewItem.DisplayName = "Instruction of " + processResourcesSetOfCurrentLocale.DisplayName;
                    }
                    listViewItem.listItem.Text = listViewItem.DisplayName;
                    // The subitems form the columns after the name: first the status text, then
                    // "downloaded / total" progress.
                    listViewItem.listItem.SubItems.Add(listViewItem.listsubStatesItem);
                    listViewItem.listsubStatesItem.Text = Properties.Resources.ListStatesDownload;
                    listViewItem.listItem.SubItems.Add(listViewItem.listsubProgressItem);
                    listViewItem.listsubProgressItem.Text = "0 / " + string.Format("{0:#,0} bytes", itemInfo.FileSize);
                    ListListViewItems.Add(listViewItem);
                }
                catch (Exception e)
                {
                    // Any exception while building the item, such as a null reference in the
                    // resource data, is reported as a broken definition file and rejects the
                    // process.
                    string errInfo = "[" + processInfo.ProcessDefName
                        + "]" + processResourcesSetOfCurrentLocale.DisplayName
                        + "のダウンロード情報が不正です。\n定義ファイルが壊れています。";
                    debugLog.OutWithTag(
                        "addDownloadItemList", CDebugLog.LogLevel.LV_10,errInfo + "エラーコード:" + e.ToString()
                    );
                    MessageBox.Show(Properties.Resources.ErrorFileInvalid, Properties.Resources.AppName, MessageBoxButtons.OK);
                    return false;
                }
            }

            // Manualダウンロード処理以外で必要となるファイル、パスを検索
            if (doProcessResFile)
            {
                try
                {
                    debugLog.OutWithTag(
                        "addDownloadItemList", CDebugLog.LogLevel.LV_10,"Add download list: PAC for [" + processInfo.ProcessDefName + "] from " + processInfo.PacFileInfo.DlPath
                        );

                    // The package item is downloaded to the temp folder under the file name from
                    // its URL, then extracted without copying. Its ItemID is the process name plus
                    // "Pac".
                    itemInfo = new AsyncDownloadModules.DownloadItemInfo();
                    itemInfo.ProcessDefName = processInfo.ProcessDefName;
                    itemInfo.ItemID = processInfo.ProcessDefName + "Pac";
                    itemInfo.SrcUrl = processInfo.PacFileInfo.DlPath;
                    itemInfo.DestTmpPath = Path.Combine(AppInitialPath.PAC_DL_TEMP_FOLDER_PATH, Path.GetFileName(processInfo.PacFileInfo.DlPath));

                    itemInfo.CopyFile.DoWork = false;

                    itemInfo.ExtractFile.DoWork = true;
                    // The extract target is the parent of ExtractFolderPath; for example,
                    // "C:\Work\Pkg" gives "C:\Work".
                    itemInfo.ExtractFile.DestPath = Path.GetDirectoryName(processInfo.PacFileInfo.ExtractFolderPath);

                    long fileSize = 0;
                    if (dlFileSize.GetDownloadFileSize(itemInfo.SrcUrl, out fileSize))
                    {
                        itemInfo.FileSize = fileSize;
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.ErrorDownloadFailed, Properties.Resources.AppName, MessageBoxButtons.OK);
                        return false;
                    }

                    ListDounloadModules.Add(itemInfo);

                    DownloadListViewItem listViewItem = new DownloadListViewItem();
                    listViewItem.ProcessDefName = processInfo.ProcessDefName;
                    listViewItem.ItemID = processInfo.ProcessDefName + "Pac";
                    // The package row shows the plain display name, while the manual row wraps it
                    // in a localized label.
                    listViewItem.DisplayName = processResourcesSetOfCurrentLocale.DisplayName;
                    listViewItem.listItem.Text = listViewItem.DisplayName;
                    listViewItem.listItem.SubItems.Add(listViewItem.listsubStatesItem);
                    listViewItem.listsubStatesItem.Text = Properties.Resources.ListStatesDownload;
                    listViewItem.listItem.SubItems.Add(listViewItem.listsubProgressItem);
                    listViewItem.listsubProgressItem.Text = "0 / " + string.Format("{0:#,0} bytes", itemInfo.FileSize);
                    ListListViewItems.Add(listViewItem);

                } catch (Exception e)
                {
                    string errInfo = "[" + processInfo.ProcessDefName
                        + "]" + processResourcesSetOfCurrentLocale.DisplayName
                        + "のダウンロード情報が不正です。\n定義ファイルが壊れています。";
                    debugLog.OutWithTag(
                        "addDownloadItemList",CDebugLog.LogLevel.LV_10, errInfo + "エラーコード:" + e.ToString()
                    );
                    MessageBox.Show(Properties.Resources.ErrorFileInvalid, Properties.Resources.AppName, MessageBoxButtons.OK);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This is the final callback. Cancellation ends the phase as Suspend, and an error shows a
        /// message and fails it. Success calls MakeManualIndex, sets the label to total/total and
        /// the bar to full, and ends as Success.
        /// </summary>
        private void onDownloadCompleted(AsyncDownloadModules.AsyncDownloadProgressEventArgs args)
        {
            if (args.Canceled)
            {
                debugLog.OutWithTag(
                    this, CDebugLog.LogLevel.LV_10,"Download canceled."
                    );
                phaseEnd(PhaseResult.Suspend);
                return;
            }
            else if (args.Error)
            {
                debugLog.OutWithTag(
                    this, CDebugLog.LogLevel.LV_10,"Download failed."
                    );
                MessageBox.Show(Properties.Resources.ErrorDownloadFailed, Properties.Resources.AppName, MessageBoxButtons.OK);
                phaseEnd(PhaseResult.Fail);

                return;
            }
            else
            {
                debugLog.OutWithTag(
                    this, CDebugLog.LogLevel.LV_10,"Download succeeded."
                    );

                MakeManualIndex();

                appContext.FormElements.label_current_task_taskList.Text =
                    Properties.Resources.TaskDownloading + " (" + String.Format("{0:#,0} / ", totalDownloadSize) + string.Format("{0:#,0} bytes", totalDownloadSize) + ")";

                appContext.FormElements.progressBar_taskList.Value = 10000;
                // Refresh repaints the label immediately instead of waiting for the next paint
                // cycle.
                appContext.FormElements.label_current_task_taskList.Refresh();

                phaseEnd(PhaseResult.Success);
            }
        }

        /// <summary>
        /// This callback runs for each progress report. Cancelled and error reports end the phase
        /// just as onDownloadCompleted does. Otherwise it refreshes each row's status and byte
        /// count, the label and the bar, and then moves processes whose items are completed to
        /// pstate_1_to_uninstall.
        /// </summary>
        private void onDownloadProgressChange(AsyncDownloadModules.AsyncDownloadProgressEventArgs args)
        {
            // doneFileSize sums the downloaded bytes of the entries that have a list row.
            // completedSize sums the full sizes of the entries already completed.
            long doneFileSize = 0;
            long completedSize = 0;

            if (args.Canceled)
            {
                debugLog.OutWithTag(
                    this, CDebugLog.LogLevel.LV_10,"Download canceled."
                    );

                phaseEnd(PhaseResult.Suspend);

                return;
            }
            else if (args.Error)
            {
                debugLog.OutWithTag(
                    this, CDebugLog.LogLevel.LV_10,"Download failed."
                    );
                MessageBox.Show(Properties.Resources.ErrorDownloadFailed, Properties.Resources.AppName, MessageBoxButtons.OK);
                phaseEnd(PhaseResult.Fail);
                return;
            }
            else
            {
                foreach (AsyncDownloadModules.DownloadItemInfo downloadProgress in args.ListDounloadModulesProgress)
                {
                    if (downloadProgress.Status == AsyncDownloadModules.DownloadItemInfo.StatusType.StatusCompleted)
                    {
                        completedSize += downloadProgress.FileSize;
                    }
                }

                // Rows and progress entries are paired by ItemID. An entry with no matching row
                // adds nothing to doneFileSize and updates no row.
                foreach (DownloadListViewItem listViewItem in listListViewItems)
                {
                    foreach (AsyncDownloadModules.DownloadItemInfo downloadProgress in args.ListDounloadModulesProgress)
                    {
                        if (listViewItem.ItemID == downloadProgress.ItemID) {

                            // Status maps to the row text: completed shows the extracted text,
                            // extracting and downloading show their own texts, and any other
                            // status shows the waiting text.
                            if (downloadProgress.Status == AsyncDownloadModules.DownloadItemInfo.StatusType.StatusCompleted)
                            {
                                listViewItem.listsubStatesItem.Text = Properties.Resources.ListStatesExtracted;
                            }
                            else if (downloadProgress.Status == AsyncDownloadModules.DownloadItemInfo.StatusType.StatusExtracting)
                            {
                                listViewItem.listsubStatesItem.Text = Properties.Resources.ListStatesExtracting;
                            }
                            else if (downloadProgress.Status == AsyncDownloadModules.DownloadItemInfo.StatusType.StatusDownloading)
                            {
                                listViewItem.listsubStatesItem.Text = Properties.Resources.ListStatesDownloading;
                            }
                            else
                            {
                                listViewItem.listsubStatesItem.Text = Properties.Resources.ListStatesDownload;
                            }
                            listViewItem.listsubProgressItem.Text = 
                                String.Format("{0:#,0} / ", downloadProgress.FileSizeDownloaded) + 
                                string.Format("{0:#,0} bytes",downloadProgress.FileSize);
                            doneFileSize += downloadProgress.FileSizeDownloaded;
                        } 
                    }
                }

                appContext.FormElements.label_current_task_taskList.Text =
                    Properties.Resources.TaskDownloading + " (" + String.Format("{0:#,0} / ", doneFileSize) + string.Format("{0:#,0} bytes", totalDownloadSize) + ")";
                // Downloaded bytes fill the first half of the bar and completed sizes fill the
                // second half. Example: the total is 1,000 bytes in items of 400 and 600, the
                // first is completed with 400 downloaded and the second has 300. Then doneFileSize
                // is 700 and completedSize is 400, giving 10000*1100/2000 = 5500. When everything
                // is finished, both sums equal the total and the bar reaches 10000.
                double dProgress = ((double)10000 * (doneFileSize + completedSize)) / ((double)totalDownloadSize * 2);
                // The cast truncates toward zero, so 5499.9 becomes 5499.
                int iProgress = (int)dProgress;
                appContext.FormElements.progressBar_taskList.Value = iProgress;
                appContext.FormElements.label_current_task_taskList.Refresh();

                // Only the last entry in each run of adjacent entries with the same ProcessDefName
                // decides that process's state. Example: for entries A-Manual, A-Pac and B-Manual,
                // A-Manual is skipped, a completed A-Pac marks A, and B-Manual decides B.
                for (int i = 0; i < args.ListDounloadModulesProgress.Count; i++)
                {
                    AsyncDownloadModules.DownloadItemInfo progress = args.ListDounloadModulesProgress[i];
                    if (i + 1 < args.ListDounloadModulesProgress.Count)
                    {
                        AsyncDownloadModules.DownloadItemInfo nextProgress = args.ListDounloadModulesProgress[i + 1];
                        if (progress.ProcessDefName == nextProgress.ProcessDefName)
                        {
                            continue;
                        }
                    }
                    if (progress.Status == AsyncDownloadModules.DownloadItemInfo.StatusType.StatusCompleted)
                    {
                        UpdateProcessState(progress.ProcessDefName, ProjectDefData.ProcessStatus.pstate_1_to_uninstall);
                    }
                }
            }
        }

        /// <summary>
        /// Suspend confirmation forwards a cancel request to the running download. The Canceled
        /// branches of the callbacks end the phase as Suspend.
        /// </summary>
        override protected void additionalFuncOnConfirmSuspendProject()
        {
            if (asyncDownload != null)
            {
                asyncDownload.RequestCancel();
            }
        }

        #endregion

        /// <summary>
        /// A list row extended with ItemID, the key that pairs it with a download entry. ItemID
        /// stays null until addDownloadItemList sets it.
        /// </summary>
        private class DownloadListViewItem : ProcessListViewItem
        {
            public string ItemID { get; set; }

            public DownloadListViewItem()
            {
                ItemID = null;
            }
        }
    }
}
