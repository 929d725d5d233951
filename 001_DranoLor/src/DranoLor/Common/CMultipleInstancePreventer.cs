using System;
using System.Threading;
using System.IO;


namespace DranoLor.Common
{
    /// <summary>
    /// Holds a named mutex so only one process with the same name runs the guarded work; released
    /// on Dispose or finalisation.
    /// </summary>
    internal class CMultipleInstancePreventer : IDisposable
    {
        private CDebugLog cDebLog = new CDebugLog();
        
        private Mutex mMutexObject;
        private string mMutexName = @"";
        
        private bool mCreateGlobal;
        private bool mHasMutexOwnership;

        public CMultipleInstancePreventer(string mutex_name, bool IsGlobal = false) 
        {
            this.mMutexName = mutex_name;
            this.mCreateGlobal = IsGlobal;
        }

        /// <summary>
        /// Finalizer may run on another thread; releasing a mutex not owned by that thread throws,
        /// and that is ignored here.
        /// </summary>
        ~CMultipleInstancePreventer()
        {
            try
            {
                this.ReleaseMutex();
            }
            catch (ApplicationException)
            {
            }
        }

        public void Dispose()
        {
            this.ReleaseMutex();

            GC.SuppressFinalize(this);
        }

        public bool GetMutex()
        {
            this.cDebLog.OutWithTag(this, CDebugLogBase.LvAll, @"Mutex name = {0}.", this.mMutexName);

            // IsNullOrWhiteSpace already covers the IsNullOrEmpty case.
            if (
                string.IsNullOrWhiteSpace(this.mMutexName) ||
                string.IsNullOrEmpty(this.mMutexName))
            {
                this.cDebLog.OutWithTag(this, CDebugLogBase.LvImportant, @"Mutex name is null or white space.");
                return false;
            }

            // Names of 240 characters or more are rejected, leaving room for the "Global\" prefix.
            if (this.mMutexName.Length <= 0 || this.mMutexName.Length >= 240)
            {
                this.cDebLog.OutWithTag(this, CDebugLogBase.LvImportant, @"Mutex name is null or over max length.");
                return false;
            }

            // The prefix makes the mutex visible across all sessions instead of only the current
            // one.
            if (this.mCreateGlobal == true)
            {
                this.mMutexName = @"Global\" + this.mMutexName;
            }

            bool res = false;

            try
            {
                this.mMutexObject = new Mutex(true, this.mMutexName, out res);
            }
            catch (WaitHandleCannotBeOpenedException exWaitCannotOpen)
            {
                this.cDebLog.OutWithTag(this, CDebugLogBase.LvImportant, @"WaitHandleCannotBeOpenedException : {0}", exWaitCannotOpen.Message);
                return false;
            }
            catch (UnauthorizedAccessException exUnauthorizedAccess)
            {
                this.cDebLog.OutWithTag(this, CDebugLogBase.LvImportant, @"UnauthorizedAccessException : {0}", exUnauthorizedAccess.Message);
                return false;
            }
            catch (ArgumentException exArgument)
            {
                this.cDebLog.OutWithTag(this, CDebugLogBase.LvImportant, @"ArgumentException : {0}", exArgument.Message);
                return false;
            }
            catch (IOException exInOut)
            {
                this.cDebLog.OutWithTag(this, CDebugLogBase.LvImportant, @"IOException : {0}", exInOut.Message);
                return false;
            }

            // res is false when the mutex already existed; the handle is kept but not owned, so
            // ReleaseMutex only closes it.
            this.mHasMutexOwnership = res;
            if (this.mHasMutexOwnership == false)
            {
                this.cDebLog.OutWithTag(this, CDebugLogBase.LvImportant, @"Mutex has existed.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Releases only when owned and closes the handle, so a second call after Dispose is a no-op.
        /// </summary>
        public void ReleaseMutex()
        {
            if (this.mHasMutexOwnership == true)
            {
                this.mMutexObject.ReleaseMutex();

                // Cleared before Close so a later call does not hit the disposed object.
                this.mHasMutexOwnership = false;

                //ObjectDisposedException-Exception:
                //  An Exception will be thrown when this method is called after Close() or Dispose() method. 
                this.mMutexObject.Close();
                this.mMutexObject = null;

            }
            else if (this.mMutexObject != null)
            {
                this.mMutexObject.Close();
                this.mMutexObject = null;
            }

        }

    } /* class CMultipleInstancePreventer */
} /* namespace */
