/*
 * Downloads a list of items one after another on a background thread, then runs each downloaded
 * file as an extractor, copies it, or leaves it as it is, and reports progress and the end through
 * handlers the caller passes in. DownloadModules checks and copies the list, stores the handlers
 * and a control, resets the flags, and starts DownloadModulesAsync through a delegate's
 * BeginInvoke. The worker handles the items in order and retries each download and each
 * after-download step up to DOWNLOAD_TRY_MAX times. It stops at the first step that fails every
 * attempt, or at a cancel request noticed between items. Progress and completion go through
 * progressChangeAsyncDownload and finallyAsyncDownload, which re-run themselves on the control's
 * thread when needed and pass the canceled and error flags with a new list of the same item
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.IO;
using System.Net;
using System.Diagnostics;
using System.Threading;
using DranoLor.Common;
using WinUpGrd.General;

namespace WinUpGrd.FormMainFunctions
{
    class AsyncDownloadModules
    {
        //属性

        public class DownloadItemInfo
        {
            /// <summary>
            /// Used here only in log lines and in the exception message that names an invalid item.
            /// </summary>
            public String ProcessDefName { get; set; }
            public String ItemID { get; set; }
            public String SrcUrl { get; set; }
            /// <summary>
            /// Must pass the NullCheck.CheckString test in DownloadModules. Each attempt writes the
            /// downloaded body here, and the extract or copy step then uses this file as its
            /// source.
            /// </summary>
            public String DestTmpPath { get; set; }
            public Int64 FileSize { get; set; }
            /// <summary>
            /// Set to 0 at the start of every download attempt, then increased by each chunk read,
            /// so after a retry it counts only the current attempt.
            /// </summary>
            public Int64 FileSizeDownloaded { get; set; }


            /// <summary>
            /// The worker moves an item from Waiting to Downloading, Extracting and Completed, in
            /// that order. If a step fails every attempt, the item keeps the status of that step
            /// and the run ends.
            /// </summary>
            public enum StatusType
            {
                StatusWaiting,
                StatusDownloading,
                StatusExtracting,
                StatusCompleted,
            };
            public StatusType Status { get; set; }


            /// <summary>
            /// Describes an optional step to run after the download. It runs only when DoWork is
            /// true, and DownloadModules then rejects the item if DestPath fails the
            /// NullCheck.CheckString test.
            /// </summary>
            public class AfterDownloadWork
            {
                public Boolean DoWork { get; set; }
                public String DestPath { get; set; }

                public AfterDownloadWork()
                {
                    DoWork = false;
                    DestPath = null;
                }
            }
            /// <summary>
            /// When both ExtractFile.DoWork and CopyFile.DoWork are true, only the extract step
            /// runs, because the worker tests ExtractFile first.
            /// </summary>
            public AfterDownloadWork ExtractFile { get; set; }
            public AfterDownloadWork CopyFile { get; set; }

            /// <summary>
            /// With these defaults both after-download steps are off, so an item with only SrcUrl
            /// and DestTmpPath set is downloaded and marked completed.
            /// </summary>
            public DownloadItemInfo()
            {
                ProcessDefName = null;
                ItemID = null;
                SrcUrl = null;
                DestTmpPath = null;
                FileSize = 0;
                FileSizeDownloaded = 0;

                Status = StatusType.StatusWaiting;

                ExtractFile = new AfterDownloadWork ();
                CopyFile = new AfterDownloadWork ();
            }
        }

        public class AsyncDownloadProgressEventArgs 
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="AsyncDownloadProgressEventArgs"/> class.
            /// </summary>
            /// <param name="canceled"> A value indicating whether the asynchronous operation was canceled. </param>
            /// <param name="error"> A value indicating whether the asynchronous operation failed. </param>
            /// <param name="list">List of :class::DownloadItemInfo object that has rseult download informatioon.</param>
            public AsyncDownloadProgressEventArgs(Boolean canceled, Boolean error, List<DownloadItemInfo> list)
            {
                this._canceled = canceled;
                this._error = error;
                // The list is copied, but its items are the same objects the worker updates, so a
                // handler reads their status and byte count as they are at the moment it looks.
                ListDounloadModulesProgress = new List<DownloadItemInfo>(list);
            }

            /// <summary>
            /// Gets a value indicating whether the background operation has been canceled.
            /// </summary>
            /// <value>
            /// <see langword="true"/> if the background operation has been canceled; otherwise, <see langword="false"/>.
            /// </value>
            public Boolean Canceled
            {
                get { return _canceled; }
            }

            /// <summary>
            /// Gets a value indicating whether operation error.
            /// </summary>
            /// <value>
            /// <see langword="true"/> if the operation has been error; otherwise, <see langword="false"/>.
            /// </value>
            public Boolean Error
            {
                get { return _error; }
            }

            /// <summary>
            /// Gets List<DownloadItemInfo> that holds progress information.
            /// </summary>
            /// <value>
            /// List<DownloadItemInfo> that holds progress information.
            /// </value>
            public List<DownloadItemInfo> ListDounloadModulesProgress { get; private set; }


            readonly Boolean _canceled;
            readonly Boolean _error;
        }

        public delegate void AsyncDownloadProgressEventHandler(AsyncDownloadProgressEventArgs args);


        /// <summary>
        /// Set by each DownloadModules call and walked by the worker thread; the handlers' event
        /// arguments are built from it.
        /// </summary>
        private List<DownloadItemInfo> listDounloadModules { get; set; }

        Boolean canceled { get; set; }
        Boolean error { get; set; }


        /// <summary>
        /// Read only at the top of each item in the worker, so an item already being downloaded or
        /// extracted runs to its end, retries included, before a cancel takes effect.
        /// </summary>
        Boolean cancelRequired { get; set; }

        private CDebugLog debugLog = new CDebugLog();

        public AsyncDownloadModules()
        {
            listDounloadModules = null;
            completedEvent = null;
            progressChangeEvent = null;
        }

        /// <summary>
        /// 非同期処理をキャンセルします．非同期処理はラインの途中で終了します．
        /// </summary>
        /// <remarks>
        /// キャンセルは次のLineのプロセスが開始する前に実行します．最大CHECK_DOWNLOAD_STOP_LOOP_STEP時間待ち時間が発生します．
        /// </remarks>
        /// <returns>常にTrue</returns>
        public Boolean RequestCancel()
        {
            // Only sets the flag. The worker then sets canceled and calls the completed handler
            // before it starts the next item; if the last item is already under way, the run ends
            // normally.
            cancelRequired = true;
            return true;
        }






        //***********************************************************************************
        //非同期用コード.


        AsyncDownloadProgressEventHandler progressChangeEvent { get; set; }
        /// <summary>
        /// Called once for each run that DownloadModules starts, because each return path of the
        /// worker calls finallyAsyncDownload once: on success, on cancel, and on a failed step.
        /// </summary>
        AsyncDownloadProgressEventHandler completedEvent { get; set; }
        /// <summary>
        /// May be null; then both handlers run on the worker thread instead of the control's
        /// thread.
        /// </summary>
        Control returnInvokeControl { get; set; }

        /// <summary>
        /// Throws on bad input and otherwise returns true as soon as the worker is started, so the
        /// outcome arrives only through CompletedEvent. An item is rejected when SrcUrl is null,
        /// when DestTmpPath fails the NullCheck.CheckString test, or when an enabled after-download
        /// step has a DestPath that fails that test.
        /// </summary>
        public Boolean DownloadModules(List<DownloadItemInfo> ListDownloadInfo, AsyncDownloadProgressEventHandler CompletedEvent,
                                       AsyncDownloadProgressEventHandler ProgressChangeEvent, Control SynchronizingObject)
        {
            debugLog.OutWithTag(this, 10, "Download Modules Async start.", Thread.CurrentThread.ManagedThreadId); ;

            // Argument check.
            if ((ListDownloadInfo == null)||(ListDownloadInfo.Count == 0))
            {
                throw new NullReferenceException("ListDownloadInfo is Null or Empty.");
            }
            foreach (DownloadItemInfo info in ListDownloadInfo)
            {
                if ((info.SrcUrl == null) ||
                    (NullCheck.CheckString (info.DestTmpPath) == true) ||
                    ((NullCheck.CheckString(info.CopyFile.DestPath) == true) && (info.CopyFile.DoWork)) ||
                    ((NullCheck.CheckString(info.ExtractFile.DestPath) == true) && (info.ExtractFile.DoWork)))
                {
                    throw new ArgumentException(info.ProcessDefName + " in ListDownloadInfo is invalid.");
                }
            }

            // Copying the list means the caller can add or remove entries in its own list after
            // this call without changing what the worker walks.
            listDounloadModules = new List<DownloadItemInfo>(ListDownloadInfo);
            canceled = false;
            error = false;
            // Reset here so a new run does not carry over a cancel request or a canceled or error
            // result from the previous run on the same instance.
            cancelRequired = false;
            completedEvent = CompletedEvent;
            progressChangeEvent = ProgressChangeEvent;
            returnInvokeControl = SynchronizingObject;

            asyncMethodCaller = new AsyncMethodCaller(DownloadModulesAsync);

            debugLog.OutWithTag(this, 10, "StartInvoke function executed on thread {0} call async download function.",
                                                       Thread.CurrentThread.ManagedThreadId);
            // Runs DownloadModulesAsync on a thread-pool thread and returns at once; no callback
            // is given, and the result is delivered by completedEvent.
            asyncMethodCaller.BeginInvoke(null, null);
            return true;
        }


        private delegate void AsyncMethodCaller();
        AsyncMethodCaller asyncMethodCaller;


        private delegate void AsyncMethodDelegate();

        /// <summary>
        /// Runs on the background thread. Each item goes through a cancel check, the download with
        /// retries, then the after-download step with retries. A progress report is sent at each
        /// status change and after every chunk read.
        /// </summary>
        void DownloadModulesAsync()
        {
            debugLog.OutWithTag(this, 10, "DownloadModules in thread {0} start.", Thread.CurrentThread.ManagedThreadId); ;

            Boolean downloadSuccess;
            int tryCount;
            foreach (DownloadItemInfo info in listDounloadModules)
            {
                if (cancelRequired == true)
                {
                    debugLog.OutWithTag(this, 10, "On download thread, cancel is required.");
                    canceled = true;

                    finallyAsyncDownload();

                    return;
                }

                info.Status = DownloadItemInfo.StatusType.StatusDownloading;
                progressChangeAsyncDownload();

                downloadSuccess = false;
                // Tries the download up to DOWNLOAD_TRY_MAX times. With a limit of 3 and two
                // failures followed by a success, the retry line is logged for tryCount 0 and 1
                // and the item goes on to the next step.
                for (tryCount = 0; tryCount < AppInitialParams.DOWNLOAD_TRY_MAX; tryCount++)
                {
                    if (downloadFile (info) == true)
                    {
                        downloadSuccess = true;
                        break;
                    }
                    debugLog.OutWithTag(this, 10, "retry ... tryCount={0}", tryCount);
                }
                if (downloadSuccess == false)
                {
                    debugLog.OutWithTag(this, 10, "Failed download [{0}].", info.ProcessDefName);

                    // The run ends at the first item that fails all of its attempts; later items
                    // stay in the Waiting status.
                    error = true;

                    finallyAsyncDownload();
                    return;
                }


                // Extract
                info.Status = DownloadItemInfo.StatusType.StatusExtracting;
                progressChangeAsyncDownload();

                Boolean extractSuccess = false;
                // Uses the same attempt limit as the download. When neither step is enabled, the
                // first pass counts as a success, so no retry takes place.
                for (tryCount = 0; tryCount < AppInitialParams.DOWNLOAD_TRY_MAX; tryCount++)
                {
                    if (info.ExtractFile.DoWork == true)
                    {
                        if (extractFile (info.DestTmpPath, info.ExtractFile.DestPath) == true)
                        {
                            extractSuccess = true;
                            break;
                        }
                    }
                    else if (info.CopyFile.DoWork == true)
                    {
                        if (copyFile(info.DestTmpPath, info.CopyFile.DestPath) == true)
                        {
                            extractSuccess = true;
                            break;
                        }
                    }
                    else
                    {
                        // Nothing to do after the download.
                        extractSuccess = true;
                        break;
                    }
                }
                if (extractSuccess == false)
                {
                    debugLog.OutWithTag(this, 10, "Failed extract [{0}].", info.ProcessDefName);

                    error = true;

                    finallyAsyncDownload();
                    return;
                }

                // The completed status is reported after each item, and the completed handler runs
                // after the loop has finished every item.
                info.Status = DownloadItemInfo.StatusType.StatusCompleted;
                progressChangeAsyncDownload();
            }

            finallyAsyncDownload();
        }


        /// <summary>
        /// Reads the whole response into memory, then creates the folder and writes DestTmpPath in
        /// one go. A failure while reading therefore leaves any existing file at that path as it
        /// was. Any exception is logged and gives false, which lets the caller retry.
        /// </summary>
        Boolean downloadFile(DownloadItemInfo itemInfo)
        {
            String url = itemInfo.SrcUrl;
            String path = itemInfo.DestTmpPath;
            debugLog.OutWithTag (this, 10, "Download {0} to {1} in thread {2}", 
                                 url,
                                 path,
                                 Thread.CurrentThread.ManagedThreadId);

            // 引数チェック
            if ((NullCheck.CheckString(url) == true) || (NullCheck.CheckString(path) == true))
            {
                debugLog.OutWithTag(this, 10, "Null reference.");
                return false;
            }

            // A retry counts its bytes from the start again.
            itemInfo.FileSizeDownloaded = 0;

            HttpWebResponse webResponse = null;
            FileStream fileStream = null;
            try
            {
                debugLog.OutWithTag(this, 1, "Create HttpWebRequest instance.");

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                // Both timeouts are in milliseconds. A connection or read that stalls longer than
                // this raises a WebException, and the attempt fails instead of hanging the worker.
                webRequest.Timeout = AppInitialParams.CHECK_DOWNLOAD_STOP_LOOP_STEP;
                webRequest.ReadWriteTimeout = AppInitialParams.CHECK_DOWNLOAD_STOP_LOOP_STEP;


                debugLog.OutWithTag(this, 1, "Get HttpWebResponse instance.");

                webResponse = (HttpWebResponse)webRequest.GetResponse();

                debugLog.OutWithTag(this, 1, "Get response stream.");

                Stream stream = webResponse.GetResponseStream();

                // Read returns up to this many bytes at a time and returns 0 only when the
                // response has ended, which ends the loop.
                byte[] buffer = new Byte[65535];
                MemoryStream mem = new MemoryStream();

                // ダウンロードするバイト数
                int size;

                // 指定し数を見たすまでデータを取得し続ける.
                while (true)
                {
                    debugLog.OutWithTag(this, 1, "Read stream...");
                    size = stream.Read(buffer, 0, buffer.Length);
                    if (size > 0)
                    {
                        debugLog.OutWithTag(this, 1, "Get {0} byte.", size);

                        // ダウンロードしたデータをテンポラリに書き込む
                        mem.Write(buffer, 0, size);
                    }
                    else
                    {
                        debugLog.OutWithTag(this, 1, "Get {0} byte, break.", size);
                        break;
                    }

                    // Reports progress after every chunk. A 200,000-byte body read in full
                    // 65,535-byte chunks gives four reports (3 × 65,535 = 196,605, then 3,395).
                    // Shorter reads give more reports.
                    itemInfo.FileSizeDownloaded += size;
                    progressChangeAsyncDownload();
                }

                debugLog.OutWithTag(this, 1, "Write to file.");

                Directory.CreateDirectory(Path.GetDirectoryName(path));

                // テンポラリのデータを実際のファイルに書き込む
                fileStream = new FileStream(path, FileMode.Create);
                byte[] data = new byte[mem.Length];
                mem.Seek(0, SeekOrigin.Begin);
                mem.Read(data, 0, data.Length);
                fileStream.Write(data, 0, data.Length);

                fileStream.Close();

                return true;
            }
            catch (WebException e)
            {
                debugLog.OutWithTag(this, 10, "Failed to download: " + e.Message);
                return false;
            }
            catch (Exception e)
            {
                debugLog.OutWithTag(this, 10, "Failed to download: " + e.Message);
                return false;
            }
            finally
            {
                // Frees the connection and the file whether the download succeeded or failed;
                // unclosed responses use up the host's connection limit and later requests time out.
                if (webResponse != null)
                {
                    webResponse.Close();
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }




        /// <summary>
        /// Runs the downloaded file itself as a program, with the "runas" verb so that Windows asks
        /// for elevation. It passes a silent switch and the target folder, and removes quotes from
        /// destPath so the path stays one quoted argument.
        /// </summary>
        Boolean extractFile(String srcPath, String destPath)
        {
            debugLog.OutWithTag(this, 10, "Extract {0} to {1} in thread {2}",
                                 srcPath,
                                 destPath,
                                 Thread.CurrentThread.ManagedThreadId);

            // 引数チェック
            if ((NullCheck.CheckString(srcPath) == true) || (NullCheck.CheckString(destPath) == true))
            {
                debugLog.OutWithTag(this, 10, "Null reference.");
                return false;
            }

            if (CFileExists.FileExists(srcPath) == false)
            {
                debugLog.OutWithTag(this, 10, "File not found.");
                return false;
            }

            try
            {
                Process p = new Process();

                Boolean needElevation = true;

                if (needElevation)
                {
                    // The "runas" verb takes effect only through the shell, which is why
                    // UseShellExecute is true.
                    p.StartInfo.UseShellExecute = true;
                    p.StartInfo.Verb = "runas";
                }
                else
                {
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.Verb = "run";
                }

                p.StartInfo.FileName = srcPath;
                p.StartInfo.Arguments = @"-silent -f:""" + destPath.Replace("\"", "") + @"""";
                p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;

                // If the user declines the elevation prompt, Start throws. The catch below returns
                // false, and the worker's retry loop then shows the prompt again, up to the
                // attempt limit.
                p.Start();
                // A time-out, or the exit code RESULT_FAILED_UNPACK_EXE, is a failed extraction.
                if (!p.WaitForExit(AppInitialParams.EXTRACT_FILE_TIME_OUT_MAX) || p.ExitCode == AppInitialParams.RESULT_FAILED_UNPACK_EXE)
                {
                    // Any other exit code counts as success. After a timeout the started process
                    // is left running.
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                debugLog.OutWithTag(this, 10, "Failed to extract: " + e.Message);
                return false;
            }
        }


        /// <summary>
        /// Overwrites an existing file at destPath and creates its parent folder first. Any
        /// exception during the copy gives false and is not logged.
        /// </summary>
        Boolean copyFile(String srcPath, String destPath)
        {
            debugLog.OutWithTag(this, 10, "Copy {0} to {1} in thread {2}",
                                 srcPath,
                                 destPath,
                                 Thread.CurrentThread.ManagedThreadId);

            // 引数チェック
            if ((NullCheck.CheckString(srcPath) == true) || (NullCheck.CheckString(destPath) == true))
            {
                debugLog.OutWithTag(this, 10, "Null reference.");
                return false;
            }

            if (CFileExists.FileExists(srcPath) == false)
            {
                debugLog.OutWithTag(this, 10, "コピーするファイルがありません。");
                return false;
            }

            try
            {
                String destFileDir = Directory.GetParent(destPath).ToString();
                if (Directory.Exists(destFileDir) == false)
                {
                    Directory.CreateDirectory(destFileDir);
                }

                File.Copy(srcPath, destPath, true);
            }
            catch
            {
                return false;
            }

            return true;
        }



        /// <summary>
        /// Invoke blocks until the handler finishes on the control's thread, so the worker waits
        /// for each report. The event arguments are built on that thread, from the flags and list
        /// as they are at that time.
        /// </summary>
        void progressChangeAsyncDownload()
        {
            if ((returnInvokeControl != null) && (returnInvokeControl.InvokeRequired))
            {
                debugLog.OutWithTag(this, 1, "myCallback called in thread {0}. Invoke this method.",
                                             Thread.CurrentThread.ManagedThreadId);
                returnInvokeControl.Invoke(new AsyncMethodDelegate(progressChangeAsyncDownload));
                return;
            }

            debugLog.OutWithTag(this, 1, "myCallback in thread {0} calls progressChangeEvent.",
                                         Thread.CurrentThread.ManagedThreadId);
            AsyncDownloadProgressEventArgs args = new AsyncDownloadProgressEventArgs (canceled, error, listDounloadModules);
            progressChangeEvent(args);
        }


        /// <summary>
        /// Re-runs itself on the control's thread in the same way, then passes the final canceled
        /// and error flags, with the item statuses, to the completed handler.
        /// </summary>
        void finallyAsyncDownload()
        {
            if ((returnInvokeControl != null) && (returnInvokeControl.InvokeRequired))
            {
                debugLog.OutWithTag(this, 1, "myCallback called in thread {0}. Invoke this method.",
                                             Thread.CurrentThread.ManagedThreadId);
                returnInvokeControl.Invoke(new AsyncMethodDelegate(finallyAsyncDownload));
                return;
            }

            debugLog.OutWithTag(this, 1, "myCallback in thread {0} calls completedEvent.",
                                         Thread.CurrentThread.ManagedThreadId);
            AsyncDownloadProgressEventArgs args = new AsyncDownloadProgressEventArgs (canceled, error, listDounloadModules);
            completedEvent(args);
        }
    }
}
