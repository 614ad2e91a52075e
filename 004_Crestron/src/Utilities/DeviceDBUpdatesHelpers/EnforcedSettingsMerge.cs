/*
 * Applies enforceable-setting rules to a device JSON object and then deletes the paths that are
 * not enforced. For each setting that is not enforced, one of two things happens. If an enforced
 * entry lies under it, its subtree is cut down to that entry. Otherwise its value is nulled and
 * its path is queued. Queued paths are deleted in storage through DeviceOperations, and operations
 * that target them are stripped from the device's Action. Any exception is logged and makes the
 * method return null.
 */
using System.Collections.Generic;
using Crestron.Device.Models;
using Crestron.Utilities.Models.EnforcableSettings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.DeviceDBUpdatesHelpers
{
    using Device = Crestron.Device.Models.Device;

    /// <summary>
    /// Provides the set of methods to merge enforced settings into a device object.
    /// </summary>
    public static class EnforcedSettingsMerge
    {
        /// <summary>
        /// Merge <paramref name="deviceObject"/> object type with <paramref name="enforceableSettings"/> 
        /// </summary>
        /// <param name="deviceId">Device identifier</param>
        /// <param name="deviceObject">Dictionary object to update.</param>
        /// <param name="enforceableSettings">Gets the enforceable setting</param>
        /// <param name="deviceOperations">DeviceOperations process</param>
        /// <returns>DictionarySettings object with updated value</returns>
        public static async Task<JObject> MergeEnforcedSettings(string deviceId, JObject deviceObject, EnforceableSetting[] enforceableSettings, DeviceOperations deviceOperations, ILog log)
        {
            try
            {
                if (enforceableSettings != null)
                {
                    List<string> deleteSettingPaths = new List<string>();
                    foreach (var enforceableSetting in enforceableSettings)
                    {
                        if (!enforceableSetting.Enforced)
                        {
                            // An enforced entry is included when the first dot-separated segment
                            // of its path equals this setting's path. For example, "Network.Dhcp"
                            // is included under "Network". Only the first such entry is used.
                            var includedSettings = enforceableSettings.Where(s => s.Enforced && s.Path.Split('.')[0] == enforceableSetting.Path).FirstOrDefault();
                            if (includedSettings != null)
                            {
                                // For "Network.Dhcp" the selected token is Dhcp's value, so Parent
                                // is the "Dhcp" property itself.
                                var subToken = deviceObject.SelectToken(includedSettings.Path)?.Parent;
                                if (subToken != null)
                                {
                                    // Wrapping that single property in a new object means the
                                    // non-enforced setting is replaced by an object holding only
                                    // the enforced child. Its siblings are dropped.
                                    JObject objParent = new JObject(subToken);
                                    var objToken = deviceObject.SelectToken(enforceableSetting.Path);
                                    objToken.Replace(objParent);
                                }
                            }
                            else
                            {
                                var objToken = deviceObject.SelectToken(enforceableSetting.Path);
                                if (objToken != null && objToken.Type != JTokenType.Null)
                                {
                                    objToken.Replace(JValue.CreateNull());
                                }
                                // The path is queued even when no token exists at it, so the
                                // deletion and the operation removal below still cover it.
                                deleteSettingPaths.Add(enforceableSetting.Path);
                            }
                        }
                    }
                    if (deleteSettingPaths.Any())
                    {
                        // Stored settings are deleted before the in-memory object is rebuilt; if
                        // this call throws, the catch returns null and the object is not rebuilt.
                        await deviceOperations.DeleteDictionarySettings(deviceId, deleteSettingPaths);
                        // The result is a fresh serialization of the typed Device, not the JObject
                        // edited above.
                        deviceObject = RemoveTargetObjects(deleteSettingPaths, deviceObject.ToObject<Device>());
                    }
                }
                return deviceObject;
            }
            catch (System.Exception ex)
            {
                log.Write("Exception on EnforcedSettingsMerge for " + deviceId + " exception "+ ex.Message, "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA, "MergeEnforcedSettings");
                // Callers must handle a null result, which means the merge failed.
                return null;
            }
        }

        /// <summary>
        /// Removes unwanted JSON paths from sent JObject
        /// </summary>
        /// <param name="deleteSettingPaths">Paths to be removed</param>
        /// <param name="outstandingDevice">Device object to be modified</param>
        /// <returns>Modified JObject</returns>
        private static JObject RemoveTargetObjects(List<string> deleteSettingPaths, Device outstandingDevice)
        {
            // Matching uses List.Contains, so an operation is dropped only when its TargetObject
            // exactly equals a deleted path, case included.
            outstandingDevice.Action.Operations.RemoveAll(x => deleteSettingPaths.Contains(x.TargetObject));
            return JObject.FromObject(outstandingDevice);
        }
    }
}
