/*
 * Generic document access for Cosmos DB collections: parameterised and unfiltered queries, create,
 * upsert, replace, delete, and bulk import, update and delete. Single-document writes and bulk
 * imports and updates first pass the documents through MaskPasswords, which alters only the
 * devices, deviceentries and policies collections. Queries, creates and upserts locate the
 * collection through GetCollectionSelfLink, which can create it. Replace and delete calls build
 * the document URI from the database and collection names instead. Bulk operations use a
 * BulkExecutor cached per collection name, built on a DocumentCollection that is also cached per
 * name. Failures are logged through DocDBDIResolver.Log and rethrown.
 */
using Microsoft.Azure.CosmosDB.BulkExecutor;
using Microsoft.Azure.Documents;
using Microsoft.Azure.Documents.Client;
using Microsoft.Azure.Documents.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Crestron.Utilities.DeviceDBOperations.Helpers;
using Microsoft.Azure.CosmosDB.BulkExecutor.BulkUpdate;
using Microsoft.Azure.CosmosDB.BulkExecutor.BulkDelete;
using Microsoft.Azure.CosmosDB.BulkExecutor.BulkImport;
using microservice_configManagerLib;
using System.Collections.Specialized;
using Newtonsoft.Json;

namespace Crestron.Utilities
{
    public partial class DocDB : IDocDB
    {
        /// <summary>
        /// These names are lower-case because MaskPasswords lowercases the incoming collection name
        /// before comparing it with them.
        /// </summary>
        private const string deviceCollectionName = "devices";
        private const string deviceEntriesCollectionName = "deviceentries";
        private const string policiesCollectionName = "policies";
        /// <summary>
        /// Parameters come as alternating name/value pairs that GetSqlParameterCollection turns
        /// into SQL parameters. The query can span partitions.
        /// </summary>
        public IQueryable<T> Get<T>(string CollectionName, string Query, params object[] parameters)
        {
            try
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();

                SqlQuerySpec querySpec = null;
                // With a params array, a call that passes no extra arguments gets an empty array
                // rather than null. This branch then runs and builds an empty parameter
                // collection.
                if (parameters != null)
                {
                    querySpec = new SqlQuerySpec(Query, GetSqlParameterCollection(parameters));
                }
                else
                {
                    querySpec = new SqlQuerySpec(Query);
                }

                // CreateDocumentQuery is deferred: the query runs only when the caller enumerates
                // the result. Server errors at that point are raised to the caller and bypass this
                // catch. The self-link lookup can create the collection on first use.
                IQueryable<T> Result = Client.CreateDocumentQuery<T>(
                    GetCollectionSelfLink(CollectionName),
                    querySpec,
                    new FeedOptions { EnableCrossPartitionQuery = true }
                );
                watch.Stop();

                return Result;
            }
            catch (Exception err)
            {
                DocDBDIResolver.Log.WriteException(err);
                throw;
            }
        }

