using System;
using System.Net;


namespace DranoLor.Common
{
    /// <summary>
    /// Asks the server for the size of a file before it is downloaded.
    /// </summary>
    public class DownloadFileSize
    {
        private CDebugLog cDebLog = new CDebugLog();

        /// <summary>
        /// The size the server reports for the URL (a HEAD request); false when the server cannot
        /// be reached, answers with an error or reports no size.
        /// </summary>
        public bool GetDownloadFileSize(string url, out long size)
        {
            size = 0;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    size = response.ContentLength;
                }
            }
            catch (Exception ex)
            {
                this.cDebLog.OutWithTag(this, CDebugLogBase.LvImportant, @"Size of {0} not known : {1}", url, ex.Message);
                return false;
            }
            return size >= 0;
        }
    } /* class DownloadFileSize */
} /* namespace DranoLor.Common */
