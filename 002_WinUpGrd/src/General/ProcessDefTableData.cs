/*
 * Defines the object tree that XmlSerializer reads and writes for a table of process definitions.
 * Each definition carries locale-specific manual resources, the package download and extract
 * paths, and install and uninstall settings. Those settings include a silent command and the data
 * that ProcessInfoFunc uses to confirm the result. Path-like strings are stored as the serialized
 * "Unconverted" properties. Matching XmlIgnore getters pass them through
 * ConvertSpetialPath.Convert on every read, so converted values are never cached or written back.
 * Constructors fill every nested object and list, so a freshly built or partly described
 * definition has no null children.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Xml.Serialization;

using DranoLor.Common;
using WinUpGrd.General;

namespace WinUpGrd.General
{
    /// <summary>
    /// Root of the serialized table. Callers fetch a single definition from it with
    /// GetProcessDefInfo.
    /// </summary>
    public class ProcessDefTableData
    {
        public ProcessDefTableData()
        {
            ProcessDefTableId = "";

            // The list must exist here because its setter is private. XmlSerializer can only fill
            // it through the getter by adding deserialized items to this instance.
            ListProcessDefInfo = new List<ProcessDefInfo>();
            ListProcessDefInfo.Clear();
        }

        [XmlAttribute("ProcessDefTableId")]
        public string ProcessDefTableId { get; set; }

        [XmlArray("ListProcessDefInfo")]
        public List<ProcessDefInfo> ListProcessDefInfo { get; private set; }

        /// <summary>
        /// Searches the list linearly and logs the request and its outcome. Returns null instead of
        /// throwing when no entry matches, so every caller must check for null.
        /// </summary>
        public ProcessDefInfo GetProcessDefInfo(string processName)
        {
            CDebugLog log = new CDebugLog();
            log.OutWithTag(this, 1, "GetProcessDefInfo (" + processName + ")");

            ProcessDefInfo processInfo = null;
            for (int i = 0; i < ListProcessDefInfo.Count; i++)
            {
                processInfo = ListProcessDefInfo[i];
                // Uses ordinal, case-sensitive string equality. With duplicate names the earliest
                // entry wins, and a null processName matches only an entry whose name is null.
                if (processInfo.ProcessDefName == processName)
                {
                    log.OutWithTag(this, 1, "Succeeded. Found " + processName);
                    return processInfo;
                }
            }

            log.OutWithTag(this, 10, "Failed. Not found " + processName);
            return (null);


        }
    }

    /// <summary>
    /// One process definition. Its nested types are serialized as child elements, and its scalar
    /// settings are serialized as attributes.
    /// </summary>
    public class ProcessDefInfo
    {
        public ProcessDefInfo()
        {
            ProcessDefName = "";
            ProcessType = tagProcessType.ProcessTypeUpdate;
            ListProcessResourcesSet = new List<ProcessResourcesSet>();
            ListProcessResourcesSet.Clear();
            TargetDeviceInfo = new ProcessTargetDeviceInfo();
            PacFileInfo = new ProcessPacFileInfo();
            UninstallInfo = new ProcessUninstallInfo();
            InstallInfo = new ProcessInstallInfo();
        }

        /// <summary>
        /// XmlSerializer writes enum member names, not the numbers 0 and 1, so renaming a member
        /// breaks files already written.
        /// </summary>
        public enum tagProcessType
        {
            ProcessTypeUpdate = 0,  // Update
            ProcessTypeOnlyDocument = 1,   //Only Document
        }
        [XmlAttribute("ProcessDefName")]
        public string ProcessDefName { get; set; }
        [XmlAttribute("ProcessType")]
        public tagProcessType ProcessType { get; set; }

        /// <summary>
        /// Holds the display name and manual document for one locale. GetCurrentLocaleResourceSet
        /// picks one set per definition by LocaleId.
        /// </summary>
        public class ProcessResourcesSet
        {
            public ProcessResourcesSet()
            {
                LocaleId = 0;
                DisplayName = "";
                DocInfo = new ProcessDocInfo();
            }

            [XmlAttribute("LocaleId")]
            public int LocaleId { get; set; }
            [XmlElement("DisplayName")]
            public string DisplayName { get; set; }
            [XmlElement("DocInfo")]
            public ProcessDocInfo DocInfo { get; set; }


            /// <summary>
            /// ExtractName is the file name that OpenManual combines with the manual folder path to
            /// open the page.
            /// </summary>
            public class ProcessDocInfo
            {
                public ProcessDocInfo()
                {
                    DlPathUnconverted = "";
                    ExtractName = "";
                }

                [XmlAttribute("DlPathUnconverted")]
                public string DlPathUnconverted { get; set; }
                /// <summary>
                /// XmlIgnore and computed on each access, so it reflects the current conversion
                /// result and cannot be assigned.
                /// </summary>
                [XmlIgnore]
                public string DlPath
                {
                    get
                    {
                       return(ConvertSpetialPath.Convert(DlPathUnconverted));
                    }
                }
                [XmlAttribute("ExtractName")]
                public string ExtractName { get; set; }

            }
        }
        /// <summary>
        /// The setter is private, as on the table's list, so the constructor-created list receives
        /// the deserialized items.
        /// </summary>
        [XmlArray("ListProcessResourcesSet")]
        public List<ProcessResourcesSet> ListProcessResourcesSet { get; private set; }

        public class ProcessTargetDeviceInfo
        {
            public ProcessTargetDeviceInfo()
            {
                NeedCheckDevice = false;
                DlPathCheckDeviceUnconverted = "";
            }

            [XmlAttribute("NeedCheckDevice")]
            public bool NeedCheckDevice { get; set; }
            /// <summary>
            /// The XML attribute is named "DlPathCheckDevice" while the property carries the
            /// "Unconverted" suffix. Renaming either side changes which attribute existing files
            /// bind to.
            /// </summary>
            [XmlAttribute("DlPathCheckDevice")]
            public string DlPathCheckDeviceUnconverted { get; set; }
            [XmlIgnore]
            public string DlPathCheckDevice
            {
                get
                {
                    return (ConvertSpetialPath.Convert(DlPathCheckDeviceUnconverted));
                }

            }
        }
        [XmlElement("TargetDeviceInfo")]
        public ProcessTargetDeviceInfo TargetDeviceInfo { get; set; }



        /// <summary>
        /// ExtractFolderPath is the folder that OpenFolder shows in Explorer after it confirms that
        /// the folder exists.
        /// </summary>
        public class ProcessPacFileInfo
        {
            public ProcessPacFileInfo()
            {
                DlPathUnconverted = "";
                ExtractFolderPathUnconverted = "";

            }

            [XmlAttribute("DlPathUnconverted")]
            public string DlPathUnconverted { get; set; }
            [XmlIgnore]
            public string DlPath
            {
                get
                {
                    return (ConvertSpetialPath.Convert(DlPathUnconverted));
                }

            }
            [XmlAttribute("ExtractFolderPathUnconverted")]
            public string ExtractFolderPathUnconverted { get; set; }
            [XmlIgnore]
            public string ExtractFolderPath
            {
                get
                {
                    return (ConvertSpetialPath.Convert(ExtractFolderPathUnconverted));
                }

            }

        }
        [XmlElement("PacFileInfo")]
        public ProcessPacFileInfo PacFileInfo { get; set; }



        /// <summary>
        /// CheckUninstall throws unless NeedUninstall is true, so confirmation data is only
        /// consulted for processes that need an uninstall.
        /// </summary>
        public class ProcessUninstallInfo
        {
            public ProcessUninstallInfo()
            {
                NeedUninstall = false;
                Detail = new ProcessUninstallInfoDetail();
            }

            [XmlAttribute("NeedUninstall")]
            public bool NeedUninstall { get; set; }

            [XmlElement("Detail")]
            public ProcessUninstallInfoDetail Detail { get; set; }

            public class ProcessUninstallInfoDetail
            {
                public ProcessUninstallInfoDetail()
                {
                    Silent = new ProcessSilentRunCommandInfo();
                    ConfirmInfo = new UninstallConfirmInfo();
                }

                [XmlElement("Silent")]
                public ProcessSilentRunCommandInfo Silent { get; set; }


                [XmlElement("ConfirmInfo")]
                public UninstallConfirmInfo ConfirmInfo { get; set; }

                /// <summary>
                /// Identifies the registry key that CheckUninstall probes for a "DisplayName"
                /// value. RegKey may instead contain "[NoCheck]" to skip that probe.
                /// </summary>
                public class UninstallConfirmInfo
                {
                    public UninstallConfirmInfo()
                    {
                        RegRoot = CReg.RegistryKeyRoot.LocalMachine;
                        RegKey = "";
                        // The default reads the 64-bit registry view regardless of the process
                        // bitness, unless the XML sets RegView.
                        RegView = RegistryView.Registry64;
                    }

                    [XmlAttribute("RegRoot")]
                    public CReg.RegistryKeyRoot RegRoot { get; set; }
                    [XmlAttribute("RegKey")]
                    public string RegKey { get; set; }
                    [XmlAttribute("RegView")]
                    public RegistryView RegView { get; set; }
                }
            }
        }

        /// <summary>
        /// CheckInstall throws unless NeedInstall is true.
        /// </summary>
        public class ProcessInstallInfo
        {
            public ProcessInstallInfo()
            {
                NeedInstall = false;
                Detail = new ProcessInstallInfoDetail();
            }
            [XmlAttribute("NeedInstall")]
            public bool NeedInstall { get; set; }
            [XmlElement("Detail")]
            public ProcessInstallInfoDetail Detail { get; set; }

            public class ProcessInstallInfoDetail
            {
                public ProcessInstallInfoDetail()
                {
                    Silent = new ProcessSilentRunCommandInfo();
                    ConfirmInfo = new InstallConfirmInfo();
                }

                [XmlElement("Silent")]
                public ProcessSilentRunCommandInfo Silent { get; set; }


                [XmlElement("ConfirmInfo")]
                public InstallConfirmInfo ConfirmInfo { get; set; }


                public class InstallConfirmInfo
                {

                    /// <summary>
                    /// CheckInstall applies both modes to UTC calendar dates, not exact times.
                    /// JustOrLater passes when the file's date is on or after the stamp's date, and
                    /// JustOnly passes only when the two dates are equal.
                    /// </summary>
                    public enum tagConfirmFileTimeType
                    {
                        JustOrLater = 0,  // 判定時刻と同時刻以降なら合格
                        JustOnly = 1, // 判定時刻と完全に同時刻なら合格
                    }


                    public InstallConfirmInfo()
                    {
                        FilePathUnconverted = "";
                        // The default is DateTime.MinValue with Unspecified kind. With
                        // JustOrLater, any existing file then counts as installed.
                        TimeStamp = new DateTime();
                        ConfirmType = tagConfirmFileTimeType.JustOrLater;
                    }

                    [XmlAttribute("FilePathUnconverted")]
                    public string FilePathUnconverted { get; set; }
                    [XmlIgnore]
                    public string FilePath
                    {
                        get
                        {
                            return (ConvertSpetialPath.Convert(FilePathUnconverted));
                        }
                    }
                    /// <summary>
                    /// UTC, as the attribute's name says: CheckInstall takes an Unspecified kind as UTC
                    /// and converts a local one.
                    /// </summary>
                    [XmlAttribute("TimeStampUtc")]
                    public DateTime TimeStamp { get; set; }
                    [XmlAttribute("ConfirmType")]
                    public tagConfirmFileTimeType ConfirmType { get; set; }
                }
            }
        }
        [XmlElement("UninstallInfo")]
        public ProcessUninstallInfo UninstallInfo { get; set; }
        [XmlElement("InstallInfo")]
        public ProcessInstallInfo InstallInfo { get; set; }


        /// <summary>
        /// One type serves the silent command of both the install and the uninstall details.
        /// Available and Command are serialized independently.
        /// </summary>
        public class ProcessSilentRunCommandInfo
        {
            public ProcessSilentRunCommandInfo()
            {
                Available = false;
                Command = new ProcessRunCommandInfo();
            }

            [XmlAttribute("Available")]
            public bool Available { get; set; }

            [XmlElement("Command")]
            public ProcessRunCommandInfo Command { get; set; }
        }



        /// <summary>
        /// Both the executable and its argument string go through the same conversion as the other
        /// path properties when read.
        /// </summary>
        public class ProcessRunCommandInfo
        {
            public ProcessRunCommandInfo()
            {
                FileUnconverted = "";
                ArgsUnconverted = "";
            }
            [XmlAttribute("FileUnconverted")]
            public string FileUnconverted { get; set; }
            [XmlIgnore]
            public string File
            {
                get
                {
                    return (ConvertSpetialPath.Convert(FileUnconverted));
                }
            }
            [XmlAttribute("ArgsUnconverted")]
            public string ArgsUnconverted { get; set; }
            [XmlIgnore]
            public string Args
            {
                get
                {
                    return (ConvertSpetialPath.Convert(ArgsUnconverted));
                }
            }
        }

    }

}
