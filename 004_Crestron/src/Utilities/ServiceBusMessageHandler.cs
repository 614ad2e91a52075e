using Crestron.Utilities.ServiceBus.Helpers;
using microservice_configManagerLib;
using Microsoft.ServiceBus;
using Microsoft.ServiceBus.Messaging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    /// <summary>
    ///  This class will have the necessary code to subscribe to a particular topic in a Servicebus and handle the messages appropriately .
    /// </summary>
    public class ServiceBusMessageHandler : IServiceBusMessageHandler
    {
        private readonly String _serviceBusConnectionString;
        private readonly String _topicName;
        private readonly String _subscriptionName;

        private readonly Microsoft.ServiceBus.Messaging.SubscriptionClient SubscriptionClient;
        private readonly UnparsedMessageDelegateServiceBus unparsedMessageObject;

        private Microsoft.ServiceBus.Messaging.BrokeredMessage _brokeredMessage;

        /// <summary>
        ///  This constructor will be invoked when application needs to create new subscription and invoke delegate's event registered to process messages which gets delivered to subscriptions
        /// </summary>
        public ServiceBusMessageHandler(
            IConfigManager configManager,
            ILog log,
            string subscriptionNameToCreateIfNotExists,
            RuleDescription ruleDescriptionForSubscriptionToCreate,
            UnparsedMessageDelegateServiceBus unparsedMessageDelegate)
        {
            try
            {
                // These statics are shared by every handler, so the last constructor to run
                // decides the config and log for all of them.
                ServiceBusDIResolver.Config = configManager;
                ServiceBusDIResolver.Log = log;
                _serviceBusConnectionString = ServiceBusDIResolver.Config["ServiceBusConnectionString"];
                _topicName = ServiceBusDIResolver.Config["ServiceBusTopicName"];
                _subscriptionName = subscriptionNameToCreateIfNotExists;

                var namespaceManager = NamespaceManager.CreateFromConnectionString(_serviceBusConnectionString);
                if (namespaceManager == null)
                    throw new ArgumentNullException("namespaceManager");

                //If subscription doesn't exists to subcribe from  then we will try to create the same.
                var task = namespaceManager.CreateSubscriptionIfNotExists(_topicName, subscriptionNameToCreateIfNotExists, ruleDescriptionForSubscriptionToCreate);
                // Blocks until the subscription exists. A failure surfaces here as an
                // AggregateException and is logged by the catch below.
                task.Wait();

                SubscriptionClient = SubscriptionClient.CreateFromConnectionString(_serviceBusConnectionString, _topicName, _subscriptionName);
                if (SubscriptionClient == null)
                    throw new ArgumentNullException("SubscriptionClient");

                if (unparsedMessageDelegate != null)
                {
                    unparsedMessageObject = unparsedMessageDelegate;
                }
            }
            catch (Exception err)
            {
                // Errors are logged and not rethrown, so construction never throws.
                ServiceBusDIResolver.Log.WriteException(err);
            }
        }
        /// <summary>
        ///  This constructor will be invoked when application needs to just invoke delegate's event registered to process messages which gets delivered to subscriptions
        /// </summary>
        public ServiceBusMessageHandler(
            IConfigManager configManager,
            ILog log,
            UnparsedMessageDelegateServiceBus unparsedMessageDelegate)
        {
            try
            {
                ServiceBusDIResolver.Config = configManager;
                ServiceBusDIResolver.Log = log;
                _serviceBusConnectionString = ServiceBusDIResolver.Config["ScheduledActions.ServiceBus.ConnectionString"];
                _topicName = ServiceBusDIResolver.Config["ScheduledActions.TopicName"];
                // Unlike the connection string and topic name, the subscription name is read from
                // AppSettings.
                _subscriptionName = ServiceBusDIResolver.Config.AppSettings["ScheduledActions.SubscriptionName"];
                SubscriptionClient = SubscriptionClient.CreateFromConnectionString(_serviceBusConnectionString, _topicName, _subscriptionName);

                if (unparsedMessageDelegate != null)
                {
                    unparsedMessageObject = unparsedMessageDelegate;
                }
            }
            catch (Exception err)
            {
                ServiceBusDIResolver.Log.WriteException(err);
            }
        }
        /// <summary>
        ///  This method starts processing messages to subscription.
        /// </summary>
        public async Task<bool> Start()
        {
            try
            {
                // With one concurrent call, messages reach the callback one at a time, which the
                // shared _brokeredMessage field depends on.
                var messageHandlerOptions = new OnMessageOptions
                {
                    MaxConcurrentCalls = 1,  // 1 thread per partion is enough , its not always recommended to tweak this , but we can if event volume per partition geo 1+ events per second , more threads can be made use of.
                    AutoComplete = false    // message should be completed when its properties are processed and re-issued if needed.
                };
                // Registers the message pump and returns at once. Start returns false when
                // registration throws.
                SubscriptionClient.OnMessageAsync(ProcessMessagesAsync, messageHandlerOptions);
            }
            catch (Exception ex)
            {
                ServiceBusDIResolver.Log.WriteException(ex);
                return false;
            }
            return true;
        }

        private async Task ProcessMessagesAsync(BrokeredMessage message)
        {
            _brokeredMessage = message;
            // The message is completed only after the callback succeeds, so it stays on the
            // subscription for redelivery if the callback fails.
            await unparsedMessageObject(_brokeredMessage);
            await message.CompleteAsync();
        }

        public async Task Stop()
        {
            ServiceBusDIResolver.Log.Write("Received Stop command for Topic Name: " + _topicName + " and Subscription Name: " + _subscriptionName, severity: Log.Severity.Warning);

            await SubscriptionClient.CloseAsync();

        }

        /// <summary>
        /// Drains this subscription's dead-letter subqueue, completing each message so it is
        /// removed, and returns the received messages.
        /// </summary>
        public async Task<List<BrokeredMessage>> ProcessDeadLetterQueueActions()
        {
            List<BrokeredMessage> messagesFromDeadLetterQueue = new List<BrokeredMessage>();
            ServiceBusConnectionStringBuilder serviceBusConnectionString = new ServiceBusConnectionStringBuilder(_serviceBusConnectionString);

            var factory = MessagingFactory.CreateFromConnectionString(serviceBusConnectionString.ToString());

            var deadLetterClient = factory.CreateMessageReceiver(Microsoft.ServiceBus.Messaging.SubscriptionClient.FormatDeadLetterPath(_topicName, _subscriptionName));

            var queueStillHasMessages = true;

            while (queueStillHasMessages)
            {
                // Returns null once no message arrives within the receiver's default wait time,
                // which ends the loop.
                BrokeredMessage msg = await deadLetterClient.ReceiveAsync();

                if (msg != null)
                {
                    messagesFromDeadLetterQueue.Add(msg);

                    msg.Complete();
                }
                else
                {
                    queueStillHasMessages = false;
                }
            }
            return messagesFromDeadLetterQueue;
        }
    }
}
