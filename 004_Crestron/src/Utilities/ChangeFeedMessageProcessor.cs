/*
 * Observer that the change feed library calls for its leases. It logs open and close events with
 * the partition key range id. For each batch it adds to a process-wide document count, then awaits
 * the delegate it was built with.
 */
using Crestron.Utilities.Helpers;
using Microsoft.Azure.Documents;
using Microsoft.Azure.Documents.ChangeFeedProcessor.FeedProcessing;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    public class ChangeFeedMessageProcessor : IChangeFeedObserver
    {
        public delegate Task ProcessDocuments(IReadOnlyList<Microsoft.Azure.Documents.Document> docs);
        /// <summary>
        /// This field is static, so the count covers every observer and handler in the process.
        /// Interlocked.Add keeps it correct when partitions deliver batches at the same time and
        /// returns the new total; for example, batches of 3 and then 5 log 3 and then 8.
        /// </summary>
        static int totalDocs = 0;
        ProcessDocuments processDocs = null;
        public ChangeFeedMessageProcessor(ProcessDocuments processDocuments)
        {
            this.processDocs = processDocuments;
        }

        public Task OpenAsync(IChangeFeedObserverContext context)
        {
            ChangeFeedProcessorHostDIResolver.Log.Write($"Observer opened for partition Key Range: {context.PartitionKeyRangeId}");
            return Task.FromResult(0);
        }

        public Task CloseAsync(IChangeFeedObserverContext context, ChangeFeedObserverCloseReason reason)
        {
            ChangeFeedProcessorHostDIResolver.Log.Write($"Observer closed {context.PartitionKeyRangeId}", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Warning);
            ChangeFeedProcessorHostDIResolver.Log.Write($"Reason for shutdown: {reason}", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Warning);
            return Task.FromResult(0);
        }

        public async Task ProcessChangesAsync(IChangeFeedObserverContext context, IReadOnlyList<Microsoft.Azure.Documents.Document> docs, CancellationToken cancellationToken)
        {
            ChangeFeedProcessorHostDIResolver.Log.Write($"Change feed: PartitionId {context.PartitionKeyRangeId} total {Interlocked.Add(ref totalDocs, docs.Count)} doc(s)");

            // The delegate is awaited, so an exception it throws fails this call and reaches the
            // library.
            await this.processDocs(docs);
        }
    }


}
