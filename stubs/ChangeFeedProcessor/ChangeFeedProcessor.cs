// Stands in for the Cosmos DB change feed processor library: one host reads the change feed of
// every partition key range of the monitored collection through the DocumentClient and hands each
// batch to an observer. Leases (the continuation of each range) are kept in memory by this host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Documents.ChangeFeedProcessor.FeedProcessing;
using Microsoft.Azure.Documents.Client;
using Microsoft.Azure.Documents.Linq;

namespace Microsoft.Azure.Documents.ChangeFeedProcessor.FeedProcessing
{
    public enum ChangeFeedObserverCloseReason { Unknown, Shutdown, ResourceGone, LeaseLost, ObserverError, LeaseGone }

    public interface IChangeFeedObserverContext
    {
        string PartitionKeyRangeId { get; }
    }

    public interface IChangeFeedObserver
    {
        Task OpenAsync(IChangeFeedObserverContext context);
        Task CloseAsync(IChangeFeedObserverContext context, ChangeFeedObserverCloseReason reason);
        Task ProcessChangesAsync(IChangeFeedObserverContext context, IReadOnlyList<Document> docs, CancellationToken cancellationToken);
    }

    public interface IChangeFeedObserverFactory
    {
        IChangeFeedObserver CreateObserver();
    }
}

namespace Microsoft.Azure.Documents.ChangeFeedProcessor.PartitionManagement
{
    /// <summary>The continuation reached in one partition key range.</summary>
    public class Lease
    {
        public string PartitionId { get; set; }
        public string Owner { get; set; }
        public string ContinuationToken { get; set; }
    }
}

namespace Microsoft.Azure.Documents.ChangeFeedProcessor.Logging
{
    public interface ILogProvider
    {
        IDisposable OpenNestedContext(string message);
    }

    /// <summary>Writes the library's messages to System.Diagnostics.Trace.</summary>
    public class TraceLogProvider : ILogProvider
    {
        public IDisposable OpenNestedContext(string message)
        {
            System.Diagnostics.Trace.WriteLine("ChangeFeedProcessor context " + message);
            return new Context();
        }

        internal void Write(string message) => System.Diagnostics.Trace.WriteLine("ChangeFeedProcessor: " + message);

        private sealed class Context : IDisposable
        {
            public void Dispose() { }
        }
    }

    public static class LogProvider
    {
        internal static ILogProvider Current { get; private set; }

        public static void SetCurrentLogProvider(ILogProvider logProvider) => Current = logProvider;

        internal static void Write(string message) => (Current as TraceLogProvider)?.Write(message);
    }
}

namespace Microsoft.Azure.Documents.ChangeFeedProcessor
{
    using Microsoft.Azure.Documents.ChangeFeedProcessor.Logging;
    using Microsoft.Azure.Documents.ChangeFeedProcessor.PartitionManagement;

    public class DocumentCollectionInfo
    {
        public Uri Uri { get; set; }
        public string MasterKey { get; set; }
        public string DatabaseName { get; set; }
        public string CollectionName { get; set; }
    }

    public class ChangeFeedProcessorOptions
    {
        public TimeSpan LeaseRenewInterval { get; set; } = TimeSpan.FromSeconds(17);
        public string LeasePrefix { get; set; }
        public TimeSpan FeedPollDelay { get; set; } = TimeSpan.FromSeconds(5);
        public int? MaxItemCount { get; set; }
        public DateTime? StartTime { get; set; }
    }

    public interface IChangeFeedProcessor
    {
        Task StartAsync();
        Task StopAsync();
    }

    public class ChangeFeedProcessorBuilder
    {
        private string hostName;
        private DocumentCollectionInfo feed;
        private DocumentCollectionInfo leases;
        private IChangeFeedObserverFactory factory;
        private ChangeFeedProcessorOptions options = new ChangeFeedProcessorOptions();

