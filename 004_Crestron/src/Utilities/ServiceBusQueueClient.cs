/*
 * Schedules JSON messages on a Service Bus queue and cancels them by sequence number. It follows
 * the same steps as the topic client, but sends the body as a stream of UTF-8 bytes and reads
 * different setting keys. The constructor makes sure the queue exists, opens one QueueClient for
 * publishing and builds a retry policy. Cancelling opens and closes a client on each call. Logging
 * goes through static ServiceBusClientDIResolver properties, which each construction overwrites.
 * Both methods log exceptions and swallow them.
 */
using microservice_configManagerLib;
using Microsoft.Practices.EnterpriseLibrary.WindowsAzure.TransientFaultHandling;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    public class ServiceBusQueueClient : IServiceBusClient
    {
        /// <summary>
        /// Read once from settings; used for the namespace manager, the publishing client and the
        /// client that each cancel call creates.
        /// </summary>
        private String _ConnectionString;
        /// <summary>
        /// Applied only to the schedule call in PublishScheduledMessageAsync.
        /// </summary>
        private Microsoft.Practices.TransientFaultHandling.RetryPolicy<Microsoft.Practices.EnterpriseLibrary.WindowsAzure.TransientFaultHandling.ServiceBus.ServiceBusTransientErrorDetectionStrategy>
            _retryPolicy;

        private Microsoft.ServiceBus.Messaging.QueueDescription _queueDescription;
        /// <summary>
        /// One long-lived client that every publish uses; cancelling opens its own.
        /// </summary>
        private Microsoft.ServiceBus.Messaging.QueueClient sourceQueueClient;

        public string QueueName { get; set; }
        public string MessageId { get; set; }

        public ServiceBusQueueClient(
            IConfigManager configManager,
            ILog log)
        {
            //inject dependency
            ServiceBusClientDIResolver.Config = configManager;
            ServiceBusClientDIResolver.Log = log;


            _ConnectionString = configManager["ScheduledActionsServiceBusConnectionString"];
            QueueName = configManager["ServiceBusQueueName"];
            var namespaceManager = Microsoft.ServiceBus.NamespaceManager.CreateFromConnectionString(_ConnectionString);
            _queueDescription = new Microsoft.ServiceBus.Messaging.QueueDescription(QueueName);
            // A missing setting converts to false, while text other than true or false throws
            // FormatException out of the constructor.
            _queueDescription.EnablePartitioning = Convert.ToBoolean(configManager.AppSettings["ScheduledActionsEnablePartitioning"]);
            _queueDescription.SupportOrdering = Convert.ToBoolean(configManager.AppSettings["ScheduledActionsEnforceMessageOrdering"]);
            
            // An existing queue keeps its stored description, so these two flags only affect a
            // queue created here.
            _queueDescription = namespaceManager.QueueExists(QueueName) ? namespaceManager.GetQueue(QueueName) : namespaceManager.CreateQueue(_queueDescription);
            sourceQueueClient = Microsoft.ServiceBus.Messaging.QueueClient.CreateFromConnectionString(_ConnectionString, QueueName);

            // Up to three retries on transient Service Bus errors, first one immediate because of
            // FastFirstRetry, later waits starting at three seconds and rising by three.
            var strategy = new Microsoft.Practices.TransientFaultHandling.Incremental(3, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3)) { FastFirstRetry = true };
            _retryPolicy = new Microsoft.Practices.TransientFaultHandling.RetryPolicy<Microsoft.Practices.EnterpriseLibrary.WindowsAzure.TransientFaultHandling.ServiceBus.ServiceBusTransientErrorDetectionStrategy>(strategy);

        }

        /// <summary>
        /// Method to enqueue a message to the Queue.
        /// </summary>
        /// <param name="partitionKey">Partition Key identifying connector instance</param>
        /// <param name="message">Message to be enqueued</param>
        /// <param name="messageProperties">Message properties that would help to track this message</param>
        public async Task<long> PublishScheduledMessageAsync<T>(String partitionKey, T message, System.Collections.Generic.Dictionary<string, string> messageProperties, String messageLabel, string messageId = "")
        {
            // Returned as 0 whenever serialization, parsing or scheduling throws.
            long sequenceNumber = 0;
            try
            {

                string serializedData = JsonConvert.SerializeObject(message);

                ServiceBusClientDIResolver.Log.Write($"Publish method request received as Paritition Key :{partitionKey} , and Message {serializedData}");
                // The JSON text becomes UTF-8 bytes so the body can be handed over as a stream
                // rather than as a serialized string object.
                byte[] data = Encoding.UTF8.GetBytes(serializedData);


                using (var ms = new MemoryStream())
                {
                    ms.Write(data, 0, data.Length);
                    // Rewinds after the write; without it the stream position sits at the end and
                    // the message body would be read as empty.
                    ms.Seek(0, SeekOrigin.Begin);

                    // The send happens inside the using block, so the stream is still open while
                    // the message is scheduled.
                    var brokeredMessage = new Microsoft.ServiceBus.Messaging.BrokeredMessage(ms)
                    {
                        Label = messageLabel,
                        PartitionKey = partitionKey,
                        MessageId = (!string.IsNullOrEmpty(messageId)) ? messageId : null
                    };

                    // With a null or empty map the message is due immediately; otherwise
                    // ScheduledInUTC, if present, sets the time and every entry becomes a message
                    // property.
                    if (messageProperties != null && messageProperties.Count != 0)
                    {
                        // The parsed value is marked UTC with no conversion, so zone-less text
                        // reading 08:00 is scheduled for 08:00 UTC.
                        if (messageProperties.ContainsKey("ScheduledInUTC"))
                            brokeredMessage.ScheduledEnqueueTimeUtc = DateTime.SpecifyKind(DateTime.Parse(messageProperties["ScheduledInUTC"].ToString()), DateTimeKind.Utc);

                        foreach (var k in messageProperties.Keys)
                        {
                            brokeredMessage.Properties.Add(k, messageProperties[k]);
                        }
                    }
                    else
                    {
                        brokeredMessage.ScheduledEnqueueTimeUtc = DateTime.UtcNow;
                    }

                    // The lambda stores the sequence number from whichever attempt succeeds, and
                    // the success log and return value both use it.
                    await _retryPolicy.ExecuteAsync(async () => sequenceNumber = await sourceQueueClient.ScheduleMessageAsync(brokeredMessage, brokeredMessage.ScheduledEnqueueTimeUtc));

                    ServiceBusClientDIResolver.Log.Write($"Successfully message placed into Service Bus as Paritition Key :{partitionKey} , ScheduledUTCtime {brokeredMessage.ScheduledEnqueueTimeUtc} , and SequenceNumber {sequenceNumber}");
                }
            }
            catch (Exception err)
            {
                ServiceBusClientDIResolver.Log.WriteException(err);
            }
            return sequenceNumber;
        }

        /// <summary>
        /// Method to cancel a Service Bus message from Queue which was scheduled to deliver
        /// </summary>
        public async Task CancelScheduledMessageAsync(long sequenceNumber)
        {
            try
            {
                ServiceBusClientDIResolver.Log.Write($"Doing a delete message from service bus Topic as Sequence Number {sequenceNumber.ToString()}");
                // A fresh client for this call, closed in the finally whether or not Peek or the
                // cancel throws.
                var client = Microsoft.ServiceBus.Messaging.QueueClient.CreateFromConnectionString(_ConnectionString, QueueName);
                try
                {
                    // Peek may return the next message after the requested number, so only an
                    // exact sequence-number match is cancelled.
                    var messageToBeDeleted = client.Peek(sequenceNumber);
                    if (messageToBeDeleted != null && messageToBeDeleted.SequenceNumber == sequenceNumber)
                        await client.CancelScheduledMessageAsync(messageToBeDeleted.SequenceNumber);
                }
                finally
                {
                    client.Close();
                }
                // Written after any call that did not throw, even when no message matched and
                // nothing was cancelled.
                ServiceBusClientDIResolver.Log.Write($"Successfully deleted message from service bus Topic as Sequence Number {sequenceNumber.ToString()}");
            }
            catch (Exception err)
            {
                // Errors end here and are not rethrown to the caller.
                ServiceBusClientDIResolver.Log.WriteException(err);
            }
        }
    }
}
