using Crestron.Utilities;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document to store EDID Management data.
    /// </summary>
    [DatabaseDocument]
    public class EdidMgmnt : DevicePropertyDocument
    {
        /// <summary>
        /// Public field, so Json.NET writes it into the serialized document as "CurrentVersion",
        /// unlike the private version fields of the other models.
        /// </summary>
        public string CurrentVersion = "2.3.0";

        /// <summary>
        /// Available list of current EDIDs configured in the device for Copy EDID operation.
        /// </summary>
        public Dictionary<string, CopyEdidList> CopyEdidList { get; set; }

        /// <summary>
        /// Available list of EDIDs for internal video output resolution.
        /// </summary>
        public Dictionary<string, SystemEdidList> SystemEdidList { get; set; }

        /// <summary>
        /// Available list of uploaded Custom EDIDs.
        /// </summary>
        public Dictionary<string, CustomEdidList> CustomEdidList { get; set; }

        public List<string> UploadFile { get; set; }

        public string UploadFilePath { get; set; }
    }

    /// <summary>
    /// Object for an item in Copy EDID list.
    /// </summary>
    public class CopyEdidList
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Object for an item in System EDID list.
    /// </summary>
    public class SystemEdidList
    {
        public string Name { get; set; }

        public string FileName { get; set; }
    }

    /// <summary>
    /// Object for an item in Custom EDID list.
    /// </summary>
    public class CustomEdidList
    {
        /// <summary>
        /// Gets an unique sequential identifier for custom EDID.
        /// </summary>
        [DeviceReadonly]
        public int? Sequence { get; set; }

        /// <summary>
        /// Gets a name for custom EDID.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets a file name for custom EDID.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets a mask of port indeces that are applied to a custom EDID.
        /// </summary>
        [DeviceReadonly]
        public int? AppliedPortsMask { get; set; }

        /// <summary>
        /// Gets a flag to indicate that a custom EDID is marked for deletion.
        /// </summary>
        public bool? IsDeleted { get; set; }
    }
}
