/*
 * Holds the fixed paths, registry names and tuning constants the upgrade utility uses, as static
 * getters that recompute their value on each call and cache nothing. AppInitialBase supplies one
 * abbreviation that names the per-user temp folder, the machine-wide work folder, the registry key
 * name and the Run value name, so changing it moves all of these at once. The path getters build
 * on each other: definition files sit under the work folder's "def" folder, downloads and targets
 * sit under the temp folder, and HTML pages sit under a resources folder chosen by the current UI
 * culture.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;

namespace WinUpGrd.General
{
    /// <summary>
    /// Has no access modifier, so it is internal; public getters in the other classes expose its
    /// abbreviation.
    /// </summary>
    class AppInitialBase
    {
        public static string AppAbbreviation
        {
            get
            {
                return "osupgrd";
            }
        }
    }

    /// <summary>
    /// Not static, though every member is static; the getters only compose path strings and create
    /// nothing on disk.
    /// </summary>
    public class AppInitialPath
    {
        public static string MY_APP_FILE_PATH
        {
            get
            {
                // Location of the assembly that holds this code, so MY_APP_FOLDER_PATH is the
                // folder containing that assembly, not the current working directory.
                return Assembly.GetExecutingAssembly().Location;
            }
        }

        public static string MY_APP_FOLDER_PATH
        {
            get
            {
                return Path.GetDirectoryName(MY_APP_FILE_PATH);
            }
        }

        public static string TEMP_FOLDER_PATH
        {
            get
            {
                string folder = System.IO.Path.GetTempPath();
                // Resolves under the current user's temp folder, for example
                // "%TEMP%\Lorvolin\osupgrd", so each user gets separate temp and download folders,
                // unlike the shared work folder.
                folder = System.IO.Path.Combine(folder, "Lorvolin", AppInitialBase.AppAbbreviation);

                return folder;
            }
        }


        public static string WORK_FOLDER_PATH
        {
            get
            {
                string root = System.Environment.GetEnvironmentVariable("SystemDrive") + Path.DirectorySeparatorChar;
                // Shared by all users of the machine, unlike TEMP_FOLDER_PATH; the log, Manual and
                // def folders all hang off this path.
                string folder = Path.Combine(root, "util10", AppInitialBase.AppAbbreviation);

                return folder;
            }
        }

        public static string PAC_EXTRACT_FOLDER_PATH
        {
            get
            {
                string root = System.Environment.GetEnvironmentVariable("SystemDrive") + Path.DirectorySeparatorChar;
                // Parent of WORK_FOLDER_PATH, so content extracted here shares one tree with the
                // work, log and def folders.
                string folder = Path.Combine(root, "util10");
                return folder;
            }
        }

        public static string DEF_LOCAL_FOLDER_PATH
        {
            get
            {
                // Holds the local WUT, WUP and WUM files defined at the end of this class;
                // DEF_TEMP_FOLDER_PATH is its per-user counterpart under the temp folder.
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
                // Read on each call from the calling thread's UI culture, so that culture must be
                // set before any resource or HTML path is taken, and threads with different
                // cultures get different folders.
                switch (Thread.CurrentThread.CurrentUICulture.LCID)
                {
                    // Only the exact LCID 0x0411 (Japanese, Japan) matches; every other LCID,
                    // including the neutral Japanese culture, falls to the English folder.
                    case 0x0411:
                        //Resource folder in MY_APP_FOLDER
                        return Path.Combine(MY_APP_FOLDER_PATH, "resources_jp");
                    default:
                        //Resource folder in MY_APP_FOLDER
                        return Path.Combine(MY_APP_FOLDER_PATH, "resources_en");
                }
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
                // Relative to the application folder, so the _prein folder must sit beside the
                // executing assembly.
                return Path.Combine(MY_APP_FOLDER_PATH, "_prein\\chktools\\chkonly.js");
            }
        }

    #region HTML Path
    /// <summary>
    /// Routes through RESOURCES_FOLDER_PATH, so the HTML pages below use the same language folder
    /// as the server definition file.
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
    #endregion

        /// <summary>
        /// Lives in the language-specific resources folder, so the Japanese and English folders
        /// each need their own copy.
        /// </summary>
        public static string WUT_SERVER_DEFINITION_FILE
        {
            get
            {
                return Path.Combine(RESOURCES_FOLDER_PATH, "osupdate.txt");
            }
        }

        public static string WUT_FILE_NAME
        {
            get
            {
                return "projectTable.wut";
            }
        }

        public static string WUT_LOCAL_PATH
        {
            get
            {
                return Path.Combine(DEF_LOCAL_FOLDER_PATH, WUT_FILE_NAME);
            }
        }

        public static string WUP_FILE_NAME
        {
            get
            {
                return "project.wup";
            }
        }

        public static string WUP_LOCAL_PATH
        {
            get
            {
                return Path.Combine(DEF_LOCAL_FOLDER_PATH, WUP_FILE_NAME);
            }
        }

        public static string WUM_FILE_NAME
        {
            get
            {
                return "process.wum";
            }
        }

        public static string WUM_LOCAL_PATH
        {
            get
            {
                return Path.Combine(DEF_LOCAL_FOLDER_PATH, WUM_FILE_NAME);
            }
        }
    }

    /// <summary>
    /// The key paths are given without a hive, so the caller chooses the registry root they are
    /// opened under.
    /// </summary>
    public static class AppInitialRegistry
    {
        // Key名 = Keyのフルパスから、\Software\Lorvolin を除いた部分
        public static string REG_KEY_NAME
        {
            get
            {
                return AppInitialBase.AppAbbreviation;
            }
        }

        // Runレジストリーに登録されるときの値名
        public static string REG_KEY_RUN_VALUE_NAME
        {
            get
            {
                return AppInitialBase.AppAbbreviation;
            }
        }

        // RunOnceレジストリーのフルパス
        public static string REG_KEY_RUN_ONCE
        {
            // These are the standard Windows startup keys: a value under Run starts its command at
            // each logon, while a value under RunOnce is removed when it runs, so it starts only
            // once.
            get
            {
                return @"Software\Microsoft\Windows\CurrentVersion\RunOnce";
            }
        }

        // Runレジストリーのフルパス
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
                return "VersionText";
            }
        }

        public static string REG_VALUE_VERSION
        {
            get
            {
                return "Version";
            }
        }


        public static string REG_VALUE_COPYRIGHT
        {
            get
            {
                return "Copyright";
            }
        }

        public static string REG_VALUE_COMPLETE
        {
            get
            {
                return "Complete";
            }
        }
    }

    /// <summary>
    /// The values are plain ints with no unit stated in this class; their units and how they
    /// combine are set by the callers.
    /// </summary>
    public static class AppInitialParams
    {
        /// <summary>
        /// The "Global\" prefix puts the mutex in the machine-wide kernel namespace, so an instance
        /// in one logon session can detect an instance running in another session.
        /// </summary>
        public static string MY_MUTEX_NAME
        {
            get
            {
                return @"Global\Lorvolin_WindowsUpgradeUtility_Mutex";
            }
        }

        public static int DOWNLOAD_TRY_MAX
        {
            get
            {
                return 5;
            }
        }

        public static int HTML_WAIT_LOOP_STEP
        {
            get
            {
                return 1000;
            }
        }

        public static int HTML_WAIT_LOOP_MAX
        {
            get
            {
                return 30;
            }
        }

        public static int WAIT_STEP_SUSPEND_DLG
        {
            get
            {
                return 1000;
            }
        }

        public static int CHECK_DOWNLOAD_STOP_LOOP_STEP
        {
            get
            {
                return 600000;
            }
        }

        public static int EXTRACT_FILE_TIME_OUT_MAX
        {
            get
            {
                return 600000;
            }
        }

        public static int RESULT_FAILED_UNPACK_EXE
        {
            get
            {
                return 0;
            }
        }
    }
}
