using Microsoft.ServiceBus.Messaging;

namespace Crestron.Utilities
{
    /// <summary>
    /// Gives each partition of the hub its own EventHubMessageProcessor, all handing messages to
    /// one handler.
    /// </summary>
    public class EventProcessorFactory : IEventProcessorFactory
    {
        private readonly string hostName;
        private readonly EventHubMessageProcessor.ProcessMessageDelegate processMessage;

        public EventProcessorFactory(string hostName, EventHubMessageProcessor.ProcessMessageDelegate processMessage)
        {
            this.hostName = hostName;
            this.processMessage = processMessage;
        }

        public IEventProcessor CreateEventProcessor(PartitionContext context)
        {
            return new EventHubMessageProcessor(processMessage);
        }
    }
}
