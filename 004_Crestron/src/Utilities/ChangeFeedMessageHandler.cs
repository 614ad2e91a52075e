/*
 * Runs a change feed processor host over one monitored document collection and passes each batch
 * of changed documents to a caller-supplied delegate. The constructor reads every endpoint,
 * database, throughput and time-window setting from configuration into fields. It also stores the
 * config and log in static resolver properties that the other classes read. Start must run before
 * Stop: it creates the monitored and lease databases and collections if they are missing, builds
 * the processor under a fresh host name, and starts it. DocumentFeedObserverFactory gives the
 * library ChangeFeedMessageProcessor observers, and each one forwards batches back through
 * ProcessDocuments to the delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChangeFeedProcessorHost.Helpers;
using Crestron.Utilities.Helpers;
using microservice_configManagerLib;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Azure.Documents;
using Microsoft.Azure.Documents.Client;
using Microsoft.Azure.Documents.ChangeFeedProcessor;
using Microsoft.Azure.Documents.ChangeFeedProcessor.FeedProcessing;
using Microsoft.Azure.Documents.ChangeFeedProcessor.Logging;
using Microsoft.Azure.Documents.ChangeFeedProcessor.PartitionManagement;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    /// <summary>
    /// Settings are read only in the constructor, so a configuration change takes effect only in a
    /// new instance.
    /// </summary>
    public class ChangeFeedMessageHandler : IChangeFeedMessageHandler
    {
        /// <summary>
        /// Stays null when no delegate is given, and ProcessDocuments then accepts batches without
        /// acting on them.
        /// </summary>
        private ChangeFeedDelegate changeFeedObject = null;

        private string monitoredUri;
        private string monitoredSecretKey;
        private string monitoredDbName;
        private string monitoredCollectionName;
        private string monitoredCollectionPartitionKey = "";
        private int monitoredThroughput;

        private string leaseUri;
        private string leaseSecretKey;
        private string leaseDbName;
        private string leaseCollectionName;
        private int leaseThroughput;

        /// <summary>
        /// Number of seconds to reach back from the local clock when Start sets where the change
        /// feed begins reading.
        /// </summary>
        private int ChangeFeedTimeWindow;

        /// <summary>
        /// Assigned by Start and used by Stop.
        /// </summary>
        private IChangeFeedProcessor processor;

        private TraceSource traceSource;

        public ChangeFeedMessageHandler(IConfigManager configManager, ILog log, ChangeFeedDelegate changeFeedDelegate)
        {

            // These assignments are static and shared by the whole process, so building a second
            // handler with a different config or log replaces them for every class that reads the
            // resolver, including observers that are already running.
            ChangeFeedProcessorHostDIResolver.Config = configManager;
            ChangeFeedProcessorHostDIResolver.Log = log;

            monitoredUri = ChangeFeedProcessorHostDIResolver.Config.AppSettings["monitoredUri"];
            monitoredSecretKey = ChangeFeedProcessorHostDIResolver.Config.AppSettings["monitoredSecretKey"];
            monitoredDbName = ChangeFeedProcessorHostDIResolver.Config.AppSettings["monitoredDbName"];
            monitoredCollectionName = ChangeFeedProcessorHostDIResolver.Config.AppSettings["monitoredCollectionName"];
            // Convert.ToInt32 throws FormatException on non-numeric text, so a bad throughput or
            // time-window setting fails the constructor rather than Start.
            monitoredThroughput = Convert.ToInt32(ChangeFeedProcessorHostDIResolver.Config.AppSettings["monitoredThroughput"]);

            leaseUri = ChangeFeedProcessorHostDIResolver.Config.AppSettings["leaseUri"];
            leaseSecretKey = ChangeFeedProcessorHostDIResolver.Config.AppSettings["leaseSecretKey"];
            leaseDbName = ChangeFeedProcessorHostDIResolver.Config.AppSettings["leaseDbName"];
            leaseCollectionName = ChangeFeedProcessorHostDIResolver.Config.AppSettings["leaseCollectionName"];
            leaseThroughput = Convert.ToInt32(ChangeFeedProcessorHostDIResolver.Config.AppSettings["leaseThroughput"]);

            ChangeFeedTimeWindow = Convert.ToInt32(ChangeFeedProcessorHostDIResolver.Config.AppSettings["ChangeFeedTimeWindow"]);


            if(changeFeedDelegate != null)
            {
                changeFeedObject = changeFeedDelegate;
            }

            this.traceSource = new TraceSource("ChangeFeedEventHost");
            // This adds an initializer to the process-wide active telemetry configuration, and it
            // does so again each time a handler is constructed.
            TelemetryConfiguration.Active.TelemetryInitializers.Add(new ServiceNameInitializer("ChangeFeedProcessorHost"));
            TelemetryConfiguration.Active.DisableTelemetry = false;
            TelemetryConfiguration.Active.InstrumentationKey = ChangeFeedProcessorHostDIResolver.Config.AppSettings["ApplicationInsightsInstrumentationKey"];

            ChangeFeedProcessorHostDIResolver.Log.Write($"In Constructor for ChangeFeedMessageHandler {monitoredCollectionName} ");
        }

        /// <summary>
        /// Setup that Start runs for both collections. It creates the database first, then the
        /// collection with the given offer throughput, and leaves either one as it is if it already
        /// exists. Exceptions propagate to Start, which logs them and returns false.
        /// </summary>
        private async Task CreateCollectionIfNotExistsAsync(string endPointUri, string secretKey, string databaseName, string collectionName, int throughput)
        {
            ChangeFeedProcessorHostDIResolver.Log.Write("Create database " + databaseName + " and collection " + collectionName + " if not exists");

            using (var client = new DocumentClient(new Uri(endPointUri), secretKey))
            {
                await client.CreateDatabaseIfNotExistsAsync(new Database { Id = databaseName });
                await client.CreateDocumentCollectionIfNotExistsAsync(
                    UriFactory.CreateDatabaseUri(databaseName),
                    new DocumentCollection { Id = collectionName },
                    new RequestOptions { OfferThroughput = throughput });
            }

            ChangeFeedProcessorHostDIResolver.Log.Write("Create database " + databaseName + " and collection " + collectionName + " executed successfully");
        }

        /// <summary>
        /// Unlike the method above, this one deletes any collection with the same id in the
        /// database and then creates an empty one, so existing documents are lost. Errors are
        /// logged and swallowed, so the returned task does not tell whether the collection exists.
        /// </summary>
        private async Task CreateCollectionAsync(string endPointUri, string secretKey, string databaseName, string collectionName, int throughput)
        {
            try
            {
                using (var client = new DocumentClient(new Uri(endPointUri), secretKey))
                {
                    var collections = await client.ReadDocumentCollectionFeedAsync(UriFactory.CreateDatabaseUri(databaseName));

                    foreach (var collection in collections)
                    {
                        if (collection.Id == collectionName)
                        {
                            await client.DeleteDocumentCollectionAsync(collection.SelfLink);
                        }
                    }

                    await client.CreateDocumentCollectionAsync(
                        UriFactory.CreateDatabaseUri(databaseName),
                        new DocumentCollection { Id = collectionName },
                        new RequestOptions { OfferThroughput = throughput });
                }
            }
            catch (Exception ex)
            {
                ChangeFeedProcessorHostDIResolver.Log.WriteException(ex);
            }
        }

        /// <summary>
        /// Callback exceptions are logged and rethrown, so the processor does not checkpoint a
        /// failed batch.
        /// </summary>
        internal async Task ProcessDocuments(IReadOnlyList<Microsoft.Azure.Documents.Document> docs)
        {
            try
            {
                if (changeFeedObject != null)
                {
                    await changeFeedObject(docs);
                }
            }
            catch (Exception err)
            {
                ChangeFeedProcessorHostDIResolver.Log.WriteException(err);
                throw;
            }
        }

        /// <summary>
        /// Returns true once the processor has started. If any step throws, the exception is logged
        /// rather than rethrown and the result is false.
        /// </summary>
        public async Task<bool> Start()
        {
            try
            {
                // The monitored collection is ensured before the lease collection, so a failure on
                // the first one skips the second.
                await CreateCollectionIfNotExistsAsync(this.monitoredUri, this.monitoredSecretKey, this.monitoredDbName, this.monitoredCollectionName, this.monitoredThroughput);
                ChangeFeedProcessorHostDIResolver.Log.Write("Monitored Collection" + this.monitoredCollectionName);
                await CreateCollectionIfNotExistsAsync(this.leaseUri, this.leaseSecretKey, this.leaseDbName, this.leaseCollectionName, this.leaseThroughput);
                ChangeFeedProcessorHostDIResolver.Log.Write("Leases Collection" + this.leaseDbName);

                // A new GUID on every call makes each start a distinct lease owner, so several
                // hosts, or a restarted one, never share a host name in the lease collection.
                string hostName = Guid.NewGuid().ToString();

                var documentCollectionLocation = new DocumentCollectionInfo
                {
                    Uri = new Uri(this.monitoredUri),
                    MasterKey = this.monitoredSecretKey,
                    DatabaseName = this.monitoredDbName,
                    CollectionName = this.monitoredCollectionName
                };

                var leaseCollectionLocation = new DocumentCollectionInfo
                {
                    Uri = new Uri(this.leaseUri),
                    MasterKey = this.leaseSecretKey,
                    DatabaseName = this.leaseDbName,
                    CollectionName = this.leaseCollectionName
                };

                var tracelogProvider = new TraceLogProvider();
                using (tracelogProvider.OpenNestedContext(hostName))
                {
                    // Sets the change feed library's global log provider for the whole process.
                    LogProvider.SetCurrentLogProvider(tracelogProvider);
                }

                ChangeFeedOptions feedOptions = new ChangeFeedOptions();

                // Example: a window of 300 puts the start time five minutes before the local time
                // at the moment Start runs.
                feedOptions.StartTime = DateTime.Now - TimeSpan.FromSeconds(ChangeFeedTimeWindow);

                ChangeFeedProcessorOptions feedProcessorOptions = new ChangeFeedProcessorOptions();
                // Only the processor options reach the builder; feedOptions serves only to compute
                // the start time.
                feedProcessorOptions.StartTime = feedOptions.StartTime;

                feedProcessorOptions.LeaseRenewInterval = TimeSpan.FromSeconds(15);

                // Keys is checked first, so a missing setting yields null instead of indexing an
                // absent key. A missing or empty prefix leaves the library default in place.
                string leasePrefix = ChangeFeedProcessorHostDIResolver.Config.AppSettings.Keys.Contains("leasePrefix") ? ChangeFeedProcessorHostDIResolver.Config.AppSettings["leasePrefix"] : null;
                if (!string.IsNullOrEmpty(leasePrefix))
                {
                    ChangeFeedProcessorHostDIResolver.Log.Write("lease Prefix " + leasePrefix + " for collection " + leaseCollectionName);
                    feedProcessorOptions.LeasePrefix = leasePrefix;
                }

                // ProcessDocuments is passed as the delegate, so every observer goes through its
                // logging and rethrow before reaching the caller's delegate.
                DocumentFeedObserverFactory docObserverFactory = new DocumentFeedObserverFactory(ProcessDocuments);

                ChangeFeedProcessorBuilder host = new ChangeFeedProcessorBuilder();
                this.processor = await host
                    .WithHostName(hostName)
                    .WithFeedCollection(documentCollectionLocation)
                    .WithLeaseCollection(leaseCollectionLocation)
                    .WithObserverFactory(docObserverFactory)
                    .WithProcessorOptions(feedProcessorOptions)
                    .BuildAsync();

                await this.processor.StartAsync();

                return true;
            }
            catch (Exception ex)
            {
                ChangeFeedProcessorHostDIResolver.Log.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Exceptions are logged and not rethrown, so the returned task completes whether or not
        /// stopping succeeded.
        /// </summary>
        public async Task Stop()
        {
            try
            {
                await this.processor.StopAsync();
            }
            catch (Exception ex)
            {
                ChangeFeedProcessorHostDIResolver.Log.WriteException(ex);
            }
        }
    }

    /// <summary>
    /// The processor library asks this factory for observers. Every observer gets the same
    /// delegate, so all partitions feed the same handler.
    /// </summary>
    internal class DocumentFeedObserverFactory : IChangeFeedObserverFactory
    {
        ChangeFeedMessageProcessor.ProcessDocuments processDocuments;

        public DocumentFeedObserverFactory(ChangeFeedMessageProcessor.ProcessDocuments processDocumentObj)
        {
            this.processDocuments = processDocumentObj;
        }

        public IChangeFeedObserver CreateObserver()
        {
            // Each call builds a new observer, so observers share no instance fields. The only
            // shared state is the static document counter in ChangeFeedMessageProcessor.
            var observer = new ChangeFeedMessageProcessor(this.processDocuments);
            return observer;
        }
    }

}
