/*
 * Assembles and splits the App component's two dictionary-backed collections, touch panels and
 * custom background items, for a given cid. The read methods build an App whose Panels and
 * CustomBackgroundItems come either from base-class lookups or from caller-supplied JObject
 * entries filtered by PropertyType, then return it as a JObject. The update methods deserialize an
 * incoming App, pass each non-null dictionary to a base-class processor, then null that dictionary
 * so the returned JObject carries only the remaining settings. Further helpers strip both
 * dictionaries from a component or delete outstanding panel entries by their stored ids.
 */
using microservice_configManagerLib;
using Crestron.Component.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Crestron.Utilities.Models.ObjectComponents.TouchPanel;
using Crestron.Utilities.DictionaryComponents.Models;
using Crestron.Utilities.DictionaryComponents.Helpers;
using Crestron.Utilities.Models.ObjectComponents.RunTimeSettings;

namespace Crestron.Utilities.DictionaryComponents.Processors
{
	/// <summary>
	/// Handles only the Panels and CustomBackgroundItems dictionaries of an App; every other part
	/// of the component passes through the update and strip methods unchanged.
	/// </summary>
	public class AppDictionaryProcessor : DeviceDictionaryProcessor
	{
        private IConfigManager _config;
        private ILog _log;
        private string deviceEntriesCollection = "DeviceEntries";
        /// <summary>
        /// Collection name passed to DictionaryEntries.DeleteEntry when outstanding panel entries
        /// are removed.
        /// </summary>
        private string outstandingEntriesCollection = "OutstandingEntries";

        /// <summary>
        /// The same config and log instances go to the base processor and are also kept here for
        /// this class's own logging.
        /// </summary>
        public AppDictionaryProcessor(IConfigManager config, ILog log) : base(config, log)
        {
            _config = config;
            _log = log;
        }


        /// <summary>
        /// Reads both dictionaries through the base GetDeviceData lookup for this cid.
        /// RunTimeSettings and Background are always created here, even when the lookup yields no
        /// items, unlike InternalGetComponentEntries, which leaves RunTimeSettings unset when no
        /// background entries are supplied.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            App component = new App();
            component.Config = new Settings();
            component.Config.TouchPanel = new Crestron.Component.Models.TouchPanel();
            component.Config.TouchPanel.Panels = this.GetDeviceData<string, Crestron.Utilities.Models.ObjectComponents.TouchPanel.Panels>(cid);

            component.Config.RunTimeSettings = new RunTimeSettings()
            {
                Backgrounds = new Background
                {
                    CustomBackgroundItems = this.GetDeviceData<string, Crestron.Utilities.Models.ObjectComponents.RunTimeSettings.CustomBackgroundItems>(cid)
                }
            };


            return JObject.FromObject(component);
        }

        /// <summary>
        /// The result depends only on deviceEntries; the work is done by the shared
        /// InternalGetComponentEntries.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries, string cid)
        {
            return InternalGetComponentEntries(deviceEntries, cid);
        }


        /// <summary>
        /// Sorts the supplied entries by their PropertyType token: entries tagged "Panels" fill
        /// TouchPanel.Panels, entries tagged "CustomBackgroundItems" fill the background
        /// dictionary, and entries with no PropertyType or any other value are ignored. For
        /// example, three entries tagged Panels, Panels and CustomBackgroundItems give a Panels
        /// dictionary of two items and a background dictionary of one.
        /// </summary>
        private JObject InternalGetComponentEntries(List<JObject> entries, string cid)
        {
            App component = new App();
            component.Config = new Settings();
            component.Config.TouchPanel = new Crestron.Component.Models.TouchPanel();
            // nameof yields the bare type name, so the match is against the literal "Panels", not
            // the namespace-qualified name.
            var devEntries = entries.Where(p => p.SelectToken("PropertyType") != null && p.SelectToken("PropertyType").ToString() == nameof(Crestron.Utilities.Models.ObjectComponents.TouchPanel.Panels));
            if (devEntries != null && devEntries.Any())
            {
                // Serializing the matched JObjects and reading them back converts them into typed
                // DeviceDocumentModel records whose Model carries the Key and Value used below.
                var panelsEntries = JsonConvert.DeserializeObject<List<DeviceDocumentModel<string, Crestron.Utilities.Models.ObjectComponents.TouchPanel.Panels>>>(JsonConvert.SerializeObject(devEntries));
                // ToDictionary throws if two entries share a Model.Key or a key is null, so the
                // entry list must hold at most one entry per panel key.
                component.Config.TouchPanel.Panels = panelsEntries.ToDictionary(x => x.Model.Key, x => x.Model.Value);
            }

            devEntries = entries.Where(p => p.SelectToken("PropertyType") != null && p.SelectToken("PropertyType").ToString() == nameof(Crestron.Utilities.Models.ObjectComponents.RunTimeSettings.CustomBackgroundItems));
            if (devEntries != null && devEntries.Any())
            {
                var backEntries = JsonConvert.DeserializeObject<List<DeviceDocumentModel<string, Crestron.Utilities.Models.ObjectComponents.RunTimeSettings.CustomBackgroundItems>>>(JsonConvert.SerializeObject(devEntries));
                // RunTimeSettings is only created when background entries exist; with none it
                // keeps the default left by the App and Settings constructors.
                component.Config.RunTimeSettings = new RunTimeSettings
                {
                    Backgrounds = new Background
                    {
                        CustomBackgroundItems = backEntries.ToDictionary(x => x.Model.Key, x => x.Model.Value)
                    }
                };
            }


            return JObject.FromObject(component);
        }

