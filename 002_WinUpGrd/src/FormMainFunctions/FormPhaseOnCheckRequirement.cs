/*
 * Runs the requirement-check phase: for each process in the current group that still needs a
 * device check, it downloads a check file and then runs a check tool against it. Run builds
 * listCheckModules and saves the project. It then starts item 0, and each item moves through a
 * chain of callbacks: startDownloadTargetFile, downloadFinished, startRunTargetFile,
 * runProcFinished, and then the next index. A WinForms timer watches totalDownloadedBytes and
 * cancels a download that stops growing. runProcessTryNum caps retries of both the download and
 * the run at DOWNLOAD_TRY_MAX. The check tool's exit code decides each process's new state:
 * pstate_0_to_download or pstate_8_not_mutching.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net;
using DranoLor.Common;
using WinUpGrd;
using WinUpGrd.General;
using WinUpGrd.Common.DownloadFiles;

namespace WinUpGrd.FormMainFunctions
{
    /// <summary>
    /// メインフォーム処理フェーズ処理:条件判定処理クラス
    /// </summary>
    class FormPhaseOnCheckRequirement :
        FormPhaseCommonListView
    {
        /// <summary>
        /// Created on the first download and reused for every item and retry, so its two event
        /// handlers are attached only once; released in Dispose.
        /// </summary>
        private CDownloadFiles dlClient;                            // ダウンロードクライアント
        /// <summary>
        /// Created on the first check run and reused for every item, so runProcFinished is
        /// subscribed only once; released in Dispose.
        /// </summary>
        private CRunProcess runProc;                                // 条件判定プロセス実行クラス
        /// <summary>
        /// Attempt counter shared by the download and check-run steps of the current item. It is
        /// reset to 0 when an item starts and again after its download succeeds, so each step gets
        /// its own DOWNLOAD_TRY_MAX budget.
        /// </summary>
        private int runProcessTryNum;                               // 試行回数
        /// <summary>
        /// Index into listCheckModules of the item being downloaded or run; every download and
        /// process callback reads the item at this index.
        /// </summary>
        private int currentRunProcessListNum;                       // 処理中のリスト番号
        /// <summary>
        /// Created on the first stall check and re-enabled after each tick that sees new bytes; it
        /// stays stopped once a stall or a finished download is seen.
        /// </summary>
        private System.Windows.Forms.Timer checkDLTimer;            // ダウンロード停止監視タイマー

        /// <summary>
        /// Items that need a check, in CurrentProcessGrope order; they are processed strictly one
        /// at a time in this order.
        /// </summary>
        List<CheckItem> listCheckModules = new List<CheckItem>();

        #region コンスラクタ

        /// <summary>
        /// 初期化処理。
        /// </summary>
        /// <param name="_appContext"></param>
        public FormPhaseOnCheckRequirement(AppContext _appContext)
            : base(_appContext)
        {
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// 条件判定リストアイテム情報クラス
        /// </summary>
        protected class CheckItem : ProcessListViewItem
        {
            public CheckItem() : base() { }
            /// <summary>
            /// Built in addCheckItemList from TARGET_FILES_FOLDER_PATH, a folder name taken from
            /// the URL's directory part, and the URL's file name.
            /// </summary>
            public string savePath;                 // 保存位置
            public Uri url;                         // 条件判定ファイルのURL
            /// <summary>
            /// Starts at 0 and is filled from TotalBytesToReceive on the first progress event;
            /// added to totalDownloadedFileSize when the download completes.
            /// </summary>
            public long fileSize;                        // 条件判定ファイルのサイズ
        }

        /// <summary>
        /// Sum of item sizes learned in downloadProgressChanged, one addition per item whose
        /// fileSize was still unknown.
        /// </summary>
        private long totalDownloadSize { get; set; }                // ダウンロード総量
        /// <summary>
        /// Sum of fileSize over completed downloads; it is the base that progress events add the
        /// current file's bytes to.
        /// </summary>
        private long totalDownloadedFileSize { get; set; }          // ダウンロード済み総ファイル量
        /// <summary>
        /// Example: item 0 finished at 10,000 bytes, and item 1 has received 2,500 so far, so this
        /// holds 12,500.
        /// </summary>
        private long totalDownloadedBytes { get; set; }             // ダウンロード済み総量。ファイルサイズの総量＋今受信しているBytes数
        private long totalExtractedFileSize { get; set; }           // 解凍ファイル総量
        /// <summary>
        /// Value of totalDownloadedBytes seen at the previous stall check; reset to 0 at each
        /// download start.
        /// </summary>
        private long preTotalExtractedFileSize { get; set; }        // 解凍ファイル総量監視用前回値

        #endregion

        #region パブリック メソッド

        /// <summary>
        /// フェーズ処理初期化。フェーズの最初で呼ばれる。
        /// </summary>
        /// <returns>初期化完了した</returns>
        public override bool Initialize()
        {
            // UI Initialization
            // 初期化インターフェース処理。
            appContext.FormElements.panel_taskList.Visible = true;
            appContext.FormElements.panel_webBrowser.Visible = false;
            appContext.FormElements.label_current_task_taskList.Text = Properties.Resources.TaskCheckingRequirement;
            appContext.FormElements.listView_taskList.Items.Clear();
            // プログレスバーの横幅スケールが狭いため こちらでもスケールを作る
            appContext.FormElements.progressBar_taskList.Maximum = 10000;
            appContext.FormElements.progressBar_taskList.Value = 0;
            cancelBreakPhaseSoon = false;

            // ネットワークが利用可能な状態か取得する
            if (!this.checkNetworkAvailable())
            {
                return false;
            }

            // 初期化処理終了
            return true;
        }

        /// <summary>
        /// フェーズの処理が終わったらこのメゾットが呼ばれる
        /// </summary>
        public override void Dispose()
        {
            // Each object exists only if the phase reached the step that creates it, hence the
            // null checks.
            if (runProc != null)
            {
                runProc.Dispose();
            }
            if (dlClient != null)
            {
                dlClient.Dispose();
            }
            if (checkDLTimer != null)
            {
                checkDLTimer.Dispose();
            }

            // 親クラスのメソッドを呼出し
            base.Dispose();
        }

        /// <summary>
        /// フェーズ処理実行。フェーズの中で呼ばれる。
        /// </summary>
        public override void Run()
        {
            debugLog.OutWithTag(this, 10, "Start phase.");
            
            // Both the item list and the ListView are rebuilt from scratch, so a repeated Run does
            // not duplicate rows.
            this.listCheckModules.Clear();
            this.appContext.FormElements.listView_taskList.Items.Clear();

            // totalDownloadedBytes is not reset here; startDownloadTargetFile sets it from
            // totalDownloadedFileSize before every attempt.
            totalDownloadSize = 0;
            totalDownloadedFileSize = 0;
            totalExtractedFileSize = 0;
            // Cancel stays disabled while the list is built and the project file is saved; it is
            // re-enabled after the wait dialog closes.
            appContext.FormElements.button_cancel.Enabled = false;

            this.showWaitDialog();

            // 条件判定アイテムリスト作成
            debugLog.OutWithTag(this, 10, "Creating list CheckRequirement...");

            foreach (ProjectDefData.ProcessInfo pInfoTmp in appContext.CurrentProcessGrope)
            {
                // 処理定義毎に条件判定状態を取得し、読み込んだ条件判定データからダウンロードアイテムリストを作成する
                ProcessDefInfo pDefInfoTmp = this.GetProcessInfoFromDefName(pInfoTmp.ProcessDefName);

                if (pDefInfoTmp == null)
                {
                    debugLog.OutWithTag(this, 10, "Error: [{0}] process info is null.", pInfoTmp.ProcessDefName);
                    // A process named in the group but missing from the definitions fails the
                    // whole phase at once.
                    this.phaseEnd(PhaseResult.Fail);
                    return;
                }
                // Any state above pstate_0_to_download is left untouched and gets no check item.
                if (pInfoTmp.state > ProjectDefData.ProcessStatus.pstate_0_to_download)
                {
                    debugLog.OutWithTag(this, 10, "[{0}] process has been checked.", pDefInfoTmp.ProcessDefName);
                    continue;
                }
                if (!pDefInfoTmp.TargetDeviceInfo.NeedCheckDevice)
                {
                    debugLog.OutWithTag(this, 10,
                        "[{0}] process doesn't need to check device requirement.",
                        pDefInfoTmp.ProcessDefName);
                    // A process that needs no device check gets the same state a passing check
                    // (exit code 1) would give.
                    UpdateProcessState(pInfoTmp.ProcessDefName, ProjectDefData.ProcessStatus.pstate_0_to_download);
                    continue;
                }

                // A definition whose resources or URL are invalid fails the whole phase; items
                // added before it are not run.
                if (!this.addCheckItemList(pDefInfoTmp, this.listCheckModules))
                {
                    // エラーにより作成失敗
                    this.phaseEnd(PhaseResult.Fail);
                    return;
                }
            }

            this.CloseWaitDialog();

            appContext.FormElements.button_cancel.Enabled = true;

            // 更新した処理定義(状態更新)
            bool fResult = AppContextFunc.SaveProjectDefFile(appContext);
            // A failed save ends the phase with Fail, so no download begins.
            if (!fResult)
            {
                // 失敗
                this.phaseEnd(PhaseResult.Fail);
                return;
            }

            // 条件判定開始
            if (this.listCheckModules.Count > 0)
            {
                this.currentRunProcessListNum = 0;
                this.runProcessTryNum = 0;

                // From here on the bar counts items rather than using the 10000 scale, e.g. 3
                // items gives Maximum 3, and runProcFinished advances it.
                appContext.FormElements.progressBar_taskList.Maximum = this.listCheckModules.Count;
                appContext.FormElements.progressBar_taskList.Value = this.currentRunProcessListNum;
                // Only item 0 is started here; every later item is started from runProcFinished.
                this.startDownloadTargetFile(this.currentRunProcessListNum);
            }
            else
            {
                // Nothing needs checking, so the phase succeeds with the saved states.
                this.phaseEnd(PhaseResult.Success);
            }
        }
        #endregion

        #region プロテクト メソッド

        /// <summary>
        /// クラス メソッド: 条件判定リストアイテム追加。
        /// </summary>
        /// <param name="pDefInfoTmp">登録する条件判定処理定義情報</param>
        /// <param name="listCheckModules">追加先の条件判定処理定義情報リスト</param>
        /// <returns>true=成功 false=失敗</returns>
        private bool addCheckItemList(ProcessDefInfo pDefInfoTmp, List<CheckItem> listCheckModules)
        {
            // Without a resource set for the current locale there is no display name, and Run
            // turns this false into PhaseResult.Fail.
            ProcessDefInfo.ProcessResourcesSet resourceSet =
                ProcessInfoFunc.GetCurrentLocaleResourceSet(pDefInfoTmp);
            if (resourceSet == null)
            {
                debugLog.OutWithTag(this, 10, "Error: Process resource data is invalid.");
                return false;
            }

            CheckItem item;

            try
            {
                item = new CheckItem();

                item.DisplayName        = resourceSet.DisplayName;
                item.ProcessDefName     = pDefInfoTmp.ProcessDefName;

                // 対象ファイルのURLを取得
                item.url = new Uri(pDefInfoTmp.TargetDeviceInfo.DlPathCheckDevice);
                // 保存先は USB メモリの ようにstaticディレクトリ内に対象ファイルの初回取得時ディレクトリを再現する
                var lastFolderStr = CFileExists.GetLastFolderName(Path.GetDirectoryName(pDefInfoTmp.TargetDeviceInfo.DlPathCheckDevice));
                string fileNameStr = Path.GetFileName(pDefInfoTmp.TargetDeviceInfo.DlPathCheckDevice);
                // The file lands under TARGET_FILES_FOLDER_PATH in a subfolder named by
                // CFileExists.GetLastFolderName, which is applied to the directory part of
                // DlPathCheckDevice.
                item.savePath = Path.Combine(
                    AppInitialPath.TARGET_FILES_FOLDER_PATH,
                    lastFolderStr,
                    fileNameStr);
                // ListView表示用設定
                this.appContext.FormElements.listView_taskList.Items.Add(item.listItem);
                item.listItem.Text = item.DisplayName;
                // Sub-items added in this order become the status column and then the progress
                // column.
                item.listItem.SubItems.Add(item.listsubStatesItem);
                item.listsubStatesItem.Text = Properties.Resources.ListStatesCheckRequirement;
                item.listItem.SubItems.Add(item.listsubProgressItem);
                item.listsubProgressItem.Text = "";

                // The item enters the processing list only after its URL and save path were built
                // without an exception.
                listCheckModules.Add(item);

                debugLog.OutWithTag(this, 10, "条件判定リストに追加しました。: " + item.ProcessDefName);
            }
            catch (Exception e)
            {
                // エラー処理
                var errString =
                    "[" + pDefInfoTmp.ProcessDefName + "]" +
                    resourceSet.DisplayName +
                    "のダウンロード情報が不正です。\n定義ファイルが壊れています。";
                debugLog.OutWithTag(this, 10, errString + "エラーコード:" + e.ToString());
                MessageBox.Show(Properties.Resources.ErrorFileInvalid,
                    Properties.Resources.AppName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.None);
                // The message box uses a generic resource text; the process name and the exception
                // detail go only to the debug log.
                return false;
            }

            // 正常終了
            return true;
        }

        /// <summary>
        /// ダウンロード実行
        /// </summary>
        /// <param name="list_num"></param>
        private void startDownloadTargetFile(int list_num)
        {
            // ユーザの要求により、プロジェクト中断フェーズに移行する
            if (SuspendProject())
            {
                // When SuspendProject reports true, no download is started, and no callback
                // follows for this item.
                return;
            }

            CloseWaitDialog();

            // ダウンロード開始前にネットワーク状態を確認する
            if (!checkNetworkAvailable()) {
                // A lost network is not retried; the phase ends with Fail.
                this.phaseEnd(PhaseResult.Fail);
                return;
            }

            // ダウンロード処理実行
            if (listCheckModules[list_num].url == null ||
                string.IsNullOrWhiteSpace(listCheckModules[list_num].savePath) ||
                string.IsNullOrEmpty(listCheckModules[list_num].savePath))
            {
                // A missing URL or save path is a definition error, so the phase ends without
                // using the retry budget.
                var errString =
                    "[" + listCheckModules[list_num].ProcessDefName + "]" +
                    listCheckModules[list_num].DisplayName +
                    "の条件判定ファイルのダウンロード情報が間違っています。";
                debugLog.OutWithTag(this, 10, errString);
                MessageBox.Show(Properties.Resources.ErrorFileInvalid,
                    Properties.Resources.AppName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.None);

                this.phaseEnd(PhaseResult.Fail);
                return;
            }

            // The first call creates the client; later items and retries reuse it with the same
            // handlers.
            if (this.dlClient == null)
            {
                this.dlClient = new CDownloadFiles();
                this.dlClient.DownloadFinished +=
                    new System.ComponentModel.AsyncCompletedEventHandler(this.downloadFinished);
                this.dlClient.DownloadProgressChanged +=
                    new System.Net.DownloadProgressChangedEventHandler(this.downloadProgressChanged);
            }

            // StartDownload only begins the transfer; completion arrives later through
            // downloadFinished.
            if (this.dlClient.StartDownload(listCheckModules[list_num].url, listCheckModules[list_num].savePath))
            {
                listCheckModules[list_num].listsubStatesItem.Text = Properties.Resources.ListStatesCheckingRequirement;
                listCheckModules[list_num].listsubProgressItem.Text = "";
                appContext.FormElements.button_cancel.Enabled = true;
                // Together with the next step, this makes the first timer tick compare against
                // bytes from this attempt only.
                preTotalExtractedFileSize = 0;
                // 前回の試行で受信した量は数えない
                totalDownloadedBytes = totalDownloadedFileSize;
                // ダウンロードが失敗してフリーズするのを防ぐタイマーの起動
                this.onTimerCheckDownloadStop(null, null);
            }
            else
            {
                debugLog.OutWithTag(this, 10,
                    "[" + listCheckModules[list_num].ProcessDefName + "]" +
                    listCheckModules[list_num].DisplayName +
                    "のダウンロードが開始できませんでした。");
                onDownloadFailed();
            }

            return;
        }

        /// <summary>
        /// ダウンロードが停止していないかチェックするタイマー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onTimerCheckDownloadStop(object sender, EventArgs e)
        {
            debugLog.OutWithTag(this, 10, "ダウンロードが停止していないかどうかチェックします。");
            // Set when the method is called directly rather than from a tick, so the first call
            // only arms the timer.
            bool fTimerUnavailable = false;

            // 動作中のタイマーは一旦停止する
            if ((checkDLTimer != null) && checkDLTimer.Enabled)
            {
                // Stopping the timer during a tick prevents a second tick while this one decides;
                // the timer is re-enabled at the end only when progress was seen.
                checkDLTimer.Stop();
            }
            else
            {
                // タイマーが動作していない場合は進捗の比較を行わない
                fTimerUnavailable = true;
            }

            // 前回確認時から受信量が増えていなければ停止しているとみなす
            if (!fTimerUnavailable)
            {
                // Example: the last tick recorded 5,000 bytes. If this tick still sees 5,000, that
                // is a stall; if it sees 8,000, 8,000 is stored for the next tick.
                if (preTotalExtractedFileSize >= totalDownloadedBytes)
                {
                    // The stall counts as an attempt here; onDownloadCanceled does not increment
                    // again, so a cancelled completion retries without double counting.
                    runProcessTryNum++;
                    // The timer stays stopped, and the wait dialog is shown until the next attempt
                    // closes it in startDownloadTargetFile.
                    this.dlClient.DownloadCancel();
                    this.showWaitDialog();
                    appContext.FormElements.button_cancel.Enabled = false;
                    return;
                }
                else
                {
                    // 次回確認用にプログレス値を上書きしておく
                    preTotalExtractedFileSize = totalDownloadedBytes;
                }
            }

            if (checkDLTimer == null)
            {
                // タイマー未生成なので生成する
                try
                {
                    // タイマー生成
                    checkDLTimer = new System.Windows.Forms.Timer();
                    // タイマーイベントの登録
                    checkDLTimer.Tick += new EventHandler(onTimerCheckDownloadStop);
                    // インターバルの設定（ms）
                    checkDLTimer.Interval = AppInitialParams.CHECK_DOWNLOAD_STOP_LOOP_STEP;
                }
                catch (Exception ex)
                {
                    debugLog.OutWithTag(this, 10, "checkDLTimer new Timer() failed. : " + ex.ToString());

                    // Without a timer, a stall could not be detected, so the download is
                    // cancelled; this does not use an attempt.
                    this.dlClient.DownloadCancel();
                    this.showWaitDialog();
                    appContext.FormElements.button_cancel.Enabled = false;
                    return;
                }
            }

            // タイマースタート
            checkDLTimer.Enabled = true;
        }

        /// <summary>
        /// ダウンロード失敗
        /// </summary>
        private void onDownloadFailed()
        {
            // A failed start or a download error uses one attempt before retrying.
            runProcessTryNum++;
            this.retryDownloadForLimit();
        }

        /// <summary>
        /// ダウンロードキャンセル
        /// </summary>
        private void onDownloadCanceled()
        {
            // No increment here: a stall cancel has already counted its attempt, and a user
            // suspend does not count as one.
            this.retryDownloadForLimit();
        }

        /// <summary>
        /// ダウンロード規定回数リトライ
        /// </summary>
        private void retryDownloadForLimit()
        {
            // Example: with DOWNLOAD_TRY_MAX at 3, attempts run at counts 0, 1 and 2, and the
            // third failure, bringing the count to 3, ends the phase.
            if (runProcessTryNum < AppInitialParams.DOWNLOAD_TRY_MAX)
            {
                // The retry restarts the same item, which re-checks suspend and the network first.
                this.startDownloadTargetFile(currentRunProcessListNum);
            }
            else
            {
                // 規定回数リトライしたので、ダウンロード失敗にしてフェーズ終了
                MessageBox.Show(Properties.Resources.ErrorDownloadFailed,
                    Properties.Resources.AppName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.None);

                this.phaseEnd(PhaseResult.Fail);
            }
        }

        /// <summary>
        /// ダウンロード完了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void downloadFinished(object sender, AsyncCompletedEventArgs e)
        {
            // ダウンロードが停止していないか取得するタイマーを止める
            if ((checkDLTimer != null) && checkDLTimer.Enabled)
            {
                // Stopping the timer first keeps a stall tick from cancelling anything during the
                // retry or the check run that follows.
                checkDLTimer.Stop();
            }

            // Cancellation is tested before Error, so a cancelled transfer always takes the retry
            // path without an extra count.
            if (e.Cancelled)
            {
                // キャンセルされた時。
                debugLog.OutWithTag(this, 10,
                    "[" + listCheckModules[currentRunProcessListNum].ProcessDefName + "]" +
                    listCheckModules[currentRunProcessListNum].DisplayName +
                    "のダウンロードがキャンセルされました。");
                onDownloadCanceled();
                return;
            }
            else if (e.Error != null)
            {
                debugLog.OutWithTag(this, 10,
                    "[" + listCheckModules[currentRunProcessListNum].ProcessDefName + "]" +
                    listCheckModules[currentRunProcessListNum].DisplayName +
                    "のダウンロードに失敗しました。エラーコード : " + e.Error.ToString());
                onDownloadFailed();
                return;
            }
            else
            {
                // ダウンロード完了した時。
                debugLog.OutWithTag(this, 10,
                    "[" + listCheckModules[currentRunProcessListNum].ProcessDefName + "]" +
                    listCheckModules[currentRunProcessListNum].DisplayName +
                    "のダウンロードが完了しました。");

                // 正常終了　ダウンロードが完了したので、条件判定ファイルの実行処理に移行する
                totalDownloadedFileSize += listCheckModules[currentRunProcessListNum].fileSize;
                // The check run starts with a fresh attempt budget.
                runProcessTryNum = 0;
                this.startRunTargetFile(currentRunProcessListNum);
            }
        }

        /// <summary>
        /// ダウンロード経過
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void downloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ダウンロード済み:リストに登録ずみのファイル量合計＋現在ダウンロード中
            totalDownloadedBytes = this.totalDownloadedFileSize + e.BytesReceived;

            // fileSize starts at 0, so only the first event for an item records the size and adds
            // it to totalDownloadSize.
            if (listCheckModules[currentRunProcessListNum].fileSize <= 0)
            {
                // ダウンロードファイルの総量が把握出来なかったとき
                listCheckModules[currentRunProcessListNum].fileSize = e.TotalBytesToReceive;
                totalDownloadSize += e.TotalBytesToReceive;
            }
        }

        /// <summary>
        /// 条件判定対象ファイル実行開始
        /// </summary>
        /// <param name="list_num"></param>
        private void startRunTargetFile(int list_num)
        {
            debugLog.OutWithTag(this, 10,
                "[" + listCheckModules[list_num].ProcessDefName + "]" +
                listCheckModules[list_num].DisplayName +
                "の条件判定を開始します。");

            // 条件判定ファイルがDL済みか確認する
            var fTargetExe = listCheckModules[list_num].savePath;
            // A check file that is missing after a successful download ends the phase right away,
            // without retry.
            if (!CFileExists.FileExists(fTargetExe))
            {
                // 失敗 : 条件判定ファイルが何らかの理由で存在していない。
                var errString =
                    "[" + listCheckModules[list_num].ProcessDefName + "]" +
                    listCheckModules[list_num].DisplayName +
                    "の条件判定ファイルがありません。";
                debugLog.OutWithTag(this, 10, errString);
                MessageBox.Show(errString,
                Properties.Resources.AppName,
                MessageBoxButtons.OK,
                MessageBoxIcon.None);

                this.phaseEnd(PhaseResult.Fail);
                return;
            }

            // The process runner is created once for all items, and its completion is marshalled
            // onto the list view's thread through SynchronizingObject.
            if (runProc == null)
            {
                // コールバック先のセットアップ。連続して条件判定を行うため
                // 頻繁にインスタンス作成を発生させないようにここ１度のみ作成する
                runProc = new DranoLor.Common.CRunProcess();
                runProc.ProcessFinishedHandler += runProcFinished;
                // SynchronizingObjectを使うとリターンの時の呼び出し先がメインスレッドになるため
                // 画面の書き換えが同期して正規通り出来る。
                runProc.SynchronizingObject = this.appContext.FormElements.listView_taskList;
            }

            // コマンドライン引数作成(対象ファイルのパスを引用符で囲む)
            string cmd = "\"" + fTargetExe + "\"";

            // The check tool at TARGET_CHECK_TOOL_PATH gets the downloaded file as its argument.
            // It is quoted, e.g. "C:\a b\check.exe", so that spaces survive.
            if (runProc.StartProcess(AppInitialPath.TARGET_CHECK_TOOL_PATH, cmd, false, ProcessWindowStyle.Hidden))
            {
                listCheckModules[list_num].listsubStatesItem.Text = Properties.Resources.ListStatesCheckingRequirement;
                listCheckModules[list_num].listsubProgressItem.Text = "";
            }
            else
            {
                this.debugLog.OutWithTag(this, 10, "条件判定が開始出来ませんでした。:List[{0}]",
                    list_num);
                // A failed start retries the run only; the file is not downloaded again.
                this.runProcFailed();
            }
        }

        /// <summary>
        /// 条件判定対象プロセス開始失敗処理
        /// </summary>
        private void runProcFailed()
        {
            // This uses the same counter as the download, which was reset after the download
            // succeeded, so the run gets its own DOWNLOAD_TRY_MAX budget.
            runProcessTryNum++;

            // 規定回数リトライしたか
            if (runProcessTryNum < AppInitialParams.DOWNLOAD_TRY_MAX)
            {
                this.startRunTargetFile(currentRunProcessListNum);
            }
            else
            {
                // 規定回数リトライしたので、条件判定失敗にしてフェーズ終了
                MessageBox.Show(Properties.Resources.ErrorCheckRequirementFailed,
                    Properties.Resources.AppName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.None);

                this.phaseEnd(PhaseResult.Fail);
            }
        }

        /// <summary>
        /// 条件判定対象プロセス終了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void runProcFinished(object sender, DranoLor.Common.CRunProcess.ProcessEventArgs e)
        {
            debugLog.OutWithTag(this, 10, "条件判定が完了しました。:List[{0}]={1}",
                currentRunProcessListNum, e.ExitCode);

            // The row shows "checked" whatever the exit code turns out to be.
            this.listCheckModules[currentRunProcessListNum].listsubStatesItem.Text = Properties.Resources.ListStatesCheckedRequirement;

            // 状態を記録する リターン値が 1 の場合のみダウンロード対象とする
            if (e.ExitCode == 1)
            {
                // Only exit code 1 marks the process for download; 0, 2 or any other code makes it
                // pstate_8_not_mutching.
                UpdateProcessState(listCheckModules[currentRunProcessListNum].ProcessDefName,
                                ProjectDefData.ProcessStatus.pstate_0_to_download);
            }
            else
            {
                UpdateProcessState(listCheckModules[currentRunProcessListNum].ProcessDefName,
                                ProjectDefData.ProcessStatus.pstate_8_not_mutching);
            }

            // 次のダウンロードに移行する
            currentRunProcessListNum = currentRunProcessListNum + 1;
            // Example: with 3 items, after the second item finishes the bar reads 2 of 3.
            appContext.FormElements.progressBar_taskList.Maximum = listCheckModules.Count;
            appContext.FormElements.progressBar_taskList.Value = currentRunProcessListNum;

            // When the incremented index is still inside the list, the next item starts with a
            // fresh attempt count; otherwise the chain ends in onFinallyWaitSuspendDlgClose.
            if (listCheckModules.Count > currentRunProcessListNum)
            {
                // 条件判定が終わっていないのでダウンロード開始
                this.runProcessTryNum = 0;
                this.startDownloadTargetFile(currentRunProcessListNum);
            }
            else
            {
                // 全て終了
                this.onFinallyWaitSuspendDlgClose(null, null);
            }

        }
        #endregion

        #region 協約メソッド

        /// <summary>
        /// 中断して良いかユーザへの確認プロンプト 確認後の追加処理
        /// </summary>
        protected override void additionalFuncOnConfirmSuspendProject()
        {
            if (dlClient != null)
            {
                // The cancelled completion goes to onDownloadCanceled, then to
                // startDownloadTargetFile, where SuspendProject is checked before any restart.
                dlClient.DownloadCancel();
            }
        }

        /// <summary>
        /// 終了条件に沿ってプロジェクトを保存する 更新：終了に伴う情報の更新と保存
        /// </summary>
        protected override void additionalFuncOnPhaseSucceededBeforeSaveProject()
        {
            // データファイル 処理フェーズが前進するので状態を更新する
            appContext.CurrentProject.ProjectProgress = WinUpGrd.General.ProjectDefData.ProjectStatus.Prjst08Download;
        }
        #endregion
    }
}
