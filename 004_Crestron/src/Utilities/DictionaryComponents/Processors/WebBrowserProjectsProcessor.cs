/*
 * Keeps a device's web-browser project entries, keyed by FileName, as separate rows in a device
 * entries collection and an outstanding entries collection, while the component JSON carries the
 * list of current keys. Read paths query those rows, or filter rows the caller already loaded, and
 * rebuild the Projects dictionary. Portal updates write to the outstanding collection: they merge
 * known keys, add new ones and flag dropped keys IsDeleted. Device updates write to the device
 * collection and physically delete dropped keys. Each writer first snapshots the stored rows,
 * splits incoming keys into existing and new, and only then runs the deletion pass against
 * ProjectsCurrentKeys.
 */
using Crestron.Component.Models;
using Crestron.Utilities.DictionaryComponents.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComponents.Processors
{
    /// <summary>
    /// Has no instance fields; the two static retry settings are the only state shared between
    /// calls.
    /// </summary>
    public class WebBrowserProjectsProcessor
    {
        /// <summary>
        /// Read once, when the type is first used. Convert.ToInt32 turns a missing (null) setting
        /// into 0, while a non-numeric value throws during type initialization and makes every
        /// member of the class unusable.
        /// </summary>
        private static int _retryCount = Convert.ToInt32(DIResolver.Config["OperationRetryCount"]);
        /// <summary>
        /// Interpreted as seconds, because every Retry.Do call wraps it in TimeSpan.FromSeconds.
        /// </summary>
        private static int _retryInterval = Convert.ToInt32(DIResolver.Config["OperationRetryInterval"]);

        /// <summary>
        /// Builds the full component for a device. It starts from the UiWebBrowserProjects header
        /// stored on the device document, replaces its Projects with rows read from the device
        /// entries collection, and derives ProjectsCurrentKeys from them. Unlike GetEntriesFromDB,
        /// this method produces an empty dictionary and an empty key list, not null, when no rows
        /// match.
        /// </summary>
        public UiWebBrowserProjects BuildFromDatabase(string cid)
        {
            // The "select value" projection returns just the nested object. FirstOrDefault yields
            // null when there is no device document, and the ?? fallback then supplies a blank
            // header so the assignments below never dereference null.
            var retValue = DIResolver.DocDB.Get<UiWebBrowserProjects>("Devices",
                $"select value c.UiWebBrowserProjects from c where c.cid = '{EscapeQueryValue(cid)}'").AsEnumerable().FirstOrDefault() ?? new UiWebBrowserProjects();

            // cid is escaped before being spliced into the quoted literal. The PropertyType filter
            // restricts the result to rows of this entry type, which share the collection with
            // other entry kinds.
            var query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" +
                        typeof(WebBrowserProjectObject).Name + "'";

            var WebBrowserProjectsList = DictionaryEntries.GetEntries<WebBrowserProjectObject>(
                    ConfigurationSettings.DeviceEntriesCollection,
                    query);
            // FileName becomes the dictionary key, so it has to be non-empty for a row to be
            // addressable by the update and delete paths.
            GenericDictionary<string, WebBrowserProjectObject> WebBrowserProjectsDictionary = new GenericDictionary<string, WebBrowserProjectObject>();
            foreach (var WebBrowserProject in WebBrowserProjectsList)
            {
                // Rows with a null or empty FileName are dropped here and therefore never appear
                // in ProjectsCurrentKeys either.
                if (!string.IsNullOrEmpty(WebBrowserProject.FileName))
                    WebBrowserProjectsDictionary.Add(WebBrowserProject.FileName, WebBrowserProject);
            }
            retValue.Projects = WebBrowserProjectsDictionary;
            // The key list always mirrors the dictionary just built, in the same enumeration
            // order.
            retValue.ProjectsCurrentKeys = retValue.Projects.Select(x => x.Key).ToList();
            return retValue;
        }
        /// <summary>
        /// Reads the pending (outstanding) rows for a device and returns them as a component
        /// JObject. Projects is null when the collection holds no matching rows.
        /// ProjectsCurrentKeys is not filled here, unlike the device variant. Failures are logged
        /// with the cid and then rethrown to the caller.
        /// </summary>
        public JObject GetComponentEntriesFromOutstandingDB(string cid)
        {
            UiWebBrowserProjects outstandingWebBrowserProjects = new UiWebBrowserProjects();
            try
            {
                outstandingWebBrowserProjects.Projects = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($@"Error while getting component UiWebBrowserProjects from outstandingupdates DB",
                   "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            // JObject.FromObject serializes the whole model, so the Projects dictionary (or null)
            // appears in the result.
            var retValue = JObject.FromObject(outstandingWebBrowserProjects);
            return retValue;
        }

        /// <summary>
        /// Same as the outstanding read but against the device entries collection. It also sets
        /// ProjectsCurrentKeys, leaving it null rather than an empty list when no rows are stored.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDB(string cid)
        {
            UiWebBrowserProjects deviceWebBrowserProjects = new UiWebBrowserProjects();
            try
            {
                deviceWebBrowserProjects.Projects = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
                // The null-and-Any test maps "no rows" to a null key list; the other readers make
                // the same choice.
                deviceWebBrowserProjects.ProjectsCurrentKeys = (deviceWebBrowserProjects.Projects != null && deviceWebBrowserProjects.Projects.Any()) ?
                    deviceWebBrowserProjects.Projects.Keys.ToList() : null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($@"Error while getting component UiWebBrowserProjects from Device DB",
                  "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            var retValue = JObject.FromObject(deviceWebBrowserProjects);
            return retValue;
        }

        /// <summary>
        /// Variant of the outstanding read that queries nothing. It filters the rows the caller has
        /// already fetched, and uses cid only in the log message.
        /// </summary>
        public JObject GetComponentEntriesFromOutstandingDBNew(JObject outstandingObj, List<JObject> outstandingEntries, string cid)
        {
            UiWebBrowserProjects outstandingWebBrowserProjects = new UiWebBrowserProjects();
            try
            {
                outstandingWebBrowserProjects.Projects = GetEntriesFromDBNew(outstandingEntries);
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($@"Error while getting component UiWebBrowserProjects from outstandingupdates DB",
                   "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            var retValue = JObject.FromObject(outstandingWebBrowserProjects);
            return retValue;
        }

        /// <summary>
        /// Device-side counterpart of the previous method. It works from caller-supplied rows and,
        /// like GetComponentEntriesFromDeviceDB, sets ProjectsCurrentKeys to null when nothing
        /// matched.
        /// </summary>
        public JObject GetComponentEntriesFromDeviceDBNew(JObject deviceObject, List<JObject> deviceEntries, string cid)
        {

            UiWebBrowserProjects deviceWebBrowserProjects = new UiWebBrowserProjects();
            try
            {
                deviceWebBrowserProjects.Projects = GetEntriesFromDBNew(deviceEntries);
                deviceWebBrowserProjects.ProjectsCurrentKeys = (deviceWebBrowserProjects.Projects != null && deviceWebBrowserProjects.Projects.Any()) ?
                    deviceWebBrowserProjects.Projects.Keys.ToList() : null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($@"Error while getting component UiWebBrowserProjects from Device DB",
                  "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            var retValue = JObject.FromObject(deviceWebBrowserProjects);
            return retValue;
        }

        /// <summary>
        /// Builds the FileName-keyed dictionary from raw JObject rows, not from a query. It returns
        /// null for a null or empty input list and for a list with no rows of this PropertyType.
        /// For example, three rows of which two are WebBrowserProjectObject and one of those has an
        /// empty FileName give a one-entry dictionary.
        /// </summary>
        private GenericDictionary<string, WebBrowserProjectObject> GetEntriesFromDBNew(List<JObject> entries)
        {
            IEnumerable<JObject> wbEntries;
            if (entries != null && entries.Count > 0)
            {
                // SelectToken is checked for null before ToString so that rows without a
                // PropertyType property are skipped instead of throwing. The comparison is
                // case-sensitive against the type name.
                wbEntries = entries.Where(p => p.SelectToken("PropertyType")!=null && p.SelectToken("PropertyType").ToString() == typeof(WebBrowserProjectObject).Name);
                if (wbEntries != null && wbEntries.Any())
                {
                    // A JSON round trip converts the filtered JObject sequence into typed objects
                    // in one Json.NET call.
                    var wbEntriesList = JsonConvert.DeserializeObject<List<WebBrowserProjectObject>>(JsonConvert.SerializeObject(wbEntries));
                    GenericDictionary<string, WebBrowserProjectObject> WBEntriesDictionary = new GenericDictionary<string, WebBrowserProjectObject>();
                    foreach (var wbEntry in wbEntriesList)
                    {
                        if (!string.IsNullOrEmpty(wbEntry.FileName))
                            WBEntriesDictionary.Add(wbEntry.FileName, wbEntry);
                    }
                    return WBEntriesDictionary;
                }
            }
            return null;
        }
        /// <summary>
        /// Recomputes ProjectsCurrentKeys from whatever Projects the component carries, leaving
        /// Projects in place. A C# null or a JSON null token is returned unchanged. A component
        /// without Projects comes back with ProjectsCurrentKeys set to null.
        /// </summary>
        public JObject SetEntriesCurrentKeys(JObject component)
        {
            UiWebBrowserProjects data = null;
            try
            {
                // Guards both a missing argument and a token of JSON type Null before the text is
                // parsed.
                if (component != null && component?.Type != JTokenType.Null)
                {
                    data = JsonConvert.DeserializeObject<UiWebBrowserProjects>(component.ToString());
                    data.ProjectsCurrentKeys = (data.Projects != null ? data.Projects.Keys.ToList() : null);
                }
                else
                {
                    return component;
                }
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while SetEntriesCurrentKeys for component UiWebBrowserProjects {JsonConvert.SerializeObject(component)}");
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            // The result is a fresh JObject built from the typed model, so properties the model
            // does not declare are not carried over.
            return JObject.FromObject(data);
        }
        /// <summary>
        /// Strips both dictionary-related members from a component before it is stored or sent, so
        /// only the remaining header fields survive. Null or JSON-null input is passed back as
        /// given.
        /// </summary>
        public JObject RemoveDictionaryEntries(JObject component)
        {
            if (component != null && component?.Type != JTokenType.Null)
            {


                UiWebBrowserProjects data = null;
                try
                {
                    // The component is parsed into the typed model, which is why unknown
                    // properties are lost in the returned object.
                    data = JsonConvert.DeserializeObject<UiWebBrowserProjects>(component.ToString());
                    data.Projects = null;
                    data.ProjectsCurrentKeys = null;
                }
                catch (Exception ex)
                {
                    DIResolver.Log.Write($"Error while RemoveDictionaryEntries from component UiWebBrowserProjects {component.ToString()}");
                    DIResolver.Log.WriteException(ex);
                    throw ex;
                }
                var retValue = data != null ? JObject.FromObject(data) : null;
                return retValue;
            }
            return component;
        }

        /// <summary>
        /// Applies a portal edit. When both Projects and ProjectsCurrentKeys are absent, the input
        /// is returned untouched and no database work happens. Otherwise the entry changes go to
        /// the outstanding collection only, removePasswords is passed to the merge of
        /// already-pending entries, and the returned component has both members cleared.
        /// </summary>
        public async Task<JObject> UpdateComponentFromPortal(string cid, JObject updatedComponent, bool removePasswords)
        {
            UiWebBrowserProjects updatedWebBrowserProjects = null;
            try
            {
                updatedWebBrowserProjects = JsonConvert.DeserializeObject<UiWebBrowserProjects>(updatedComponent.ToString());
                if (updatedWebBrowserProjects.Projects == null && updatedWebBrowserProjects.ProjectsCurrentKeys == null)
                {
                    return updatedComponent;
                }
                // Has to run before the two members are nulled below, because it reads both
                // Projects and ProjectsCurrentKeys from the same object.
                var outstandingWebBrowserProjects = await UpdateOutstandingProjectsInDB(cid, updatedWebBrowserProjects, removePasswords);
                updatedWebBrowserProjects.Projects = null;
                updatedWebBrowserProjects.ProjectsCurrentKeys = null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while updating component UiWebBrowserProjects from Portal : {updatedComponent.ToString()} from device", "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            var response = updatedWebBrowserProjects != null ? JObject.FromObject(updatedWebBrowserProjects) : null;
            return response;
        }

        /// <summary>
        /// Applies a device report to the device entries collection when it carries Projects or
        /// ProjectsCurrentKeys. The returned object loses Projects but keeps ProjectsCurrentKeys,
        /// unlike the portal path. A null or JSON-null input produces a null result without any
        /// writes.
        /// </summary>
        public async Task<JObject> UpdateComponentFromDevice(string cid, JObject webBrowserProjectsJObject)
        {
            UiWebBrowserProjects updatedWebBrowserProjects = null;
            try
            {
                if (webBrowserProjectsJObject != null && webBrowserProjectsJObject?.Type != JTokenType.Null)
                {
                    updatedWebBrowserProjects = JsonConvert.DeserializeObject<UiWebBrowserProjects>(webBrowserProjectsJObject.ToString());
                    if (updatedWebBrowserProjects.ProjectsCurrentKeys != null
                        || updatedWebBrowserProjects.Projects != null)
                    {
                        // Must complete before Projects is cleared, since the update reads the
                        // incoming dictionary values.
                        await UpdateDeviceProjectsInDB(cid, updatedWebBrowserProjects);
                    }
                    updatedWebBrowserProjects.Projects = null;
                } 
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while updating component UiWebBrowserProjects from Device: {webBrowserProjectsJObject.ToString()} from device", "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            var response = updatedWebBrowserProjects != null ? JObject.FromObject(updatedWebBrowserProjects) : null;
            return response;
        }

        /// <summary>
        /// Ignores any keys in the incoming component and sets ProjectsCurrentKeys to the FileNames
        /// currently stored in the device collection, or null when there are none; Projects is
        /// always cleared. Null input starts from an empty model, so the result is never null.
        /// </summary>
        public JObject SetEntriesKeysFromDeviceDB(string cid, JObject webBrowserProjectsJObject)
        {
            UiWebBrowserProjects updatedWebBrowserProjects = null;
            try
            {
                if (webBrowserProjectsJObject != null && webBrowserProjectsJObject?.Type != JTokenType.Null)
                    updatedWebBrowserProjects = JsonConvert.DeserializeObject<UiWebBrowserProjects>(webBrowserProjectsJObject.ToString());
                else
                    updatedWebBrowserProjects = new UiWebBrowserProjects();

                GenericDictionary<string, WebBrowserProjectObject> WBDictionary = new GenericDictionary<string, WebBrowserProjectObject>();
                // Reads the stored rows, whose keys alone are used; the dictionary values are
                // discarded.
                WBDictionary = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
                updatedWebBrowserProjects.ProjectsCurrentKeys = (WBDictionary != null && WBDictionary.Any()) ? WBDictionary.Keys.ToList() : null;
                updatedWebBrowserProjects.Projects = null;
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while updating component UiWebBrowserProjects from Device: {webBrowserProjectsJObject.ToString()} from device", "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            var response = updatedWebBrowserProjects != null ? JObject.FromObject(updatedWebBrowserProjects) : null;
            return response;
        }

        /// <summary>
        /// Treats the device report as the complete set. Null input, or an object lacking either
        /// Projects or ProjectsCurrentKeys, deletes every device-collection row for the cid. When
        /// both are present, the stored rows are reconciled to match. The outstanding collection is
        /// not touched in the delete-all case.
        /// </summary>
        public async Task<JObject> UpdateFullComponentFromDevice(string cid,JObject webBrowserProjectsJObject)
        {
            UiWebBrowserProjects updatedWebBrowserProjects = null;
            try
            {
                // In this branch updatedWebBrowserProjects stays null, so the method returns null
                // after the deletions.
                if (webBrowserProjectsJObject == null || webBrowserProjectsJObject?.Type == JTokenType.Null)
                {
                    await DeleteAllEntriesFromDeviceDB(cid);
                }
                else if (webBrowserProjectsJObject != null && webBrowserProjectsJObject?.Type != JTokenType.Null)
                {
                    // ToObject converts the token directly instead of going through its string
                    // form.
                    updatedWebBrowserProjects = webBrowserProjectsJObject.ToObject<UiWebBrowserProjects>();
                    // Both members are needed for a replace: Projects supplies the content and
                    // ProjectsCurrentKeys drives the deletion pass. Missing either one falls back
                    // to deleting everything.
                    if (updatedWebBrowserProjects.Projects == null || updatedWebBrowserProjects.ProjectsCurrentKeys == null)
                        await DeleteAllEntriesFromDeviceDB(cid);
                    else
                        await ReplaceDeviceEntriesInDB(cid,updatedWebBrowserProjects);
                    updatedWebBrowserProjects.Projects = null;
                }
            }
            catch (Exception ex)
            {
                DIResolver.Log.Write($"Error while updating Full component UiWebBrowserProjects from Device : {webBrowserProjectsJObject.ToString()} from device", "", "", "", cid);
                DIResolver.Log.WriteException(ex);
                throw ex;
            }
            var response = updatedWebBrowserProjects != null ? JObject.FromObject(updatedWebBrowserProjects) : null;
            return response;
        }

        /// <summary>
        /// Reconciles the device collection with a full report. It snapshots the stored rows,
        /// overwrites rows whose keys already exist, and inserts the rest. It then deletes stored
        /// keys absent from ProjectsCurrentKeys. Example: stored {a,b}, Projects {b,c}, keys [b,c]
        /// gives b replaced, c added and a deleted. It returns the snapshot taken before any write.
        /// </summary>
        private async Task<UiWebBrowserProjects> ReplaceDeviceEntriesInDB(string cid, UiWebBrowserProjects inputData)
        {
            UiWebBrowserProjects deviceWebBrowserProjects = new UiWebBrowserProjects();
            deviceWebBrowserProjects.Projects = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
            deviceWebBrowserProjects.ProjectsCurrentKeys = (deviceWebBrowserProjects.Projects != null && deviceWebBrowserProjects.Projects.Any()) ?
                    deviceWebBrowserProjects.Projects.Keys.ToList() : null;
            List<WebBrowserProjectObject> updatedProjects = new List<WebBrowserProjectObject>();
            if (inputData.Projects != null && inputData.Projects.Any())
            {
                if (deviceWebBrowserProjects.Projects != null && deviceWebBrowserProjects.Projects.Any())
                {
                    // Keys are split against the pre-write snapshot, so an entry added a moment
                    // later in this same call is not mistaken for an existing one.
                    var updatedProjectKeys = inputData.Projects.Keys.Where(x => deviceWebBrowserProjects.Projects.Keys.Contains(x));
                    updatedProjects = await ReplaceExistingEntriesInDB(cid, updatedProjectKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);
                    var newProjectKeys = inputData.Projects.Keys.Where(x => !deviceWebBrowserProjects.Projects.Keys.Contains(x));
                    updatedProjects.AddRange(await AddEntriesInDeviceDB(cid, newProjectKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection));
                }
                else
                {
                    updatedProjects.AddRange(await AddEntriesInDeviceDB(cid, inputData.Projects.Keys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection));
                }
            }

            // A null key list means "no deletions". The deletion pass needs a non-null list
            // because it tests membership in it.
            if (inputData.ProjectsCurrentKeys != null)
            {
                List<WebBrowserProjectObject> deletedEntries = await DeleteEntriesInDB(cid, inputData, deviceWebBrowserProjects);
                updatedProjects.AddRange(deletedEntries);
            }
            return deviceWebBrowserProjects;
        }

        /// <summary>
        /// Shared reader for both collections. It returns null when the query yields no rows, which
        /// is why callers test for both null and Any. If every row lacks a FileName, it returns an
        /// empty dictionary instead.
        /// </summary>
        private GenericDictionary<string, WebBrowserProjectObject> GetEntriesFromDB(string cid, string collectionName)
        {
            List<WebBrowserProjectObject> WBEntries;
            // Escaping cid keeps a quote inside the id from ending the string literal early.
            string query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" + typeof(WebBrowserProjectObject).Name +"'";
            WBEntries = DictionaryEntries.GetEntries<WebBrowserProjectObject>(collectionName, query);
            if (WBEntries != null && WBEntries.Any())
            {
                GenericDictionary<string, WebBrowserProjectObject> WebBrowserProjectsDictionary = new GenericDictionary<string, WebBrowserProjectObject>();
                foreach (var WebBrowserProject in WBEntries)
                {
                    if (!string.IsNullOrEmpty(WebBrowserProject.FileName))
                        WebBrowserProjectsDictionary.Add(WebBrowserProject.FileName, WebBrowserProject);
                }
                return WebBrowserProjectsDictionary;
            }
            return null;

        }

        /// <summary>
        /// Records a portal edit as pending rows. Keys already pending are merged in place
        /// (SetPartial, honoring removePasswords). New keys are inserted with the id of any device
        /// row of the same FileName. Stored keys missing from ProjectsCurrentKeys are flagged
        /// IsDeleted rather than removed. The snapshot taken before the writes is returned.
        /// </summary>
        private async Task<UiWebBrowserProjects> UpdateOutstandingProjectsInDB(string cid, UiWebBrowserProjects inputData, bool removePasswords)
        {
            UiWebBrowserProjects outstandingWebBrowserProjects = new UiWebBrowserProjects();
            outstandingWebBrowserProjects.Projects = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
            // Select(x => x.Key) gives the same list as Keys.ToList(); the snapshot's key list is
            // what UpdateDeletedEntriesInDB compares against.
            outstandingWebBrowserProjects.ProjectsCurrentKeys = (outstandingWebBrowserProjects.Projects != null && outstandingWebBrowserProjects.Projects.Any()) ?
                    outstandingWebBrowserProjects.Projects.Select(x => x.Key).ToList() : null;
            List<WebBrowserProjectObject> updatedProjects = new List<WebBrowserProjectObject>();
            if (inputData.Projects != null && inputData.Projects.Any())
            {
                if (outstandingWebBrowserProjects.Projects != null && outstandingWebBrowserProjects.Projects.Any())
                {
                    var updatedProjectsKeys = inputData.Projects.Keys.Where(x => outstandingWebBrowserProjects.Projects.Keys.Contains(x));
                    updatedProjects = await UpdateExistingEntries(cid, updatedProjectsKeys.ToList(), inputData, ConfigurationSettings.OutstandingEntriesCollection, removePasswords);
                    var newProjectsKeys = inputData.Projects.Keys.Where(x => !outstandingWebBrowserProjects.Projects.Keys.Contains(x));
                    updatedProjects.AddRange(await AddEntriesInOutstandingUpdatesDB(cid, newProjectsKeys.ToList(), inputData, ConfigurationSettings.OutstandingEntriesCollection));
                }
                else
                {
                    // With no pending rows at all, every incoming key counts as new.
                    var newProjectsKeys = inputData.Projects.Keys;
                    List<WebBrowserProjectObject> newProjects = await AddEntriesInOutstandingUpdatesDB(cid, newProjectsKeys.ToList(), inputData, ConfigurationSettings.OutstandingEntriesCollection);
                    updatedProjects.AddRange(newProjects);
                }
            }

            // Deletion marking needs the incoming key list; without it, pending rows are left as
            // they are.
            if (inputData.ProjectsCurrentKeys != null)
            {
                List<WebBrowserProjectObject> deletedEntries = await UpdateDeletedEntriesInDB(cid, inputData, outstandingWebBrowserProjects);
                updatedProjects.AddRange(deletedEntries);
            }
            return outstandingWebBrowserProjects;
        }

        /// <summary>
        /// Device-collection counterpart of UpdateOutstandingProjectsInDB. Existing keys are merged
        /// with removePasswords fixed to false, and new keys borrow ids from matching outstanding
        /// rows. Dropped keys are physically deleted through DeleteEntriesInDB, which can also
        /// clear pending IsDeleted markers in the outstanding collection.
        /// </summary>
        private async Task<UiWebBrowserProjects> UpdateDeviceProjectsInDB(string cid, UiWebBrowserProjects inputData)
        {
            UiWebBrowserProjects deviceWebBrowserProjects = new UiWebBrowserProjects();
            deviceWebBrowserProjects.Projects = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
            deviceWebBrowserProjects.ProjectsCurrentKeys = (deviceWebBrowserProjects.Projects != null && deviceWebBrowserProjects.Projects.Any()) ?
                    deviceWebBrowserProjects.Projects.Keys.ToList() : null;
            List<WebBrowserProjectObject> updatedProjects = new List<WebBrowserProjectObject>();
            if (inputData.Projects != null && inputData.Projects.Any())
            {
                if (deviceWebBrowserProjects.Projects != null && deviceWebBrowserProjects.Projects.Any())
                {
                    var updatedProjectsKeys = inputData.Projects.Keys.Where(x => deviceWebBrowserProjects.Projects.Keys.Contains(x));
                    updatedProjects = await UpdateExistingEntries(cid, updatedProjectsKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection, false);
                    var newProjectsKeys = inputData.Projects.Keys.Where(x => !deviceWebBrowserProjects.Projects.Keys.Contains(x));
                    updatedProjects.AddRange(await AddEntriesInDeviceDB(cid, newProjectsKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection));
                }
                else
                {
                    var newProjectsKeys = inputData.Projects.Keys;
                    List<WebBrowserProjectObject> newProjects = await AddEntriesInDeviceDB(cid, newProjectsKeys.ToList(), inputData, ConfigurationSettings.DeviceEntriesCollection);
                    updatedProjects.AddRange(newProjects);
                }
            }
            // Only runs when the device sent a key list. A report carrying Projects alone adds and
            // merges entries but never deletes any.
            if (inputData.ProjectsCurrentKeys != null)
            {
                var deletedEntries = await DeleteEntriesInDB(cid, inputData, deviceWebBrowserProjects);
                var deletedProjects = deletedEntries;
                updatedProjects.RemoveAll(x => deletedProjects.Exists(d => d.FileName == x.FileName));
            }
            return deviceWebBrowserProjects;
        }

        /// <summary>
        /// Deletes every device-collection row for the cid and returns the snapshot's values.
        /// Passing the snapshot keys as both the delete list and the allowed list makes every
        /// stored key eligible. Pending rows in the outstanding collection are left untouched.
        /// </summary>
        private async Task<List<WebBrowserProjectObject>> DeleteAllEntriesFromDeviceDB(string cid)
        {
            var deletedProjects = new List<WebBrowserProjectObject>();
            UiWebBrowserProjects deviceWebBrowserProjects = new UiWebBrowserProjects();
            deviceWebBrowserProjects.Projects = GetEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection);
            deviceWebBrowserProjects.ProjectsCurrentKeys = (deviceWebBrowserProjects.Projects != null && deviceWebBrowserProjects.Projects.Any()) ?
                    deviceWebBrowserProjects.Projects.Keys.ToList() : null;
            if (deviceWebBrowserProjects.ProjectsCurrentKeys != null && deviceWebBrowserProjects.ProjectsCurrentKeys.Any())
            {
                await DeleteEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, deviceWebBrowserProjects.ProjectsCurrentKeys, deviceWebBrowserProjects.ProjectsCurrentKeys);
            }
            if (deviceWebBrowserProjects.Projects != null && deviceWebBrowserProjects.Projects.Any())
            {
                foreach (var entry in deviceWebBrowserProjects.Projects)
                    deletedProjects.Add(entry.Value);
            }
            return deletedProjects;
        }

        /// <summary>
        /// Physically removes keys the device no longer reports. The candidates are the device
        /// snapshot keys plus outstanding keys already flagged IsDeleted; the deletions are the
        /// candidates missing from data.ProjectsCurrentKeys. Example: device {a,b}, outstanding a
        /// (deleted) and c (not deleted), keys [b] give deletions [a]. a is removed from both
        /// collections, and c, a pending add, survives. The caller must pass a non-null
        /// ProjectsCurrentKeys.
        /// </summary>
        private async Task<List<WebBrowserProjectObject>> DeleteEntriesInDB(string cid, UiWebBrowserProjects data, UiWebBrowserProjects deviceWebBrowserProjects)
        {       
            List<string> deviceWebBrowserProjectsCurrentKeys = null, deletedProjectsKeys = null;
            List<WebBrowserProjectObject> deletedProjects = new List<WebBrowserProjectObject>();
            List<string> inputDataWebBrowserProjectsCurrentKeys;
            if (data.Projects != null)
                inputDataWebBrowserProjectsCurrentKeys = data.Projects.Keys.ToList();
            var oustandingUpdatesWebBrowserProjects = new UiWebBrowserProjects();
            oustandingUpdatesWebBrowserProjects.Projects = GetEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection);
            // Only pending deletions count here, so outstanding rows that are pending additions or
            // edits are never removed by a device report.
            var outstandingWebBrowserProjectsDeletedKeys = (oustandingUpdatesWebBrowserProjects.Projects != null && oustandingUpdatesWebBrowserProjects.Projects.Any()) ?
                    oustandingUpdatesWebBrowserProjects.Projects.Where(x => x.Value.IsDeleted == true).Select(x => x.Key).ToList() : null;
            if (deviceWebBrowserProjects.Projects != null)
                deviceWebBrowserProjectsCurrentKeys = deviceWebBrowserProjects.Projects.Keys.ToList();
            var allProjectsCurrentKeys = GetUnionOfCurrentKeys(deviceWebBrowserProjectsCurrentKeys, outstandingWebBrowserProjectsDeletedKeys);

            if (allProjectsCurrentKeys != null)
                deletedProjectsKeys = allProjectsCurrentKeys.ToList().Where(x => !data.ProjectsCurrentKeys.Contains(x)).ToList();
            if (deletedProjectsKeys != null && deletedProjectsKeys.Any())
            {
                // The allowed-key argument limits each delete to its own collection's candidates.
                // Device rows are removed only for keys in the device snapshot, and outstanding
                // rows only for keys flagged IsDeleted there.
                var deletedEntriesInDeviceDB = await DeleteEntriesFromDB(cid, ConfigurationSettings.DeviceEntriesCollection, deletedProjectsKeys, deviceWebBrowserProjectsCurrentKeys);
                var deletedEntriesInOustandingDB = await DeleteEntriesFromDB(cid, ConfigurationSettings.OutstandingEntriesCollection, deletedProjectsKeys, outstandingWebBrowserProjectsDeletedKeys);
                deletedProjects.AddRange(deletedEntriesInDeviceDB);
                deletedProjects.AddRange(deletedEntriesInOustandingDB);
            }

            return deletedProjects;
        }

        /// <summary>
        /// Portal-side deletion marking. The device's keys come from the ProjectsCurrentKeys stored
        /// on the device document's header, not from entry rows. Keys missing from the incoming
        /// list are flagged IsDeleted if already pending, or get a new tombstone row in the
        /// outstanding collection otherwise. Example: header [a,b], pending {c}, incoming [b] flags
        /// c and creates a tombstone for a.
        /// </summary>
        private static async Task<List<WebBrowserProjectObject>> UpdateDeletedEntriesInDB(string cid, UiWebBrowserProjects data, UiWebBrowserProjects outstandingWebBrowserProjects)
        {
            List<string> deviceWebBrowserProjectCurrentKeys = null, outstandingWebBrowserProjectCurrentKeys = null;

            List<string> deletedProjectsKeys = null;
            List<WebBrowserProjectObject> deletedProjects = new List<WebBrowserProjectObject>();
            // Reads the whole device document to get the header, and takes the first match for the
            // cid.
            var device = DIResolver.DocDB.Get<JObject>("Devices", "SELECT * FROM c where c.cid ='" + EscapeQueryValue(cid) + "'").ToList().FirstOrDefault();
            UiWebBrowserProjects deviceWebBrowserProjects = null;

            if (device != null && device?.Type != JTokenType.Null)
                deviceWebBrowserProjects = JsonConvert.DeserializeObject<UiWebBrowserProjects>(JsonConvert.SerializeObject(device["UiWebBrowserProjects"]));
            if (deviceWebBrowserProjects != null && deviceWebBrowserProjects.ProjectsCurrentKeys != null)
                deviceWebBrowserProjectCurrentKeys = deviceWebBrowserProjects.ProjectsCurrentKeys.ToList();
            if (outstandingWebBrowserProjects.Projects != null)
                outstandingWebBrowserProjectCurrentKeys = outstandingWebBrowserProjects.Projects.Keys.ToList();
            var allProjectsCurrentKeys = GetUnionOfCurrentKeys(deviceWebBrowserProjectCurrentKeys, outstandingWebBrowserProjectCurrentKeys);

            if (allProjectsCurrentKeys != null)
                deletedProjectsKeys = allProjectsCurrentKeys.ToList().Where(x => !data.ProjectsCurrentKeys.Contains(x)).ToList();

            if (deletedProjectsKeys != null && deletedProjectsKeys.Any())
            {
                foreach (var deletedProjectKey in deletedProjectsKeys)
                {
                    // A pending row is updated in place; otherwise a tombstone is created so the
                    // pending set records the deletion.
                    if (outstandingWebBrowserProjectCurrentKeys != null && outstandingWebBrowserProjectCurrentKeys.Contains(deletedProjectKey))
                    {
                        // The row is read inside the lambda, so each invocation starts from the
                        // currently stored document and its ETag.
                        var updatedDeletedEntry = await Retry.Do(_retryCount,
                                                          TimeSpan.FromSeconds(_retryInterval),
                                                          DIResolver.Log,
                                                          async () =>
                                                          {
                                                              var query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" +
                                                                          typeof(WebBrowserProjectObject).Name + "' and c.FileName='" + EscapeQueryValue(deletedProjectKey) + "'";
                                                              var deletedEntry = DictionaryEntries.GetEntry<WebBrowserProjectObject>(ConfigurationSettings.OutstandingEntriesCollection, query);
                                                              // A row that is already flagged yields null and is
                                                              // left out of the result, so repeated portal edits
                                                              // do not rewrite it.
                                                              if (deletedEntry.IsDeleted == false)
                                                              {
                                                                  deletedEntry.IsDeleted = true;
                                                                  await DictionaryEntries.UpsertEntryIfNotModified(
                                                                    ConfigurationSettings.OutstandingEntriesCollection, deletedEntry);
                                                                  return deletedEntry;
                                                              }
                                                              return null;
                                                          });
                        if (updatedDeletedEntry != null)
                            deletedProjects.Add(updatedDeletedEntry);
                    }
                    else
                    {
                        // The tombstone carries only FileName, the IsDeleted flag, an id and the
                        // metadata set below.
                        var deleteEntry = new WebBrowserProjectObject();
                        deleteEntry.FileName = deletedProjectKey;
                        deleteEntry.IsDeleted = true;
                        var query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" +
                                    typeof(WebBrowserProjectObject).Name + "' and c.FileName='" + EscapeQueryValue(deletedProjectKey) + "'";
                        var existingentry = DictionaryEntries.GetEntry<WebBrowserProjectObject>(ConfigurationSettings.DeviceEntriesCollection, query);
                        // Reusing the device row's id keeps the same id for this FileName in both
                        // collections. A new Guid is used only when no device row exists.
                        if (existingentry != null)
                            deleteEntry.id = existingentry.id;
                        else
                            deleteEntry.id = Guid.NewGuid();
                        DictionaryEntries.SetEntryMetadata(cid, deleteEntry);
                        await DictionaryEntries.UpsertEntryIfNotModified(
                            ConfigurationSettings.OutstandingEntriesCollection, deleteEntry);
                        deletedProjects.Add(deleteEntry);
                    }
                }
            }

            return deletedProjects;
        }

        /// <summary>
        /// Combines two optional key lists. LINQ Union drops duplicates and keeps first-seen order,
        /// so [a,b] and [b,c] give [a,b,c]. When one side is null, the other list instance is
        /// returned as is, and two nulls give null.
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceWebBrowserProjectsCurrentKeys,
                                                          List<string> outstandingWebBrowserProjectsCurrentKeys)
        {
            List<string> allProjectsCurrentKeys = null;
            if (deviceWebBrowserProjectsCurrentKeys != null && outstandingWebBrowserProjectsCurrentKeys != null)
                allProjectsCurrentKeys = deviceWebBrowserProjectsCurrentKeys.Union(outstandingWebBrowserProjectsCurrentKeys).ToList();
            else if (deviceWebBrowserProjectsCurrentKeys != null)
                allProjectsCurrentKeys = deviceWebBrowserProjectsCurrentKeys;
            else if (outstandingWebBrowserProjectsCurrentKeys != null)
                allProjectsCurrentKeys = outstandingWebBrowserProjectsCurrentKeys;
            return allProjectsCurrentKeys;
        }

        /// <summary>
        /// Merges incoming values onto stored rows key by key, using DocumentMerge with SetPartial
        /// and the caller's removePasswords flag. It clears IsDeleted, so an edit revives an entry
        /// pending deletion. Each key is handled in its own Retry.Do call, and the read happens
        /// inside the lambda so that every invocation merges onto the current stored row. Keys must
        /// be present in data.Projects.
        /// </summary>
        private static async Task<List<WebBrowserProjectObject>> UpdateExistingEntries(string cid, List<string> existingProjectsKeys,
                                                                                  UiWebBrowserProjects data, string collection, bool removePasswords = false)
        {
            List<WebBrowserProjectObject> updatedProjects = new List<WebBrowserProjectObject>();
            foreach (var key in existingProjectsKeys)
            {
                var updatedProject = await Retry.Do(_retryCount,
                                                    TimeSpan.FromSeconds(_retryInterval),
                                                    DIResolver.Log,
                                                    async () =>
                                                    {
                                                        var query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" +
    typeof(WebBrowserProjectObject).Name + "' and c.FileName='" + EscapeQueryValue(key) + "'";
                                                        var dbEntry = DictionaryEntries.GetEntry<WebBrowserProjectObject>(collection, query);
                                                        var updatedDictionaryEntry = DocumentMerge.Merge(dbEntry, data.Projects[key], string.Empty,
                                                                                                         DeviceOperation.OperationEnum.SetPartial, DIResolver.Log, removePasswords);
                                                        // The merged object is the one upserted and
                                                        // returned. IsDeleted is forced to false after the
                                                        // merge so that a stored true flag cannot survive.
                                                        dbEntry = updatedDictionaryEntry;
                                                        dbEntry.IsDeleted = false;
                                                        await DictionaryEntries.UpsertEntryIfNotModified(
                                                            collection, dbEntry);
                                                        return dbEntry;
                                                    });
                updatedProjects.Add(updatedProject);
            }
            return updatedProjects;
        }

        /// <summary>
        /// Overwrites stored rows wholesale with the incoming objects, unlike the merge in
        /// UpdateExistingEntries. The stored id and ETag are copied across so that the upsert
        /// targets the same document and the if-not-modified check compares against the version
        /// just read.
        /// </summary>
        private static async Task<List<WebBrowserProjectObject>> ReplaceExistingEntriesInDB(string cid, List<string> existingProjectsKeys, 
                                                                                            UiWebBrowserProjects data, string collection)
        {
            List<WebBrowserProjectObject> updatedProjects = new List<WebBrowserProjectObject>();
            foreach (var key in existingProjectsKeys)
            {
                var replacedEntry = await Retry.Do(_retryCount,
                                                        TimeSpan.FromSeconds(_retryInterval),
                                                        DIResolver.Log,
                                                        async () =>
                                                        {
                                                            var replaceEntry = new WebBrowserProjectObject();
                                                            replaceEntry = data.Projects[key];
                                                            // Metadata is set before the stored id and ETag are
                                                            // copied, so those two values come from the database
                                                            // row, not from SetEntryMetadata.
                                                            DictionaryEntries.SetEntryMetadata(cid, replaceEntry);
                                                            var query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" +
                                                            typeof(WebBrowserProjectObject).Name + "' and c.FileName='" + EscapeQueryValue(key) + "'";
                                                            var dbEntry = DictionaryEntries.GetEntry<WebBrowserProjectObject>(collection, query);
                                                            replaceEntry.id = dbEntry.id;
                                                            replaceEntry.IsDeleted = false;
                                                            replaceEntry.ETag = dbEntry.ETag;
                                                            await DictionaryEntries.UpsertEntryIfNotModified(
                                                                collection, replaceEntry);
                                                            return replaceEntry;
                                                        });
                updatedProjects.Add(replacedEntry);
            }
            return updatedProjects;
        }

        /// <summary>
        /// Inserts pending rows for keys not yet pending, writing to the given collection. The id
        /// is taken from the device row of the same FileName when one exists, so a later device
        /// report addresses the same id. These writes are not wrapped in Retry.Do.
        /// </summary>
        private static async Task<List<WebBrowserProjectObject>> AddEntriesInOutstandingUpdatesDB(string cid, IEnumerable<string> newProjectsKeys, UiWebBrowserProjects data, string collection)
        {
            List<WebBrowserProjectObject> newProjects = new List<WebBrowserProjectObject>();
            foreach (var key in newProjectsKeys)
            {
                var query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" +
                                                   typeof(WebBrowserProjectObject).Name + "' and c.FileName='" + EscapeQueryValue(key) + "'";
                // The lookup always goes to the device collection, whatever collection the rows
                // are written to.
                var existingEntry = DictionaryEntries.GetEntry<WebBrowserProjectObject>(ConfigurationSettings.DeviceEntriesCollection, query);
                var newEntry = data.Projects[key];
                if (existingEntry != null)
                    newEntry.id = existingEntry.id;
                else
                    newEntry.id = Guid.NewGuid();
                DictionaryEntries.SetEntryMetadata(cid, newEntry);
                newEntry.IsDeleted = false;
              
                newProjects.Add(newEntry);
                await DictionaryEntries.UpsertEntryIfNotModified(collection, newEntry);
            }
            return newProjects;
        }

        /// <summary>
        /// Mirror of AddEntriesInOutstandingUpdatesDB for device writes. The id is taken from a
        /// pending outstanding row of the same FileName when present, else a new Guid, and the row
        /// is written to the given collection with IsDeleted cleared.
        /// </summary>
        private static async Task<List<WebBrowserProjectObject>> AddEntriesInDeviceDB(string cid, IEnumerable<string> newProjectsKeys, UiWebBrowserProjects data, string collection)
        {
            List<WebBrowserProjectObject> newProjects = new List<WebBrowserProjectObject>();
            foreach (var key in newProjectsKeys)
            {
                var query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" +
                                                   typeof(WebBrowserProjectObject).Name + "' and c.FileName='" + EscapeQueryValue(key) + "'";
                var existingentry = DictionaryEntries.GetEntry<WebBrowserProjectObject>(ConfigurationSettings.OutstandingEntriesCollection, query);
                var newEntry = data.Projects[key];
                if (existingentry != null)
                    newEntry.id = existingentry.id;
                else
                    newEntry.id = Guid.NewGuid();
                DictionaryEntries.SetEntryMetadata(cid, newEntry);
                newEntry.IsDeleted = false;
                newProjects.Add(newEntry);
                await DictionaryEntries.UpsertEntryIfNotModified(collection, newEntry);
            }
            return newProjects;
        }

        /// <summary>
        /// Deletes rows by id for keys that also appear in webBrowserProjectsCurrentKeys, and
        /// returns only the rows actually found and deleted. With a null allowed list nothing is
        /// deleted. Example: keys [a,c] with allowed [a,b] look up and delete only a.
        /// </summary>
        private static async Task<List<WebBrowserProjectObject>> DeleteEntriesFromDB(string cid, string collection, List<string> deletedProjectsKeys, 
            List<string> webBrowserProjectsCurrentKeys)
        {
            List<WebBrowserProjectObject> deletedProjects = new List<WebBrowserProjectObject>();
            var query = "";
            foreach (var deletedProjectKey in deletedProjectsKeys)
            {
                query = "select * from c where c.cid = '" + EscapeQueryValue(cid) + "' and c.PropertyType = '" +
                                                                        typeof(WebBrowserProjectObject).Name + "' and c.FileName='" + EscapeQueryValue(deletedProjectKey) + "'";
                if (webBrowserProjectsCurrentKeys != null && webBrowserProjectsCurrentKeys.Contains(deletedProjectKey))
                {
                    var deletedEntry = DictionaryEntries.GetEntry<WebBrowserProjectObject>(collection, query);
                    if (deletedEntry != null)
                    {
                        await DictionaryEntries.DeleteEntry(deletedEntry.id.ToString(), collection, cid);
                        deletedProjects.Add(deletedEntry);
                    }
                }
            }         
            return deletedProjects;
        }

        /// <summary>
        /// Prepares a value for a single-quoted query literal. Backslashes are doubled first, then
        /// each quote gets a backslash, so O'Neil\x becomes O\'Neil\\x. Reversing the order would
        /// double the backslashes just added for the quotes. Null stays null, which the string
        /// concatenations above render as an empty literal.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

    }
}
