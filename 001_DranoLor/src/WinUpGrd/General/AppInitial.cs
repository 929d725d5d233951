/*
 * Supplies folder paths, file names, registry locations and timing limits as static read-only
 * properties that are recomputed on every read. Folder paths start from a few roots: the
 * executable's folder, the user's temp folder and a work folder at the root of the system drive.
 * The temp and work folders each add the shared app abbreviation, and the file paths then join
 * those folders with fixed names. Because nothing is cached, every value follows the environment
 * variables and UI culture at the moment it is read.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;


namespace WinUpGrd.General
{
    internal class AppInitialBase
    {
        /// <summary>
        /// The one abbreviation reused by the temp and work folders and by the registry key and Run
        /// value names, so changing it moves all of them together.
        /// </summary>
        public static string AppAbbreviation
        {
            get
            {
                return @"osupgrd";
            }
        }
    }

    public class AppInitialPath
    {
        public static string MY_APP_FILE_PATH
        {
            get
            {
                // Location of the assembly that contains this class, which is the executable only
                // when this code is compiled into it.
                return System.Reflection.Assembly.GetExecutingAssembly().Location;

            }
        }
        public static string MY_APP_FOLDER_PATH
        {
            get
            {
                return System.IO.Path.GetDirectoryName(MY_APP_FILE_PATH);
            }
        }

        public static string TEMP_FOLDER_PATH
        {
            get
            {
                //Local App Temp Folder Path
                string strPathTemp = System.IO.Path.GetTempPath();
                // Resolves to %TEMP%\Lorvolin\osupgrd.
                strPathTemp = System.IO.Path.Combine(strPathTemp, @"Lorvolin", AppInitialBase.AppAbbreviation);

                return strPathTemp;
            }
        }
        public static string WORK_FOLDER_PATH
        {
            get
            {
                // Root of the system drive, e.g. "C:\" from %SystemDrive% "C:".
                string strPathTemp = Environment.GetEnvironmentVariable("SystemDrive") + Path.DirectorySeparatorChar;
                strPathTemp = Path.Combine(strPathTemp, @"util10", AppInitialBase.AppAbbreviation);

                return strPathTemp;
            }
        }
       public static string PAC_EXTRACT_FOLDER_PATH
        {
            //'Setup.exe展開用個別フォルダ'
            get
            {
                //to define directory
                string strPath = Environment.GetEnvironmentVariable("SystemDrive") + Path.DirectorySeparatorChar;
                // Only the shared parent folder, one level above the work folder.
                strPath = Path.Combine(strPath, @"util10");

                return strPath;
            }
        }

        public static string DEF_LOCAL_FOLDER_PATH
        {
            get
            {
                // The WUT, WUP and WUM local paths below all resolve inside this folder.
                return Path.Combine(WORK_FOLDER_PATH, "def");
            }
        }
        public static string DEF_TEMP_FOLDER_PATH
        {
            get
            {
                return Path.Combine(TEMP_FOLDER_PATH, "def");
            }
        }

        public static string RESOURCES_FOLDER_PATH
        {
            get
            {
                // A UI culture with LCID 1041, Japanese (Japan), gets the resources_jp folder;
                // every other culture falls back to resources_en.
                if (System.Threading.Thread.CurrentThread.CurrentUICulture.LCID == 1041)
                {
                    return Path.Combine(MY_APP_FOLDER_PATH, "resources_jp");
                }

                return Path.Combine(MY_APP_FOLDER_PATH, "resources_en");
            }
        }
        public static string LOG_FOLDER_PATH
        {
            get
            {
                return Path.Combine(WORK_FOLDER_PATH, "log");
            }
        }
        public static string MY_MANUAL_FOLDER_PATH
        {
            get
            {
                return Path.Combine(WORK_FOLDER_PATH, "Manual");
            }
        }
        public static string PAC_DL_TEMP_FOLDER_PATH
        {
            get
            {
                return Path.Combine(TEMP_FOLDER_PATH, "PacTemp");
            }
        }
        public static string TARGET_FILES_FOLDER_PATH
        {
            get
            {
                return Path.Combine(TEMP_FOLDER_PATH, "target");
            }
        }
        public static string TARGET_CHECK_TOOL_PATH
        {
            get
            {
                // A relative path with backslash separators, resolved under the executable's
                // folder.
                return Path.Combine(MY_APP_FOLDER_PATH, "_prein\\chktools\\chkonly.js");
            }
        }
        
        /// <summary>
        /// Alias of RESOURCES_FOLDER_PATH, so the HTML pages below follow the UI language as well.
        /// </summary>
        private static string HTML_RESOURCES_DIRECTORY
        {
            get
            {
                return RESOURCES_FOLDER_PATH;
            }
        }

        public static string HTML_HEADER
        {
            get
            {
                return Path.Combine(HTML_RESOURCES_DIRECTORY, "WindowsUpgradeUtility_Header.html");
            }
        }

        public static string HTML_INITIAL_DISPLAY
        {
            get
            {
                return Path.Combine(HTML_RESOURCES_DIRECTORY, "InitialDisplay.html");
            }
        }

        public static string HTML_DEF_FILE_DOWNLOADING
        {
            get
            {
                return Path.Combine(HTML_RESOURCES_DIRECTORY, "InitialDisplay.html");
            }
        }

        public static string HTML_CONFIRMATION_AGREEMENT
        {
            get
            {
                return Path.Combine(HTML_RESOURCES_DIRECTORY, "ProjectConfirmation.html");
            }
        }

        public static string WUT_SERVER_DEFINITION_FILE
        {
            get
            {
                // Also under the language-specific resources folder, so it changes with the UI
                // culture.
                return Path.Combine(RESOURCES_FOLDER_PATH, "osupdate.txt");
            }
        }
            
        public static string WUT_FILE_NAME
        {
            get
            {
                return @"projectTable.wut";
            }
        }
        public static string WUT_LOCAL_PATH
        {
            get
            {
                string strFilePath = Path.Combine(
                        DEF_LOCAL_FOLDER_PATH,
                        WUT_FILE_NAME
                        );

                return strFilePath;
            }
        }

        public static string WUP_FILE_NAME
        {
            get
            {
                return @"project.wup";
            }
        }
        public static string WUP_LOCAL_PATH
        {
            get
            {
                string strFilePath = Path.Combine(
                        DEF_LOCAL_FOLDER_PATH,
                        WUP_FILE_NAME
                        );

                return strFilePath;
            }
        }

        public static string WUM_FILE_NAME
        {
            get
            {
                return @"process.wum";
            }
        }
        public static string WUM_LOCAL_PATH
        {
            get
            {
                string strFilePath = Path.Combine(
                        DEF_LOCAL_FOLDER_PATH,
                        WUM_FILE_NAME
                        );

                return strFilePath;
            }
        }
    }

    public static class AppInitialRegistry
    {
        /// <summary>
        /// The key and Run value names reuse the app abbreviation.
        /// </summary>
        public static string REG_KEY_NAME
        {
            get
            {
                return AppInitialBase.AppAbbreviation;
            }
        }
        public static string REG_KEY_RUN_VALUE_NAME
        {
            get
            {
                return AppInitialBase.AppAbbreviation;
            }
        }
        /// <summary>
        /// Relative key paths with no hive; the caller chooses the root key they are opened under.
        /// </summary>
        public static string REG_KEY_RUN_ONCE
        {
            get
            {
                return @"Software\Microsoft\Windows\CurrentVersion\RunOnce";
            }
        }
        public static string REG_KEY_RUN
        {
            get
            {
                return @"Software\Microsoft\Windows\CurrentVersion\Run";
            }
        }
        public static string REG_APP_KEY
        {
            get
            {
                return @"Software\Lorvolin\OsUpgrd";
            }
        }
        public static string REG_VALUE_VERSION_TEXT
        {
            get
            {
                return @"VersionText";
            }
        }
        public static string REG_VALUE_VERSION
        {
            get
            {
                return @"Version";
            }
        }
        public static string REG_VALUE_COPYRIGHT
        {
            get
            {
                return @"Copyright";
            }
        }
        public static string REG_VALUE_COMPLETE
        {
            get
            {
                return @"Complete";
            }
        }
    }

    public static class AppInitialParams
    {
        public static string MY_MUTEX_NAME
        {
            get
            {
                // The Global\ prefix places the mutex in the machine-wide namespace, so it is
                // shared across all sessions.
                return @"Global\Lorvolin_WindowsUpgradeUtility_Mutex";
            }
        }
        public static int DOWNLOAD_TRY_MAX
        {
            get
            {
                return 5;   //case 1
            }
        }

        /// <summary>
        /// With a 1000 ms step and 30 steps, a wait loop that uses these two values gives up after
        /// about 30 seconds.
        /// </summary>
        public static int HTML_WAIT_LOOP_STEP
        {
            get
            {
                return 1000;    //[msec]
            }
        }
        public static int HTML_WAIT_LOOP_MAX
        {
            get
            {
                return 30;  //無限に待たない
            }
        }

        public static int WAIT_STEP_SUSPEND_DLG
        {
            get
            {
                return 1000;    //[ms]
            }
        }

        /// <summary>
        /// 1000 ms × 60 × 10 = 600,000 ms, ten minutes, in the same milliseconds as the other
        /// timings.
        /// </summary>
        public static int CHECK_DOWNLOAD_STOP_LOOP_STEP
        {
            get
            {
                return (1000 * 60 * 10);    // 10分間監視するように修正 
            }
        }

        // 抽出の機械を使って10分で判断 
        public static int EXTRACT_FILE_TIME_OUT_MAX
        {
            // Also 600,000 ms, well within int range.
            get
            {
                return 1000 * 60 * 10;
            }
        }

        public static int RESULT_FAILED_UNPACK_EXE
        {
            get
            {
                return 0; //c2
            }
        }

    } /* AppInitialParams */

}
//  end of file