        public ChangeFeedProcessorBuilder WithHostName(string name) { hostName = name; return this; }
        public ChangeFeedProcessorBuilder WithFeedCollection(DocumentCollectionInfo info) { feed = info; return this; }
        public ChangeFeedProcessorBuilder WithLeaseCollection(DocumentCollectionInfo info) { leases = info; return this; }
        public ChangeFeedProcessorBuilder WithObserverFactory(IChangeFeedObserverFactory observerFactory) { factory = observerFactory; return this; }
        public ChangeFeedProcessorBuilder WithProcessorOptions(ChangeFeedProcessorOptions processorOptions) { options = processorOptions; return this; }

        public Task<IChangeFeedProcessor> BuildAsync()
        {
            if (hostName == null || feed == null || leases == null || factory == null)
                throw new InvalidOperationException("Host name, feed collection, lease collection and observer factory are required.");
            return Task.FromResult<IChangeFeedProcessor>(new Processor(hostName, feed, factory, options));
        }
    }

    internal sealed class Processor : IChangeFeedProcessor
    {
        private readonly string hostName;
        private readonly DocumentCollectionInfo feed;
        private readonly IChangeFeedObserverFactory factory;
        private readonly ChangeFeedProcessorOptions options;
        private readonly Dictionary<string, Lease> leases = new Dictionary<string, Lease>();
        private CancellationTokenSource stop;
        private Task loop;

        public Processor(string hostName, DocumentCollectionInfo feed, IChangeFeedObserverFactory factory, ChangeFeedProcessorOptions options)
        {
            this.hostName = hostName;
            this.feed = feed;
            this.factory = factory;
            this.options = options;
        }

        public async Task StartAsync()
        {
            var client = new DocumentClient(feed.Uri, feed.MasterKey);
            var collection = UriFactory.CreateDocumentCollectionUri(feed.DatabaseName, feed.CollectionName);
            var ranges = await client.ReadPartitionKeyRangeFeedAsync(collection);
            var observers = new Dictionary<string, IChangeFeedObserver>();
            foreach (var range in ranges)
            {
                leases[range.Id] = new Lease { PartitionId = range.Id, Owner = hostName };
                observers[range.Id] = factory.CreateObserver();
                await observers[range.Id].OpenAsync(new Context(range.Id));
            }
            stop = new CancellationTokenSource();
            var token = stop.Token;
            loop = Task.Run(async () =>
            {
                try
                {
                    while (!token.IsCancellationRequested)
                    {
                        foreach (var lease in leases.Values)
                            await Drain(client, collection, lease, observers[lease.PartitionId], token);
                        await Task.Delay(options.FeedPollDelay, token);
                    }
                }
                catch (OperationCanceledException) { }
                finally
                {
                    foreach (var pair in observers)
                        await pair.Value.CloseAsync(new Context(pair.Key), ChangeFeedObserverCloseReason.Shutdown);
                    client.Dispose();
                }
            });
        }

        private async Task Drain(DocumentClient client, Uri collection, Lease lease, IChangeFeedObserver observer, CancellationToken token)
        {
            var query = client.CreateDocumentChangeFeedQuery(collection, new ChangeFeedOptions
            {
                PartitionKeyRangeId = lease.PartitionId,
                RequestContinuation = lease.ContinuationToken,
                StartTime = lease.ContinuationToken == null ? options.StartTime : null,
                StartFromBeginning = lease.ContinuationToken == null && options.StartTime == null,
                MaxItemCount = options.MaxItemCount
            });
            while (query.HasMoreResults && !token.IsCancellationRequested)
            {
                var page = await query.ExecuteNextAsync<Document>(token);
                if (page.Count > 0)
                {
                    LogProvider.Write($"{page.Count} change(s) in range {lease.PartitionId}");
                    await observer.ProcessChangesAsync(new Context(lease.PartitionId), page.ToList(), token);
                }
                lease.ContinuationToken = page.ResponseContinuation;
            }
        }

        public async Task StopAsync()
        {
            if (stop == null) return;
            stop.Cancel();
            await loop;
            stop = null;
        }

        private sealed class Context : IChangeFeedObserverContext
        {
            public Context(string id) { PartitionKeyRangeId = id; }
            public string PartitionKeyRangeId { get; }
        }
    }
}
