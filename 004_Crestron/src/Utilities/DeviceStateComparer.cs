/*
 * Compares a device update with the device's stored state and builds the records to save. The
 * first record is the merged full state. A second, sparse record holding only the changed fields
 * is added when something changed. ProcessOutstandingActions sends updates that carry operations
 * to ProcessOutstandingOperations. That method serializes both devices to JObjects, can sanitize
 * hidden settings, and calls BuildDeviceSettingsObject once per target, each call changing two
 * shared JObjects in place. Exceptions are logged through ILog and swallowed, so callers get a
 * partial or empty list instead of an exception. GetPropValue resolves dotted property paths by
 * reflection, and SetEnumValues uses it.
 */
#region Using Directives

using Crestron.Component.Models;
using Crestron.Device.Models;
using Crestron.Utilities.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Dynamic;

#endregion


namespace Crestron.Utilities
{
    using Device = Crestron.Device.Models.Device;

    /// <summary>
    /// Holds no state of its own; the only mutable data are the JObjects that
    /// ProcessOutstandingOperations creates and passes to BuildDeviceSettingsObject.
    /// </summary>
    internal static class DeviceStateComparer
    {
        /// <summary>
        /// Returns the list from ProcessOutstandingOperations when updatedDevice has at least one
        /// operation, otherwise a one-element list with originalDevice; returns an empty list if an
        /// exception is thrown first.
        /// </summary>
        public static List<Device> ProcessOutstandingActions(Device updatedDevice, Device originalDevice, ILog log, List<HiddenTargetObjects> hiddenTargetObjects)
        {
            List<Device> outstandingTag = new List<Device>();
            try
            {
                if ((updatedDevice != null && 
                    updatedDevice.Action != null &&
                    updatedDevice.Action.Operations != null && 
                    updatedDevice.Action.Operations.Any()))
                {
                    outstandingTag = ProcessOutstandingOperations(updatedDevice, originalDevice, log, hiddenTargetObjects);
                }
                else
                {
                    // With nothing to apply, the stored device is passed through unchanged so the
                    // caller still receives one state record.
                    outstandingTag.Add(originalDevice);
                }
            }
            catch(Exception ex)
            {
                log.WriteException(ex, "", "", "", "", updatedDevice.cid, "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA, "ProcessOutstandingActions");
            }
            return outstandingTag;
        }

        /// <summary>
        /// The result holds the full merged state at index 0, plus a sparse settings record at
        /// index 1 only when at least one operation changed its target.
        /// </summary>
        private static List<Device> ProcessOutstandingOperations(Device outstandingUpdates, Device originalDevice, ILog log, List<HiddenTargetObjects> hiddenTargetObjects)
        {
            List<Device> outstandingTag = new List<Device>();
            try
            {
                // Ignoring nulls keeps unset properties out of the JObjects, so they never show up
                // as JSON nulls in comparisons or merges.
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                // Carries only identity fields; it becomes the base of the sparse settings record,
                // and each changed target section is added to it.
                Device deviceState = new Device()
                {
                    cid = outstandingUpdates.cid,
#pragma warning disable CS0612 // Type or member is obsolete
                    Region = outstandingUpdates.Region
#pragma warning restore CS0612 // Type or member is obsolete
                };

                // Every BuildDeviceSettingsObject call changes this object in place, so later
                // operations are compared against state already merged with earlier ones.
                var existingDeviceState = JObject.Parse(JsonConvert.SerializeObject(originalDevice, settings));
                var existingDeviceSettingsObject = JObject.Parse(JsonConvert.SerializeObject(deviceState, settings));
                bool isDeviceSettingsModified = false;           

                // One comparer, built from the original device's case-sensitive attribute paths,
                // is shared by CompareDeviceState and JsonDiff so both apply the same casing
                // rules.
                var comparer = new JTokenComparer(BuildCaseSensitiveProperties.GetAttributePropertyPaths(originalDevice));
                
                //Run the Hidden Settings Sanitization here
                //If Hidden Properties are not configured, simply ignore
                JObject hiddenSanitization = null;
                if (hiddenTargetObjects != null)
                {
                    hiddenSanitization = HiddenSettingsSanitization.SanitizeHiddenSettings(hiddenTargetObjects, outstandingUpdates, originalDevice, log);
                    // From here the round-tripped sanitized copy replaces the caller's update, so
                    // all comparisons use sanitized values.
                    outstandingUpdates = JsonConvert.DeserializeObject<Device>(JsonConvert.SerializeObject(hiddenSanitization));
                }

                //Nullify masked password values that were given empty strings from Stargazer
                outstandingUpdates = EncryptAttribute.NullProperties(outstandingUpdates);

                    foreach (DeviceOperation operationList in outstandingUpdates.Action.Operations)
                    {
                        if (string.IsNullOrEmpty(operationList.TargetObject))
                            continue;

                        // LicenseRegistry targets are skipped in any casing, so they never reach
                        // the merged state or the settings record.
                        if (string.IsNullOrEmpty(operationList.TargetObject) ||
                            operationList.TargetObject.Equals("LicenseRegistry",
                                StringComparison.InvariantCultureIgnoreCase))
                            continue;


                        // One true result sets the flag; later false results do not clear it.
                        if (BuildDeviceSettingsObject(outstandingUpdates, operationList, existingDeviceState,
                            existingDeviceSettingsObject, comparer, log))
                            isDeviceSettingsModified = true;
                    }

                    #pragma warning disable CS0612 // Type or member is obsolete
                    // The merged full state is added even when no operation changed anything, in
                    // which case it equals the stored device after the round-trip.
                    Device deviceStateUpdate = existingDeviceState.ToObject<Device>();
                    outstandingTag.Add(deviceStateUpdate);
                    #pragma warning restore CS0612 // Type or member is obsolete
                    if (isDeviceSettingsModified)
                    {
                        // NullProperties runs on the sparse record too before it is returned.
                        Device DeviceSettingsModified = EncryptAttribute.NullProperties(existingDeviceSettingsObject.ToObject<Device>());
                        outstandingTag.Add(DeviceSettingsModified);
                    }
            }
            catch(Exception ex)
            {
                // Logged and not rethrown; records added before the failure stay in the returned
                // list.
                log.WriteException(ex, "", "", "", "", outstandingUpdates.cid, "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA, "ProcessOutstandingOperations");
            }
            return outstandingTag;
        }      

        /// <summary>
        /// Returns true when the target exists in the update and CompareDeviceState returns false,
        /// after merging the change into originalObject and existingDeviceSettingsObject; returns
        /// false when the target is missing, the comparison returns true, or an exception is
        /// thrown.
        /// </summary>
        private static bool BuildDeviceSettingsObject(Device deviceState, DeviceOperation deviceOperation, JObject originalObject,
            JObject existingDeviceSettingsObject, JTokenComparer comparer, ILog log)
        {
            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore                    
                };
                // Arrays merge element by element by index, and nulls in the diff never overwrite
                // existing values.
                JsonMergeSettings mergeSettings = new JsonMergeSettings
                {
                    MergeArrayHandling = MergeArrayHandling.Merge,
                    MergeNullValueHandling = MergeNullValueHandling.Ignore
                };

                // Re-serialized on every call, so the special-case nulling below runs again for
                // each operation.
                var deviceSettingsParent = JObject.Parse(JsonConvert.SerializeObject(deviceState, settings));                

                //Remove from DeviceState.Action.Settings the read-only values
                if (deviceState.Action != null &&
                    deviceState.Action.Operations != null &&
                    deviceState.Action.Operations.Any() &&
                    deviceState.Action.Operations.Exists(x => !string.IsNullOrEmpty(x.TargetObject) && x.TargetObject.ToLower() == "app"))
                {
#pragma warning disable CS0612 // Type or member is obsolete
                    // The check scans all operations of the update, not only deviceOperation, so
                    // an "app" operation anywhere strips the read-only display settings from every
                    // target handled here; re-serializing with nulls ignored drops the nulled
                    // properties.
                    Device _deviceState = DeviceComparerHelpers.HandleSpecialCases.NullifyVideoDisplayReadOnlySettings(deviceSettingsParent.ToObject<Device>());
#pragma warning restore CS0612 // Type or member is obsolete
                    deviceSettingsParent = JObject.Parse(JsonConvert.SerializeObject(_deviceState, settings));                   
                }

                //Remove from DeviceState.Action.Settings the EDID Special Cases values
                if (deviceState.Action != null &&
                    deviceState.Action.Operations != null &&
                    deviceState.Action.Operations.Any() &&
                    deviceState.Action.Operations.Exists(x => !string.IsNullOrEmpty(x.TargetObject) && x.TargetObject.ToLower() == "edidmgmnt"))
                {
#pragma warning disable CS0612 // Type or member is obsolete
                    // Same pattern for EDID values when any operation targets "edidmgmnt", in any
                    // casing.
                    Device _deviceState = DeviceComparerHelpers.HandleSpecialCases.NullifyEdidSettings(deviceSettingsParent.ToObject<Device>());
#pragma warning restore CS0612 // Type or member is obsolete
                    deviceSettingsParent = JObject.Parse(JsonConvert.SerializeObject(_deviceState, settings));
                }

                //Remove from DeviceState.Action.Settings the driver management values
                if (deviceState.Action != null &&
                    deviceState.Action.Operations != null &&
                    deviceState.Action.Operations.Any() &&
                    deviceState.Action.Operations.Exists(x => !string.IsNullOrEmpty(x.TargetObject) && x.TargetObject.ToLower() == "drivermgmnt"))
                {
#pragma warning disable CS0612 // Type or member is obsolete
                    // Same pattern for driver management values when any operation targets
                    // "drivermgmnt".
                    Device _deviceState = DeviceComparerHelpers.HandleSpecialCases.NullifyDriverSettings(deviceSettingsParent.ToObject<Device>());
#pragma warning restore CS0612 // Type or member is obsolete
                    deviceSettingsParent = JObject.Parse(JsonConvert.SerializeObject(_deviceState, settings));
                }

                JToken deviceSettingsObjectToken = null;               

                // TargetObject is used as a JSON path; when the update has no such token, nothing
                // is changed and false is returned.
                if ((deviceSettingsObjectToken = deviceSettingsParent.SelectToken(deviceOperation.TargetObject)) != null)
                {
               
                    if (!CompareUtility.CompareDeviceState(originalObject, deviceSettingsParent, deviceOperation.TargetObject, deviceState.cid, comparer, log))
                    {             
                        //update
                        var originalToken = originalObject.SelectToken(deviceOperation.TargetObject);
                        var originalObjectToken = originalToken as JObject;
                        var deviceSettingsObj = deviceSettingsObjectToken as JObject;

                        if (originalToken == null)
                        {
                            // When the stored state lacks the section, the update's whole section
                            // is added to both objects without diffing.
                            originalObject.Add(deviceOperation.TargetObject, deviceSettingsObjectToken);
                            existingDeviceSettingsObject.Add(deviceOperation.TargetObject, deviceSettingsObjectToken);
                        }
                        else
                        {
                            var existingObjectSettings = existingDeviceSettingsObject.SelectToken(deviceOperation.TargetObject) as JObject;                            
                            // Serializing a plain object gives "{}", so this creates an empty
                            // section for the merges below to write into.
                            if (existingObjectSettings == null)
                                existingDeviceSettingsObject.Add(deviceOperation.TargetObject, JObject.Parse(JsonConvert.SerializeObject(new object())));                            
                            //JToken difference
                            var updatedObject = JsonDiff.Diff(originalObjectToken, deviceSettingsObj, comparer, "");
                            // A null diff leaves both objects unchanged, yet the method still
                            // returns true below.
                            if (updatedObject != null)
                            {
                                //for adding tag
                                var properties = JsonDiff.GetSourceFields(originalObjectToken, deviceSettingsObj, comparer, "");                          

                                //We will use the updatedObject for all JWT "Diff" matches, but use the dynamic object for 'existingDeviceSettingsObject' to ensure casing isn't an issue,
                                //and that older care minimized settings JSON props are sent how they are, verses using the full JSON model server-side
                                //NOTE:  We cannot simply use the src() parameter in Json.Diff for 'existingDeviceSettingsObject' as that JToken could be used for [Care Minimized] versions
                                //  of Device JSON props that may exist in the event that torn down roles still exist for an account, that have more access than said role now allows after settings
                                //  are refreshed after changes(refresh, teardown roles, reset password, change settings while logged in, then log back out and back in, and changes don't take effect.)

                                var existingDeviceSettings = existingDeviceSettingsObject.SelectToken(deviceOperation.TargetObject) as JObject;

                                // Fields collect in the expando; each pass serializes all fields
                                // gathered so far and merges them into the settings section, so
                                // after the loop it holds every field GetSourceFields reported,
                                // with that key casing.
                                dynamic deviceSettingsParser = new ExpandoObject();
                                foreach(var field in properties)
                                {
                                    ((IDictionary<string, object>)deviceSettingsParser)[field.Key] = field.Value;

                                    JObject deviceSettingsParserObject = JObject.Parse(JsonConvert.SerializeObject(deviceSettingsParser));

                                    (existingDeviceSettingsObject.SelectToken(deviceOperation.TargetObject) as JObject).Merge(deviceSettingsParserObject);
                                }

                                // The diff is merged into the stored section, and Replace writes
                                // that section back at the target path in originalObject.
                                originalObjectToken.Merge(updatedObject, mergeSettings);
                                originalObject.SelectToken(deviceOperation.TargetObject).Replace(originalObjectToken);
                            }
                        }

                       // Reached whenever the comparison returned false, even when the diff was
                       // null and nothing was merged.
                       return true;
          
                    }
     
                }
            }
            catch(Exception ex)
            {
                log.WriteException(ex, "", "", "", "", deviceState.cid, "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA, "BuildDeviceSettingsObject");
            }
            return false;
        }

        /// <summary>
        /// Recursively visits each descendant token of targetObject and resolves its path against
        /// deviceObject through GetPropValue; nothing is written back, and it returns true when it
        /// completes.
        /// </summary>
        private static bool SetEnumValues(JToken targetObject, Device deviceObject, Type type, string rootObject)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            JsonMergeSettings mergeSettings = new JsonMergeSettings
            {
                MergeArrayHandling = MergeArrayHandling.Merge,
                MergeNullValueHandling = MergeNullValueHandling.Ignore
            };
            foreach (JToken child in targetObject)
            {
                if (child.Path != null)
                {
                    // The lookup path is rootObject, a dot, then the child's JSON path, e.g.
                    // rootObject "Action" and child path "Operations[0]" give
                    // "Action.Operations[0]".
                    object obj =  GetPropValue(rootObject + "." + child.Path, deviceObject, deviceObject.GetType());
                    if (obj != null)
                    {
                        var objType = obj.GetType().BaseType.Name;
                    }
                    SetEnumValues(child, deviceObject, deviceObject.GetType(), rootObject);
                }
                }
            
            return true;
        }

