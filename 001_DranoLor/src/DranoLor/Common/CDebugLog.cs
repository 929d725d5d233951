using System.IO;


namespace DranoLor.Common
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1722:IdentifiersShouldNotHaveIncorrectPrefix")]
    public class CDebugLog : CDebugLogBase
    {
        /// <summary>
        /// Named message levels for the callers that pass a level by name.
        /// </summary>
        public static class LogLevel
        {
            public const int LV_10 = LvImportant;
        }

        /// <summary>
        /// Same logger, but the file goes to the shared "def" folder under the system drive instead
        /// of AppData.
        /// </summary>
        public CDebugLog()
        {
            // Display Setting
            this.FormatParam3ShowTag = true;

            // File Setting
            this.LogSetting3FileDirectory = Path.Combine(
                    WinUpGrd.General.AppInitialPath.DEF_LOCAL_FOLDER_PATH
                    );
        }
    } /* class CDebugLog */
} /* namespace DranoLor.Common */