        /// <summary>
        /// Returns a deferred query over every document in the collection, across partitions.
        /// </summary>
        public IQueryable<T> Get<T>(string CollectionName)
        {
            try
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();
                IQueryable<T> Result = Client.CreateDocumentQuery<T>(GetCollectionSelfLink(CollectionName),
                    new FeedOptions { EnableCrossPartitionQuery = true });
                watch.Stop();

                return Result;
            }
            catch (Exception err)
            {
                DocDBDIResolver.Log.WriteException(err);
                throw;
            }
        }

        /// <summary>
        /// Masks the document, inserts it through the collection self-link and returns the stored
        /// resource converted to T. A document whose id already exists makes the create call fail,
        /// and the error is logged and rethrown.
        /// </summary>
        public async Task<T> Create<T>(string CollectionName, T Document)
        {
            try
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();
                Document = MaskPasswords<T>(CollectionName, Document);
                DocDBDIResolver.Log.Write(string.Format("Creating Document: {0}", Document), databaseName: DocumentDBDatabaseName, collectionName: CollectionName);
                ResourceResponse<Document> doc = await Client.CreateDocumentAsync(
                    GetCollectionSelfLink(CollectionName),
                    Document);

                // The conversion from the returned Document to T goes through dynamic, so it is
                // bound at run time.
                T item = (dynamic)doc.Resource;
                watch.Stop();

                return item;
            }
            catch (Exception err)
            {
                DocDBDIResolver.Log.WriteException(err);
                throw;
            }
        }
        //UpSert Method

        public async Task<T> Upsert<T>(string CollectionName, T Document)
        {
            try
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();
                Document = MaskPasswords<T>(CollectionName, Document);
                DocDBDIResolver.Log.Write(string.Format("Creating Document: {0}", Document), databaseName: DocumentDBDatabaseName, collectionName: CollectionName);
                // Unlike Create, an existing document with the same id is replaced instead of
                // causing a conflict.
                ResourceResponse<Document> doc = await Client.UpsertDocumentAsync(
                    GetCollectionSelfLink(CollectionName),
                    Document);

                T item = (dynamic)doc.Resource;
                watch.Stop();

                return item;
            }
            catch (Exception err)
            {
                DocDBDIResolver.Log.WriteException(err);
                throw;
            }
        }

        /// <summary>
        /// The URI is built from names rather than from the cached self-link. A missing collection
        /// is therefore not created, and a missing document makes the replace fail.
        /// </summary>
        public async Task<T> Update<T>(string DocumentId, string CollectionName, T Document)
        {
            try
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();
                Document = MaskPasswords<T>(CollectionName, Document);
                DocDBDIResolver.Log.Write(string.Format("Updating Document: {0}", DocumentId), databaseName: DocumentDBDatabaseName, collectionName: CollectionName);
                ResourceResponse<Document> doc = await Client.ReplaceDocumentAsync(UriFactory.CreateDocumentUri(DocumentDBDatabaseName, CollectionName, DocumentId), Document);
                T item = (dynamic)doc.Resource;
                watch.Stop();

                return item;
            }
            catch (Exception err)
            {
                DocDBDIResolver.Log.WriteException(err);
                throw;
            }
        }

        /// <summary>
        /// The ETag is read from the document through dynamic, so T must expose an ETag member at
        /// run time. With IfMatch, the server rejects the replace when the stored document's etag
        /// differs, meaning it changed since it was read. That rejection is logged and rethrown,
        /// and the caller can re-read the document and retry.
        /// </summary>
        public async Task<T> UpdateIfNotModified<T>(string DocumentId, string CollectionName, T Document)
        {
            try
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();
                Document = MaskPasswords<T>(CollectionName, Document);
                DocDBDIResolver.Log.Write(string.Format("Updating Document: {0}", DocumentId), databaseName: DocumentDBDatabaseName, collectionName: CollectionName);
                dynamic dynamicDocument = Document;
                ResourceResponse<Document> doc = await Client.ReplaceDocumentAsync(UriFactory.CreateDocumentUri(DocumentDBDatabaseName, CollectionName, DocumentId),
                dynamicDocument, new RequestOptions { AccessCondition = new AccessCondition { Condition = dynamicDocument.ETag, Type = AccessConditionType.IfMatch } });
                T item = (dynamic)doc.Resource;
                watch.Stop();

                return item;
            }
            catch (DocumentClientException err)
            {
                DocDBDIResolver.Log.WriteException(err);
                throw;
            }
            catch (Exception err)
            {
                DocDBDIResolver.Log.WriteException(err);
                throw;
            }
        }

        /// <summary>
        /// A conditional upsert: IfMatch uses the document's own ETag, as in UpdateIfNotModified,
        /// while the collection is located through GetCollectionSelfLink as in Upsert.
        /// </summary>
        public async Task<T> UpsertIfNotModified<T>(string CollectionName, T Document)
        {
            try
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();
                Document = MaskPasswords<T>(CollectionName, Document);
                DocDBDIResolver.Log.Write(string.Format("Creating Document: {0}", Document), databaseName: DocumentDBDatabaseName, collectionName: CollectionName);
                dynamic dynamicDocument = Document;
                ResourceResponse<Document> doc = await Client.UpsertDocumentAsync(
                    GetCollectionSelfLink(CollectionName),
                    dynamicDocument, new RequestOptions { AccessCondition = new AccessCondition { Condition = dynamicDocument.ETag, Type = AccessConditionType.IfMatch } });

                T item = (dynamic)doc.Resource;
                watch.Stop();

                return item;
            }
            catch (DocumentClientException err)
            {
                DocDBDIResolver.Log.WriteException(err);
                throw;
            }
            catch (Exception err)
            {
                DocDBDIResolver.Log.WriteException(err);
                throw;
            }
        }

        /// <summary>
        /// A null list throws before anything else happens. The masked copy, not the caller's list,
        /// is what gets imported. The import runs in one task that is awaited before the method
        /// returns.
        /// </summary>
        public async Task BulkImport(string collectionName, List<object> importItemsInBatch)
        {
            if (importItemsInBatch == null)
                throw new ArgumentNullException("importItemsInBatch param value is null");

            importItemsInBatch = MaskDocumentsInBatch<object>(collectionName, importItemsInBatch);

            List<Task> tasks = new List<Task>();

            CancellationTokenSource tokenSource = new CancellationTokenSource();
            CancellationToken token = tokenSource.Token;

            // Reuses the executor cached for this collection name. Otherwise it creates and
            // initializes one.
            var bulkExecutor = await this.GetBulkExecutorIfExists(collectionName);

            BulkImportResponse bulkImportResponse = null;
            tasks.Add(Task.Run(async () =>
            {
                Trace.TraceInformation(string.Format("Executing bulk import for importItemsInBatch count {0}", importItemsInBatch.Count()));

                // Repeats the whole batch until the reported imported count reaches the batch
                // size, or until a pass imports no more than the pass before it. enableUpsert makes
                // documents that were already imported in an earlier pass
                // overwrite themselves instead of conflicting.
                long previousImported = -1;
                do
                {
                    // Example: a batch of 100 whose first pass reports 60 repeats, because 60 <
                    // 100 and 60 > -1. If the second pass reports 100 the loop ends; if it reports
                    // 60 again the loop also ends, because 60 is not greater than 60.
                    previousImported = bulkImportResponse?.NumberOfDocumentsImported ?? -1;
                    try
                    {
                        bulkImportResponse = await bulkExecutor.BulkImportAsync(
                           documents: importItemsInBatch,
                           enableUpsert: true,
                           disableAutomaticIdGeneration: false,
                           maxConcurrencyPerPartitionKeyRange: null,
                           maxInMemorySortingBatchSize: null,
                           cancellationToken: token);
                    }
                    catch (DocumentClientException de)
                    {
                        // Any failure ends the loop. It is logged and rethrown, so the
                        // awaiting caller sees the failure.
                        DocDBDIResolver.Log.Write("Document client exception for bulk import: {0}", de);
                        throw;
                    }
                    catch (Exception e)
                    {
                        DocDBDIResolver.Log.Write("Document client exception for bulk import: {0}", e);
                        throw;
                    }
                } while (bulkImportResponse.NumberOfDocumentsImported < importItemsInBatch.Count
                    && bulkImportResponse.NumberOfDocumentsImported > previousImported);
            }, token));

            // Wait for the tasks to complete           
            await Task.WhenAll(tasks);
        }

        public async Task BulkUpdate(string collectionName, List<UpdateItem> updateItemsInBatch)
        {
            if (updateItemsInBatch == null)
                throw new ArgumentNullException("updateItemsInBatch param value is null");

            // Update items are passed through MaskPasswords as well, so the three masked
            // collections are handled the same way here as in single-document writes.
            updateItemsInBatch = MaskDocumentsInBatch<UpdateItem>(collectionName, updateItemsInBatch);

            List<Task> tasks = new List<Task>();

            CancellationTokenSource tokenSource = new CancellationTokenSource();
            CancellationToken token = tokenSource.Token;

            var bulkExecutor = await this.GetBulkExecutorIfExists(collectionName);

            BulkUpdateResponse bulkUpdateResponse = null;
            tasks.Add(Task.Run(async () =>
            {
                Trace.TraceInformation(string.Format("Executing bulk update for updateItemsInBatch count {0}", updateItemsInBatch.Count()));
                // Like BulkImport, the whole update batch is resent until the updated count
                // reaches the item count or stops growing. Any exception stops the loop and is
                // logged and rethrown.
                long previousUpdated = -1;
                do
                {
                    previousUpdated = bulkUpdateResponse?.NumberOfDocumentsUpdated ?? -1;
                    try
                    {
                        bulkUpdateResponse = await bulkExecutor.BulkUpdateAsync(
                            updateItemsInBatch,
                            maxConcurrencyPerPartitionKeyRange: null,
                            maxInMemorySortingBatchSize: null,
                            cancellationToken: token);
                    }
                    catch (DocumentClientException de)
                    {
                        DocDBDIResolver.Log.Write("Document client exception for bulk update: {0}", de);
                        throw;
                    }
                    catch (Exception e)
                    {
                        DocDBDIResolver.Log.Write("Document client exception for bulk update: {0}", e);
                        throw;
                    }
                } while (bulkUpdateResponse.NumberOfDocumentsUpdated < updateItemsInBatch.Count
                    && bulkUpdateResponse.NumberOfDocumentsUpdated > previousUpdated);
            }, token));

            // Wait for the tasks to complete           
            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// The delete items are not masked. The call is made once, with no repeat loop, and the
        /// item count is passed alongside the list.
        /// </summary>
        public async Task BulkDelete(string collectionName, List<Tuple<string, string>> deletedItemsInBatch)
        {
            if (deletedItemsInBatch == null)
                throw new ArgumentNullException("deletedItemsInBatch param value is null");


            CancellationTokenSource tokenSource = new CancellationTokenSource();
            CancellationToken token = tokenSource.Token;

            var bulkExecutor = await this.GetBulkExecutorIfExists(collectionName);


            BulkDeleteResponse bulkDeleteResponse = null;
            try
            {
                // Failures are logged and rethrown, and the response is not inspected.
                bulkDeleteResponse = await bulkExecutor.BulkDeleteAsync(deletedItemsInBatch, deletedItemsInBatch.Count(), token);
            }
            catch (DocumentClientException de)
            {
                DocDBDIResolver.Log.Write("Document client exception for bulk delete: {0}", de);
                throw;
            }
            catch (Exception e)
            {
                DocDBDIResolver.Log.Write("Document client exception for bulk delete: {0}", e);
                throw;
            }
        }
        /// <summary>
        /// Each executor is initialized once and cached under the exact collection name. Unlike the
        /// self-link cache, these keys are case-sensitive. The executor is built on whatever
        /// GetCollectionIfExists returns.
        /// </summary>
        internal async Task<BulkExecutor> GetBulkExecutorIfExists(string collectionName)
        {
            DocumentCollection docCollection = this.GetCollectionIfExists(collectionName);

            BulkExecutor bulkExecutor;
            if (bulkExecutors.ContainsKey(collectionName))
            {
                bulkExecutor = bulkExecutors[collectionName];
            }
            else
            {
                bulkExecutor = new BulkExecutor(Client, docCollection);
                await bulkExecutor.InitializeAsync();
                bulkExecutors.Add(collectionName, bulkExecutor);
            }

            return bulkExecutor;
        }

        /// <summary>
        /// Finds the collection by Id through a collection feed query and does not create it.
        /// FirstOrDefault gives null when no collection matches, and that null is cached, so later
        /// calls for the same name return null without querying again.
        /// </summary>
        internal DocumentCollection GetCollectionIfExists(string collectionName)
        {
            DocumentCollection docCollection;
            if (documentCollections.ContainsKey(collectionName))
            {
                docCollection = documentCollections[collectionName];
            }
            else
            {
                docCollection =
                    Client.CreateDocumentCollectionQuery(UriFactory.CreateDatabaseUri(DocumentDBDatabaseName), null)
                    .Where(c => c.Id == collectionName)
                    .AsEnumerable()
                    .FirstOrDefault();

                documentCollections.Add(collectionName, docCollection);
            }

            return docCollection;
        }

        /// <summary>
        /// Holds lookup results by collection name, including null for names that were not found.
        /// </summary>
        private Dictionary<string, DocumentCollection> documentCollections = new Dictionary<string, DocumentCollection>();

        /// <summary>
        /// One initialized BulkExecutor per collection name.
        /// </summary>
        private Dictionary<string, BulkExecutor> bulkExecutors = new Dictionary<string, BulkExecutor>();

        /// <summary>
        /// Returns true on success. Every failure is logged and rethrown, so false is never
        /// returned.
        /// </summary>
        public async Task<bool> Delete(string DocumentId, string CollectionName, object PartitionKey = null)
        {
            try
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();
                DocDBDIResolver.Log.Write(string.Format("Deleting Document: Id: {0}", DocumentId), databaseName: DocumentDBDatabaseName, collectionName: CollectionName);
                RequestOptions options = null;
                // Without a partition key, options stays null and the delete is sent with no
                // partition key.
                if (PartitionKey != null)
                {
                    options = new RequestOptions();
                    options.PartitionKey = new PartitionKey(PartitionKey);
                }
                ResourceResponse<Document> doc = await Client.DeleteDocumentAsync(
                    UriFactory.CreateDocumentUri(DocumentDBDatabaseName, CollectionName, DocumentId), options);
                watch.Stop();

                return true;
            }
            catch (Exception err)
            {
                DocDBDIResolver.Log.WriteException(err);
                throw;
            }
        }
        /// <summary>
        /// Delete's document by setting Null value to the Partiton key for which the documents were created for(by default).
        /// If the collection is not partitioned, this will work too.
        /// </summary>
        /// <param name="DocumentId">Id of the document that needs to be deleted</param>
        /// <param name="CollectionName">Name of the collection from which the document needs to be deleted</param>
        /// <returns></returns>
        public async Task<bool> DeleteWithNullPartition(string DocumentId, string CollectionName)
        {
            try
            {
                DocDBDIResolver.Log.Write(string.Format("Deleting Document with null partition: Id: {0}", DocumentId), databaseName: DocumentDBDatabaseName, collectionName: CollectionName);
                var options = new RequestOptions();
                options.PartitionKey = new PartitionKey(null);
                ResourceResponse<Document> doc = await Client.DeleteDocumentAsync(
                    UriFactory.CreateDocumentUri(DocumentDBDatabaseName, CollectionName, DocumentId), options);
                return true;
            }
            catch (Exception err)
            {
                DocDBDIResolver.Log.WriteException(err);
                throw;
            }
        }

        private SqlParameterCollection GetSqlParameterCollection(params object[] strParms)
        {
            if (strParms == null)
                return null;

            if (strParms.Length % 2 != 0)
                throw new ApplicationException("SetupParamsForSP: an odd number of params was presented; must be even");

            SqlParameterCollection sqlParms = new SqlParameterCollection();
            for (int i = 0; i < strParms.Length; i = i + 2)
            {
                // Calling GetType on a null element throws NullReferenceException, so a null value
                // must be passed as DBNull.Value.
                if (Type.GetTypeCode(strParms[i].GetType()) != TypeCode.String)
                    throw new ApplicationException(string.Format("SetupParamsForSP: the name item must be a string, but is {0}", strParms[i].GetType()));

                if (Type.GetTypeCode(strParms[i + 1].GetType()) != TypeCode.String
                    && Type.GetTypeCode(strParms[i + 1].GetType()) != TypeCode.Int16
                    && Type.GetTypeCode(strParms[i + 1].GetType()) != TypeCode.Int32
                    && Type.GetTypeCode(strParms[i + 1].GetType()) != TypeCode.Int64
                    && Type.GetTypeCode(strParms[i + 1].GetType()) != TypeCode.Single
                    && Type.GetTypeCode(strParms[i + 1].GetType()) != TypeCode.DateTime
                    && Type.GetTypeCode(strParms[i + 1].GetType()) != TypeCode.DBNull
                    && Type.GetTypeCode(strParms[i + 1].GetType()) != TypeCode.Boolean
                    && Type.GetTypeCode(strParms[i + 1].GetType()) != TypeCode.Byte
                    && Type.GetTypeCode(strParms[i + 1].GetType()) != TypeCode.Single
                    && Type.GetTypeCode(strParms[i + 1].GetType()) != Type.GetTypeCode(typeof(Guid))
                    && !(strParms[i + 1] is Array)
                )
                    throw new ApplicationException(string.Format("The parameter's value type, {0}, is not accomodated", strParms[i + 1].GetType()));
                sqlParms.Add(new SqlParameter(strParms[i].ToString(), strParms[i + 1]));
            }
            return sqlParms;
        }

        /// <summary>
        /// Writes a query log entry only when LogDocumentDBQueriesEnabled is present and true. The
        /// fields recorded depend on MethodName, and ProcessedTime is always included.
        /// </summary>
        private void LogDocumentQueries(string DocumentDBDatabaseName, string CollectionName, string MethodName, long ProcessedTime, string Query = "",
            object Params = null, string Document = "", string DocumentId = "")
        {
            // A missing key counts as disabled. A value that Convert.ToBoolean cannot parse throws
            // FormatException.
            var logDocumentDBQueriesEnabled = DocDBDIResolver.Config.AppSettings.ContainsKey("LogDocumentDBQueriesEnabled") ? Convert.ToBoolean(DocDBDIResolver.Config.AppSettings["LogDocumentDBQueriesEnabled"]) : false;
            if (logDocumentDBQueriesEnabled)
            {
                NameValueCollection logDict = new NameValueCollection();
                logDict.Add("ProcessedTime", ProcessedTime.ToString());

                // A MethodName matching none of these cases logs nothing. "GetWithOutParams" logs
                // only the collection name and the time.
                switch (MethodName)
                {
                    case "Get":
                        logDict.Add("Query", Query);
                        logDict.Add("Params", JsonConvert.SerializeObject(Params));
                        DocDBDIResolver.Log.Write($"DocuemntDBQueries {MethodName} method with variable params query: {Query}, Params:{JsonConvert.SerializeObject(Params)}, Processed_Time: {ProcessedTime}", "", "", "", "", "", "", "", DocumentDBDatabaseName, CollectionName, "", logDict);
                        break;
                    case "GetWithOutParams":
                        DocDBDIResolver.Log.Write($"DocuemntDBQueries {MethodName} method with collection Name {CollectionName}, Processed_Time: {ProcessedTime}", "", "", "", "", "", "", "", DocumentDBDatabaseName, CollectionName, "", logDict);
                        break;
                    case "Create":
                    case "UpsertIfNotModified":
                    case "Upsert":
                        logDict.Add("Document", Document);
                        DocDBDIResolver.Log.Write($"DocuemntDBQueries {MethodName} method with Document: {Document}, Processed_Time: {ProcessedTime}", "", "", "", "", "", "", "", DocumentDBDatabaseName, CollectionName, "", logDict);
                        break;
                    case "Update":
                    case "UpdateIfNotModified":
                        logDict.Add("DocumentId", DocumentId);
                        logDict.Add("Document", Document);
                        DocDBDIResolver.Log.Write($"DocuemntDBQueries {MethodName} method with Document: {Document}, DocumentId: {DocumentId}, Processed_Time: {ProcessedTime}", "", "", "", "", "", "", "", DocumentDBDatabaseName, CollectionName, "", logDict);
                        break;
                    case "Delete":
                        logDict.Add("DocumentId", DocumentId);
                        DocDBDIResolver.Log.Write($"DocuemntDBQueries {MethodName} method with DocumentId: {DocumentId}, Processed_Time: {ProcessedTime}", "", "", "", "", "", "", "", DocumentDBDatabaseName, CollectionName, "", logDict);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Only documents bound for the devices, deviceentries or policies collections go to
        /// MaskPasswordFields.MaskPassword; the comparison ignores case. All other documents are
        /// returned unchanged. Masking errors are logged and rethrown.
        /// </summary>
        private T MaskPasswords<T>(string CollectionName, T Document)
        {
            if (CollectionName.ToLower() == deviceCollectionName || CollectionName.ToLower() == deviceEntriesCollectionName || CollectionName.ToLower() == policiesCollectionName)
            {
                try
                {
                    Document = MaskPasswordFields.MaskPassword(Document, DocDBDIResolver.Log);
                }
                catch (Exception err)
                {
                    DocDBDIResolver.Log.WriteException(err, "Error in MaskPasswords method");
                    throw;
                }
            }
            return Document;
        }

        /// <summary>
        /// Builds a new list in the original order, with each item passed through MaskPasswords.
        /// The caller's list object itself is not modified.
        /// </summary>
        private List<T> MaskDocumentsInBatch<T>(string collectionName, List<T> importItemsInBatch)
        {
            List<T> tempItemsInBatch = new List<T>();
            foreach (var item in importItemsInBatch)
            {
                tempItemsInBatch.Add(MaskPasswords<T>(collectionName, item));
            }
            return tempItemsInBatch;
        }
    }
}
