/*
 * Routes the dictionary-valued parts of a device's JSON document through one processor per
 * component. The constructor must run first: it fills the static processor map and sets the shared
 * static DIResolver config, log and document store, which the catch blocks and the static delete
 * method also use. Each public method walks that map and calls a same-named method on every
 * processor through `dynamic`. It then either collects each processor's non-null JObject under the
 * component name, or replaces that component's sub-object in the device JSON. Any exception is
 * logged with the device cid and rethrown, so the remaining components are not processed.
 * Components already replaced in the passed JObject stay modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Crestron.Component.Models;
using Crestron.Utilities.Models.ObjectComponents.RemoteWebConnection;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json.Linq;
using Crestron.Utilities;
using Crestron.Utilities.DictionaryComponents;
using Helpers = Crestron.Utilities.DictionaryComponents.Helpers;
using Processors = Crestron.Utilities.DictionaryComponents.Processors;
using Crestron.Utilities.Models.ObjectComponents.IpTableV2;
using Crestron.Utilities.Models.ObjectComponents.RemoteWebConnectionV2;
using Crestron.Utilities.Models.ObjectComponents.SubDevices;

namespace Crestron.Utilities
{
    /// <summary>
    /// This class controls the processing of component entries that are Crestron generic dictionaries.
    /// Dictionaries are stored as a separate table entry in the device table.
    /// This class controls putting the values into the dictionaries and storing the results in the device table.
    /// </summary>
    public class DictionaryEntriesProcessor
    {

        /// <summary>
        /// Component name to processor instance, typed as object so every call goes through runtime
        /// binding. It is null until an instance is constructed. Each construction replaces it, so
        /// the processors built by the latest constructor are used by all instances and by the
        /// static delete method.
        /// </summary>
        public static Dictionary<string, object> dictionaryEntryProcessors;

        private static Dictionary<string, Type> ComponentsList;

        /// <summary>
        /// Component name to model type, with every entry flagged as having dictionary entries. It
        /// has the same 21 keys as dictionaryEntryProcessors, so a component added to one map is
        /// normally added to the other. Four of the types come from the Utilities model namespaces
        /// and the rest from Component.Models.
        /// </summary>
        public static Dictionary<string, ComponentMetadata> DictionaryComponents = new Dictionary<string, ComponentMetadata>()
        {
            {
                "IpTable", new ComponentMetadata { Type = typeof(Crestron.Component.Models.IpTable), HasDictionaryEntries = true }
            },
                      {
                "UiMobilityProjects", new ComponentMetadata { Type = typeof(Crestron.Component.Models.UiMobilityProjects),HasDictionaryEntries = true }
            },
            {
                "UiWebBrowserProjects", new ComponentMetadata { Type = typeof(Crestron.Component.Models.UiWebBrowserProjects) ,HasDictionaryEntries = true }
            },
            {
                "WiFi", new ComponentMetadata { Type = typeof(Crestron.Component.Models.WiFi) ,HasDictionaryEntries = true }
            },
            {
                "Programs", new ComponentMetadata { Type = typeof(Crestron.Component.Models.Programs) ,HasDictionaryEntries = true }
            },
            {
                "Router", new ComponentMetadata { Type = typeof(Crestron.Component.Models.Router) ,HasDictionaryEntries = true }
            },
             {
                "RemoteWebConnection", new ComponentMetadata { Type = typeof(Crestron.Utilities.Models.ObjectComponents.RemoteWebConnection.RemoteWebConnection)  ,HasDictionaryEntries = true }
            },
            {
                    "RemoteWebConnectionV2", new ComponentMetadata { Type = typeof(Crestron.Utilities.Models.ObjectComponents.RemoteWebConnectionV2.RemoteWebConnectionV2)  ,HasDictionaryEntries = true }
            },
           
            {
                "PolyComVideoConference", new ComponentMetadata { Type = typeof(Crestron.Component.Models.PolyComVideoConference)  ,HasDictionaryEntries = true }
            },
              {
                "EdidMgmnt", new ComponentMetadata { Type = typeof(Crestron.Component.Models.EdidMgmnt) ,HasDictionaryEntries = true }
            },
            {
                "ImageMgmnt", new ComponentMetadata { Type = typeof(Crestron.Component.Models.ImageMgmnt) ,HasDictionaryEntries = true }
            },
            {
                "SnmpMonitoring", new ComponentMetadata { Type = typeof(Crestron.Component.Models.SnmpMonitoring) ,HasDictionaryEntries = true }
            },
            {
                "VideoConference", new ComponentMetadata { Type = typeof(Crestron.Component.Models.VideoConference) ,HasDictionaryEntries = true }
            },
             {
                "IpTableV2", new ComponentMetadata { Type = typeof(Crestron.Utilities.Models.ObjectComponents.IpTableV2.IpTableV2),HasDictionaryEntries = true }
            },
            {
                "DriverMgmnt", new ComponentMetadata { Type = typeof(Crestron.Component.Models.DriverMgmnt) ,HasDictionaryEntries = true }
            },
            {
                "App", new ComponentMetadata { Type = typeof(Crestron.Component.Models.App) ,HasDictionaryEntries = true }
            },
            {
            "AirMedia", new ComponentMetadata { Type = typeof(Crestron.Component.Models.AirMedia) ,HasDictionaryEntries = true }
            },
            {
                "SnmpConfiguration", new ComponentMetadata { Type = typeof(Crestron.Component.Models.SnmpConfiguration) ,HasDictionaryEntries = true }
            }
            ,
            {
            "SystemClock", new ComponentMetadata { Type = typeof(Crestron.Component.Models.SystemClock) ,HasDictionaryEntries = true }
            },
            {
                "DeviceLicense", new ComponentMetadata { Type = typeof(Crestron.Component.Models.DeviceLicense) ,HasDictionaryEntries = true }
            }                  ,
            {
                "SubDevices", new ComponentMetadata { Type = typeof(Crestron.Utilities.Models.ObjectComponents.SubDevices.SubDevices) ,HasDictionaryEntries = true }
            }
        };

        /// <summary>
        /// Writes static state shared by every user of this class: the DIResolver services and the
        /// processor map. Processors that take config and log receive them directly. The others are
        /// built with parameterless constructors.
        /// </summary>
        public DictionaryEntriesProcessor(microservice_configManagerLib.IConfigManager config, ILog log, IDocDB docDB)
        {
            // These static resolver fields are what every catch block in this class logs through.
            // Until a constructor has run, a logging call in a catch would hit whatever values
            // they hold from before.
            Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Config = config;
            Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log = log;
            Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.DocDB = docDB;
            dictionaryEntryProcessors = new Dictionary<string, object>()
            {
                { "IpTable", new Processors.IpTableProcessor()},
                { "UiMobilityProjects", new Processors.MobilityProjectsProcessor()},
                { "UiWebBrowserProjects", new Processors.WebBrowserProjectsProcessor()},
                { "WiFi", new Processors.WiFiProcessor()},
                { "Programs", new Processors.ProgramsIpTableProcessor()},
                { "Router", new Processors.RouterPortmapProcessor()},
                {"RemoteWebConnection", new Processors.RemoteWebConnectionProcessor() },
                {"RemoteWebConnectionV2", new Processors.RemoteWebConnectionV2Processor(config,log) },
                { "SystemClock", new Processors.SystemClockProcessor() },
                { "PolyComVideoConference", new Processors.PolyComVideoConferenceProcessor(config, log) },
                { "EdidMgmnt", new Processors.EdidMgmntProcessor(config, log) },
                { "ImageMgmnt", new Processors.ImageMgmntProcessor(config, log) },
                { "DriverMgmnt", new Processors.DriverMgmntProcessor(config, log) },
                { "SnmpMonitoring", new Processors.SnmpMonitoringProcessor(config, log) },
                { "VideoConference", new Processors.VideoConferenceProcessor(config, log) },
                { "IpTableV2", new Processors.IpTableV2Processor() },
                { "App", new Processors.AppDictionaryProcessor(config, log) },
                {"AirMedia", new Processors.AirMediaClientDataProcessor(config, log) },
                {"SnmpConfiguration", new Processors.SnmpConfigurationProcessor(config,log) },
                {"DeviceLicense", new Processors.DeviceLicenseProcessor(config,log) },
                {"SubDevices", new Processors.SubDevicesProcessor(config,log)}
            };


        }

        /// <summary>
        /// Keys are dotted paths to a dictionary inside a component, used as the removal names in
        /// DeleteOustandingUpdateEntries. Values are the processor method name that method looks up
        /// by reflection. The value also chooses how the method is invoked:
        /// "DeleteNewOutstandingUpdatesEntries" runs on the registered processor, and the other
        /// name runs on a freshly created one.
        /// </summary>
        public static Dictionary<string, string> DictionaryEntryPaths = new Dictionary<string, string>()
        {
            { "IpTable.Entries", "DeleteOutstandinUpdatesEntries" },
            { "Router.PortMap", "DeleteOutstandinUpdatesEntries" },
            { "SystemClock.Ntp.Servers", "DeleteOutstandinUpdatesEntries" },
            { "IpTableV2.Entries", "DeleteOutstandinUpdatesEntries" },
            { "App.Config.TouchPanel.Panels", "DeleteNewOutstandingUpdatesEntries" },
            { "SnmpConfiguration.Managers", "DeleteNewOutstandingUpdatesEntries" }
                ,
            { "DeviceLicense.Licenses", "DeleteNewOutstandingUpdatesEntries" },
             { "SubDevices.DeviceList", "DeleteNewOutstandingUpdatesEntries" }
            ,
            { "RemoteWebConnectionV2.RemoteDevices", "DeleteNewOutstandingUpdatesEntries" }
        };


        /// <summary>
        /// Recursively walks public properties through reflection and reports whether any property,
        /// at any depth, is a closed GenericDictionary&lt;,&gt;. The incoming flag is carried
        /// through and only ever set to true, so once true the result stays true. objectTypeNames
        /// holds owner-plus-property-type names on the current recursion path and acts as the guard
        /// against endless cycles.
        /// </summary>
        static bool HasGenericDictionary(Type currentType, bool hasGenericDictionary,
            List<string> objectTypeNames = null)
        {
            // Only the top-level call passes null, so one list is created and shared by the whole
            // recursive walk.
            if (objectTypeNames == null)
                objectTypeNames = new List<string>();

            foreach (PropertyInfo property in currentType.GetProperties())
            {
                // Comparing the generic type definition lets GenericDictionary with any key and
                // value types match. The walk still descends into the dictionary type afterwards.
                if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(Crestron.Component.Models.GenericDictionary<,>))
                {
                    hasGenericDictionary = true;
                }


                // DateTime is not a primitive, so without this skip the walk would recurse into
                // its properties.
                if (property.PropertyType.Equals(typeof(DateTime)))
                    continue;


                // Example: a property of type WiFi on class Device gives "DeviceWiFi". If WiFi
                // then has a property of type Device ("WiFiDevice") whose type again has WiFi,
                // "DeviceWiFi" is already on the path and that branch stops.
                var typeName = $"{currentType.Name}{property.PropertyType.Name}";

                // Primitive property types end the descent. Strings and other classes are walked.
                if (!property.PropertyType.IsPrimitive && !objectTypeNames.Contains(typeName))
                {
                    objectTypeNames.Add(typeName);

                    hasGenericDictionary = HasGenericDictionary(property.PropertyType, hasGenericDictionary, objectTypeNames);

                    // Removing the name after the descent limits the guard to the current path.
                    // The same owner and property type can therefore still be explored from a
                    // different branch.
                    objectTypeNames.Remove(typeName);
                }
            }

            return hasGenericDictionary;
        }

        /// <summary>
        /// Asks each processor for its stored entries for the given cid. Only non-null results are
        /// kept, so a component with nothing stored is simply absent from the returned map. If any
        /// processor throws, results gathered so far are discarded and the exception propagates.
        /// </summary>
        public Dictionary<string, Newtonsoft.Json.Linq.JObject> GetFromDeviceDB(string cid)
        {

            var dictionarEntryDevices = new Dictionary<string, JObject>();

            try
            {
                foreach (var processor in dictionaryEntryProcessors)
                {
                    // The method is resolved at run time. A processor lacking it raises a runtime
                    // binder exception, which lands in the catch below like any other failure.
                    var dictionary = ((dynamic)processor.Value).GetComponentEntriesFromDeviceDB(cid);

                    if (dictionary != null)
                    {
                        dictionarEntryDevices[processor.Key] = dictionary;
                    }
                }
            }
            catch (Exception e)
            {
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.Write("Exception  " + e.Message + "in GetFromDeviceDB for device", DeviceId: cid);
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.WriteException(e);
                throw;
            }


            return dictionarEntryDevices;

        }

        /// <summary>
        /// Same collection as GetFromDeviceDB. The difference is that each processor receives the
        /// already-loaded device object and its entry list together with the cid, passed on
        /// unchanged.
        /// </summary>
        public Dictionary<string, Newtonsoft.Json.Linq.JObject> GetFromDeviceDBNew(JObject deviceObj, List<JObject> listOfdeviceEntries, string cid)
        {

            var dictionarEntryDevices = new Dictionary<string, JObject>();

            try
            {
                foreach (var processor in dictionaryEntryProcessors)
                {
                    var dictionary = ((dynamic)processor.Value).GetComponentEntriesFromDeviceDBNew(deviceObj, listOfdeviceEntries, cid);

                    if (dictionary != null)
                    {
                        dictionarEntryDevices[processor.Key] = dictionary;
                    }
                }
            }
            catch (Exception e)
            {
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.Write("Exception  " + e.Message + "in GetFromDeviceDB for device", DeviceId: cid);
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.WriteException(e);
                throw;
            }


            return dictionarEntryDevices;

        }

        /// <summary>
        /// Collects outstanding-update entries from the already-loaded outstanding device and entry
        /// list. Only non-null per-component results are kept.
        /// </summary>
        public Dictionary<string, Newtonsoft.Json.Linq.JObject> GetFromOutstandingDBNew(JObject outstandingDevice, List<JObject> listOfOutstandingEntries, string cid)
        {

            var dictionarEntryDevices = new Dictionary<string, JObject>();

            try
            {
                foreach (var processor in dictionaryEntryProcessors)
                {
                    var dictionary = ((dynamic)processor.Value).GetComponentEntriesFromOutstandingDBNew(outstandingDevice, listOfOutstandingEntries, cid);

                    if (dictionary != null)
                    {
                        dictionarEntryDevices[processor.Key] = dictionary;
                    }
                }
            }
            catch (Exception e)
            {
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.Write("Exception  " + e.Message + " in GetFromOutstandingDB for device");
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.WriteException(e);
                throw;
            }


            return dictionarEntryDevices;

        }


        /// <summary>
        /// Loads outstanding-update entries per component by cid alone, keeping only non-null
        /// results.
        /// </summary>
        public Dictionary<string, Newtonsoft.Json.Linq.JObject> GetFromOutstandingDB(string cid)
        {

            var dictionarEntryDevices = new Dictionary<string, JObject>();

            try
            {
                foreach (var processor in dictionaryEntryProcessors)
                {
                    var dictionary = ((dynamic)processor.Value).GetComponentEntriesFromOutstandingDB(cid);

                    if (dictionary != null)
                    {
                        dictionarEntryDevices[processor.Key] = dictionary;
                    }
                }
            }
            catch (Exception e)
            {

                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.Write("Exception  " + e.Message + " in GetFromOutstandingDB for device", DeviceId: cid);
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.WriteException(e);
                throw;
            }


            return dictionarEntryDevices;

        }

        /// <summary>
        /// Mutates updatedDevice in place and returns the same instance. Each present component's
        /// sub-object is replaced by whatever its processor returns.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject SetEntriesCurrentKeys(Newtonsoft.Json.Linq.JObject updatedDevice)
        {
            try
            {

                foreach (var processor in dictionaryEntryProcessors)
                {
                    // Both checks are needed: a missing property gives C# null, while a JSON null
                    // gives a token of type Null. A component present as a non-object token passes
                    // the check, and `as JObject` then hands the processor null.
                    if (updatedDevice[processor.Key] != null &&
                        updatedDevice[processor.Key].Type != Newtonsoft.Json.Linq.JTokenType.Null)
                    {
                        updatedDevice[processor.Key] =
                            ((dynamic) processor.Value).SetEntriesCurrentKeys(
                                updatedDevice[processor.Key] as JObject);
                    }
                }
            }
            catch (Exception e)
            {
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.Write("Exception  " + e.Message + " in SetEntriesCurrentKeys for device",
                    DeviceId: updatedDevice["cid"].ToString());
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.WriteException(e);
                throw;
            }

            return updatedDevice;
        }


        /// <summary>
        /// Requires a "cid" property on the device, because its string value is passed to each
        /// processor. Each component sub-object is replaced in place by the processor's result.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject SetEntriesKeysFromDeviceDB(Newtonsoft.Json.Linq.JObject deviceJObject)
        {
            try
            {

                foreach (var processor in dictionaryEntryProcessors)
                {
                    if (deviceJObject[processor.Key] != null && deviceJObject[processor.Key].Type != Newtonsoft.Json.Linq.JTokenType.Null)
                    {
                        // The cid is read inside the loop, so it is read once for every component
                        // present.
                        deviceJObject[processor.Key] = ((dynamic)processor.Value).SetEntriesKeysFromDeviceDB(deviceJObject["cid"].ToString(),
                            deviceJObject[processor.Key] as JObject);
                    }
                }
            }
            catch(Exception e)
            {
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.Write("Exception  " + e.Message + " in SetEntriesKeysFromDeviceDB for device", DeviceId: deviceJObject["cid"].ToString());
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.WriteException(e);
                throw;
            }

            return deviceJObject;
        }

        /// <summary>
        /// Replaces each present component with the processor's result and returns the same device
        /// object.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject RemoveDictionaryEntries(Newtonsoft.Json.Linq.JObject device)
        {

            try
            {
                foreach (var processor in dictionaryEntryProcessors)
                {
                    if (device[processor.Key] != null && device[processor.Key].Type != Newtonsoft.Json.Linq.JTokenType.Null)
                    {
                        device[processor.Key] = ((dynamic)processor.Value).RemoveDictionaryEntries(device[processor.Key] as JObject);
                    }
                }
            }
            catch (Exception e)
            {
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.Write("Exception  " + e.Message + " in RemoveDictionaryEntries for device", DeviceId: device["cid"].ToString());
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.WriteException(e);
                throw;
            }

            return device;
        }


        /// <summary>
        /// Processors run one after another; each awaited result replaces the component before the
        /// next starts. removePasswords is forwarded unchanged. A processor must return something
        /// awaitable, since the dynamic result is awaited.
        /// </summary>
        public async Task<Newtonsoft.Json.Linq.JObject> UpdateComponentsFromPortal(Newtonsoft.Json.Linq.JObject updatedDevice, bool removePasswords = false)
        {
            try
            {
                foreach (var processor in dictionaryEntryProcessors)
                {
                    if (updatedDevice[processor.Key] != null && updatedDevice[processor.Key].Type != Newtonsoft.Json.Linq.JTokenType.Null)
                    {
                        // Awaiting a dynamic value binds the await at run time, so a non-awaitable
                        // return fails here and goes to the catch.
                        updatedDevice[processor.Key] = await ((dynamic)processor.Value).UpdateComponentFromPortal(updatedDevice["cid"].ToString(),
                                updatedDevice[processor.Key] as JObject,removePasswords);
                    }
                }
            }
            catch (Exception e)
            {
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.Write("Exception  " + e.Message + " in UpdateComponentsFromPortal for device", DeviceId: updatedDevice["cid"].ToString());
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.WriteException(e);
                throw;
            }
            return updatedDevice;
        }


        /// <summary>
        /// Same sequential replace-in-place pattern as the portal update, using each processor's
        /// device-side update with the device cid.
        /// </summary>
        public async Task<Newtonsoft.Json.Linq.JObject> UpdateComponentsFromDevice(Newtonsoft.Json.Linq.JObject updatedDevice)
        {
            try
            {
                foreach (var processor in dictionaryEntryProcessors)
                {
                    if (updatedDevice[processor.Key] != null && updatedDevice[processor.Key].Type != Newtonsoft.Json.Linq.JTokenType.Null)
                    {
                        updatedDevice[processor.Key] = await ((dynamic)processor.Value).UpdateComponentFromDevice(updatedDevice["cid"].ToString(),
                                updatedDevice[processor.Key] as JObject);
                    }
                }
            }
            catch (Exception e)
            {
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.Write("Exception  " + e.Message + " in UpdateComponentsFromDevice for device", DeviceId: updatedDevice["cid"].ToString());
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.WriteException(e);
                throw;
            }
            return updatedDevice;
        }

        /// <summary>
        /// Same flow as UpdateComponentsFromDevice, but each processor is called through its
        /// full-component update method.
        /// </summary>
        public async Task<Newtonsoft.Json.Linq.JObject> UpdateFullComponentsFromDevice(Newtonsoft.Json.Linq.JObject updatedDevice)
        {
            try
            {
                foreach (var processor in dictionaryEntryProcessors)
                {
                    if (updatedDevice[processor.Key] != null && updatedDevice[processor.Key].Type != Newtonsoft.Json.Linq.JTokenType.Null)
                    {
                        updatedDevice[processor.Key] = await ((dynamic)processor.Value).UpdateFullComponentFromDevice(updatedDevice["cid"].ToString(),
                                updatedDevice[processor.Key] as JObject);
                    }
                }
            }
            catch (Exception e)
            {
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.Write("Exception  " + e.Message + " in UpdateComponentsFromDevice for device", DeviceId: updatedDevice["cid"].ToString());
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.WriteException(e);
                throw;
            }

            return updatedDevice;
        }

        /// <summary>
        /// deleteSettings maps a processor key to a list of DictionaryEntryPaths keys. For each
        /// pair, the mapped method name is found on the processor's concrete type and invoked with
        /// the cid, then its result is awaited. Names with no matching public method are skipped
        /// silently. An unknown processor or path key throws KeyNotFoundException, which is logged
        /// and rethrown. The method returns true only when everything completes and never returns
        /// false. Example: {"IpTable": ["IpTable.Entries"]} resolves to
        /// DeleteOutstandinUpdatesEntries and invokes it on a new IpTableProcessor.
        /// </summary>
        public static async Task<bool> DeleteOustandingUpdateEntries(string cid, Dictionary<string, List<string>> deleteSettings)
        {
            try
            {
                foreach (var deleteSetting in deleteSettings)
                {
                    // Reads the static map, so an instance must have been constructed first or
                    // this indexer fails on a null map.
                    var deviceInterface = DictionaryEntriesProcessor.dictionaryEntryProcessors[deleteSetting.Key].GetType();

                    foreach (var removalTypeName in deleteSetting.Value)
                    {
                        // GetMethod by name alone throws AmbiguousMatchException if the processor
                        // type has more than one public overload with that name.
                        var method = deviceInterface.GetMethod(DictionaryEntryPaths[removalTypeName]);
                        if (method != null)
                        {
                            if (DictionaryEntryPaths[removalTypeName].Equals("DeleteNewOutstandingUpdatesEntries"))
                            {
                                // The string array is passed as the object[] argument list. The
                                // returned object is awaited dynamically, so the method must
                                // return an awaitable such as a Task.
                                dynamic result = method.Invoke(dictionaryEntryProcessors[deleteSetting.Key], new[] { cid });
                                await result;
                            }
                            else
                            {
                                // Creating a fresh instance needs a public parameterless
                                // constructor. The processors behind the four
                                // "DeleteOutstandinUpdatesEntries" paths (IpTable, Router,
                                // SystemClock, IpTableV2) are built that way in the constructor.
                                var instance = Activator.CreateInstance(deviceInterface);
                                dynamic inovocationResult = method.Invoke(instance, new[] { cid });
                                await inovocationResult;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logs through the static resolver with the cid before rethrowing. Deletions
                // already awaited for earlier keys remain done.
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.Write("Exception  " + e.Message + " in DeleteOustandingUpdateEntries for device", DeviceId: cid);
                Crestron.Utilities.DictionaryComponents.Helpers.DIResolver.Log.WriteException(e);
                throw;
            }

            return true;
        }
    }
}
