/*
 * Builds and updates a source-selection component whose Sources dictionary lives in separate
 * string-keyed entries kept by the base dictionary processor. Reads rebuild Sources either from
 * base-class lookups by cid or from entry documents the caller has already loaded, filtered by
 * PropertyType. Portal, partial-device and full-device updates pass Sources to the matching
 * base-class handler. They then null it, so the returned JObject holds only the other properties.
 * RemoveDictionaryEntries performs the same stripping without writing anything.
 */
using Crestron.Component.Models;
using Crestron.Utilities.DictionaryComponents.Helpers;
using Crestron.Utilities.DictionaryComponents.Models;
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
    /// Every base-class call here is typed as &lt;string, SourceSelectionConfigurationSource&gt;.
    /// </summary>
    public class SourceSelectionProcessor : DeviceDictionaryProcessor
    {
        IConfigManager _config;
        ILog _log;

        string deviceEntriesCollection = "DeviceEntries";
        string outstandingEntriesCollection = "OutstandingEntries";

        public SourceSelectionProcessor(IConfigManager config, ILog log) : base(config, log)
        {
            _config = config;
            _log = log;
        }

        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            var c = new SourceSelectionConfiguration();

            // Sources is filled from the base class's device data for this cid.
            c.Sources = base.GetDeviceData<string, SourceSelectionConfigurationSource>(cid);
            return JObject.FromObject(c);
        }

        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            var c = new SourceSelectionConfiguration();

            // Same as the device read, but it uses the outstanding data for the cid.
            c.Sources = base.GetOutstandingData<string, SourceSelectionConfigurationSource>(cid);
            return JObject.FromObject(c);
        }

        /// <summary>
        /// Ignores deviceObject; only the entry list matters, and both New variants share the same
        /// builder.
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
        /// Builds a fresh SourceSelectionConfiguration from the entries alone; cid plays no part.
        /// </summary>
        private JObject InternalGetComponentEntries(List<JObject> entries, string cid)
        {
            var c = new SourceSelectionConfiguration();

            // Keeps only entries whose PropertyType token exists and equals the type name
            // "SourceSelectionConfigurationSource"; any other entry is ignored.
            IEnumerable<JObject> managersEntries = entries.Where(p => p.SelectToken("PropertyType") != null && p.SelectToken("PropertyType").ToString() == typeof(SourceSelectionConfigurationSource).Name);

            if (managersEntries != null && managersEntries.Any())
            {
                // The serialize-then-deserialize step converts loose JObjects into typed document
                // models with Model.Key and Model.Value.
                var allmanagers = JsonConvert.DeserializeObject<List<DeviceDocumentModel<string, SourceSelectionConfigurationSource>>>(JsonConvert.SerializeObject(managersEntries));

                // Example: entries keyed "hdmi1" and "hdmi2" give a two-item Sources map. A
                // repeated key makes ToDictionary throw ArgumentException.
                c.Sources = allmanagers.ToDictionary(x => x.Model.Key, x => x.Model.Value);
            }

            // With no matching entries, Sources keeps its default from the new instance.
            return JObject.FromObject(c);
        }

        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            var updatedSourceSelection = JsonConvert.DeserializeObject<SourceSelectionConfiguration>(updatedComponent.ToString());

            // A payload without Sources is returned as the caller's original JObject.
            if (updatedSourceSelection == null || updatedSourceSelection.Sources == null)
                return updatedComponent;
            else
            {
                // Passes removePasswords as the third argument, followed by two false flags, to
                // the base update handler.
                await base.ProcessUpdates<string, SourceSelectionConfigurationSource>(updatedSourceSelection.Sources, cid, removePasswords, false, false);
                // Cleared after persisting so the response excludes the dictionary.
                updatedSourceSelection.Sources = null;

                var response = JObject.FromObject(updatedSourceSelection);

                return response;
            }
        }

        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject sourceSelectionJObject)
        {
            SourceSelectionConfiguration updatedSourceSelection = null;
            // A missing object or a JSON null token skips all processing and leads to a null
            // response.
            if (sourceSelectionJObject != null && sourceSelectionJObject.Type != JTokenType.Null)
            {
                updatedSourceSelection = JsonConvert.DeserializeObject<SourceSelectionConfiguration>(
                    sourceSelectionJObject.ToString());

                // The null-conditional check also covers deserialization returning null, which
                // then yields a null response.
                if (updatedSourceSelection?.Sources != null)
                {
                    // The false flag is forwarded unchanged to the base partial-payload handler.
                    await base.ProcessPartialPayload<string, SourceSelectionConfigurationSource>(updatedSourceSelection.Sources, cid, false);
                    // Sources is nulled only after it has been processed; without Sources, the
                    // deserialized object is returned as parsed.
                    updatedSourceSelection.Sources = null;
                }
            }
            var response = updatedSourceSelection != null
                ? JObject.FromObject(updatedSourceSelection)
                : null;

            return response;
        }

        /// <summary>
        /// Like the partial path, but it sends Sources to the base full-payload handler as the
        /// complete set for this cid.
        /// </summary>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid, JObject sourceSelectionJObject)
        {
            SourceSelectionConfiguration sourceSelectionData = null;
            if (sourceSelectionJObject != null && sourceSelectionJObject.Type != JTokenType.Null)
            {
                sourceSelectionData = JsonConvert.DeserializeObject<SourceSelectionConfiguration>(
                    sourceSelectionJObject.ToString());

                if (sourceSelectionData?.Sources != null)
                {
                    await base.ProcessFullPayload<string, SourceSelectionConfigurationSource>(sourceSelectionData.Sources, cid);
                    sourceSelectionData.Sources = null;
                }
            }
            var response = sourceSelectionData != null
                ? JObject.FromObject(sourceSelectionData)
                : null;

            return response;
        }

        /// <summary>
        /// Returns null input or a JSON null token unchanged; otherwise it returns a copy without
        /// Sources.
        /// </summary>
        public JObject RemoveDictionaryEntries(JObject component)
        {
            if (component == null || component.Type == JTokenType.Null)
                return component;

            SourceSelectionConfiguration sh = null;
            try
            {
                sh = JsonConvert.DeserializeObject<SourceSelectionConfiguration>(component.ToString());

                if (sh?.Sources != null)
                    sh.Sources = null;
            }
            catch (Exception ex)
            {
                // Records the component text, then the exception, and rethrows so callers still
                // see the failure.
                _log.Write("Error while RemoveDictionaryEntries from component SourceSelection Configuration " + component.ToString(), "", "", "", "", "",
                    "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA, "RemoveDictionaryEntries",
                    @"C:\TST_1080\BE\HQE_Branch\src\Crestron.Core\Crestron.Utilities\Crestron.Utilities\DictionaryComponents\Processors\SourceSelectionProcessor.cs", 145);
                _log.WriteException(ex, "", "", "", "", "", "",
                    "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA, "RemoveDictionaryEntries",
                    @"C:\TST_1080\BE\HQE_Branch\src\Crestron.Core\Crestron.Utilities\Crestron.Utilities\DictionaryComponents\Processors\SourceSelectionProcessor.cs", 146);
                throw ex;
            }

            // A null deserialization result becomes a null return rather than an empty object.
            return sh != null ? JObject.FromObject(sh) : null;
        }

        /// <summary>
        /// Pass-through: keys are left as they are.
        /// </summary>
        public JObject SetEntriesCurrentKeys(JObject component)
        {
            return component;
        }

        /// <summary>
        /// Pass-through as well; cid is not read.
        /// </summary>
        public JObject SetEntriesKeysFromDeviceDB(string cid, JObject component)
        {
            return component;
        }
    }
}
