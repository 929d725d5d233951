/*
 * Uses a named system mutex to tell whether another instance already holds a given name. getMutex
 * creates the mutex with a request for ownership and returns true only when this call created it.
 * Every other case, including a rejected name or a failed open, logs a message and returns false.
 * releaseMutex, called directly or through Dispose or the finalizer, releases ownership if it is
 * held and closes the handle.
 */
using System;
using System.Threading;


namespace WinUpGrd.Common.MultipleInstancePreventer
{
    class CMultipleInstancePreventer : IDisposable
    {
        /// <summary>
        /// A private logger with default settings; its messages use LvInfo, so they are written
        /// only if its filters are lowered.
        /// </summary>
        private WinUpGrd.Common.DebugLog.CDebugLog cDebLog = new WinUpGrd.Common.DebugLog.CDebugLog();

        #region private member variables
        private string mMutexName = "";
        /// <summary>
        /// Each instance keeps its own handle, so a getMutex call on another instance leaves it alone.
        /// </summary>
        private Mutex mMutexObject = null;
        private bool mCreateGlobal = false;
        /// <summary>
        /// True only after getMutex created the mutex; releaseMutex relies on it to decide whether
        /// ReleaseMutex may be called.
        /// </summary>
        private bool mHasMutexOwnership = false;
        #endregion private member variables


        #region Constructer
        /// <summary>
        /// Nothing is opened here; the name is checked and the mutex created only when getMutex
        /// runs.
        /// </summary>
        public CMultipleInstancePreventer(string mutex_name, bool IsGlobal = false)
        {
            cDebLog.FormatParam3_ShowTag = true;
            mMutexName = mutex_name;
            mCreateGlobal = IsGlobal;
        }
        ~CMultipleInstancePreventer()
        {
            //-------- リソース解放 --------
            // Runs on the finalizer thread, which does not own the mutex: the release throws and
            // is ignored.
            try
            {
                releaseMutex();
            }
            catch (ApplicationException)
            {
            }
        }
        #endregion Constructer


        #region Object Method

        public void Dispose()
        {
            //-------- リソース解放 --------
            releaseMutex();
        }

        /// <summary>
        /// Names that are blank, or 240 characters or longer, are rejected before the "Global\"
        /// prefix is added; for example, a 239-character name passes.
        /// </summary>
        public bool getMutex()
        {
            // 名前チェック
            if (string.IsNullOrWhiteSpace(mMutexName))
            {
                cDebLog.OutWithTag(this, "Mutex name is null or white space.");
                return false;
            }
            else if (mMutexName.Length <= 0 ||
                     mMutexName.Length >= 240)
            {
                // 許容文字数は 240文字まで
                // 241文字以上だと、行方不明の Mutex ができるような不具合が起きる。
                cDebLog.OutWithTag(this, "Mutex name is null or over max length.");
                return false;
            }

            //-------- Mutex作成 --------
            if (mCreateGlobal)
            {
                mMutexName = @"Global\" + mMutexName;
            }
            bool createdNew = false;
            try
            {
                // With initiallyOwned true, the calling thread owns the mutex only when createdNew
                // comes back true; when the name already exists, the handle is still kept so that
                // releaseMutex can close it.
                mMutexObject = new Mutex(true, mMutexName, out createdNew);
            }
            catch (WaitHandleCannotBeOpenedException ex)
            {
                cDebLog.OutWithTag(this, "名前付きミューテックスを作成できません。別の型の待機ハンドルに同じ名前が付けられていることが原因として考えられます。");
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                cDebLog.OutWithTag(this, "Unauthorized access: {0}", ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                cDebLog.OutWithTag(this, "Unknown error has occered.");
                return false;
            }
            mHasMutexOwnership = createdNew;

            //-------- 判定 --------
            if (mHasMutexOwnership == false)
            {
                cDebLog.OutWithTag(this, "Mutex has existed.");
                return false;
            }

            return true;
        }

        public void releaseMutex()
        {
            // Releases only while ownership is held and closes the handle, so calling it again from
            // Dispose and then the finalizer does nothing more.
            if (mHasMutexOwnership)
            {
                // ReleaseMutex must run on the thread that called getMutex, or it throws
                // ApplicationException, so Dispose should be called from that thread.
                mMutexObject.ReleaseMutex();
                mHasMutexOwnership = false;
                mMutexObject.Close();
                mMutexObject = null;
            }
            else if (mMutexObject != null)
            {
                // This handle was opened for a mutex this object never owned, so it is only
                // closed.
                mMutexObject.Close();
                mMutexObject = null;
            }
        }

        #endregion Object Method
    }
}
