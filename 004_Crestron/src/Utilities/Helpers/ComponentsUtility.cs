/*
 * Rebuilds device JSON documents one component at a time, converting each component through the
 * model type registered under its name, and caches device model component definitions read from
 * the device model types collection. LoadComponentsFromDB has to run first, because it fills
 * ComponentManager's name-to-type map, which every other method consults to decide which
 * properties count as components. GetDeviceByModel, UpscaleDevice, DownscaleDevice and
 * SanitizeDependencies share one loop: look up the type, select the same-named token from the
 * incoming device, convert a non-empty object or array, copy any other non-null token unchanged,
 * and write an explicit null otherwise. Database reads and the loader's trace log go through
 * ConvertDataModelDIResolver, which must be populated beforehand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Component.Models;
using Crestron.Utilities.Models;
using Crestron.Device.Models;

namespace Crestron.Utilities.Helpers
{
    internal static class ComponentsUtility
    {
        /// <summary>
        /// Entries are only ever appended here, never removed or replaced, and
        /// GetDeviceModelComponents takes the first case-insensitive match on modelType.
        /// </summary>
        private static List<DeviceModelComponents> AllDeviceModelsComponents = new List<DeviceModelComponents>();
        public static void LoadComponentsFromDB()
        {
            // SetComponents replaces ComponentManager's map before the model definitions load, and
            // the loop methods below skip every name that map lacks.
            ComponentManager.SetComponents();
            LoadAllDeviceModelsComponents();
        }

        public static void LoadAllDeviceModelsComponents()
        {
            // The filter drops documents without a modelType, so each cached definition has a name
            // that GetDeviceModelComponents can match.
            string sqlQueryText = "SELECT * FROM " + Constants.DeviceModelTypesCollection + " " + "m WHERE m.modelType !=null";

            // Get the DeviceModelComponents and parse into a Dictionary.
            List<DeviceModelComponents> modelTypes = ConvertDataModelDIResolver.DocDB.Get<DeviceModelComponents>(Constants.DeviceModelTypesCollection, sqlQueryText).ToList();

            // On an empty result nothing is cached or logged, and every later
            // GetDeviceModelComponents call falls through to its own database query.
            if (modelTypes != null && modelTypes.Any())
            {
                AllDeviceModelsComponents.AddRange(modelTypes);
                // The trace entry carries both the count and the full serialized definitions.
                ConvertDataModelDIResolver.Log.Write(string.Format("Loaded {0} device models components {1} from DB", modelTypes.Count(), JsonConvert.SerializeObject(modelTypes)),
                    string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                    null, Log.Severity.Trace);
            }
        }

        /// <summary>
        /// Looks in the cache first, then in the database. The cache match uses a case-insensitive
        /// string.Compare and the query uses LOWER on both sides, so "ABC" finds a definition
        /// stored as "abc" either way. A definition found only by the query is not added to the
        /// cache, and null comes back when neither source has the model.
        /// </summary>
        public static  DeviceModelComponents GetDeviceModelComponents(string model)
        {
            DeviceModelComponents deviceModelDefinition = null;

            if (AllDeviceModelsComponents.Any()) deviceModelDefinition = AllDeviceModelsComponents
                    .Where(x => string.Compare(model,x.modelType,true) == 0)
                    .FirstOrDefault();

            if (deviceModelDefinition==null)
            {
                // Backslashes are doubled before quotes are escaped, so the backslash inserted for
                // a quote is not doubled as well: a'b becomes a\'b and a\b becomes a\\b. A null
                // model that misses the cache throws at ToLower.
                string escapedModel = model.ToLower().Replace("\\", "\\\\").Replace("'", "\\'");
                deviceModelDefinition = ConvertDataModelDIResolver.DocDB.Get<DeviceModelComponents>(
                        Constants.DeviceModelTypesCollection, "SELECT * FROM " + Constants.DeviceModelTypesCollection + " m WHERE LOWER(m.modelType) ='" + escapedModel + "'"
                        ).AsEnumerable().FirstOrDefault();
            }
            return deviceModelDefinition;
        }

        // Handles the case when fullDeviceObject contains the full payload.
        public static void GetDeviceByModel(JObject fullDeviceObject, List<string> deviceModelComponents, JObject dynamicallyBuiltObject)
        {
            // get Device parameters for the Model
            foreach (var component in deviceModelComponents)
            {
                // Getting type
                Type deviceClassType = ComponentManager.GetTypeForProperty(component);
                // Names without a registered type are skipped and leave no key in the output.
                if (deviceClassType != null)
                {
                    // "SIP" is the one name read and written under a different property, "Sip",
                    // while the type lookup above still uses the original name.
                    string strProperty = component == "SIP" ? "Sip" : component;
                    JToken part = fullDeviceObject.SelectToken(strProperty);
                    // There are three outcomes. A non-empty object or array is rebuilt through its
                    // type, any other non-null token (a scalar, or an empty {} or []) is copied as
                    // is, and a missing or JSON-null token becomes an explicit null.
                    if (part != null && (part.Type == JTokenType.Object || part.Type == JTokenType.Array) && part.HasValues)
                    {
                        // Checking the structure is ok
                        // Parse into type to leverage any custom constructors and
                        // avoid setting "null" records for empty members
                        var buf = JsonConvert.SerializeObject(part);
                        // The serialize, deserialize-into-type, serialize round trip makes the
                        // stored JSON exactly what the component type writes out. The final
                        // JObject.Parse needs that output to be a JSON object.
                        var typedToken = JObject.Parse(JsonConvert.SerializeObject(JsonConvert.DeserializeObject(buf, deviceClassType)));
                        dynamicallyBuiltObject[strProperty] = typedToken;
                    }
                    else if (part != null && !((part.Type == JTokenType.Null)))
                    {
                        dynamicallyBuiltObject[strProperty] = part;
                    }
                    else
                    {
                        // Deliberately set null so it doesn't bleed from the incoming payload
                        dynamicallyBuiltObject[strProperty] = null;
                    }

                }
            }
        }

        // Converts data model for one or "all" of components in a device.
        public static void UpscaleDevice(JObject fullDeviceObject, List<string> deviceModelComponents, JObject dynamicallyBuiltObject,
            JObject originalDeviceObject, ILog log)
        {
            // This is checked once per call, and a full-payload update skips the Version back-fill
            // below for every component.
            bool hasFullPayload = HasFullPayload(fullDeviceObject);

            foreach (var component in deviceModelComponents)
            {
                // Getting type
                Type deviceClassType = ComponentManager.GetTypeForProperty(component);
                if (deviceClassType != null)
                {
                    string strProperty = component == "SIP" ? "Sip" : component;
                    JToken part = fullDeviceObject.SelectToken(strProperty);

                    // These are the same three branches as GetDeviceByModel, except that the
                    // non-empty case goes through ComponentManager.Upscale instead of a type round
                    // trip.
                    if (part != null && (part.Type == JTokenType.Object || part.Type == JTokenType.Array) && part.HasValues)
                    {
                        try
                        {
                            if (!hasFullPayload)
                            {

                                // some of the settings messages included the Component payload but not version
                                var tempVersion = part.SelectToken("Version");
                                // Applies when Version is absent or an empty string. For example,
                                // incoming {"Enabled":true} with stored {"Version":"2",...} gets
                                // "Version":"2" before upscaling, and with no stored version it
                                // gets "".
                                if (tempVersion == null || (tempVersion != null && string.IsNullOrEmpty(tempVersion.ToString())))
                                {
                                    var originalDeviceComponent = originalDeviceObject.SelectToken(strProperty); // with version
                                    string original = (originalDeviceComponent != null && originalDeviceComponent.SelectToken("Version") != null &&
                                              !string.IsNullOrEmpty(originalDeviceComponent.SelectToken("Version").ToString())) ?
                                              originalDeviceComponent.SelectToken("Version").ToString() : string.Empty;
                                    // part is the token inside fullDeviceObject, so this write
                                    // also changes the caller's incoming device. An array part
                                    // throws on this string index, and the JObject cast below
                                    // fails the same way; both end in the catch.
                                    part["Version"] = original;
                                }
                            }

                            // Upscale data extracted from Device object
                            var upscaledData = ComponentManager.Upscale(component, (JObject)part);
                            // When the type has no Upscale method, ComponentManager returns the
                            // same token, so cid and PropertyType are then stamped onto the
                            // incoming component itself.
                            upscaledData["cid"] = fullDeviceObject.SelectToken("cid");
                            upscaledData["PropertyType"] = strProperty;
                            dynamicallyBuiltObject[strProperty] = upscaledData;
                        }
                        catch (Exception ex)
                        {
                            // Falls back to the original payload for this component
                            log.Write(string.Format("Exception {0} while upscaling the Device: {1} and Component: {2}", ex.Message, fullDeviceObject.SelectToken("cid"), strProperty),
                                string.Empty, string.Empty, string.Empty, fullDeviceObject.SelectToken("cid") != null ? fullDeviceObject.SelectToken("cid").ToString() : string.Empty,
                                string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, null, Log.Severity.Error);
                            log.WriteException(ex, string.Format("Exception while upscaling the Device: {0} and Component: {1}", fullDeviceObject.SelectToken("cid"), strProperty),
                                string.Empty, string.Empty, string.Empty, fullDeviceObject.SelectToken("cid") != null ? fullDeviceObject.SelectToken("cid").ToString() : string.Empty,
                                string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, null, Log.Severity.Exception);
                            // Any failure inside the try is logged twice, once as an error message
                            // and once as an exception. The component then falls back to the
                            // stored device's token at the same path, which is null when the
                            // stored device lacks it.
                            JToken part2 = originalDeviceObject.SelectToken(strProperty);
                            dynamicallyBuiltObject[strProperty] = part2;
                        }
                    }
                    else if (part != null && !((part.Type == JTokenType.Null)))
                    {
                        dynamicallyBuiltObject[strProperty] = part;
                    }
                    else
                    {
                        // Deliberately set null so it doesn't bleed from the incoming payload
                        dynamicallyBuiltObject[strProperty] = null;
                    }
                }
            }
            // The output always gets the device cid, even when no component was written.
            dynamicallyBuiltObject["cid"] = fullDeviceObject.SelectToken("cid");
        }

        // Downscales one or "all" of the components for this device.
        public static bool DownscaleDevice(JObject fullDeviceObject, JObject dynamicallyBuiltObject, ILog log)
        {
            bool hasDownData = false;

            // get list of all components in the component library
            IList<string> allRegisteredComponents = ComponentManager.ComponentItems.Where(x => x != typeof(Crestron.Device.Models.Device).BaseType.Name).ToList();

            // Unlike UpscaleDevice, no model-specific list is used: every registered name except
            // the base type's name is tried, so an output key is written for each registered
            // component whatever the device model.
            foreach (string component in allRegisteredComponents)
            {
                // Getting type
                Type deviceClassType = ComponentManager.GetTypeForProperty(component);
                if (deviceClassType != null)
                {
                    string strProperty = component == "SIP" ? "Sip" : component;
                    var part = fullDeviceObject.SelectToken(strProperty);

                    if (part != null && (part.Type == JTokenType.Object || part.Type == JTokenType.Array) && part.HasValues)
                    {
                        // Downscale data extracted from Device object
                        try
                        {
                            JObject downscaledData = ComponentManager.Downscale(component, (JObject)part);
                            // A converter may return null, which is then stored as null without
                            // the cid and PropertyType stamps.
                            if (downscaledData != null && !(downscaledData.Type == JTokenType.Null))
                            {
                                downscaledData["cid"] = fullDeviceObject.SelectToken("cid");
                                downscaledData["PropertyType"] = strProperty;
                            }
                            dynamicallyBuiltObject[strProperty] = downscaledData;
                            // The flag is set after the assignment, so a component that threw does
                            // not count. True means at least one component went through Downscale.
                            hasDownData = true;
                        }
                        catch (Exception ex)
                        {
                            // On failure the component is cleared to null rather than falling back
                            // to a stored value as UpscaleDevice does.
                            dynamicallyBuiltObject[strProperty] = null;
                            log.Write(string.Format("Exception {0} while downscaling the Device: {1} and Component: {2}", ex.Message, fullDeviceObject.SelectToken("cid"), strProperty),
                                string.Empty, string.Empty, string.Empty, fullDeviceObject.SelectToken("cid") != null ? fullDeviceObject.SelectToken("cid").ToString() : string.Empty,
                                string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, null, Log.Severity.Error);
                            log.WriteException(ex, string.Format("Exception while downscaling the Device: {0} and Component: {1}", fullDeviceObject.SelectToken("cid"), strProperty),
                                string.Empty, string.Empty, string.Empty, fullDeviceObject.SelectToken("cid") != null ? fullDeviceObject.SelectToken("cid").ToString() : string.Empty,
                                string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, null, Log.Severity.Exception);
                        }
                    }
                    else if (part != null && !((part.Type == JTokenType.Null)))
                    {
                        dynamicallyBuiltObject[strProperty] = part;
                    }
                    else
                    {
                        // Deliberately set null so it doesn't bleed from the incoming payload
                        dynamicallyBuiltObject[strProperty] = null;
                    }
                }
            }
            dynamicallyBuiltObject["cid"] = fullDeviceObject.SelectToken("cid");
            // Returns false when no registered component held a non-empty object or array, or when
            // every such component threw.
            return hasDownData;
        }

        // Ensures bidirectional bindings are sanitized between the two components
        public static void SanitizeDependencies(JObject fullDeviceObject, JObject dynamicallyBuiltObject, ILog log)
        {
            // get list of all components in the component library
            IList<string> allRegisteredComponents = ComponentManager.ComponentItems.Where(x => x != typeof(Crestron.Device.Models.Device).BaseType.Name).ToList();

            // Iterates every registered component like DownscaleDevice, but stamps only cid and
            // keeps no success flag.
            foreach (string component in allRegisteredComponents)
            {
                // Getting type
                Type deviceClassType = ComponentManager.GetTypeForProperty(component);
                if (deviceClassType != null)
                {
                    string strProperty = component == "SIP" ? "Sip" : component;
                    JToken part = fullDeviceObject.SelectToken(strProperty);
                    if (part != null && (part.Type == JTokenType.Object || part.Type == JTokenType.Array) && part.HasValues)
                    {
                        // Sanitize dependency data extracted from Device object
                        try
                        {
                            // When the type has no SanitizeDependencies method, the input token
                            // comes back unchanged and gains the cid stamp in place.
                            JObject sanitizedProperty = ComponentManager.SanitizeDependencies(component, ((JObject)part));
                            sanitizedProperty["cid"] = fullDeviceObject.SelectToken("cid");
                            dynamicallyBuiltObject[strProperty] = sanitizedProperty;
                        }
                        catch (Exception ex)
                        {
                            // On failure only a log entry is written. The output key keeps
                            // whatever it held before, unlike the null or fallback value written
                            // by the other loops.
                            log.WriteException(ex, string.Format("Exception while santizing the Device: {0} and Component: {1}", fullDeviceObject.SelectToken("cid"), strProperty),
                              string.Empty, string.Empty, string.Empty, fullDeviceObject.SelectToken("cid") != null ? fullDeviceObject.SelectToken("cid").ToString() : string.Empty,
                              string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, null, Log.Severity.Exception);
                        }
                    }
                    else if (part != null && !((part.Type == JTokenType.Null)))
                    {
                        dynamicallyBuiltObject[strProperty] = part;
                    }
                    else
                    {
                        // Deliberately set null so it doesn't bleed from the incoming payload
                        dynamicallyBuiltObject[strProperty] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the root "Action" as a MergeAction and returns true only when some operation has
        /// no TargetObject and is SetFull. For example, a SetFull operation with TargetObject
        /// "Network" gives false, the same operation with TargetObject null or "" gives true, and
        /// no Action or no operations gives false.
        /// </summary>
        private static bool HasFullPayload(JObject device)
        {
            // Determines if the payload is "full Device"
            // Action set as SetFull at the root of the Device
            var mergeDetails = device.SelectToken("Action")?.ToObject<MergeAction>();
            bool isSetFull = false;

            if (mergeDetails != null && mergeDetails.Operations != null && mergeDetails.Operations.Any())
            {
                isSetFull = mergeDetails.Operations.Where(x =>
                    string.IsNullOrEmpty(x.TargetObject) && x.Operation == DeviceOperation.OperationEnum.SetFull
                ).Any();
            }
            else
            {
                isSetFull = false;
            }
            return isSetFull;
        }
    }
}
