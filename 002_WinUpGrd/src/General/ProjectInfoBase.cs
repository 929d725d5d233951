/*
 * Holds the serialized project identity and targeting fields: the model names and the Windows
 * versions before and after the update, plus bitness. All default to unknown or empty.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using DranoLor.Common;
using static DranoLor.Common.WinVersion;

namespace WinUpGrd.General
{
    public class ProjectInfoBase
    {
        public ProjectInfoBase()
        {
            // Left null rather than "", so XmlSerializer omits the attribute until a name is
            // assigned.
            ProjectDefName = null;

            ListTargetModelName = new List<string>();
            ListTargetModelName.Clear();

            TargetOsBeforeUpdate = WINDOWS_OS_TYPE.OS_TYPE_UNKNOWN;
            TargetOsAfterUpdate = WINDOWS_OS_TYPE.OS_TYPE_UNKNOWN;
            TargetOSBit = tagTargetOSBitType.TypeUnknown;
        }
        [XmlAttribute("ProjectDefName")]
        public string ProjectDefName { get; set; }

        /// <summary>
        /// Each model name is written as its own ModelName element inside ListTargetModelName.
        /// </summary>
        [XmlArray("ListTargetModelName")]
        [XmlArrayItem(Type=typeof(string), ElementName="ModelName")]
        public List<string> ListTargetModelName { get; set; }
        [XmlAttribute("TargetOsBeforeUpdate")]
        public WINDOWS_OS_TYPE TargetOsBeforeUpdate { get; set; }

        [XmlAttribute("TargetOsAfterUpdate")]
        public WINDOWS_OS_TYPE TargetOsAfterUpdate { get; set; }

        public enum tagTargetOSBitType
        {
            TypeUnknown = 0,
            Type64Bit = 1,
            Type32Bit = 2,
        }
        [XmlAttribute("TargetOSBit")]
        public tagTargetOSBitType TargetOSBit { get; set; }

    }
}
