/*
 * Builds and updates an SNMP configuration component whose Managers dictionary is stored as
 * separate per-key entries rather than inside the component body. The read methods rebuild
 * Managers either from entry documents the caller already loaded or from base-class lookups by
 * cid. The update methods hand Managers to the base class's portal, partial or full processing,
 * then return the component with Managers set to null. The result holds only the non-dictionary
 * properties, and RemoveDictionaryEntries does the same stripping without persisting anything.
 */
using Crestron.Component.Models;
using Crestron.Utilities.DictionaryComponents.Helpers;
using Crestron.Utilities.DictionaryComponents.Models;
using Crestron.Utilities.Models.ObjectComponents.SnmpConfiguration;
using Microsoft.Azure.Documents;
using microservice_configManagerLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComponents.Processors
{
    /// <summary>
    /// Uses the string-keyed Managers model as its only dictionary, so every base-class call is
    /// typed as &lt;string, Managers&gt;.
    /// </summary>
    public class SnmpConfigurationProcessor : DeviceDictionaryProcessor
    {
        IConfigManager _config;
        ILog _log;

        string deviceEntriesCollection = "DeviceEntries";
        /// <summary>
        /// Collection name passed to DictionaryEntries.DeleteEntry when outstanding Managers
        /// entries are cleared.
        /// </summary>
        string outstandingEntriesCollection = "OutstandingEntries";

        public SnmpConfigurationProcessor(IConfigManager config, ILog log) : base(config, log)
        {
            _config = config;
            _log = log;
        }

        /// <summary>
        /// Ignores deviceObject and delegates to the shared builder, so the device and outstanding
        /// variants differ only in which entry list the caller supplies.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries, string cid)
        {
            return InternalGetComponentEntries(deviceEntries, cid);
        }

        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outstandingObj, List<JObject> outstandingEntries, string cid)
        {
            return InternalGetComponentEntries(outstandingEntries, cid);
        }

        /// <summary>
        /// The cid argument is not used here; the result depends only on the entries passed in.
        /// </summary>
        private JObject InternalGetComponentEntries(List<JObject> entries, string cid)
        {
            var c = new SnmpConfiguration();

            // Entries with no PropertyType token are skipped rather than failing, and only those
            // whose PropertyType equals the type name "Managers" are kept.
            IEnumerable<JObject> managersEntries = entries.Where(p => p.SelectToken("PropertyType") != null && p.SelectToken("PropertyType").ToString() == typeof(Managers).Name);

            if (managersEntries != null && managersEntries.Any())
            {
                // Round-trips the matching JObjects through JSON text to bind them to the typed
                // document model that exposes Model.Key and Model.Value.
                var allmanagers = JsonConvert.DeserializeObject<List<DeviceDocumentModel<string, Managers>>>(JsonConvert.SerializeObject(managersEntries));

                // Example: two entries with Model keys "a" and "b" give Managers {a, b}. Two
                // entries sharing a key make ToDictionary throw ArgumentException.
                c.Managers = allmanagers.ToDictionary(x => x.Model.Key, x => x.Model.Value);
            }

            // When no entry matches, Managers keeps whatever value the new SnmpConfiguration
            // starts with.
            return JObject.FromObject(c);
        }

        /// <summary>
        /// Managers comes from the base class's device data for this cid, not from preloaded
        /// entries.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            var c = new SnmpConfiguration();

            c.Managers = base.GetDeviceData<string, Managers>(cid);
            return JObject.FromObject(c);
        }

        /// <summary>
        /// Same as the device read, but it reads the outstanding data for the cid.
        /// </summary>
        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            var c = new SnmpConfiguration();

            c.Managers = base.GetOutstandingData<string, Managers>(cid);
            return JObject.FromObject(c);
        }

        /// <summary>
        /// Parses the portal payload, persists its Managers through the base class, then returns
        /// the payload without them.
        /// </summary>
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            var updatedSnmpConfiguration = JsonConvert.DeserializeObject<Crestron.Component.Models.SnmpConfiguration>(updatedComponent.ToString());

            // A payload without Managers is returned as the original JObject, untouched, not
            // re-serialized.
            if (updatedSnmpConfiguration == null || updatedSnmpConfiguration.Managers == null)
                return updatedComponent;

            await base.ProcessUpdates<string, Managers>(updatedSnmpConfiguration.Managers, cid, true, true, removePasswords);
            // Cleared after persisting so the response carries only the component's other
            // properties.
            updatedSnmpConfiguration.Managers = null;

            var response = JObject.FromObject(updatedSnmpConfiguration);

            return response;
        }

        /// <summary>
        /// Handles a device report that may hold only some manager keys; the false flag goes to the
        /// base partial-payload handler.
        /// </summary>
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject snmpConfigurationJObject)
        {
            SnmpConfiguration updatedSnmpConfiguration = null;
            // A JSON null token is treated the same as a missing object and yields a null
            // response.
            if (snmpConfigurationJObject != null && snmpConfigurationJObject.Type != JTokenType.Null)
            {
                updatedSnmpConfiguration = JsonConvert.DeserializeObject<SnmpConfiguration>(
                    snmpConfigurationJObject.ToString());

                if (updatedSnmpConfiguration.Managers != null)
                    await base.ProcessPartialPayload<string, Managers>(updatedSnmpConfiguration.Managers, cid, false);

                updatedSnmpConfiguration.Managers = null;
            }
            var response = updatedSnmpConfiguration != null
                ? JObject.FromObject(updatedSnmpConfiguration)
                : null;

            return response;
        }

        /// <summary>
        /// Like the partial path, but it passes Managers to the base full-payload handler as the
        /// device's complete set.
        /// </summary>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject snmpConfigurationJObject)
        {
            SnmpConfiguration snmpConfiguration = null;
            if (snmpConfigurationJObject != null && snmpConfigurationJObject.Type != JTokenType.Null)
            {
                snmpConfiguration = JsonConvert.DeserializeObject<SnmpConfiguration>(
                    snmpConfigurationJObject.ToString());

                if (snmpConfiguration.Managers != null)
                    await base.ProcessFullPayload<string, Managers>(snmpConfiguration.Managers, cid);

                snmpConfiguration.Managers = null;
            }
            var response = snmpConfiguration != null
                ? JObject.FromObject(snmpConfiguration)
                : null;

            return response;
        }

        /// <summary>
        /// Looks up the stored document ids of the outstanding Managers entries for cid and deletes
        /// each one. It returns true whether or not anything was found.
        /// </summary>
        public async Task<bool> DeleteNewOutstandingUpdatesEntries(string cid)
        {
            Dictionary<string, string> entries = base.GetOutstandingDataId<string, Managers>(cid);

            if (entries != null)
            {
                foreach (var entry in entries)
                {
                    // Keys with a null or empty id have nothing to delete and are skipped.
                    if (!string.IsNullOrEmpty(entry.Value))
                        await Crestron.Utilities.DictionaryComponents.Helpers.DictionaryEntries.DeleteEntry(entry.Value, this.outstandingEntriesCollection, cid);
                }
            }

            return true;
        }

        /// <summary>
        /// Strips Managers from a component without touching storage. Null input or a JSON null
        /// token is returned as is.
        /// </summary>
        public JObject RemoveDictionaryEntries(JObject component)
        {
            if (component == null || component.Type == JTokenType.Null)
                return component;

            SnmpConfiguration c = null;
            try
            {
                c = JsonConvert.DeserializeObject<SnmpConfiguration>(component.ToString());
                c.Managers = null;
            }
            catch (Exception ex)
            {
                // Logs the offending component text before the exception details, and the
                // exception is then rethrown to the caller.
                _log.Write("Error while RemoveDictionaryEntries from component SnmpConfiguration " + component.ToString(), "", "", "", "", "",
                    "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA, "RemoveDictionaryEntries", @"C:\TST_1080\BE\HQE_Branch\src\Crestron.Core\Crestron.Utilities\Crestron.Utilities\DictionaryComponents\Processors\SnmpConfigurationProcessor.cs", 152);
                _log.WriteException(ex, "", "", "", "", "", "",
                    "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA, "RemoveDictionaryEntries", @"C:\TST_1080\BE\HQE_Branch\src\Crestron.Core\Crestron.Utilities\Crestron.Utilities\DictionaryComponents\Processors\SnmpConfigurationProcessor.cs", 153);
                throw ex;
            }

            return c != null ? JObject.FromObject(c) : null;
        }

        /// <summary>
        /// Returns the component unchanged; this processor does not rewrite entry keys.
        /// </summary>
        public JObject SetEntriesCurrentKeys(JObject component)
        {
            return component;
        }

        /// <summary>
        /// Also a pass-through; cid is not consulted.
        /// </summary>
        public JObject SetEntriesKeysFromDeviceDB(string cid, JObject component)
        {
            return component;
        }
    }
}
