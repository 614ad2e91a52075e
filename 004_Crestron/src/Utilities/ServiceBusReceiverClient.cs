using System.Linq;
using microservice_configManagerLib;
using Microsoft.ServiceBus.Messaging;

namespace Crestron.Utilities
{
    /// <summary>
    /// Static holder for the configuration manager and log that the service bus client shares.
    /// </summary>
    internal static class ServiceBusClientDIResolver
    {
        /// <summary>
        /// Gets or sets the <see cref="IConfigManager"/> instance to use for this client.
        /// </summary>
        /// <value>
        /// The configuration manager.
        /// </value>
        public static IConfigManager Config { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="ILog"/> instance to use for this client.
        /// </summary>
        /// <value>
        /// The log.
        /// </value>
        public static ILog Log { get; set; }
    }

    /// <summary>
    /// Represents a client that receives messages from a service bus cluster
    /// </summary>
    public class ServiceBusReceiverClient
    {
        private readonly SubscriptionClient _client;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceBusReceiverClient" /> class
        /// </summary>
        /// <param name="configManager">The configuration manager used to get connection details from</param>
        /// <param name="log">The log used to output logs</param>
        public ServiceBusReceiverClient(IConfigManager configManager, ILog log)
        {
            // The topic and connection details are read once, at construction, so later changes to
            // these configuration keys do not affect this client.
            _client = SubscriptionClient.CreateFromConnectionString(configManager["ServiceBusReceiverConnectionString"], configManager["ServiceBusReceiverTopic"], configManager["ServiceBusReceiverSubscription"]);
        }
    }
}
