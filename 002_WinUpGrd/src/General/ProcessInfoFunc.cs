/*
 * Answers whether a process definition's install or uninstall has taken effect, and chooses the
 * locale resource set for a definition. CheckInstall either honors the "[NoCheck]" or "[OPENMISC]"
 * markers in its confirmation path, or compares a file's UTC last-write date with the configured
 * stamp. CheckUninstall honors "[NoCheck]" or probes a registry value. Both throw
 * InvalidDataException for definitions that don't need the step or have unusable confirmation
 * data. They return a state for the normal outcomes. GetCurrentLocaleResourceSet matches the UI
 * culture's LCID and falls back step by step when no set matches.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO;
using System.Diagnostics;

using DranoLor.Common;
using WinUpGrd;

namespace WinUpGrd.General
{
    public class ProcessInfoFunc
    {
        /// <summary>
        /// NoCheckOption means the definition asked for no verification. It is not a success or a
        /// failure.
        /// </summary>
        public enum tagInstallState
        {
            Installed = 0,
            NotInstalled = 1,
            NoCheckOption = 2,
        }


        /// <summary>
        /// Checks run in a fixed order: need flag, confirm info, empty path, then "[NoCheck]", then
        /// "[OPENMISC]", then the file stamp. A path containing both markers is treated as
        /// "[NoCheck]".
        /// </summary>
        public static tagInstallState CheckInstall(ProcessDefInfo process)
        {
            CDebugLog log = new CDebugLog();
            log.OutWithTag(process, 10, "Checking install result... [" + process.ProcessDefName + "] ");

            if (process.InstallInfo.NeedInstall == false)
            {
                log.OutWithTag(process, 10, "Not Confirmed. This process is not need to install.");
                throw new InvalidDataException("This process is not need to install.");
            }

            ProcessDefInfo.ProcessInstallInfo.ProcessInstallInfoDetail.InstallConfirmInfo confirmInfo = process.InstallInfo.Detail.ConfirmInfo;
            if (confirmInfo == null)
            {
                log.OutWithTag(process, 10, "Failed. Confirm info is null.");
                throw new InvalidDataException("Detail info is null.");
            }

            // IsNullOrWhiteSpace already covers null and empty, so a path of spaces is rejected
            // the same as a missing one.
            if ((string.IsNullOrEmpty(confirmInfo.FilePath)) || (string.IsNullOrWhiteSpace(confirmInfo.FilePath)))
            {
                log.OutWithTag(process, 10, "Failed. File path is null.");
                throw new InvalidDataException("File path is null.");
            }

            if (confirmInfo.FilePath.Contains("[NoCheck]"))
            {
                log.OutWithTag(process, 10, "Not Confirmed. [NoCheck] keyword was found.");
                return (tagInstallState.NoCheckOption);
            }
            else if (confirmInfo.FilePath.Contains("[OPENMISC]"))
            {
                log.OutWithTag(process, 10, "Check install result by [OPENMISC].");
                // Starts this executable from the application folder with no arguments. This
                // thread blocks until the executable exits.
                string strExeName = Path.Combine(AppInitialPath.MY_APP_FOLDER_PATH, "osupckmc.exe");
                Process py = Process.Start(strExeName,"");
                py.WaitForExit();
                int exitCode = py.ExitCode;
                py.Dispose();
                // Exit code 0 is the only value reported as Installed. Any other code gives
                // NotInstalled.
                if (exitCode == 0)
                {
                    log.OutWithTag(process, 10, "Installed.");
                    return (tagInstallState.Installed);
                }
                else
                {
                    log.OutWithTag(process, 10, "Not Installed.");
                    return (tagInstallState.NotInstalled);
                }
            }
            else
            {
                // A relative path is a configuration error and throws, unlike a missing file,
                // which only yields NotInstalled below.
                if (Path.IsPathRooted(confirmInfo.FilePath) == false)
                {
                    log.OutWithTag(process, 10, "Failed. Missing full path.");
                    throw new InvalidDataException("Missing full path.");
                }

                if (CFileExists.FileExists(confirmInfo.FilePath))
                {
                    DateTime utcLocalFile = File.GetLastWriteTimeUtc(confirmInfo.FilePath);
                    // The stamp is UTC (TimeStampUtc); one read without a zone is taken as UTC too.
                    DateTime utcTarget = (confirmInfo.TimeStamp.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(confirmInfo.TimeStamp, DateTimeKind.Utc) : confirmInfo.TimeStamp).ToUniversalTime();

                    // Time of day is dropped. If the stamp is 00:30 UTC on day D, a file written
                    // at 00:00 on day D passes JustOrLater although it is older, and a file
                    // written at 23:59 on day D-1 fails.
                    DateTime dayLocalFile = utcLocalFile.Date;
                    DateTime dayTargetFile = utcTarget.Date;
                    log.OutWithTag(process, 10, "Compare time stamp. , dayLocalFile=" + dayLocalFile.ToString() + ", dayTargetFile=" + dayTargetFile.ToString());

                    if (confirmInfo.ConfirmType == ProcessDefInfo.ProcessInstallInfo.ProcessInstallInfoDetail.InstallConfirmInfo.tagConfirmFileTimeType.JustOrLater)
                    {

                        if (dayLocalFile >= dayTargetFile)
                        {
                            log.OutWithTag(process, 10, "Has Installed.");
                            return (tagInstallState.Installed);
                        }
                        else
                        {
                            log.OutWithTag(process, 10, "Not installed. Local file is old.");
                            return (tagInstallState.NotInstalled);
                        }
                    }
                    else if (confirmInfo.ConfirmType == ProcessDefInfo.ProcessInstallInfo.ProcessInstallInfoDetail.InstallConfirmInfo.tagConfirmFileTimeType.JustOnly)
                    {

                        // Under JustOnly, a file written on a later UTC day also yields
                        // NotInstalled.
                        if (dayLocalFile == dayTargetFile)
                        {
                            log.OutWithTag(process, 10, "Has Installed.");
                            return (tagInstallState.Installed);
                        }
                        else
                        {
                            log.OutWithTag(process, 10, "Not installed. Local file is old.");
                            return (tagInstallState.NotInstalled);
                        }
                    }
                    else
                    {
                        log.OutWithTag(process, 10, "Failed. Invalid Comfirm Type.");
                        throw new InvalidDataException("Invalid Comfirm Type.");
                    }
                }
                else
                {
                    // An absent file is reported as NotInstalled and does not throw.
                    log.OutWithTag(process, 10, "Could not found target file.");
                    return (tagInstallState.NotInstalled);
                }
            }
        }

        public enum tagUninstallState
        {
            Uninstalled = 0,
            NotUninstalled = 1,
            NoCheckOption = 2,
        }



        /// <summary>
        /// Same order as CheckInstall: need flag, confirm info and empty key throw, "[NoCheck]"
        /// short-circuits, and otherwise the registry decides.
        /// </summary>
        public static tagUninstallState CheckUninstall(ProcessDefInfo process)
        {
            CDebugLog log = new CDebugLog();
            log.OutWithTag(process, 10, "Checking uninstall result... [" + process.ProcessDefName + "] ");

            if (process.UninstallInfo.NeedUninstall == false)
            {
                log.OutWithTag(process, 10, "Not Confirmed. This process is not need to uninstall.");
                throw new InvalidDataException("This process is not need to uninstall.");
            }

            ProcessDefInfo.ProcessUninstallInfo.ProcessUninstallInfoDetail.UninstallConfirmInfo confirmInfo = process.UninstallInfo.Detail.ConfirmInfo;
            if (confirmInfo == null)
            {
                log.OutWithTag(process, 10, "Failed. Detail info is null.");
                throw new InvalidDataException("Detail info is null.");
            }

            if ((string.IsNullOrEmpty(confirmInfo.RegKey))||(string.IsNullOrWhiteSpace(confirmInfo.RegKey)))
            {
                log.OutWithTag(process, 10, "Failed. Reg Key is null.");
                throw new InvalidDataException("Reg Key is null.");
            }

            // The marker is matched as a substring anywhere in RegKey.
            if (confirmInfo.RegKey.Contains("[NoCheck]"))
            {
                log.OutWithTag(process, 10, "Not Confirmed. [NoCheck] keyword was found.");
                return (tagUninstallState.NoCheckOption);
            }
            else
            {
                CReg reg = new CReg();
                // The presence of a "DisplayName" value means the product is still registered. Any
                // result where ValueExists is false counts as Uninstalled.
                if (reg.ValueExists(confirmInfo.RegRoot, confirmInfo.RegView, confirmInfo.RegKey, "DisplayName"))
                {
                    log.OutWithTag(process, 10, "Not uninstalled. Reg Key and DisplayName entry are exist.");
                    return (tagUninstallState.NotUninstalled);
                }
                else
                {
                    log.OutWithTag(process, 10, "Has Uninstalled.");
                    return (tagUninstallState.Uninstalled);
                }
            }
        }


        /// <summary>
        /// Chooses the set whose LocaleId equals the current thread's UI-culture LCID. Otherwise it
        /// takes the set with LocaleId 1033, and otherwise the first set in the list.
        /// </summary>
        public static ProcessDefInfo.ProcessResourcesSet GetCurrentLocaleResourceSet(ProcessDefInfo data)
        {
            ProcessDefInfo.ProcessResourcesSet Resources = null;
            ProcessDefInfo.ProcessResourcesSet DefaultResources = null;
            CDebugLog log = new CDebugLog();

            // The whole list is scanned without breaking, so with duplicate LocaleIds the last
            // matching entry wins for both the exact and the 1033 match.
            foreach (ProcessDefInfo.ProcessResourcesSet res in data.ListProcessResourcesSet)
            {
                if (res.LocaleId == 1033)
                {
                    DefaultResources = res;
                }
                if (Thread.CurrentThread.CurrentUICulture.LCID == res.LocaleId)
                {
                    Resources = res;
                }
            }

            if (Resources == null)
            {
                log.OutWithTag("GetCurrentLocaleResourceSet", "Resource set for current locale is not found, user default locale set.");
                if (DefaultResources != null)
                {
                    Resources = DefaultResources;
                }
                else
                {
                    log.OutWithTag("GetCurrentLocaleResourceSet", "Resource set for default locale is not found.");
                    // With an empty list this index throws ArgumentOutOfRangeException rather than
                    // returning null.
                    Resources = data.ListProcessResourcesSet[0];
                }
            }
            return Resources;
        }

    }

}
