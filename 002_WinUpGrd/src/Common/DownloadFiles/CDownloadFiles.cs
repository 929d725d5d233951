/*
 * Downloads a file in the background through one WebClient and passes its progress and completion
 * notices on to delegates the caller assigns. The caller sets DownloadFinished and
 * DownloadProgressChanged, then calls StartDownload, which only starts the transfer. The outcome
 * arrives later through the completion delegate. DownloadCancel acts only while IsDownloading is
 * true, and Dispose releases the client.
 */
using System;
using System.Net;
using System.ComponentModel;
using System.IO;


namespace WinUpGrd.Common.DownloadFiles
{
    class CDownloadFiles : IDisposable
    {
        #region Download Set
        private WebClient downloadClient = null;
        /// <summary>
        /// ファイルダウンロードが終了したことを通知するイベント
        /// </summary>
        private event AsyncCompletedEventHandler downloadFinished;
        /// <summary>
        /// The setter replaces the whole delegate, dropping any handler set before; it must be
        /// assigned before the download ends, or the completion goes unreported.
        /// </summary>
        public AsyncCompletedEventHandler DownloadFinished
        {
            get { return downloadFinished; }
            set { downloadFinished = value; }
        }
        /// <summary>
        /// テキスト以外のファイルのダウンロードの進行状況が変わったことを知らせるイベント
        /// </summary>
        private event DownloadProgressChangedEventHandler downloadProgressChanged;
        public DownloadProgressChangedEventHandler DownloadProgressChanged
        {
            get { return downloadProgressChanged; }
            set { downloadProgressChanged = value; }
        }
         
        #endregion Download Set
         
        /// <summary>
        /// ダウンロード中かどうか
        /// </summary>
        private bool IsDownloading { get; set; }
        public void Dispose()
        {
            // downloadClient exists only after StartDownload has been called, and the first
            // Dispose clears it.
            if (downloadClient != null)
            {
                downloadClient.Dispose();
                downloadClient = null;
            }
            return;
        }
        /// <summary>
        /// フォームＣｌａｓｓのコンストラクタ
        /// </summary>
        public CDownloadFiles()
        {
            IsDownloading = false;
        }

        /// <summary>
        /// プロジェクトファイル入手
        /// </summary>
        /// <param name="Url">アドレス</param>
        /// <param name="savePath">保存先パス</param>
        /// <return>true:ダウンロード成功　false:ダウンロード失敗</return>
        public bool StartDownload(Uri Url, string savePath)
        {
            // The client is created and its handlers attached only once, so later calls reuse it
            // without subscribing again.
            if (downloadClient == null)
            {
                downloadClient = new WebClient();
                downloadClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloadClient_DownloadProgressChanged);
                downloadClient.DownloadFileCompleted += new AsyncCompletedEventHandler(downloadClient_DownloadFileCompleted);
            }

            // ディレクトリがなかったら作成しておく
            string dirPath = Path.GetDirectoryName(savePath);
            // GetDirectoryName returns null or empty for a bare file name or a root path; in that
            // case no folder is created.
            if (!string.IsNullOrEmpty(dirPath) && !Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            //保存先、ファイル名指定してファイルをダウンロードします。            
            try
            {
                // Returns at once; WebClient runs one operation at a time, so starting another
                // download while one is running throws, and this method returns false.
                downloadClient.DownloadFileAsync(Url, savePath);
            }
            catch (Exception ex)
            {
                if (ex is ArgumentNullException ||
                    ex is WebException ||
                    ex is InvalidOperationException)
                {
                    return false;
                }
                // Any other failure also means that no download started.
                return false;
            }

            // true only means the transfer began; success, error or cancellation is reported later
            // through DownloadFinished.
            IsDownloading = true;
            return true;
        }

        public void DownloadCancel()
         {
            if (IsDownloading &&
                 downloadClient != null)
             {
                 // CancelAsync does not stop the transfer at once; the completion handler still
                 // runs, with Cancelled set.
                 downloadClient.CancelAsync();
             }
         }
        /// <summary>
        /// 非同期でダウンロードが進行したときに発生するイベント 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">AsyncCompletedEventArgs</param>
         private void downloadClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
         {
            //進行状況が変わったことを知らせるイベント此処から投げる
            if (downloadProgressChanged != null)
            {
                downloadProgressChanged(this, e);
            }

         }
         /// <summary>
         /// 非同期ダウンロードが完了したときに発生するイベント
         /// </summary>
         /// <param name="sender"></param>
         /// <param name="e">AsyncCompletedEventArgs</param>
         private void downloadClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
         {
             // Cleared before the caller is notified, so a DownloadCancel call from inside the
             // handler does nothing.
             IsDownloading = false; //ダウンロードフラグをfalseに

            if (e.Cancelled)
             {
                // These lines are logged at LvDebug, which is below both default log filters (10
                // in Release, 7 in Debug), so with default settings they are not written.
                WinUpGrd.Common.DebugLog.CDebugLog.sOutWithTag(this, WinUpGrd.Common.DebugLog.CDebugLog.LvDebug, "DownloadFiles", "キャンセルされました。");
             }
             else if (e.Error != null)
             {
                WinUpGrd.Common.DebugLog.CDebugLog.sOutWithTag(this, WinUpGrd.Common.DebugLog.CDebugLog.LvDebug, "エラー:{0}", e.Error.Message);
             }
             else
             {
                WinUpGrd.Common.DebugLog.CDebugLog.sOutWithTag(this, WinUpGrd.Common.DebugLog.CDebugLog.LvDebug, "DownloadFiles", "ダウンロードが完了しました。");
             }

             // ダウンロード完了または失敗した通知を行う
             if (downloadFinished != null)
             {
                 // The same AsyncCompletedEventArgs is passed on, so the receiver checks Cancelled
                 // and Error itself to tell the three outcomes apart.
                 downloadFinished(this, e);
             }

         }
    }
}
