using Crestron.Component.Models;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.Utilities
{
    /// <summary>
    /// This contains the methods to manage option groups
    /// </summary>
    public class OptionGroupOperations
    {
        /// <summary>
        /// These lists are empty until Initialize runs. Until then GetDeviceOptions finds no group
        /// and returns null.
        /// </summary>
        private static List<DeviceModelOptionGroups> optionGroupRepository = new List<DeviceModelOptionGroups>();
        private static List<OptionGroup> optionGroupModels = new List<OptionGroup>();

        /// <summary>
        /// Initializes the Configurations.
        /// </summary>
        /// <param name="Config">Configuration manager Instance.</param>
        /// <param name="Log">Configuration Log instance.</param>
        /// <param name="DocumentDatabaseName">Document Database Name.</param>
        public static void Initialize(microservice_configManagerLib.IConfigManager Config, ILog Log, string DocumentDatabaseName = "ConfigurationDatabaseName")
        {
            OptionGroupDIResolver.Config = Config;
            OptionGroupDIResolver.Log = Log;
            // The database must be set before InitializeOptionsGrops, which queries through it.
            OptionGroupDIResolver.OptionGroupDB = new DocDB(OptionGroupDIResolver.Config, OptionGroupDIResolver.Log, DocumentDatabaseName);
            // Get all the Option Groups
            InitializeOptionsGrops();
        }

        /// <summary>
        /// Intialize the Option Group Repository
        /// </summary>
        private static void InitializeOptionsGrops()
        {
            //get all the optiongroup metadata
            //get all the option groups
            var sqlProperty = "Select * from c";
            // Both lists run the same query on the same collection, so each holds every document
            // read as its own type. Lookups on optionGroupRepository therefore also filter on
            // DocumentType.
            optionGroupRepository = OptionGroupDIResolver.OptionGroupDB.Get<DeviceModelOptionGroups>("OptionGroups", sqlProperty).ToList();
            optionGroupModels = OptionGroupDIResolver.OptionGroupDB.Get<OptionGroup>("OptionGroups", sqlProperty).ToList();
        }

        /// <summary>
        /// Gets Device options for a given device
        /// </summary>
        /// <param name="objectPath">The object path.</param>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        public static List<OptionValue> GetDeviceOptions(string objectPath, JObject device)
        {
            // Used when the model has no metadata document, the document lists no groups, or no
            // entry matches objectPath.
            string defaultOptionGroup = "AndroidTimeZones";

            // The device must contain DeviceInfo.Model. A missing token makes ToString fail here.
            var deviceModel = device.SelectToken("DeviceInfo.Model").ToString();
            // Reads the cache loaded by Initialize, so documents changed since then are not seen.
            // GetDeviceModelOptions queries the database on every call instead.
            DeviceModelOptionGroups deviceOptionGroupMetaDatas = optionGroupRepository.Where(w => w.DocumentType == typeof(DeviceModelOptionGroups).Name
                                                                && w.DeviceModel == deviceModel).FirstOrDefault();
            var optionGroupName = (string)null;
            if (deviceOptionGroupMetaDatas == null
                || deviceOptionGroupMetaDatas.OptionGroupsMetaData == null
                || !deviceOptionGroupMetaDatas.OptionGroupsMetaData.Any())
                optionGroupName = defaultOptionGroup;
            else
            {
                // Get the option group name for object path(timezone)
                optionGroupName = deviceOptionGroupMetaDatas.OptionGroupsMetaData.Where(x => x.ObjectPath == objectPath)
                    .Select(y => y.OptionGroupName).FirstOrDefault();
                if (optionGroupName == null)
                    optionGroupName = defaultOptionGroup;
            }

            // Get the device option group
            OptionGroup deviceOptionGroup = optionGroupModels.Where(w => w.OptionGroupName == optionGroupName).FirstOrDefault();
            // Returns null rather than an empty list when no group has the resolved name.
            if (deviceOptionGroup == null)
                return null;

            var deviceOptionGroupVersionValue = (string)null;

            string deviceOptionGroupPath = deviceOptionGroup.OptionGroupPath;
            var deviceOptionGroupVersionPath = deviceOptionGroup.OptionVersionPath; ;

            //If device option group value is null, first version (smallest) will be the default.
            var deviceOptionGroupValue = device.SelectToken(deviceOptionGroupPath)?.ToString();

            // The version is read only when the device holds a value at the group path. Otherwise
            // the null version selects the smallest version in GetOptionGroupValues.
            if (deviceOptionGroupValue == null)
                deviceOptionGroupVersionValue = null;
            else
                deviceOptionGroupVersionValue = device.SelectToken(deviceOptionGroupVersionPath)?.ToString();


            var optionGroupValues = GetOptionGroupValues(deviceOptionGroupVersionValue, deviceOptionGroup);

            return optionGroupValues;
        }

        /// <summary>
        /// Gets the device model options.
        /// </summary>
        /// <param name="objectPath">The object path.</param>
        /// <param name="deviceModel">The device model.</param>
        /// <returns></returns>
        public static List<OptionValue> GetDeviceModelOptions(string objectPath, string deviceModel)
        {
            string defaultOptionGroup = "AndroidTimeZones";
            var activeValues = new List<OptionValue>();

            //get the option groups for the options at which the request has come
            var sqlProperty = "Select * from c Where c.DocumentType='" + typeof(DeviceModelOptionGroups).Name +
                                    "' and c.DeviceModel='" + EscapeSqlValue(deviceModel) + "'";
            // If several documents match, only the first returned is used.
            var deviceOptionGroupMetaDatas = OptionGroupDIResolver.OptionGroupDB.Get<DeviceModelOptionGroups>("OptionGroups", sqlProperty).ToList().FirstOrDefault();
            var optionGroupName = (string)null;
            if (deviceOptionGroupMetaDatas == null
                || deviceOptionGroupMetaDatas.OptionGroupsMetaData == null
                || !deviceOptionGroupMetaDatas.OptionGroupsMetaData.Any())
                optionGroupName = defaultOptionGroup;
            else
            {
                // Get the option group name for object path (eg: TimeZones, Language)
                optionGroupName = deviceOptionGroupMetaDatas.OptionGroupsMetaData.Where(x => x.ObjectPath == objectPath)
                    .Select(y => y.OptionGroupName).FirstOrDefault();
                if (optionGroupName == null)
                    optionGroupName = defaultOptionGroup;
            }

            // Get the device option group
            sqlProperty = "Select * from c Where c.OptionGroupName='" + EscapeSqlValue(optionGroupName) + "'";
            var deviceOptionGroup = OptionGroupDIResolver.OptionGroupDB.Get<OptionGroup>("OptionGroups", sqlProperty).ToList().FirstOrDefault();
            if (deviceOptionGroup == null)
                return null;


            //Order the versions by asc, which will be applied from smallest to largest
            var deviceOptionGroupVersions = deviceOptionGroup.OptionVersions.OrderBy(x => System.Version.Parse(x.Version)).ToList();
            // Versions are applied in numeric order, so 1.10 comes after 1.9. System.Version.Parse
            // throws on any Version string it cannot parse. With no version limit the result is
            // the latest full set. For example, if 1.0 adds A and B and 1.1 removes B and adds C,
            // the result is A and C.
            foreach (var deviceOptionGroupVersion in deviceOptionGroupVersions)
            {
                if (deviceOptionGroupVersion.RemovedValues != null)
                {
                    // Removals run before additions within a version, so one version can drop a
                    // code and add it back with a new Value. RemoveAll drops every entry with that
                    // Code, duplicates included.
                    foreach (var removedValue in deviceOptionGroupVersion.RemovedValues)
                        activeValues.RemoveAll(x => x.Code == removedValue.Code);
                }
                if (deviceOptionGroupVersion.AddedValues != null)
                {
                    foreach (var timeZone in deviceOptionGroupVersion.AddedValues)
                        activeValues.Add(new OptionValue()
                        {
                            Code = timeZone.Code,
                            Value = timeZone.Value
                        });
                }
            }

            return activeValues;
        }

        /// <summary>
        /// Gets the unsupported.
        /// </summary>
        /// <param name="deviceModel">The device model.</param>
        /// <param name="updatedDevice">The updated device.</param>
        /// <param name="originalDevice">The original device.</param>
        /// <returns></returns>
        public static List<string> GetUnsupportedOptionPaths(string deviceModel, JObject updatedDevice, JObject originalDevice)
        {
            var unSupportedObjectPaths = new List<string>();
            var activeValues = new List<OptionValue>();

            // Get all the option group meta data
            var sqlProperty = "Select * from c Where c.DocumentType='" + typeof(DeviceModelOptionGroups).Name +
                                    "' and c.DeviceModel='" + EscapeSqlValue(deviceModel) + "'";
            var deviceOptionGroupMetaDatas = OptionGroupDIResolver.OptionGroupDB.Get<DeviceModelOptionGroups>("OptionGroups", sqlProperty).ToList().FirstOrDefault();

            if (deviceOptionGroupMetaDatas != null)
            {
                // Loop the modified fields (eg: TimeZones, Language)
                foreach (var deviceOptionGroupMetaData in deviceOptionGroupMetaDatas.OptionGroupsMetaData)
                {
                    var deviceValuePath = deviceOptionGroupMetaData.ObjectPath;

                    // If the value is not being assigned to request
                    var deviceValue = updatedDevice.SelectToken(deviceValuePath)?.ToString();
                    // A path the update does not set is not checked, so it is never reported as
                    // unsupported.
                    if (deviceValue == null)
                        continue;

                    activeValues.Clear();

                    // Get the option group
                    var optionGroupName = deviceOptionGroupMetaData.OptionGroupName;

                    sqlProperty = "Select * from c Where c.OptionGroupName='" + EscapeSqlValue(optionGroupName) + "'";
                    var deviceOptionGroup = OptionGroupDIResolver.OptionGroupDB.Get<OptionGroup>("OptionGroups", sqlProperty).ToList().FirstOrDefault();
                    string deviceOptionGroupPath = deviceOptionGroup.OptionGroupPath;
                    string deviceOptionGroupVersionPath = deviceOptionGroup.OptionVersionPath;


                    // Get the device value and version for device option from the device instance (valuePath, versionPath)
                    var deviceOptionGroupValue = originalDevice.SelectToken(deviceOptionGroupPath)?.ToString();
                    var deviceOptionGroupVersion = (string)null;

                    // If a device instance option path value is null, first version will be the default.
                    if (string.IsNullOrEmpty(deviceOptionGroupValue))
                        deviceOptionGroupVersion = null;
                    else
                        deviceOptionGroupVersion = originalDevice.SelectToken(deviceOptionGroupVersionPath)?.ToString();

                    // Incase device instance version path is null then
                    // version will be the default (first) version with added options.
                    if (string.IsNullOrEmpty(deviceOptionGroupVersion))
                    {
                        var deviceOptionGroupVersions = deviceOptionGroup.OptionVersions.OrderBy(x => System.Version.Parse(x.Version)).First();
                        foreach (var timeZone in deviceOptionGroupVersions.AddedValues)
                            activeValues.Add(new OptionValue()
                            {
                                Code = timeZone.Code,
                                Value = timeZone.Value
                            });
                    }
                    else
                    {
                        // Get the option group values
                        // order the versions by ascending order and take the versions less than or equal to device option group version, 
                        //which will be applied from smallest to largest
                        var deviceOptionGroupVersions = deviceOptionGroup.OptionVersions.OrderBy(x => System.Version.Parse(x.Version)).Where(x => System.Version.Parse(deviceOptionGroupVersion) >= System.Version.Parse(x.Version)).ToList();
                        foreach (var optionVersion in deviceOptionGroupVersions)
                        {
                            if (optionVersion.RemovedValues != null)
                            {
                                foreach (var removedTimeZone in optionVersion.RemovedValues)
                                    activeValues.RemoveAll(x => x.Code == removedTimeZone.Code);
                            }
                            if (optionVersion.AddedValues != null)
                            {
                                foreach (var timeZone in optionVersion.AddedValues)
                                    activeValues.Add(new OptionValue()
                                    {
                                        Code = timeZone.Code,
                                        Value = timeZone.Value
                                    });
                            }
                        }
                    }

                    // The requested value must equal an active Code exactly, including case. Any
                    // other value marks this object path as unsupported.
                    if (!activeValues.Exists(x => x.Code == deviceValue))
                        unSupportedObjectPaths.Add(deviceValuePath);

                }
            }
            return unSupportedObjectPaths;
        }

        /// <summary>
        /// /Get optiongroup based on device firmware version
        /// </summary>
        /// <param name="deviceOptionGroupVersion">The device option group version.</param>
        /// <param name="deviceOptionGroup">The device option group.</param>
        /// <returns></returns>
        private static List<OptionValue> GetOptionGroupValues(string deviceOptionGroupVersion, OptionGroup deviceOptionGroup)
        {
            var activeValues = new List<OptionValue>();

            //If device option group version is null, the first version is used
            if (deviceOptionGroupVersion == null)
            {
                // When there is no version, only the AddedValues of the smallest version are used
                // and its removals are ignored. First() requires the group to have at least one
                // version.
                var deviceOptionGroupVersions = deviceOptionGroup.OptionVersions.OrderBy(x => System.Version.Parse(x.Version)).First();
                foreach (var timeZone in deviceOptionGroupVersions.AddedValues)
                    activeValues.Add(new OptionValue()
                    {
                        Code = timeZone.Code,
                        Value = timeZone.Value
                    });

            }
            else
            {
                // order the versions by ascending order and take the versions less than or equal to device option group version, 
                //which will be applied from smallest to largest
                var deviceOptionGroupVersions = deviceOptionGroup.OptionVersions.OrderBy(x => System.Version.Parse(x.Version)).Where(x => System.Version.Parse(deviceOptionGroupVersion) >= System.Version.Parse(x.Version)).ToList();
                foreach (var optionVersion in deviceOptionGroupVersions)
                {
                    if (optionVersion.RemovedValues != null)
                    {
                        foreach (var removedTimeZone in optionVersion.RemovedValues)
                            activeValues.RemoveAll(x => x.Code == removedTimeZone.Code);
                    }
                    if (optionVersion.AddedValues != null)
                    {
                        foreach (var timeZone in optionVersion.AddedValues)
                            activeValues.Add(new OptionValue()
                            {
                                Code = timeZone.Code,
                                Value = timeZone.Value
                            });
                    }
                }
            }

            return activeValues;
        }

        /// <summary>
        /// Gets all option groups.
        /// </summary>
        /// <returns></returns>
        public static DeviceModelGroupOptionTimeZone GetAllOptionGroups()
        {
            // The cached lists are returned by reference, so changes made by the caller affect
            // later lookups until Initialize runs again.
            DeviceModelGroupOptionTimeZone optionGroup = new DeviceModelGroupOptionTimeZone() { AndroidTimeZone = optionGroupModels, OptionGroups = optionGroupRepository };
            return optionGroup;
        }

        /// <summary>
        /// Escapes a value for use inside a quoted query string literal.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static string EscapeSqlValue(string value)
        {
            // Backslashes are doubled first so the backslash added before a quote is not doubled
            // again. For example, a'b becomes a\'b and a\b becomes a\\b. A null value stays null
            // and adds nothing to the concatenated query.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
