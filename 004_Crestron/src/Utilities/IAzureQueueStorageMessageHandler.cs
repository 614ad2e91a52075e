/*
 * Gives a queue handler a Start/Stop lifecycle; the delegate receives the raw message text.
 */
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    public interface IAzureQueueStorageMessageHandler
    {
        Task<bool> Start();
        Task Stop();
    }

    public delegate Task UnparsedMessageDelegateAQS(string cloudQueueMessage);
}
