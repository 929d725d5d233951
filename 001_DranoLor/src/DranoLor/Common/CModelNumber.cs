using Microsoft.Win32;


namespace DranoLor.Common
{
    /// <summary>
    /// The PC's model name as the BIOS reports it, read from the registry value Windows keeps.
    /// </summary>
    public class CModelNumber
    {
        private const string BIOS_KEY = @"HARDWARE\DESCRIPTION\System\BIOS";

        /// <summary>
        /// Empty when the value cannot be read.
        /// </summary>
        public string ModelNumber
        {
            get
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey key = baseKey.OpenSubKey(BIOS_KEY))
                {
                    object value = (key == null) ? null : key.GetValue("SystemProductName");
                    return (value == null) ? "" : value.ToString().Trim();
                }
            }
        }
    } /* class CModelNumber */
} /* namespace DranoLor.Common */
