/*
 * Decides whether a device named in request parameters sits in a group of type Desk.
 * IsHotDeskDevice scans the parameter keys for cid or deviceid and loads the device's cid,
 * account, group and parent through a cached Devices query. It then loads the device's group
 * through a cached Groups query and compares its GroupType with Desk. Both lookups use the
 * StaticCacheConnectionString cache and run their database query only inside the lambda given to
 * it. Values are escaped before they go into the quoted query literals.
 */
using System.Collections.Generic;
using System.Linq;
using Crestron.Utilities.Models;
using Crestron.Utilities.CustomAuthorization.Models;
using Group = Crestron.Utilities.Models.Group;

namespace Crestron.Utilities.XIORoomServices.Helpers.HotDesk
{
	#region NameSpaces

	#endregion NameSpaces

    /// <summary>
    /// Hot Desk Helper
    /// </summary>
    public class HotDeskHelper
    {
        /// <summary>
        /// Method to Validate whether the Device Belongs to Hot Desk Or Not
        /// </summary>
        /// <param name="inputParameters"></param>
        /// <returns></returns>
        public bool IsHotDeskDevice(Dictionary<string[], object> inputParameters)
        {
            try
            {
                // Keys are string arrays, so Contains matches whole elements exactly: a key of
                // {"cid"} qualifies, but {"CID"} or {"mycid"} does not.
                var inputParameterList = inputParameters.Where(item => item.Key.Contains("cid") || item.Key.Contains("deviceid")).ToList();

                foreach (KeyValuePair<string[], object> param in inputParameterList)
                {
                    foreach (string key in param.Key)
                    {
                        if (key == "cid" || key == "deviceid")
                        {
                            // cid and deviceid are handled the same way, and both values are
                            // looked up against d.cid. A null parameter value throws here and goes
                            // through the catch below.
                            var device = GetDeviceById(key, param.Value.ToString());

                            // The first device found with both GroupId and AccountId decides the
                            // result, even when its group is not a Desk. Devices without them are
                            // skipped and the scan goes on; if no such device is found, the method
                            // returns false.
                            if (device != null && device.GroupId.HasValue && device.AccountId.HasValue)
                            {
                                //Checking if the device exists in groups container
                                var groupDetails = GetGroupById(device.GroupId.ToString());
                                return groupDetails != null && groupDetails.GroupType == Group.GroupType.Desk.ToString();
                            }
                        }
                    }
                }

            }
            catch (System.Exception)
            {
                // The whole parameter list is serialized into the warning before the exception is
                // rethrown.
                RoomServicesDIResolver.Log.Write($"Error validating if device belongs to group of type desk {Newtonsoft.Json.JsonConvert.SerializeObject(inputParameters.ToList())}", Log.Severity.Warning);
                throw;
            }
            return false;
        }

        #region Private Methods

        /// <summary>
        /// Function to fetch the Device By Id
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private CachedDevice GetDeviceById(string key, string value)
        {
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
            {
                const string prefixGetAllDevicesPagination = "devicedb-Devices-";
                // The cache key wraps the raw value in single quotes, so the value abc gives
                // devicedb-Devices-'abc', while the query below uses the escaped value.
                var cacheKeyGetDevicesPagination = $"{prefixGetAllDevicesPagination}'{value}'";
                var existingValueGetDevicesPagination = CacheProvider.CacheService("StaticCacheConnectionString").GetOrAddValue(cacheKeyGetDevicesPagination, () =>
                {
                    var selectQueryString = $"select d.cid, d.AccountId, d.GroupId, d.ParentInfo.ParentCid from Devices d Where d.cid ='{EscapeQueryValue(value)}'";
                    return RoomServicesDIResolver.DeviceDB.Get<CachedDevice>("Devices", selectQueryString).ToList().FirstOrDefault();
                });

                return existingValueGetDevicesPagination;
            }

            return null;
        }

        /// <summary>
        /// This method return group detail based on the group id.
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        private dynamic GetGroupById(string groupId)
        {
            if (!string.IsNullOrEmpty(groupId))
            {
                const string prefixGetAllGroups = "roomservices-accountdb-Groups-";
                var cacheKeyGetGroups = $"{prefixGetAllGroups}'{groupId}'";
                return CacheProvider.CacheService("StaticCacheConnectionString").GetOrAddValue(cacheKeyGetGroups, () =>
                {
                    var selectQueryString = $"select * from Groups g Where g.id ='{EscapeQueryValue(groupId)}'";
                    // A missing group gives null from FirstOrDefault, and IsHotDeskDevice turns
                    // that into false.
                    var existingGroupDetails = RoomServicesDIResolver.AccountDB.Get<dynamic>("Groups", selectQueryString).ToList();
                    return existingGroupDetails.FirstOrDefault();
                });

            }

            return null;
        }

        /// <summary>
        /// Escapes a value for use inside a quoted query string literal
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeQueryValue(string value)
        {
            // Backslashes are doubled before quotes are escaped; the other order would also double
            // the backslash added for each quote. For example, a'b becomes a\'b and a\b becomes
            // a\\b.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
        #endregion
    }
}
