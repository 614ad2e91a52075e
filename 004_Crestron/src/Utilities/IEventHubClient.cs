/*
 * Sends items to an event hub by partition key, optionally naming a region and a scheduledId.
 */
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    public interface IEventHubClient
    {        
        Task Send<T>(string EventHubPartitionKey, T item);
        Task Send<T>(string Region, string EventHubPartitionKey, T item, string scheduledId = null);
    }
}
