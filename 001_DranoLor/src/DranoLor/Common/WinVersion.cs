using Microsoft.Win32;


namespace DranoLor.Common
{
    /// <summary>
    /// The Windows version of this PC, read from the registry values Windows keeps under
    /// "Windows NT\CurrentVersion".
    /// </summary>
    public class WinVersion
    {
        public enum WINDOWS_OS_TYPE
        {
            OS_TYPE_UNKNOWN = 0,
            OS_TYPE_WIN7 = 1,
            OS_TYPE_WIN8 = 2,
            OS_TYPE_WIN81 = 3,
            OS_TYPE_WIN10 = 4,
        }

        private const string CURRENT_VERSION_KEY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public WINDOWS_OS_TYPE OSType
        {
            get
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey key = baseKey.OpenSubKey(CURRENT_VERSION_KEY))
                {
                    if (key == null)
                    {
                        return WINDOWS_OS_TYPE.OS_TYPE_UNKNOWN;
                    }
                    // Windows 10 keeps "6.3" in CurrentVersion for old programs; its major number
                    // stands in a value of its own.
                    if (key.GetValue("CurrentMajorVersionNumber") as int? == 10)
                    {
                        return WINDOWS_OS_TYPE.OS_TYPE_WIN10;
                    }
                    switch (key.GetValue("CurrentVersion") as string)
                    {
                        case "6.1":
                            return WINDOWS_OS_TYPE.OS_TYPE_WIN7;
                        case "6.2":
                            return WINDOWS_OS_TYPE.OS_TYPE_WIN8;
                        case "6.3":
                            return WINDOWS_OS_TYPE.OS_TYPE_WIN81;
                        default:
                            return WINDOWS_OS_TYPE.OS_TYPE_UNKNOWN;
                    }
                }
            }
        }
    } /* class WinVersion */
} /* namespace DranoLor.Common */
