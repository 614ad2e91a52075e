/*
 * Schedules JSON-serialized messages onto a Service Bus topic and cancels them by sequence number.
 * The constructor reads settings, makes sure the topic exists, opens one long-lived TopicClient
 * and builds a retry policy. Publishing sends through that client under the policy. Cancelling
 * opens and closes its own client on each call. Both methods log through static
 * ServiceBusClientDIResolver properties, which each construction overwrites, and both log
 * exceptions and swallow them rather than rethrow.
 */
using microservice_configManagerLib;
using Microsoft.Practices.EnterpriseLibrary.WindowsAzure.TransientFaultHandling;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    public class ServiceBusClient : IServiceBusClient
    {
        /// <summary>
        /// Read once in the constructor and reused for the publishing client and for the client
        /// that each cancel call creates.
        /// </summary>
        private String _ConnectionString;
        /// <summary>
        /// Wraps only the schedule call in PublishScheduledMessageAsync; cancelling runs without
        /// retries.
        /// </summary>
        private Microsoft.Practices.TransientFaultHandling.RetryPolicy<Microsoft.Practices.EnterpriseLibrary.WindowsAzure.TransientFaultHandling.ServiceBus.ServiceBusTransientErrorDetectionStrategy>
            _retryPolicy;

        private Microsoft.ServiceBus.Messaging.TopicDescription _topicDescription;
        /// <summary>
        /// Created once and used for every publish; CancelScheduledMessageAsync does not use it.
        /// </summary>
        private Microsoft.ServiceBus.Messaging.TopicClient sourceTopicClient;

        /// <summary>
        /// Holds the topic name read from settings, used both to create the topic and to open every
        /// client.
        /// </summary>
        public string QueueName { get; set; }
        public string MessageId { get; set; }

        public ServiceBusClient(
            IConfigManager configManager,
            ILog log)
        {
            //inject dependency
            ServiceBusClientDIResolver.Config = configManager;
            ServiceBusClientDIResolver.Log = log;


            _ConnectionString = configManager["ScheduledActions.ServiceBus.ConnectionString"];
            QueueName = configManager["ScheduledActions.TopicName"];
            var namespaceManager = Microsoft.ServiceBus.NamespaceManager.CreateFromConnectionString(_ConnectionString);
            _topicDescription = new Microsoft.ServiceBus.Messaging.TopicDescription(QueueName);
            // Convert.ToBoolean gives false for a missing (null) setting and throws
            // FormatException for text other than true or false; nothing here catches it, so
            // construction fails.
            _topicDescription.EnablePartitioning = Convert.ToBoolean(configManager.AppSettings["ScheduledActions.EnablePartitioning"]);
            _topicDescription.SupportOrdering = Convert.ToBoolean(configManager.AppSettings["ScheduledActions.EnforceMessageOrdering"]);

            // When the topic already exists, its stored description replaces the one built above,
            // so the partitioning and ordering flags only apply to a newly created topic.
            _topicDescription = namespaceManager.TopicExists(QueueName) ? namespaceManager.GetTopic(QueueName) : namespaceManager.CreateTopic(_topicDescription);
            sourceTopicClient = Microsoft.ServiceBus.Messaging.TopicClient.CreateFromConnectionString(_ConnectionString, QueueName);

            // Retries up to three times on errors the Service Bus detection strategy counts as
            // transient, with waits starting at three seconds and growing by three; FastFirstRetry
            // makes the first retry immediate.
            var strategy = new Microsoft.Practices.TransientFaultHandling.Incremental(3, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3)) { FastFirstRetry = true };
            _retryPolicy = new Microsoft.Practices.TransientFaultHandling.RetryPolicy<Microsoft.Practices.EnterpriseLibrary.WindowsAzure.TransientFaultHandling.ServiceBus.ServiceBusTransientErrorDetectionStrategy>(strategy);

        }

        /// <summary>
        /// Method to enqueue a message to the Topic.
        /// </summary>
        /// <param name="partitionKey">Partition Key identifying connector instance</param>
        /// <param name="message">Message to be enqueued</param>
        /// <param name="messageProperties">Message properties that would help to track this message</param>
        public async Task<long> PublishScheduledMessageAsync<T>(String partitionKey, T message, System.Collections.Generic.Dictionary<string, string> messageProperties, String messageLabel, string messageId = "")
        {
            // Stays 0 if anything in the try throws, so callers get 0 instead of an exception when
            // nothing was scheduled.
            long sequenceNumber = 0;
            try
            {
                string serializedData = JsonConvert.SerializeObject(message);

                ServiceBusClientDIResolver.Log.Write($"Publish method request received as Paritition Key :{partitionKey} , and Message {serializedData}");

                // An empty messageId is passed on as null rather than as an empty string.
                var brokeredMessage = new Microsoft.ServiceBus.Messaging.BrokeredMessage(serializedData)
                {
                    Label = messageLabel,
                    PartitionKey = partitionKey,
                    MessageId = (!string.IsNullOrEmpty(messageId)) ? messageId : null
                };

                // A non-empty property map takes its time from ScheduledInUTC when that key is
                // present, otherwise the time is left as the message's default; a null or empty
                // map makes the message due now.
                if (messageProperties != null && messageProperties.Count != 0)
                {
                    // Parsed text is relabelled as UTC without conversion, so text with no zone
                    // such as 10:30 becomes 10:30 UTC whatever the local zone is.
                    if (messageProperties.ContainsKey("ScheduledInUTC"))
                        brokeredMessage.ScheduledEnqueueTimeUtc = DateTime.SpecifyKind(DateTime.Parse(messageProperties["ScheduledInUTC"].ToString()), DateTimeKind.Utc);

                    // Every entry, ScheduledInUTC included, is copied as a message property;
                    // dictionary keys are unique and the message is new, so Add meets no
                    // duplicates.
                    foreach (var k in messageProperties.Keys)
                    {
                        brokeredMessage.Properties.Add(k, messageProperties[k]);
                    }
                }
                else
                {
                    brokeredMessage.ScheduledEnqueueTimeUtc = DateTime.UtcNow;
                }

                // Retries rerun the whole schedule call with the same message and time; the
                // sequence number it returns is the one CancelScheduledMessageAsync expects.
                await _retryPolicy.ExecuteAsync(async () => sequenceNumber = await sourceTopicClient.ScheduleMessageAsync(brokeredMessage, brokeredMessage.ScheduledEnqueueTimeUtc));

                ServiceBusClientDIResolver.Log.Write($"Successfully message placed into Service Bus as Paritition Key :{partitionKey} , ScheduledUTCtime {brokeredMessage.ScheduledEnqueueTimeUtc} , and SequenceNumber {sequenceNumber}");

            }
            catch (Exception err)
            {
                ServiceBusClientDIResolver.Log.WriteException(err);
            }
            return sequenceNumber;
        }

        /// <summary>
        /// Method to cancel a Service Bus message from Topic which was scheduled to deliver to avoid Subscription triggering action
        /// </summary>
        public async Task CancelScheduledMessageAsync(long sequenceNumber)
        {
            try
            {
                ServiceBusClientDIResolver.Log.Write($"Doing a delete message from service bus Topic as Sequence Number {sequenceNumber.ToString()}");
                // This client belongs to this call only and is closed in the finally even when
                // Peek or the cancel throws.
                var client = Microsoft.ServiceBus.Messaging.TopicClient.CreateFromConnectionString(_ConnectionString, QueueName);
                try
                {
                    // Peeking from a sequence number can return a later message when that one is
                    // gone, so the equality check limits the cancel to the exact scheduled
                    // message; otherwise nothing is cancelled.
                    var messageToBeDeleted = client.Peek(sequenceNumber);
                    if (messageToBeDeleted != null && messageToBeDeleted.SequenceNumber == sequenceNumber)
                        await client.CancelScheduledMessageAsync(messageToBeDeleted.SequenceNumber);
                }
                finally
                {
                    client.Close();
                }
                // Logged whenever no exception occurred, including when no matching message was
                // found.
                ServiceBusClientDIResolver.Log.Write($"Successfully deleted message from service bus Topic as Sequence Number {sequenceNumber.ToString()}");
            }
            catch (Exception err)
            {
                // Failures are logged but not rethrown, so a caller cannot tell a failed cancel
                // from a successful one.
                ServiceBusClientDIResolver.Log.WriteException(err);
            }
        }
    }
}
