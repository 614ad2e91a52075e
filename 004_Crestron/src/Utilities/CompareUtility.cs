/*
 * Checks whether a device's reported state is already reflected in a stored JSON document. The
 * part at the given path is cloned, the device state at the same path is merged into the clone,
 * and the clone is compared with the stored part.
 */
using System;
using Newtonsoft.Json.Linq;
using Crestron.Utilities.Helpers;
using Newtonsoft.Json;

namespace Crestron.Utilities
{
    public static class CompareUtility
    {
        public static bool CompareDeviceState(JObject originalObject,
            JObject deviceStateObject,
            string TargetObject,
            string DeviceId,
            JTokenComparer comparer,
            ILog log)
        {
            try
            {
                JsonMergeSettings jsonMergeSettings = new JsonMergeSettings()
                {
                    MergeArrayHandling = MergeArrayHandling.Merge,
                    MergeNullValueHandling = MergeNullValueHandling.Merge,
                };

                var DiscoveredObject = (JObject)originalObject.SelectToken(TargetObject);

                if (DiscoveredObject == null)
                    return false;

                var MergedObject = (JObject)DiscoveredObject.DeepClone();
                MergedObject.Merge(deviceStateObject.SelectToken(TargetObject), jsonMergeSettings);
                // A zero result means the merge added or changed nothing. For example, stored
                // {"a":1} with state {"a":1} gives true, while state {"a":2} gives false.
                var result = comparer.Compare(DiscoveredObject, MergedObject, TargetObject);
                if (result == 0)
                {
                    return true;
                }

                return false;

            }
            catch (Exception ex)
            {
                // If the token at the path is not an object, the cast throws; the error is logged
                // against the device id and false is returned.
                log.WriteException(ex, cid: DeviceId);
            }

            return false;
        }

    }
}
