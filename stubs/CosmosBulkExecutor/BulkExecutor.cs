// Stands in for the Cosmos DB BulkExecutor library (package not served): the bulk import, update
// and delete calls are carried out one document at a time through the DocumentClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.CosmosDB.BulkExecutor.BulkDelete;
using Microsoft.Azure.CosmosDB.BulkExecutor.BulkImport;
using Microsoft.Azure.CosmosDB.BulkExecutor.BulkUpdate;
using Microsoft.Azure.Documents;
using Microsoft.Azure.Documents.Client;
using Newtonsoft.Json.Linq;

namespace Microsoft.Azure.CosmosDB.BulkExecutor
{
    public class BulkExecutor
    {
        private readonly DocumentClient client;
        private readonly DocumentCollection collection;

        public BulkExecutor(DocumentClient client, DocumentCollection collection)
        {
            this.client = client;
            this.collection = collection;
        }

        public Task InitializeAsync()
        {
            return Task.CompletedTask;
        }

        public async Task<BulkImportResponse> BulkImportAsync(IEnumerable<object> documents, bool enableUpsert = false,
            bool disableAutomaticIdGeneration = true, int? maxConcurrencyPerPartitionKeyRange = null,
            int? maxInMemorySortingBatchSize = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            long imported = 0;
            foreach (var document in documents)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var options = new RequestOptions();
                if (enableUpsert)
                    await client.UpsertDocumentAsync(collection.SelfLink, document, options, disableAutomaticIdGeneration);
                else
                    await client.CreateDocumentAsync(collection.SelfLink, document, options, disableAutomaticIdGeneration);
                imported++;
            }
            return new BulkImportResponse { NumberOfDocumentsImported = imported };
        }

        public async Task<BulkUpdateResponse> BulkUpdateAsync(IEnumerable<UpdateItem> updateItems,
            int? maxConcurrencyPerPartitionKeyRange = null, int? maxInMemorySortingBatchSize = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            long updated = 0;
            foreach (var item in updateItems)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var options = new RequestOptions { PartitionKey = new PartitionKey(item.PartitionKey) };
                var uri = UriFactory.CreateDocumentUri(collection.AltLink.Split('/')[1], collection.Id, item.Id);
                var read = await client.ReadDocumentAsync(uri, options);
                var document = JObject.FromObject(read.Resource);
                foreach (var operation in item.UpdateOperations)
                    operation.Apply(document);
                await client.ReplaceDocumentAsync(uri, document, options);
                updated++;
            }
            return new BulkUpdateResponse { NumberOfDocumentsUpdated = updated };
        }

        public async Task<BulkDeleteResponse> BulkDeleteAsync(List<Tuple<string, string>> pkIdTuplesToDelete,
            int deleteBatchSize, CancellationToken cancellationToken = default(CancellationToken))
        {
            long deleted = 0;
            foreach (var pkId in pkIdTuplesToDelete)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var uri = UriFactory.CreateDocumentUri(collection.AltLink.Split('/')[1], collection.Id, pkId.Item2);
                await client.DeleteDocumentAsync(uri, new RequestOptions { PartitionKey = new PartitionKey(pkId.Item1) });
                deleted++;
            }
            return new BulkDeleteResponse { NumberOfDocumentsDeleted = deleted };
        }
    }
}

namespace Microsoft.Azure.CosmosDB.BulkExecutor.BulkImport
{
    public class BulkImportResponse
    {
        public long NumberOfDocumentsImported { get; set; }
    }
}

namespace Microsoft.Azure.CosmosDB.BulkExecutor.BulkUpdate
{
    public class BulkUpdateResponse
    {
        public long NumberOfDocumentsUpdated { get; set; }
    }
}

namespace Microsoft.Azure.CosmosDB.BulkExecutor.BulkDelete
{
    public class BulkDeleteResponse
    {
        public long NumberOfDocumentsDeleted { get; set; }
    }
}
