/*
 * Wraps the Microsoft.Win32 registry calls behind a root enum that casts straight to RegistryHive
 * and a RegistryView chosen on each call, so the 32-bit or 64-bit view can be picked per access.
 * Every public method opens its key through openKey, works on it inside a using block, and turns
 * any exception into a logged line and a false result. KeyExists and ValueExists open the key
 * read-only, while SetString and DeleteValue open it writable.
 */
using System;
using Microsoft.Win32;


namespace DranoLor.Common
{
    /// <summary>
    /// Registry access by root, view, key and value name; every call answers false instead of
    /// throwing.
    /// </summary>
    public class CReg
    {
        /// <summary>
        /// The values are those of RegistryHive, so a root converts to its hive directly.
        /// </summary>
        public enum RegistryKeyRoot
        {
            /// <summary>
            /// unchecked is needed because these values lie above int.MaxValue when read as
            /// unsigned, so they are stored as negative ints that keep the same bits as the
            /// RegistryHive members.
            /// </summary>
            ClassesRoot = unchecked((int)0x80000000),
            CurrentUser = unchecked((int)0x80000001),
            LocalMachine = unchecked((int)0x80000002),
            Users = unchecked((int)0x80000003),
            CurrentConfig = unchecked((int)0x80000005),
        }

        /// <summary>
        /// Each CReg has its own logger, and failures are written to it at the important level.
        /// </summary>
        private CDebugLog cDebLog = new CDebugLog();

        /// <summary>
        /// The base key is disposed on return, but the subkey is a separate handle that belongs to
        /// the caller, and each caller wraps it in a using block. Writable opens go through
        /// CreateSubKey, so they create a missing key, while read opens give null for a missing
        /// key.
        /// </summary>
        private static RegistryKey openKey(RegistryKeyRoot root, RegistryView view, string key, bool writable)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey((RegistryHive)root, view))
            {
                return writable ? baseKey.CreateSubKey(key) : baseKey.OpenSubKey(key);
            }
        }

        public bool KeyExists(RegistryKeyRoot root, RegistryView view, string key)
        {
            try
            {
                using (RegistryKey regKey = openKey(root, view, key, false))
                {
                    // A missing key gives null and false, while an access error throws and also
                    // ends as false, so false covers both missing and unreadable keys.
                    return regKey != null;
                }
            }
            catch (Exception ex)
            {
                this.cDebLog.OutWithTag(this, CDebugLogBase.LvImportant, @"KeyExists {0} : {1}", key, ex.Message);
                return false;
            }
        }

        public bool ValueExists(RegistryKeyRoot root, RegistryView view, string key, string valueName)
        {
            try
            {
                using (RegistryKey regKey = openKey(root, view, key, false))
                {
                    // The && skips GetValue when the key is null. A value that exists with empty
                    // string data still returns a non-null object and counts as present.
                    return regKey != null && regKey.GetValue(valueName) != null;
                }
            }
            catch (Exception ex)
            {
                this.cDebLog.OutWithTag(this, CDebugLogBase.LvImportant, @"ValueExists {0}\{1} : {2}", key, valueName, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Creates the key when it is missing.
        /// </summary>
        public bool SetString(RegistryKeyRoot root, RegistryView view, string key, string valueName, string value)
        {
            try
            {
                using (RegistryKey regKey = openKey(root, view, key, true))
                {
                    // A null value makes SetValue throw, which is caught and returned as false. An
                    // existing value of any kind is overwritten as a string.
                    regKey.SetValue(valueName, value, RegistryValueKind.String);
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.cDebLog.OutWithTag(this, CDebugLogBase.LvImportant, @"SetString {0}\{1} : {2}", key, valueName, ex.Message);
                return false;
            }
        }

        public bool DeleteValue(RegistryKeyRoot root, RegistryView view, string key, string valueName)
        {
            try
            {
                using (RegistryKey regKey = openKey(root, view, key, true))
                {
                    // The writable open has already created the key if it was missing, and
                    // DeleteValue throws for a missing value, so that case is logged and returns
                    // false.
                    regKey.DeleteValue(valueName);
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.cDebLog.OutWithTag(this, CDebugLogBase.LvImportant, @"DeleteValue {0}\{1} : {2}", key, valueName, ex.Message);
                return false;
            }
        }
    } /* class CReg */
} /* namespace DranoLor.Common */
