/*
 * Opens the HTML manual pages and a process's extract folder by starting external programs. Each
 * method checks that the file or folder exists before launching anything. OpenManual and
 * OpenFolder look the process definition up by name in the ProcessDefTable held by the AppContext.
 * OpenManual picks the page from that definition's current-locale resource set and adds an install
 * or uninstall anchor. OpenManual reports a missing page to its caller as an exception.
 * OpenManualIndex and OpenFolder do nothing when their target is missing.
 */
using System;
using System.IO;
using WinUpGrd;
using WinUpGrd.General;
using WinUpGrd.FormMainFunctions;
using DranoLor.Common;

namespace WinUpGrd.General
{
    class LocalManual
    {
        /// <summary>
        /// Opens Index.html from the manual folder with the shell's default handler for the file.
        /// If the file is absent, nothing happens and nothing is logged.
        /// </summary>
        public void OpenManualIndex()
        {

            string strManualPath = Path.Combine(AppInitialPath.MY_MANUAL_FOLDER_PATH, "Index.html");


            if (CFileExists.FileExists(strManualPath))
            {
                System.Diagnostics.Process.Start(strManualPath);
            }
        }

        /// <summary>
        /// A name that matches no definition falls back to Index.html. A matched definition with no
        /// resource set returns before the try block, so it is neither logged nor thrown.
        /// </summary>
        public void OpenManual(AppContext appContext, string processDefName, bool isInstallManual)
        {
            string strManualPath = "";
            string anchor = "";

            CDebugLog log = new CDebugLog();

            ProcessDefInfo targetProcess = appContext.ProcessDefTable.GetProcessDefInfo(processDefName);
            // Resources is looked up only for a definition that matched the name.
            ProcessDefInfo.ProcessResourcesSet Resources = targetProcess == null ? null : ProcessInfoFunc.GetCurrentLocaleResourceSet(targetProcess);
            if (targetProcess != null && Resources == null)
            {
                return;
            }
            try
            {
                if (targetProcess != null)
                {
                    strManualPath = Path.Combine(AppInitialPath.MY_MANUAL_FOLDER_PATH, Resources.DocInfo.ExtractName);
                }
                else
                {
                    strManualPath = Path.Combine(AppInitialPath.MY_MANUAL_FOLDER_PATH, "Index.html");
                }

                // The anchor is added to the file path given to the browser, for example
                // "...\\page.html#inst" when isInstallManual is true.
                if (isInstallManual)
                {
                    anchor = "#inst";
                }
                else
                {
                    anchor = "#uninst";
                }

                if (CFileExists.FileExists(strManualPath))
                {
                    System.Diagnostics.Process.Start("IExplore.exe", strManualPath + anchor);
                }
                else
                {
                    // A missing page goes to the catch below, which logs it and rethrows it.
                    // Failures from Process.Start reach the caller the same way.
                    throw new FileNotFoundException();
                }

            }
            catch (Exception ex)
            {
                log.OutWithTag(this, 10, "UserOperation Dialog has some error. : " + ex.ToString());

                throw;
            }
        }

        /// <summary>
        /// With the default null name, only a definition whose name is null can match. A definition
        /// built by its constructor has "" instead, so the method normally returns without opening
        /// anything.
        /// </summary>
        public void OpenFolder(AppContext appContext, string processDefName = null)
        {
            ProcessDefInfo targetProcess = appContext.ProcessDefTable.GetProcessDefInfo(processDefName);
            if (targetProcess == null)
            {
                return;
            }

            // The converted ExtractFolderPath is checked. If the folder does not exist, the method
            // silently does nothing.
            if (Directory.Exists(targetProcess.PacFileInfo.ExtractFolderPath))
            {
                System.Diagnostics.Process.Start("EXPLORER.EXE", "/e, " + targetProcess.PacFileInfo.ExtractFolderPath);
            }

        }


    }
}
