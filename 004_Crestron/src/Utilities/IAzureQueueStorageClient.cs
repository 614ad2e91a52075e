/*
 * Abstracts an Azure Storage queue: messages are pushed with a scheduled delivery time, then
 * updated or deleted by message id plus pop receipt. enforceVisibilityDelayLimitation defaults to
 * false.
 */
using Microsoft.WindowsAzure.Storage.Queue;
using System;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    public interface IAzureQueueStorageClient
    {
        Task<CloudQueueMessage> PushMessageAsync<T>(T message, DateTime scheduledDeliveryDate, bool enforceVisibilityDelayLimitation = false);
        Task<CloudQueueMessage> UpdateMessageAsync<T>(T item, DateTime scheduledDeliveryDate, string messageId, string popReceipt);
        Task<bool> DeleteMessageAsync(string messageId, string popReceipt);
    }
}