        /// <summary>
        /// Walks a dotted path through public properties by reflection, one segment per recursive
        /// call, e.g. "Action.Operations[0].TargetObject". Returns null when a plain segment names
        /// no property, or when a section on the path is null.
        /// </summary>
        public static object GetPropValue(string name, object obj, Type type)
        {
            // Only the first segment is handled in this call; the rest goes to the recursive call.
            var fileds = name.Split('.').ToList();
            var currentProperty = fileds[0];
            PropertyInfo propInfo;
            Type objType;
            object innerObj;
            if (currentProperty.Contains("["))
            {
                // The number between the brackets is the list index, e.g. "Operations[2]" gives 2;
                // non-numeric content makes Convert.ToInt32 throw, and an out-of-range index
                // throws on access.
                int index = Convert.ToInt32(currentProperty.Substring(currentProperty.IndexOf("[") + 1, currentProperty.IndexOf("]") - currentProperty.IndexOf("[") - 1));
                fileds.Remove(currentProperty);
                currentProperty = currentProperty.Substring(0, currentProperty.IndexOf("["));
                propInfo = type.GetProperty(currentProperty);
                // A property whose value is not an IList yields null here, which ends the walk
                // with null if segments remain.
                innerObj = (propInfo.GetValue(obj, null) as IList)?[index];
                // The element's runtime type is used, so the next segment resolves on the
                // element's actual class.
                objType = innerObj?.GetType();
            }
            else
            {
                propInfo = type.GetProperty(currentProperty);
                if (propInfo == null) return null;
                // In the plain branch the declared type is used, so the next segment must be a
                // property visible on that declared type.
                objType = propInfo.PropertyType;
                innerObj = propInfo.GetValue(obj, null);
            }

            // The test is on the whole remaining path, so any dot means more segments follow.
            if (name.IndexOf(".") > -1)
            {
                if (innerObj == null) return null;
                fileds.Remove(currentProperty);
                // Tracing "Action.Operations[0].TargetObject": "Action" yields device.Action, the
                // recursion on "Operations[0].TargetObject" picks element 0 of Operations, and the
                // last call returns that element's TargetObject.
                return GetPropValue(String.Join(".", fileds), innerObj, objType);
            }

            Type type1 = propInfo.PropertyType;
            Type type2 = type1.FullName.GetType();
            string type3 = type1.BaseType.Name;
            // For the last segment the property value itself is returned, which may be null.
            return innerObj;
        }       
    }

}
