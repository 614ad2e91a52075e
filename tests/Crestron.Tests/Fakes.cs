using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Utilities;
using Crestron.Utilities.DynamicSettings;
using System.Text.RegularExpressions;
using Microsoft.Azure.CosmosDB.BulkExecutor.BulkUpdate;
using Newtonsoft.Json.Linq;

namespace Crestron.Tests
{
    /// <summary>Collects what the library logs.</summary>
    public class ListLog : ILog
    {
        public readonly List<string> Lines = new List<string>();

        public void Write(string Message, string AccountId = "", string GroupId = "", string UserId = "", string DeviceId = "", string PolicyId = "", string LicenseId = "", string TagIds = "", string DocumentDBDatabaseName = "", string DocumentDBCollectionName = "", string CorrelationId = "", NameValueCollection CustamParams = null, Log.Severity Severity = Log.Severity.Trace, MessageDirection messageDirection = MessageDirection.NA, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
            => Lines.Add(Severity + ": " + Message);

        public void Write(string Message, Log.Severity severity, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
            => Lines.Add(severity + ": " + Message);

        public void WriteException(Exception exception, string Message = "", string AccountId = "", string GroupId = "", string UserId = "", string DeviceId = "", string PolicyId = "", string LicenseId = "", string TagIds = "", string DocumentDBDatabaseName = "", string DocumentDBCollectionName = "", string CorrelationId = "", NameValueCollection CustamParams = null, Log.Severity Severity = Log.Severity.Exception, MessageDirection messageDirection = MessageDirection.NA, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
            => Lines.Add("Exception: " + exception.Message);

        public void TrackMetric(string Name, double Value) { }

        public void Write<T>(string Message, T item, string AccountId = "", string GroupId = "", string UserId = "", string DeviceId = "", string PolicyId = "", string LicenseId = "", string TagIds = "", string DocumentDBDatabaseName = "", string DocumentDBCollectionName = "", string CorrelationId = "", NameValueCollection CustamParams = null, Log.Severity Severity = Log.Severity.Trace, MessageDirection messageDirection = MessageDirection.NA, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
            => Lines.Add(Severity + ": " + Message);

        public void WriteEvent(string Message, string AccountId = "", string GroupId = "", string UserId = "", string DeviceId = "", string PolicyId = "", string LicenseId = "", string TagIds = "", string DocumentDBDatabaseName = "", string DocumentDBCollectionName = "", string CorrelationId = "", NameValueCollection CustamParams = null, Log.Severity Severity = Log.Severity.Trace, MessageDirection messageDirection = MessageDirection.NA, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
            => Lines.Add(Severity + ": " + Message);

        public void Flush() { }

        public void RegisterWithDynamicSettingsListener(IDynamicSettingsListener dynamicSettingsListener) { }
    }

    /// <summary>Settings held in a dictionary.</summary>
    public class DictionaryConfig : microservice_configManagerLib.IConfigManager
    {
        public Dictionary<string, string> AppSettings { get; set; } = new Dictionary<string, string>();

        public string this[string key] => AppSettings.TryGetValue(key, out var value) ? value : string.Empty;
    }

    /// <summary>
    /// Documents kept per collection and replaced by id. A query keeps the documents whose fields
    /// equal every `x.Field = 'value'` or `x.Field = @param` it names and, for `select c.Field` or
    /// `select value c.Field`, returns only that field; documents are read back as the asked type.
    /// </summary>
    public class MemoryDocDB : IDocDB
    {
        public readonly Dictionary<string, List<object>> Collections = new Dictionary<string, List<object>>();
        public readonly List<string> Queries = new List<string>();

        public void Add(string collection, object document)
        {
            if (!Collections.TryGetValue(collection, out var list)) Collections[collection] = list = new List<object>();
            var id = (string)JObject.FromObject(document)["id"];
            if (id != null) list.RemoveAll(d => (string)JObject.FromObject(d)["id"] == id);
            list.Add(document);
        }

        public IQueryable<T> Get<T>(string CollectionName, string Query, params object[] parameters)
        {
            Queries.Add(Query);
            var docs = (Collections.TryGetValue(CollectionName, out var list) ? list : new List<object>()).Select(d => d as JObject ?? JObject.FromObject(d));
            foreach (Match term in Regex.Matches(Query ?? "", @"(\w+)\s*\)?\s*=\s*('([^']*)'|@\w+)"))
            {
                var field = term.Groups[1].Value;
                var value = term.Groups[3].Success ? term.Groups[3].Value : Convert.ToString(parameters[Array.IndexOf(parameters, term.Groups[2].Value) + 1]);
                docs = docs.Where(d => string.Equals((string)d[field], value, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            var select = Regex.Match(Query ?? "", @"select\s+(value\s+)?\w+\.(\w+)\s+from", RegexOptions.IgnoreCase);
            if (select.Success && select.Groups[1].Success) return docs.Select(d => d[select.Groups[2].Value].ToObject<T>()).ToList().AsQueryable();
            if (select.Success) docs = docs.Select(d => new JObject { [select.Groups[2].Value] = d[select.Groups[2].Value] }).ToList();
            return docs.Select(d => d is T same ? same : d.ToObject<T>()).ToList().AsQueryable();
        }

        public IQueryable<T> Get<T>(string CollectionName)
            => (Collections.TryGetValue(CollectionName, out var list) ? list.Select(d => d is T same ? same : JObject.FromObject(d).ToObject<T>()) : Enumerable.Empty<T>()).ToList().AsQueryable();

        public Task CreateDatabaseIfNotExists() => Task.CompletedTask;
        public void CreateCollectionIfNotExists(string CollectionName, string[] IndexPaths, string[] PartitionKeyPaths) { }

        public Task<T> Create<T>(string CollectionName, T Document) { Add(CollectionName, Document); return Task.FromResult(Document); }
        public Task<T> Upsert<T>(string CollectionName, T Document) { Add(CollectionName, Document); return Task.FromResult(Document); }
        public Task<T> Update<T>(string DocumentId, string CollectionName, T Document) { Add(CollectionName, Document); return Task.FromResult(Document); }
        public Task<T> UpdateIfNotModified<T>(string DocumentId, string CollectionName, T Document) { Add(CollectionName, Document); return Task.FromResult(Document); }
        public Task<T> UpsertIfNotModified<T>(string CollectionName, T Document) { Add(CollectionName, Document); return Task.FromResult(Document); }
        public Task<bool> Delete(string DocumentId, string CollectionName, object PartitionKey = null)
            => Task.FromResult(Collections.TryGetValue(CollectionName, out var list) && list.RemoveAll(d => (string)JObject.FromObject(d)["id"] == DocumentId) > 0);
        public Task<bool> DeleteWithNullPartition(string DocumentId, string CollectionName) => Task.FromResult(true);
        public Task BulkImport(string collectionName, List<object> importItemsInBatch) => Task.CompletedTask;
        public Task BulkUpdate(string collectionName, List<UpdateItem> updateItemsInBatch) => Task.CompletedTask;
        public Task BulkDelete(string collectionName, List<Tuple<String, string>> deletedItemsInBatch) => Task.CompletedTask;
    }
}
