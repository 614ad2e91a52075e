/*
 * Connects to a Cosmos DB (DocumentDB) account and makes sure the database and collections exist
 * before documents are read or written. The constructor reads the endpoint, key, database name and
 * preferred regions from configuration, then opens a DocumentClient through BuildClient. Every
 * later access to Client runs BuildClient again, which returns at once after a successful open and
 * otherwise retries the connection. CreateDatabaseIfNotExists and CreateCollectionIfNotExists each
 * read the resource first and create it only on a 404. Collection self-links are cached by name,
 * and GetCollectionSelfLink creates a missing collection on first use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Azure.Documents;
using Microsoft.Azure.Documents.Client;
using Microsoft.Azure.Documents.Linq;
using System.Net;
using microservice_configManagerLib;

namespace Crestron.Utilities
{
    public partial class DocDB
    {
        /// <summary>
        /// With the pre-increment test in BuildClient's loop, 5 allows at most four connection
        /// attempts per build: the counter takes the values 1 to 4, and 5 fails the test.
        /// </summary>
        private const int _ReconnectRetryCount = 5;
        /// <summary>
        /// Seconds to wait after a failed connection attempt before the next one.
        /// </summary>
        private const int _ReconnectIntervalDelay = 1;

        /// <summary>
        /// Set by CreateDatabaseIfNotExists from either the read response or the create response.
        /// </summary>
        Database Database = null;
        /// <summary>
        /// Maps a collection name to its self-link. The constructor gives it a case-insensitive
        /// comparer, so "Devices" and "devices" share one entry.
        /// </summary>
        Dictionary<string, string> collections = null;
        string DocumentDBUri = string.Empty;
        string DocumentDBKey = string.Empty;
        string DocumentDBDatabaseName = string.Empty;
        /// <summary>
        /// Comma-separated preferred regions, which BuildClient adds to the connection policy in
        /// the order given.
        /// </summary>
        string DocumentDBRegions = string.Empty;

        private DocumentClient _client = null;
        /// <summary>
        /// Becomes true only after OpenAsync succeeds on the current _client. BuildClient skips its
        /// work only when this flag is true and _client is set.
        /// </summary>
        bool _clientInstantiated = false;

        /// <summary>
        /// Blocks on BuildClient at every access, so a client that failed to open during
        /// construction is rebuilt lazily when it is first used.
        /// </summary>
        private DocumentClient Client
        {
            get
            {
                BuildClient().Wait();
                return _client;
            }
        }

        public DocDB(IConfigManager configManager, ILog log) : this(configManager, log, "DocumentDBDatabaseName")
        { }

        public DocDB(IConfigManager configManager, ILog log, string documentDBDatabaseNameConfigKey) : this(configManager, log, documentDBDatabaseNameConfigKey ?? "DocumentDBDatabaseName", null) { }

        /// <summary>
        /// A non-empty documentDbName is used as the database name as given, and in that case no
        /// configuration lookup is made for it. The config manager and log are stored on
        /// DocDBDIResolver, and these methods read them from there. Configuration failures are
        /// logged and rethrown.
        /// </summary>
        public DocDB(IConfigManager configManager, ILog log, string documentDBDatabaseNameConfigKey, string documentDbName)
        {
            _client = null;
            try
            {
                DocDBDIResolver.Config = configManager;
                DocDBDIResolver.Log = log;
                DocDBDIResolver.Log.Write("Instantiaing DocDB");
                DocumentDBUri = DocDBDIResolver.Config["DocumentDBUri"];
                DocumentDBKey = DocDBDIResolver.Config["DocumentDBKey"];
                if (string.IsNullOrEmpty(documentDbName))
                {
                    DocumentDBDatabaseName = DocDBDIResolver.Config[documentDBDatabaseNameConfigKey];
                }
                else
                {
                    DocumentDBDatabaseName = documentDbName;
                }
                DocumentDBRegions = DocDBDIResolver.Config["DocumentDBRegions"];
                collections = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                // Connects eagerly. BuildClient logs each failed attempt and does not throw, so
                // construction still completes when every attempt fails, and the next Client
                // access tries again.
                BuildClient().Wait();
            }
            catch (Exception err)
            {
                DocDBDIResolver.Log.WriteException(err);
                throw;
            }
        }

        /// <summary>
        /// A 404 on the read leaves DatabaseExists false, and the second block then creates the
        /// database. Any other read status is logged and rethrown. When the method succeeds,
        /// Database holds the resource.
        /// </summary>
        public async Task CreateDatabaseIfNotExists()
        {
            bool DatabaseExists = false;
            try
            {
                ResourceResponse<Database> db = await Client.ReadDatabaseAsync(UriFactory.CreateDatabaseUri(DocumentDBDatabaseName));
                Database = db;
                DatabaseExists = true;
            }
            catch (DocumentClientException err)
            {
                if (err.StatusCode == HttpStatusCode.NotFound)
                {
                    // The database is created below.
                }
                else
                {
                    DocDBDIResolver.Log.WriteException(err);
                    throw err;
                }

            }

            try
            {
                if (!DatabaseExists)
                {
                    ResourceResponse<Database> databaseResponse = await Client.CreateDatabaseAsync(new Database { Id = DocumentDBDatabaseName });
                    Database = databaseResponse;
                    DocDBDIResolver.Log.Write("Creating DocumentDB Database", databaseName: DocumentDBDatabaseName);
                }
            }
            catch (Exception err)
            {
                DocDBDIResolver.Log.WriteException(err);
                throw err;
            }
        }


        /// <summary>
        /// Returns early when the name is already cached. Otherwise it reads the collection,
        /// creates it if the read fails with NotFound, and caches the self-link of the resulting
        /// collection.
        /// </summary>
        public void CreateCollectionIfNotExists(string CollectionName, string[] IndexPaths, string[] PartitionKeyPaths)
        {
            DocumentCollection coll = null;
            try
            {
                DocDBDIResolver.Log.Write("Checking for DocumentDB Collection existence.", databaseName: DocumentDBDatabaseName, collectionName: CollectionName);
                // If the collection has already been cached in the local dictionary, nothing more to do here.
                if (collections.ContainsKey(CollectionName))
                    return;

                // Blocking on .Result wraps a failure in an AggregateException. This is why the
                // catch walks the InnerException chain looking for the DocumentClientException.
                coll = Client.ReadDocumentCollectionAsync(UriFactory.CreateDocumentCollectionUri(DocumentDBDatabaseName, CollectionName)).Result.Resource;

            }
            catch (Exception err)
            {
                // Record whether the exception is the result of the collection not being found.
                bool isNotFound = false;
                Exception _err = err;
                while (_err.InnerException != null)
                {
                    if (_err.InnerException.GetType() == typeof(DocumentClientException))
                    {
                        var dcerr = (_err.InnerException as DocumentClientException);
                        if (dcerr.StatusCode == HttpStatusCode.NotFound)
                        {
                            isNotFound = true;

                            DocDBDIResolver.Log.Write("Attempting to create DocumentDB Collection.", databaseName: DocumentDBDatabaseName, collectionName: CollectionName);

                            // The collection is partitioned only when the setting is exactly
                            // "true", compared case-sensitively; otherwise PartitionKeyPaths is
                            // ignored. Both branches use the same indexing policy. Throughput
                            // comes from DocumentDBOfferThroughput, and a non-numeric value makes
                            // Convert.ToInt32 throw.
                            if (DocDBDIResolver.Config["DocumentDBUsePartitionedCollections"].Equals("true"))
                            {
                                coll = Client.CreateDocumentCollectionAsync(
                               UriFactory.CreateDatabaseUri(DocumentDBDatabaseName),
                               new DocumentCollection
                               {
                                   Id = CollectionName,
                                   IndexingPolicy = new IndexingPolicy(new RangeIndex(DataType.String),
                                                               new RangeIndex(DataType.Number))
                                   {
                                       IndexingMode = IndexingMode.Consistent,
                                       IncludedPaths = GetIncludedPathCollection(IndexPaths)
                                   },
                                   PartitionKey = new PartitionKeyDefinition()
                                   {
                                       Paths = new Collection<string>(PartitionKeyPaths)
                                   }
                               },
                               new RequestOptions { OfferThroughput = Convert.ToInt32(DocDBDIResolver.Config.AppSettings["DocumentDBOfferThroughput"]) }).Result.Resource;
                            }
                            else
                            {
                                coll = Client.CreateDocumentCollectionAsync(
                               UriFactory.CreateDatabaseUri(DocumentDBDatabaseName),
                               new DocumentCollection
                               {
                                   Id = CollectionName,
                                   IndexingPolicy = new IndexingPolicy(new RangeIndex(DataType.String),
                                                               new RangeIndex(DataType.Number))
                                   {
                                       IndexingMode = IndexingMode.Consistent,
                                       IncludedPaths = GetIncludedPathCollection(IndexPaths)
                                   }
                               },
                               new RequestOptions { OfferThroughput = Convert.ToInt32(DocDBDIResolver.Config.AppSettings["DocumentDBOfferThroughput"]) }).Result.Resource;
                            }
                        }
                    }

                    _err = _err.InnerException;
                }

                // An error with no NotFound DocumentClientException in its chain is logged and
                // rethrown. An error raised while creating the collection inside the catch
                // propagates directly.
                if (!isNotFound)
                {
                    DocDBDIResolver.Log.WriteException(err);
                    throw err;
                }
            }

            if (coll != null)
            {
                // Keyed by the Id the server returned, which is what the case-insensitive lookups
                // in GetCollectionSelfLink find.
                collections[coll.Id] = coll.SelfLink;
            }
        }

        /// <summary>
        /// Builds the connection policy and tries up to four times to construct and open a client,
        /// waiting one second after each failure. If every attempt fails, the method returns
        /// without throwing and _clientInstantiated stays false.
        /// </summary>
        private async Task BuildClient()
        {
            if (_clientInstantiated && _client != null) return;
            // Direct mode over TCP. Throttled requests are retried up to 10 times, within 60
            // seconds of total waiting.
            ConnectionPolicy connectionPolicy = new ConnectionPolicy
            {
                ConnectionMode = ConnectionMode.Direct,
                ConnectionProtocol = Protocol.Tcp,
                RetryOptions = new RetryOptions
                {
                    MaxRetryAttemptsOnThrottledRequests = 10,
                    MaxRetryWaitTimeInSeconds = 60
                }
            };
            DocDBDIResolver.Log.Write($"DocumentDB Regions: {DocumentDBRegions}");
            if (DocumentDBRegions != null)
            {
                // RemoveEmptyEntries drops blank items, so "a,,b" adds two regions and an empty
                // setting adds none.
                string[] regions = DocumentDBRegions.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string region in regions)
                {
                    connectionPolicy.PreferredLocations.Add(region);
                }
            }

            int ConnectionRetryCount = 0;

            // Execution reaches this line only when the early return did not fire, so the flag is
            // cleared before the loop makes fresh attempts.
            _clientInstantiated = false;

            while (!_clientInstantiated && ++ConnectionRetryCount < _ReconnectRetryCount)
            {
                try
                {
                    _client = new DocumentClient(new Uri(DocumentDBUri, UriKind.Absolute), DocumentDBKey, connectionPolicy);
                    await _client.OpenAsync();
                    _clientInstantiated = true;
                    break;
                }
                catch (Exception err)
                {
                    DocDBDIResolver.Log.WriteException(err, "Exception encountered instantiating CosmosDB client for database " + DocumentDBUri);
                }
                // A successful attempt breaks out before this delay. After a failed last attempt
                // the delay still runs, so four failures take at least four seconds.
                await Task.Delay(TimeSpan.FromSeconds(_ReconnectIntervalDelay));
            }
        }

        /// <summary>
        /// Each path gets a string range index and a number range index, both at precision -1,
        /// which is maximum precision. An empty array produces no included paths.
        /// </summary>
        private static Collection<IncludedPath> GetIncludedPathCollection(string[] IndexPath)
        {
            Collection<IncludedPath> includedPaths = new Collection<IncludedPath>();
            foreach (var path in IndexPath)
            {
                includedPaths.Add(new IncludedPath
                {
                    Path = path,
                    Indexes = new Collection<Index>()
                        {
                            new RangeIndex(DataType.String) { Precision = -1 },
                            new RangeIndex(DataType.Number) { Precision = -1 }
                        }
                });
            }
            return includedPaths;
        }

        private string GetCollectionSelfLink(string CollectionName)
        {
            string link;
            if (!collections.TryGetValue(CollectionName, out link))
            {
                CreateCollectionIfNotExists(CollectionName, new string[] { "/*" }, new string[] { "/id" });
                return collections[CollectionName];
            }

            return link;
        }
    }
}
