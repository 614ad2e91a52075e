/*
 * Moves device JSON values between old and new property paths according to versioned remodel
 * definitions loaded from a document database. It also records each affected component as a
 * pending partial-set operation on the device's action. Initialize must run first: it stores the
 * config, log and DocDB on ReModelledObjectDIResolver and fills the cached definition list that
 * GetObjectPaths hands to each public method. Upscaling walks definitions in ascending version
 * order, moving old paths to new ones, while downscaling walks them in descending order, moving
 * values back. After each batch of moves the JSON is round-tripped through the Device model so the
 * operation list can be edited before the next path lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.Component.Models;
using Crestron.Utilities.ReModelledObject;
using Crestron.Utilities.ReModelledObject.Models;
using microservice_configManagerLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Utilities
{
    /// <summary>
    /// Every member is static and shares the objectPaths cache, so all callers in the process see
    /// the same definitions and resolver dependencies.
    /// </summary>
    public class ReModelledObjectOperations
    {
        /// <summary>
        /// DocDB has to be assigned before ReadReModelObjects runs, because that query goes through
        /// ReModelledObjectDIResolver.DocDB. Calling this again replaces the resolver's config, log
        /// and database and reloads the cache.
        /// </summary>
        public static void Initialize(IConfigManager config, ILog log, string DocumentDatabaseName = "ConfigurationDatabaseName")
        {
            ReModelledObjectDIResolver.Config = config;
            ReModelledObjectDIResolver.Log = log;
            ReModelledObjectDIResolver.DocDB = new DocDB(ReModelledObjectDIResolver.Config, ReModelledObjectDIResolver.Log, DocumentDatabaseName);
            objectPaths = ReadReModelObjects();
        }
        /// <summary>
        /// Returns the device with old-path values moved to new paths for each definition newer
        /// than the component's Version. That Version is read from the updated device and falls
        /// back to the original device when empty; with no version in either, every definition
        /// applies. The returned JObject can be a different instance from the argument, since it is
        /// rebuilt after each group of moves.
        /// </summary>
        public static JObject UpscaleReModelledObjects(JObject updatedDeviceObject, JObject originalDeviceObject)
        {
            List<ReModelledObjects> reModelledObjects = GetObjectPaths();
            foreach (ReModelledObjects reModelledObject in reModelledObjects)
            {
                JToken componentObject = updatedDeviceObject.SelectToken(reModelledObject.Component);
                JObject component = null;
                // Definitions whose component is missing or JSON null in the updated device are
                // skipped entirely, whatever the original device holds.
                if (componentObject != null && componentObject.Type != JTokenType.Null)
                {
                    // A detached copy of the component is parsed only so its Version can be read.
                    component = JObject.Parse(componentObject.ToString());
                    // CompareVersions puts 1.9 before 1.10, so older remodels run first and later
                    // ones see their results.
                    var updatedObjects = reModelledObject.UpdatedObjects.OrderBy(x => x.Version, Comparer<string>.Create(CompareVersions));
                    string objectVersion = (string)component.SelectToken("Version");
                    if(string.IsNullOrEmpty(objectVersion))
                    {
                        JToken originalComponentObject = originalDeviceObject.SelectToken(reModelledObject.Component);
                        if(originalComponentObject != null && originalComponentObject.Type != JTokenType.Null)
                        {
                            objectVersion = (string)originalComponentObject.SelectToken("Version");
                        }
                    }
                    // objectVersion is not changed inside this loop: with Version 1.2 and
                    // definitions 1.1, 1.3 and 1.10, only 1.3 and then 1.10 run.
                    foreach (var updatedObject in updatedObjects)
                    {
                        // Versions are compared segment by segment, numerically where both segments are numbers.
                        if (string.IsNullOrEmpty(objectVersion) || CompareVersions(objectVersion, updatedObject.Version) < 0)
                        {
                            // Entries are grouped by target component name so that one operation
                            // is recorded per new component, after all of that component's moves.
                            var transformedObjects = updatedObject.TransformedObjects.GroupBy(x => x.NewObject.ComponentName).ToDictionary(mc => mc.Key, mc => mc.ToList());
                            foreach (var transformedObject in transformedObjects)
                            {
                                bool objectTransformed = false;
                                foreach (TransformedObject value in transformedObject.Value)
                                {
                                    JToken transformedObjectDevice = updatedDeviceObject.SelectToken(value.OldPath);
                                    // An old path that is missing or null is skipped, so after a
                                    // move has nulled it a repeat run leaves it alone.
                                    if (transformedObjectDevice != null && transformedObjectDevice.Type != JTokenType.Null)
                                    {
                                        if (UpscaleObject(updatedDeviceObject, value))
                                            objectTransformed = true;
                                    }
                                }
                                // The typed Device round-trip lets Action be edited, and reparsing
                                // gives the following SelectToken calls the updated tree.
                                if (objectTransformed)
                                {
                                    var deviceModel = updatedDeviceObject.ToObject<Device.Models.Device>();
                                    // Every entry in a group shares the same ComponentName, so the
                                    // first entry's NewObject is enough to name the operation.
                                    SetUpscaledTargetObject(transformedObject.Value[0].NewObject, deviceModel);
                                    updatedDeviceObject = JObject.Parse(JsonConvert.SerializeObject(deviceModel));
                                }
                            }

                        }
                    }
                }
            }
            return updatedDeviceObject;
        }

        /// <summary>
        /// Undoes remodels newer than the component's Version in the original device, moving values
        /// from new paths back to old paths in updatedDeviceObject. There is no fallback here: a
        /// missing component or an empty Version in the original device skips that definition.
        /// </summary>
        public static JObject DownscaleReModelledObjects(JObject updatedDeviceObject, JObject originalDeviceObject)
        {
            List<ReModelledObjects> reModelledObjects = GetObjectPaths();
            foreach (ReModelledObjects reModelledObject in reModelledObjects)
            {
                // Sorted newest first so that the remodels are undone in the reverse of the order
                // in which upscaling applied them.
                var updatedObjects = reModelledObject.UpdatedObjects.OrderByDescending(x => x.Version, Comparer<string>.Create(CompareVersions)).ToList();

                string objectVersion = null;
                JToken componentObject = originalDeviceObject.SelectToken(reModelledObject.Component);
                if (componentObject != null && componentObject.Type != JTokenType.Null)
                {
                    JObject component = JObject.Parse(componentObject.ToString());
                    objectVersion = (string)component.SelectToken("Version");
                    if (string.IsNullOrEmpty(objectVersion))
                    {
                        continue;
                    }
                    // Example: Version 1.2 with definitions 1.1, 1.3 and 1.10 sorts to 1.10, 1.3,
                    // 1.1; the filter keeps 1.10 and 1.3, and they are undone in that order.
                    updatedObjects = updatedObjects.Where(x => CompareVersions(objectVersion, x.Version) < 0).ToList();
                    
                    foreach (var updatedObject in updatedObjects)
                    {
                        bool objectTransformed = false;
                        var transformedObjects = updatedObject.TransformedObjects.GroupBy(x => x.NewObject.ComponentName).ToDictionary(mc => mc.Key, mc => mc.ToList());
                        foreach (var transformedObject in transformedObjects)
                        {
                            objectTransformed = false;
                            foreach (TransformedObject value in transformedObject.Value)
                            {
                                // DownscaleObject checks on its own that the new path holds a
                                // value, so no presence test is made here.
                                if (DownscaleObject(updatedDeviceObject, value))
                                    objectTransformed = true;
                            }
                            if (objectTransformed)
                            {
                                var deviceModel = updatedDeviceObject.ToObject<Device.Models.Device>();
                                // Queues a partial set for the definition's own component, then
                                // removes every operation that targets the group's new component
                                // name, matched case-insensitively.
                                SetDownscaledTargetObject(reModelledObject, deviceModel);
                                RemoveNewTargetObject(transformedObject.Key, deviceModel);
                                updatedDeviceObject = JObject.Parse(JsonConvert.SerializeObject(deviceModel));
                            }
                        }
                    }
                }
            }
            return updatedDeviceObject;
        }
        /// <summary>
        /// Upscales without any version check. In ascending definition-version order, each entry is
        /// applied when its old path holds a value and its new path is missing or null, so an
        /// existing value at the new path is never overwritten. Entries are handled one at a time,
        /// not grouped, so the Device round-trip runs after every single move.
        /// </summary>
        public static JObject GetReModelledUpscaledDevice(JObject deviceObject)
        {
            List<ReModelledObjects> reModelledObjects = GetObjectPaths();
            foreach (ReModelledObjects reModelledObject in reModelledObjects)
            {
                JToken componentObject = deviceObject.SelectToken(reModelledObject.Component);
                if (componentObject != null && componentObject.Type != JTokenType.Null)
                {
                    var updatedObjects = reModelledObject.UpdatedObjects.OrderBy(x => x.Version, Comparer<string>.Create(CompareVersions));
                    foreach (var updatedObject in updatedObjects)
                    {
                        foreach (TransformedObject value in updatedObject.TransformedObjects)
                        {
                            JToken transformedObjectDevice = deviceObject.SelectToken(value.OldPath);
                            if (transformedObjectDevice != null && transformedObjectDevice.Type != JTokenType.Null)
                            {
                                JToken newTransformedObjectDevice = deviceObject.SelectToken(value.NewObject.Path);
                                if (newTransformedObjectDevice == null || newTransformedObjectDevice.Type == JTokenType.Null)
                                {
                                    // The old-path check above already passed, so UpscaleObject's
                                    // result is not needed here.
                                    UpscaleObject(deviceObject, value);

                                    var deviceModel = deviceObject.ToObject<Device.Models.Device>();
                                    SetUpscaledTargetObject(value.NewObject, deviceModel);
                                    
                                    deviceObject = JObject.Parse(JsonConvert.SerializeObject(deviceModel));
                                }
                            }
                        }
                    }
                }
            }
            return deviceObject;
        }
        /// <summary>
        /// Copies the value at OldPath to NewObject.Path and then sets OldPath to null. Copying
        /// first matters, because clearing first would lose the value. When OldPath is missing or
        /// null, nothing changes and false is returned.
        /// </summary>
        private static bool UpscaleObject(JObject deviceObject, TransformedObject transformedObject)
        {
            bool operationTransformed = false;
            JToken transformedObjectDevice = deviceObject.SelectToken(transformedObject.OldPath);
            if (transformedObjectDevice != null && transformedObjectDevice.Type != JTokenType.Null)
            {
                // A dot after the first character splits the path at its last dot: A.B.C gives
                // parent A.B and property C, and SetPropertyValue creates any missing parents. Any
                // other path is written as a top-level property, so the split assumes plain
                // dot-separated names.
                if (transformedObject.NewObject.Path.LastIndexOf('.') > 0)
                {
                    string parentObject = transformedObject.NewObject.Path.Substring(0, transformedObject.NewObject.Path.LastIndexOf('.'));
                    string childObject = transformedObject.NewObject.Path.Substring(transformedObject.NewObject.Path.LastIndexOf('.') + 1, transformedObject.NewObject.Path.Length - transformedObject.NewObject.Path.LastIndexOf('.') - 1);
                    SetPropertyValue(deviceObject, parentObject, childObject, transformedObjectDevice);
                }
                else
                    deviceObject[transformedObject.NewObject.Path] = transformedObjectDevice;
                // The old location is set to null rather than removed; the null checks elsewhere
                // treat that as absent.
                if (transformedObject.OldPath.LastIndexOf('.') > 0)
                {
                    string parentObject = transformedObject.OldPath.Substring(0, transformedObject.OldPath.LastIndexOf('.'));
                    string childObject = transformedObject.OldPath.Substring(transformedObject.OldPath.LastIndexOf('.') + 1, transformedObject.OldPath.Length - transformedObject.OldPath.LastIndexOf('.') - 1);
                    SetPropertyValue(deviceObject, parentObject, childObject, null);
                }
                else
                    deviceObject[transformedObject.OldPath] = null;
                operationTransformed = true;
            }
            return operationTransformed;
        }
        /// <summary>
        /// Mirror of UpscaleObject: it copies the value at NewObject.Path back to OldPath and then
        /// nulls the new path. It returns false, changing nothing, when the new path is missing or
        /// null.
        /// </summary>
        private static bool DownscaleObject(JObject deviceObject, TransformedObject transformedObject)
        {
            bool operationTransformed = false;
            JToken transformedObjectDevice = deviceObject.SelectToken(transformedObject.NewObject.Path);
            if (transformedObjectDevice != null && transformedObjectDevice.Type != JTokenType.Null)
            {
                if (transformedObject.OldPath.LastIndexOf('.') > 0)
                {
                    string parentObject = transformedObject.OldPath.Substring(0, transformedObject.OldPath.LastIndexOf('.'));
                    string childObject = transformedObject.OldPath.Substring(transformedObject.OldPath.LastIndexOf('.') + 1, transformedObject.OldPath.Length - transformedObject.OldPath.LastIndexOf('.') - 1);
                    SetPropertyValue(deviceObject, parentObject, childObject, transformedObjectDevice);
                }
                else
                    deviceObject[transformedObject.OldPath] = transformedObjectDevice;
                if (transformedObject.NewObject.Path.LastIndexOf('.') > 0)
                {
                    string parentObject = transformedObject.NewObject.Path.Substring(0, transformedObject.NewObject.Path.LastIndexOf('.'));
                    string childObject = transformedObject.NewObject.Path.Substring(transformedObject.NewObject.Path.LastIndexOf('.') + 1, transformedObject.NewObject.Path.Length - transformedObject.NewObject.Path.LastIndexOf('.') - 1);
                    SetPropertyValue(deviceObject, parentObject, childObject, null);
                }
                else
                    deviceObject[transformedObject.NewObject.Path] = null;
                operationTransformed = true;
            }
            
            return operationTransformed;
        }
        /// <summary>
        /// Adds a pending SetPartial operation for the definition's Component unless an operation
        /// already targets it, ignoring case. When Action or its Operations is null or empty,
        /// Action is replaced by a new MergeAction holding only this operation.
        /// </summary>
        private static void SetDownscaledTargetObject(ReModelledObjects oldObject, Device.Models.Device device)
        {
            if(device.Action != null && device.Action.Operations != null && device.Action.Operations.Any())
            {
                if(device.Action.Operations.Exists(x => !string.IsNullOrEmpty(x.TargetObject) && x.TargetObject.ToLower() == oldObject.Component.ToLower()) == false)
                {
                    device.Action.Operations.Add(new DeviceOperation()
                    {
                        TargetObject = oldObject.Component,
                        DeliveryState = Crestron.Component.Models.DeliveryStateEnum.Pending,
                        Operation = Component.Models.DeviceOperation.OperationEnum.SetPartial
                    });
                }
            }
            else
            {
                device.Action = new MergeAction()
                {
                    Operations = new List<DeviceOperation>()
                    {
                        new DeviceOperation()
                        {
                            TargetObject = oldObject.Component,
                            DeliveryState = Crestron.Component.Models.DeliveryStateEnum.Pending,
                            Operation = Component.Models.DeviceOperation.OperationEnum.SetPartial
                        }
                    }
                };
            }
        }
        /// <summary>
        /// Removes every operation whose TargetObject equals newComponent, ignoring case. Nothing
        /// changes when the operation list is null or empty.
        /// </summary>
        private static void RemoveNewTargetObject(string newComponent, Device.Models.Device device)
        {
            if (device.Action != null && device.Action.Operations != null && device.Action.Operations.Any())
            {
                if (device.Action.Operations.Exists(x => !string.IsNullOrEmpty(x.TargetObject) && x.TargetObject.ToLower() == newComponent.ToLower()))
                {
                   device.Action.Operations.RemoveAll(x => !string.IsNullOrEmpty(x.TargetObject) && x.TargetObject.ToLower() == newComponent.ToLower());
                }
            }
        }
        /// <summary>
        /// Same rule as SetDownscaledTargetObject, but keyed on the new component's ComponentName
        /// instead of the definition's Component.
        /// </summary>
        private static void SetUpscaledTargetObject(ReModelledObject.Models.Component newObject, Device.Models.Device device)
        {
            if (device.Action != null && device.Action.Operations != null && device.Action.Operations.Any())
            {
                if (device.Action.Operations.Exists(x => !string.IsNullOrEmpty(x.TargetObject) && x.TargetObject.ToLower() == newObject.ComponentName.ToLower()) == false)
                {
                    device.Action.Operations.Add(new DeviceOperation()
                    {
                        TargetObject = newObject.ComponentName,
                        DeliveryState = Crestron.Component.Models.DeliveryStateEnum.Pending,
                        Operation = Component.Models.DeviceOperation.OperationEnum.SetPartial
                    });
                }
            }
            else
            {
                device.Action = new MergeAction()
                {
                    Operations = new List<DeviceOperation>()
                    {
                        new DeviceOperation()
                        {
                            TargetObject = newObject.ComponentName,
                            DeliveryState = Crestron.Component.Models.DeliveryStateEnum.Pending,
                            Operation = Component.Models.DeviceOperation.OperationEnum.SetPartial
                        }
                    }
                };
            }
        }
        /// <summary>
        /// The cache is reloaded whenever it is null or empty, so a collection with no documents is
        /// queried again on every call. Once it holds definitions, it is only refreshed by
        /// Initialize.
        /// </summary>
        private static List<ReModelledObjects> GetObjectPaths()
        {
            if(objectPaths == null || objectPaths.Count() == 0)
            {
                objectPaths = ReadReModelObjects();
            }
            return objectPaths;
        }
        /// <summary>
        /// Loads every document from the collection named by the
        /// DocumentDBCollectionReModelledObjects setting, relying on Config and DocDB already set
        /// on the resolver.
        /// </summary>
        private static List<ReModelledObjects> ReadReModelObjects()
        {
            string query = "Select * from c";
            return ReModelledObjectDIResolver.DocDB.Get<ReModelledObjects>(ReModelledObjectDIResolver.Config["DocumentDBCollectionReModelledObjects"], query).ToList();
        }
        /// <summary>
        /// Starts empty rather than null, so the first GetObjectPaths call triggers a load if the
        /// cache has not been filled.
        /// </summary>
        private static List<ReModelledObjects> objectPaths = new List<ReModelledObjects>();

        /// <summary>
        /// Compares dotted versions segment by segment and returns a negative, zero or positive
        /// value. For example, 1.10 against 1.9 compares 10 with 9 and is positive. A null version
        /// becomes an empty string, which splits into one empty, non-numeric segment.
        /// </summary>
        private static int CompareVersions(string a, string b)
        {
            string[] aParts = (a ?? string.Empty).Split('.');
            string[] bParts = (b ?? string.Empty).Split('.');
            for (int i = 0; i < Math.Min(aParts.Length, bParts.Length); i++)
            {
                long aNum, bNum;
                // The numeric branch runs only when both segments parse as long; otherwise
                // String.Compare orders the raw text, as with 1.a against 1.b.
                int result = long.TryParse(aParts[i], out aNum) && long.TryParse(bParts[i], out bNum) ? aNum.CompareTo(bNum) : String.Compare(aParts[i], bParts[i]);
                if (result != 0)
                    return result;
            }
            // When all shared segments are equal the longer version is greater, so 1.2 sorts
            // before 1.2.0.
            return aParts.Length.CompareTo(bParts.Length);
        }

        /// <summary>
        /// Creates the parent chain when the parent path is missing or null, then assigns the
        /// property on the parent found by SelectToken.
        /// </summary>
        private static void SetPropertyValue(JObject deviceObject, string parentObject, string property, JToken value)
        {
            if(deviceObject.SelectToken(parentObject) == null || deviceObject.SelectToken(parentObject).Type == JTokenType.Null)
            {
                InitializeParentObject(deviceObject, null, parentObject);
            }
            deviceObject.SelectToken(parentObject)[property] = value;
        }
        /// <summary>
        /// Walks a dotted path one segment at a time, creating a JObject for each missing or null
        /// level. builtProperty holds the part already handled. For A.B.C it creates A, then A.B,
        /// and finally sets C under A.B to a new JObject.
        /// </summary>
        private static JObject InitializeParentObject(JObject device, string builtProperty, string reaminingProperty)
        {
            // The last segment is always set to a fresh JObject; SetPropertyValue calls this only
            // when that full parent path is missing or null.
            if(reaminingProperty.IndexOf('.') < 0)
            {
                if(string.IsNullOrEmpty(builtProperty))
                    device[reaminingProperty] = new JObject();
                else
                    device.SelectToken(builtProperty)[reaminingProperty] = new JObject();
                return device;
            }
            var propertyToAdd = reaminingProperty.Substring(0, reaminingProperty.IndexOf('.'));
            var newBuiltProperty = string.IsNullOrEmpty(builtProperty) ? propertyToAdd : $"{builtProperty}.{propertyToAdd}";
            if(!string.IsNullOrEmpty(newBuiltProperty))
            {
                // Intermediate levels that already hold a value are kept, so existing sibling
                // properties survive.
                if (device.SelectToken(newBuiltProperty) == null || device.SelectToken(newBuiltProperty).Type == JTokenType.Null)
                {
                    if (string.IsNullOrEmpty(builtProperty))
                        device[newBuiltProperty] = new JObject();
                    else
                        device.SelectToken(builtProperty)[propertyToAdd] = new JObject();
                }
                builtProperty = newBuiltProperty;

                var remaining = reaminingProperty.Substring(reaminingProperty.IndexOf('.') + 1, reaminingProperty.Length - reaminingProperty.IndexOf('.') - 1);
                return InitializeParentObject(device, builtProperty, remaining);
            }
            else
            {
                return InitializeParentObject(device, builtProperty, null);
            }
        }
    }
}
