/*
 * Reads Event Hub and storage settings, starts an EventProcessorHost that pulls events, and
 * forwards each delivered message to a caller-supplied delegate. The constructor must run first.
 * It fills the static EventHubDIResolver with the config and log that this class, the partition
 * processor and the exception handler all read. Start registers a processor factory with
 * ProcessMessage as its callback, and Stop unregisters the host. Failures in the constructor,
 * ProcessMessage, Start and Stop are logged rather than thrown.
 */
using Microsoft.ApplicationInsights;
using microservice_configManagerLib;
using Microsoft.ServiceBus.Messaging;
using System.Threading.Tasks;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Crestron.Utilities
{
    public class EventHubMessageHandler : IEventHubMessagehandler
    {
        /// <summary>
        /// Null until Start runs. Stop checks it before unregistering.
        /// </summary>
        private EventProcessorHost host = null;
        private EventProcessorFactory factory = null;
        /// <summary>
        /// Stays null when no delegate is passed, and then ProcessMessage does nothing.
        /// </summary>
        private readonly UnparsedMessageDelegate unparsedMessageObject = null;

        /// <summary>
        /// These readonly values can only be set in the constructor. If it throws part way, the
        /// values not yet assigned stay empty strings.
        /// </summary>
        private readonly string EventHubConnectionString = string.Empty;
        private readonly string EventHubName = string.Empty;
        private readonly string StorageAccountConnectionString = string.Empty;
        private readonly string EventHubConsumerGroupName = string.Empty;
       
        /// <summary>
        /// Event hub listener constructor
        /// </summary>
        /// <param name="configManager"></param>
        /// <param name="unparsedMessageDelegate"></param>
        public EventHubMessageHandler(IConfigManager configManager,
            ILog log,
            UnparsedMessageDelegate unparsedMessageDelegate)
        {
            try
            {
                //Setup Resolver class to supply config and log to other classes used by Event Hub
                EventHubDIResolver.Config = configManager;
                EventHubDIResolver.Log = log;

                //Get event hub information
                EventHubConnectionString = EventHubDIResolver.Config.AppSettings["EventHubConnectionString"];
                EventHubName = EventHubDIResolver.Config.AppSettings["EventHubName"];

                // Get Storage Account Conn information
                StorageAccountConnectionString =
                    $"DefaultEndpointsProtocol=https;AccountName={EventHubDIResolver.Config.AppSettings["StorageAccountName"]};AccountKey={EventHubDIResolver.Config.AppSettings["StorageAccountKey"]}";
                // Falls back to the built-in $Default consumer group when the setting is null.
                EventHubConsumerGroupName = EventHubDIResolver.Config.AppSettings["EventHubConsumerGroup"] != null ? EventHubDIResolver.Config.AppSettings["EventHubConsumerGroup"] : "$Default";


                //Setup our unparsedMessageObject for async call if not null
                if (unparsedMessageDelegate != null) unparsedMessageObject = unparsedMessageDelegate;
            }
            catch (Exception err)
            {
                // Swallowed after logging, so the object is still created. It may then hold empty
                // settings, which Start passes on to the host.
                EventHubDIResolver.Log.WriteException(err);
            }
        }

        /// <summary>
        /// The callback handed to the processor factory. It forwards one message, with its offset
        /// and property maps, to the delegate.
        /// </summary>
        internal async Task ProcessMessage(string Offset, string message, IDictionary<string, object> Properties,
            IDictionary<string, object> SystemProperties)
        {
            try
            {
                if(unparsedMessageObject != null)
                    await unparsedMessageObject(Offset, message,
                        Properties, SystemProperties).ConfigureAwait(false);

            }
            catch (Exception err)
            {
                // A failure in the delegate is logged and swallowed, so it never reaches the
                // caller that delivered the message.
                EventHubDIResolver.Log.WriteException(err);
            }
        }

        /// <summary>
        /// Returns false when registration failed; the failure is also written to the log.
        /// </summary>
        public async Task<bool> Start()
        {
            try
            {
                //Setup event processor host to start pulling message from EventHub
                string HostName = Guid.NewGuid().ToString();
                // The last argument names the lease blob container. It is lowercased because Azure
                // blob container names must be lowercase. The new GUID above gives each Start a
                // distinct host name for owning partition leases.
                host = new EventProcessorHost(
                    HostName,
                    EventHubName,
                    EventHubConsumerGroupName,
                    EventHubConnectionString,
                    StorageAccountConnectionString,
                    EventHubName.ToLowerInvariant());

                // The factory is given ProcessMessage, which is how delivered messages reach the
                // delegate.
                factory = new EventProcessorFactory(HostName, ProcessMessage);

                try
                {
                    EventHubDIResolver.Log.Write($"Registering Event Hub Processor host: {HostName}");
                    
                    //Listen event hub for new message
                    var options = new EventProcessorOptions
                    {
                        InitialOffsetProvider = (partitionId) => DateTime.UtcNow,
                        MaxBatchSize = 100
                    };

                    // With the options above, partitions that have no checkpoint start at the
                    // current UTC time, so events already queued are skipped, and at most 100
                    // events arrive per batch. ExceptionReceived reports errors raised inside the
                    // host's receive loop.
                    options.ExceptionReceived += OptionsOnExceptionReceived;

                    // Registration starts leasing partitions. A failure here is logged and
                    // reported as false rather than thrown.
                    await host.RegisterEventProcessorFactoryAsync(factory, options);
                }
                catch (Exception err)
                {
                    EventHubDIResolver.Log.WriteException(err);
                    return false;
                }
            }
            catch (Exception err)
            {
                EventHubDIResolver.Log.WriteException(err);
                return false;
            }

            // Reached only when building the host and registering both succeeded.
            return true;
        }

        public async Task Stop()
        {
            try
            {
                if (host != null)
                {
                    EventHubDIResolver.Log.Write($"Received Stop for owner: {host.HostName}",
                        "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Warning);
                    // Closes the host's partition processors and gives up their leases.
                    await host.UnregisterEventProcessorAsync();
                }
                else
                    EventHubDIResolver.Log.Write("EventProcessorHost stop method is invoked and host object is null",
                        "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Warning);
            }
            catch (Exception err)
            {
                EventHubDIResolver.Log.Write($"Error: Event Hub Stopped {host.HostName}.",
                    "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error);
                EventHubDIResolver.Log.WriteException(err);
            }
        }

        /// <summary>
        /// Static because it uses only the shared resolver log. It logs the host action during
        /// which the exception occurred, then the exception itself.
        /// </summary>
        private static void OptionsOnExceptionReceived(object sender, ExceptionReceivedEventArgs exceptionReceivedEventArgs)
        {
            EventHubDIResolver.Log.Write($"Error: Received exception, action: {exceptionReceivedEventArgs.Action}, message： {exceptionReceivedEventArgs.Exception.Message}.",
                "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error);
            EventHubDIResolver.Log.WriteException(exceptionReceivedEventArgs.Exception);
        }

    }
}