        /// <summary>
        /// Same shared filtering as the device variant, applied to outstanding entries; only
        /// outstandingEntries affects the result.
        /// </summary>
        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outstandingObj, List<JObject> outstandingEntries, string cid)
        {
            return InternalGetComponentEntries(outstandingEntries, cid);
        }

        /// <summary>
        /// Mirror of GetComponentEntriesFromDeviceDB that reads through the base GetOutstandingData
        /// lookup instead of the device data lookup.
        /// </summary>
        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            App component = new App();
            component.Config = new Settings();
            component.Config.TouchPanel = new Crestron.Component.Models.TouchPanel();
            component.Config.TouchPanel.Panels = this.GetOutstandingData<string, Crestron.Utilities.Models.ObjectComponents.TouchPanel.Panels>(cid);

            component.Config.RunTimeSettings = new RunTimeSettings()
            {
                Backgrounds = new Background
                {
                    CustomBackgroundItems = this.GetOutstandingData<string, Crestron.Utilities.Models.ObjectComponents.RunTimeSettings.CustomBackgroundItems>(cid)
                }
            };

            return JObject.FromObject(component);
        }

        /// <summary>
        /// Each non-null dictionary is sent to the base ProcessUpdates with removePasswords and two
        /// false flags, panels first and then backgrounds, each awaited before the next. The
        /// dictionary is then set to null so the returned JObject holds only the settings this
        /// class does not store as dictionary entries.
        /// </summary>
        public async Task<JObject> UpdateComponentFromPortal(string cid,  JObject updatedComponent, bool removePasswords)
        {
            App updatedData = JsonConvert.DeserializeObject<App>(updatedComponent.ToString());
            if (updatedData?.Config?.TouchPanel?.Panels != null)
            {
                await this.ProcessUpdates<string, Crestron.Utilities.Models.ObjectComponents.TouchPanel.Panels>(updatedData.Config.TouchPanel.Panels, cid, removePasswords, false, false);
                updatedData.Config.TouchPanel.Panels = null;
            }

            if (updatedData?.Config?.RunTimeSettings?.Backgrounds?.CustomBackgroundItems != null)
            {
                await this.ProcessUpdates<string, Crestron.Utilities.Models.ObjectComponents.RunTimeSettings.CustomBackgroundItems>(updatedData.Config.RunTimeSettings.Backgrounds.CustomBackgroundItems, cid, removePasswords, false, false);
                updatedData.Config.RunTimeSettings.Backgrounds.CustomBackgroundItems = null;
            }

            JObject response = JObject.FromObject(updatedData);
            return response;
        }

        /// <summary>
        /// A null or JSON-null payload returns null and processes nothing. Otherwise each present
        /// dictionary goes to the base ProcessPartialPayload and is then removed from the returned
        /// object.
        /// </summary>
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject clientDataJObject)
        {
            App updatedData = null;
            if (clientDataJObject != null && clientDataJObject.Type != JTokenType.Null)
            {
                updatedData = JsonConvert.DeserializeObject<App>(clientDataJObject.ToString());
                if (updatedData?.Config?.TouchPanel?.Panels != null)
                {
                    await this.ProcessPartialPayload<string, Crestron.Utilities.Models.ObjectComponents.TouchPanel.Panels>(updatedData.Config.TouchPanel.Panels, cid, false);
                    updatedData.Config.TouchPanel.Panels = null;
                }

                if (updatedData?.Config?.RunTimeSettings?.Backgrounds?.CustomBackgroundItems != null)
                {
                    await this.ProcessPartialPayload<string, Crestron.Utilities.Models.ObjectComponents.RunTimeSettings.CustomBackgroundItems>(updatedData.Config.RunTimeSettings.Backgrounds.CustomBackgroundItems, cid, false);
                    updatedData.Config.RunTimeSettings.Backgrounds.CustomBackgroundItems = null;
                }
            }
            JObject response = updatedData != null ? JObject.FromObject(updatedData) : null;
            return response;
        }

        /// <summary>
        /// Same flow as UpdateComponentFromDevice, but each dictionary goes to the base
        /// ProcessFullPayload.
        /// </summary>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject appDataJObject)
        {
            App appPanelsData = null;
            if (appDataJObject != null && appDataJObject.Type != JTokenType.Null)
            {
                appPanelsData = JsonConvert.DeserializeObject<App>(appDataJObject.ToString());
                if (appPanelsData?.Config?.TouchPanel?.Panels != null)
                {
                    await this.ProcessFullPayload<string, Crestron.Utilities.Models.ObjectComponents.TouchPanel.Panels>(appPanelsData.Config.TouchPanel.Panels, cid);
                    appPanelsData.Config.TouchPanel.Panels = null;
                }

                if (appPanelsData?.Config?.RunTimeSettings?.Backgrounds?.CustomBackgroundItems != null)
                {
                    await this.ProcessFullPayload<string, Crestron.Utilities.Models.ObjectComponents.RunTimeSettings.CustomBackgroundItems>(appPanelsData.Config.RunTimeSettings.Backgrounds.CustomBackgroundItems, cid);
                    appPanelsData.Config.RunTimeSettings.Backgrounds.CustomBackgroundItems = null;
                }
            }
            JObject response = appPanelsData != null ? JObject.FromObject(appPanelsData) : null;
            return response;
        }

        /// <summary>
        /// Looks up the outstanding ids for panel entries of this cid and deletes each from the
        /// outstanding collection, skipping null or empty ids; background items are not looked up
        /// here. Deletions run one after another, and the method returns true whether or not any
        /// entries existed.
        /// </summary>
        public async Task<bool> DeleteNewOutstandingUpdatesEntries(string cid)
        {
            Dictionary<string, string> entries = GetOutstandingDataId<string, Crestron.Utilities.Models.ObjectComponents.TouchPanel.Panels>(cid);
            if (entries != null)
            {
                foreach (var entry in entries)
                {
                    if (!string.IsNullOrEmpty(entry.Value)) await DictionaryEntries.DeleteEntry(entry.Value, outstandingEntriesCollection, cid);
                }
            }

            return true;
        }

        public JObject RemoveDictionaryEntries(JObject component)
        {
            // A null reference or JSON null is returned as is, without deserializing.
            if (component == null || component.Type == JTokenType.Null) return component;

            App updatedData = null;
            try
            {
                updatedData = JsonConvert.DeserializeObject<App>(component.ToString());
                // Nulling both dictionaries gives the component without its entry-backed
                // collections, matching what the update methods return.
                if (updatedData?.Config?.TouchPanel?.Panels != null) updatedData.Config.TouchPanel.Panels = null;
                if (updatedData?.Config?.RunTimeSettings?.Backgrounds?.CustomBackgroundItems != null) updatedData.Config.RunTimeSettings.Backgrounds.CustomBackgroundItems = null;
            }
            catch (Exception ex)
            {
                // The failing component JSON is logged before the exception is rethrown to the
                // caller.
                _log.Write("Error while RemoveDictionaryEntries from component App items " + component.ToString());
                _log.WriteException(ex);
                throw ex;

            }

            JObject response = updatedData != null ? JObject.FromObject(updatedData) : null;
            return response;
        }

        /// <summary>
        /// Returns the component unchanged; App entries need no key adjustment in this processor.
        /// </summary>
        public JObject SetEntriesCurrentKeys(JObject component)
        {
            return component;
        }

        /// <summary>
        /// Returns the component unchanged regardless of cid.
        /// </summary>
        public JObject SetEntriesKeysFromDeviceDB(string cid, JObject component)
        {
            return component;
        }
    }
}
