/*
 * Defines data shapes for per-model option groups. Each device model document lists option-group
 * metadata by object path and name. Each OptionGroup records, version by version, the Code/Value
 * pairs added and removed, addressed by its object, group and version paths.
 * DeviceModelGroupOptionTimeZone bundles the model groups with a list of OptionGroup entries for
 * Android time zones.
 */
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Option groups of device models together with the Android time zones.
    /// </summary>
    public class DeviceModelGroupOptionTimeZone
    {
        public List<DeviceModelOptionGroups> OptionGroups { get; set; }

        public List<OptionGroup> AndroidTimeZone { get; set; }
    }

    public class DeviceModelOptionGroups
    {
        public string id { get; set; }

        public string DeviceModel { get; set; }

        public string DocumentType { get; set; }

        public List<OptionGroupsMetaData> OptionGroupsMetaData { get; set; }
    }

    public class OptionGroup
    {
        public string id { get; set; }

        public string ObjectPath { get; set; }

        public string OptionGroupName { get; set; }

        public string OptionGroupPath { get; set; }

        public string OptionVersionPath { get; set; }

        public List<OptionVersion> OptionVersions { get; set; }
    }

    public class OptionGroupsMetaData
    {
        public string ObjectPath { get; set; }

        public string OptionGroupName { get; set; }
    }

    public class OptionValue
    {
        public string Code { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// Holds only the changes a version brings, as added and removed Code/Value pairs.
    /// </summary>
    public class OptionVersion
    {
        public string Version { get; set; }

        public List<OptionValue> AddedValues { get; set; }

        public List<OptionValue> RemovedValues { get; set; }
    }
}
