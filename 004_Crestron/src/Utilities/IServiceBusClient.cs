/*
 * Publishes scheduled messages to the settable QueueName and returns a long that
 * CancelScheduledMessageAsync later takes as sequenceNumber.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    public interface IServiceBusClient
    {
        string QueueName { get; set; }
        Task<long> PublishScheduledMessageAsync<T>(string partitionKey, T message, Dictionary<string, string> messageProperties, string action, string messageId = "");

        Task CancelScheduledMessageAsync(long sequenceNumber);
    }
}
