/*
 * Gives a Service Bus handler a Start/Stop lifecycle plus dead-letter processing that returns
 * BrokeredMessages; the delegate receives each BrokeredMessage unparsed.
 */
using Microsoft.ServiceBus.Messaging;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    public interface IServiceBusMessageHandler
    {
        Task<bool> Start();
        Task Stop();
        Task<List<BrokeredMessage>> ProcessDeadLetterQueueActions();
    }

    public delegate Task UnparsedMessageDelegateServiceBus(BrokeredMessage brokeredMessage);
}
