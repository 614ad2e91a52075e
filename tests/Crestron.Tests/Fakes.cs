using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Utilities;
using Crestron.Utilities.DynamicSettings;
using Microsoft.Azure.CosmosDB.BulkExecutor.BulkUpdate;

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
    /// Documents kept per collection. A query returns the stored documents of the asked type, only
    /// those with that id when it names one (id='...').
    /// </summary>
    public class MemoryDocDB : IDocDB
    {
        public readonly Dictionary<string, List<object>> Collections = new Dictionary<string, List<object>>();
        public readonly List<string> Queries = new List<string>();

        public void Add(string collection, object document)
        {
            if (!Collections.TryGetValue(collection, out var list)) Collections[collection] = list = new List<object>();
            list.Add(document);
        }

        public Task CreateDatabaseIfNotExists() => Task.CompletedTask;
        public void CreateCollectionIfNotExists(string CollectionName, string[] IndexPaths, string[] PartitionKeyPaths) { }

        public IQueryable<T> Get<T>(string CollectionName, string Query, params object[] parameters)
        {
            Queries.Add(Query);
            var id = System.Text.RegularExpressions.Regex.Match(Query ?? "", @"\bid\s*\)?\s*=\s*'([^']*)'", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var all = Get<T>(CollectionName);
            if (!id.Success) return all;
            return all.ToList().Where(d => string.Equals((string)Newtonsoft.Json.Linq.JObject.FromObject(d)["id"], id.Groups[1].Value, StringComparison.OrdinalIgnoreCase)).AsQueryable();
        }

        public IQueryable<T> Get<T>(string CollectionName)
            => (Collections.TryGetValue(CollectionName, out var list) ? list.OfType<T>() : Enumerable.Empty<T>()).ToList().AsQueryable();

        public Task<T> Create<T>(string CollectionName, T Document) { Add(CollectionName, Document); return Task.FromResult(Document); }
        public Task<T> Upsert<T>(string CollectionName, T Document) { Add(CollectionName, Document); return Task.FromResult(Document); }
        public Task<T> Update<T>(string DocumentId, string CollectionName, T Document) { Add(CollectionName, Document); return Task.FromResult(Document); }
        public Task<T> UpdateIfNotModified<T>(string DocumentId, string CollectionName, T Document) { Add(CollectionName, Document); return Task.FromResult(Document); }
        public Task<T> UpsertIfNotModified<T>(string CollectionName, T Document) { Add(CollectionName, Document); return Task.FromResult(Document); }
        public Task<bool> Delete(string DocumentId, string CollectionName, object PartitionKey = null) => Task.FromResult(true);
        public Task<bool> DeleteWithNullPartition(string DocumentId, string CollectionName) => Task.FromResult(true);
        public Task BulkImport(string collectionName, List<object> importItemsInBatch) => Task.CompletedTask;
        public Task BulkUpdate(string collectionName, List<UpdateItem> updateItemsInBatch) => Task.CompletedTask;
        public Task BulkDelete(string collectionName, List<Tuple<String, string>> deletedItemsInBatch) => Task.CompletedTask;
    }
}
