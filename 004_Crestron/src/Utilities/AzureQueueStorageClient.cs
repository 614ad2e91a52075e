/*
 * Sends, updates and deletes messages on one Azure Storage queue, using a connection string, queue
 * name, timeouts, retry settings and time-to-live read from configuration when the object is
 * built. The constructor stores the given config manager and log in the static
 * AzureStorageQueueClientDIResolver, and the other methods log through it, so the most recently
 * built instance decides the log for all instances. PushMessageAsync and UpdateMessageAsync
 * serialize the item to a JSON object and turn the time left until the scheduled date into the
 * message's visibility delay. They then pull DeviceId, AccountId and GroupId out of that JSON with
 * GetIds for the success log. Update and delete find an existing message by its id and pop
 * receipt. No method lets an exception escape: failures are logged and reported as null or false.
 */
using Microsoft.WindowsAzure.Storage;
using System;
using Microsoft.WindowsAzure.Storage.Queue;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Threading.Tasks;
using microservice_configManagerLib;
using Microsoft.WindowsAzure.Storage.RetryPolicies;
using System.Collections.Generic;
using static Crestron.Utilities.Log;

namespace Crestron.Utilities
{
    public class AzureQueueStorageClient : IAzureQueueStorageClient
    {
        private readonly CloudStorageAccount _account;
        private readonly CloudQueueClient _queueClient;
        private readonly CloudQueue _queue;
        /// <summary>
        /// Seconds, used as the server timeout of each request.
        /// </summary>
        private readonly int _serverTimeOut;
        /// <summary>
        /// Seconds used as the back-off delay of the retry policy, with _retryCount as the maximum
        /// number of retries.
        /// </summary>
        private readonly int _retryInterval;
        private readonly int _retryCount;
        /// <summary>
        /// Message time-to-live in days, applied through TimeSpan.FromDays in PushMessageAsync.
        /// </summary>
        private readonly int _timeToLive;

        /// <summary>
        /// Constructor for to create the queue client for storing messages in azure storage queue
        /// </summary>
        /// <param name="configManager">Configuration Manager of Microservice </param>
        /// <param name="log">Log Framework</param>
        /// <param name="storageConnectionString">Configuration key of the connection string</param>
        /// <param name="storageQueueName">Configuration key of the queue name</param>
        public AzureQueueStorageClient(IConfigManager configManager , ILog log, string storageConnectionString = "AzureStorageConnectionString", string storageQueueName = "storageQueueName")
        {
            // Any failure here, such as a connection string that CloudStorageAccount.Parse
            // rejects, is logged and swallowed, and the remaining fields stay null or 0. The null
            // checks on _queue in the methods cover a queue that was never created. A null numeric
            // setting gives 0 through Convert.ToInt32 rather than throwing.
            try
            {
                // Set before anything that can throw, so the catch block below has a log to write
                // to.
                AzureStorageQueueClientDIResolver.Config = configManager;
                AzureStorageQueueClientDIResolver.Log = log;
                _account = CloudStorageAccount.Parse(AzureStorageQueueClientDIResolver.Config[storageConnectionString]);
                _queueClient = _account.CreateCloudQueueClient();
                // GetQueueReference only builds a reference; it neither creates the queue nor
                // checks that it exists.
                _queue = _queueClient.GetQueueReference(AzureStorageQueueClientDIResolver.Config[storageQueueName]);
                _serverTimeOut = Convert.ToInt32(AzureStorageQueueClientDIResolver.Config["QueueReqOptsServerTimeOut"]);
                _retryInterval = Convert.ToInt32(AzureStorageQueueClientDIResolver.Config["RetryInterval"]);
                _retryCount = Convert.ToInt32(AzureStorageQueueClientDIResolver.Config["RetryCount"]);
                _timeToLive = Convert.ToInt32(AzureStorageQueueClientDIResolver.Config["TimeToLive"]);

            }
            catch (Exception err)
            {
               AzureStorageQueueClientDIResolver.Log.WriteException(err);
            }
        }

        /// <summary>
        /// Serializes the item to JSON and hides it until scheduledDeliveryDate. The delay is
        /// measured against DateTime.UtcNow, so the date is expected in UTC. For example, a date
        /// two hours ahead keeps the message invisible for about two hours. Returns the sent
        /// message, or null if there is no queue or anything threw.
        /// </summary>
        public async Task<CloudQueueMessage> PushMessageAsync<T>(T item, DateTime scheduledDeliveryDate, bool enforceVisibilityDelayLimitation = false)
        {
            try
            {
                AzureStorageQueueClientDIResolver.Log.Write($"Push method request received", severity: Severity.Trace);
                //Get Object and change object to message with deliveryDate
                JObject jObject = JObject.Parse(JsonConvert.SerializeObject(item));
                // The item must serialize to a JSON object. A primitive or an array makes
                // JObject.Parse throw, and the catch then returns null. The message body is the
                // indented text of that object.
                CloudQueueMessage message = new CloudQueueMessage(jObject.ToString());

                //Get timespan using scheduledDeliveryDate
                TimeSpan visibilityInterval = scheduledDeliveryDate.Subtract(DateTime.UtcNow);

                //Add message in storage Queue
                var options = new QueueRequestOptions
                {
                    LocationMode = LocationMode.PrimaryOnly,
                    RequireEncryption = false,
                    ServerTimeout = TimeSpan.FromSeconds(_serverTimeOut),
                    RetryPolicy = new ExponentialRetry(TimeSpan.FromSeconds(_retryInterval), _retryCount)
                };

                // A scheduled date already in the past gives a negative interval, which is passed
                // on unchanged; only the upper limit below is checked.
                if (_queue != null) {
                    // Six days and 23:59:59, one second short of the seven-day maximum visibility
                    // delay that Azure Queue Storage accepts.
                    TimeSpan visibilityDelayLimitation = new TimeSpan(6, 23, 59, 59);

                    // Example: a date ten days ahead with the flag set is cut to the limit above,
                    // so the message appears in just under seven days. With the flag left false,
                    // the ten-day interval is sent as it is.
                    if (enforceVisibilityDelayLimitation && visibilityInterval > visibilityDelayLimitation)
                    {
                        AzureStorageQueueClientDIResolver.Log.Write($"Scheduled visibilityInterval {visibilityInterval.Ticks} is greater than visibilityDelayLimitation {visibilityDelayLimitation.Ticks}", severity: Severity.Trace);
                        visibilityInterval = visibilityDelayLimitation;
                    }

                    // With a TimeToLive setting of 7, a message that is never deleted expires
                    // seven days after insertion.
                    await _queue.AddMessageAsync(message, TimeSpan.FromDays(_timeToLive), visibilityInterval, options, null);
                }
                else
                {
                    // With no queue nothing is sent, so the method returns null.
                    AzureStorageQueueClientDIResolver.Log.Write("Azure Queue Storage is empty", severity: Severity.Trace);
                    return null;
                }

                // GetIds always returns all three keys, with null for any the JSON lacks, so these
                // lookups do not throw.
                Dictionary<string, string> dictionaryIds = GetIds(jObject);
                AzureStorageQueueClientDIResolver.Log.Write("Successfully message placed into Azure Queue storage", dictionaryIds["AccountId"], dictionaryIds["GroupId"], deviceId: dictionaryIds["DeviceId"]);
                return message;
            }
            catch (Exception err)
            {
                AzureStorageQueueClientDIResolver.Log.WriteException(err);
                return null;
            }

        }

        /// <summary>
        /// Replaces the content and visibility delay of an existing message named by its id and pop
        /// receipt. Returns the rebuilt message, or null when there is no queue or anything threw.
        /// The delay is the time from now until scheduledDeliveryDate, and no seven-day cap is
        /// applied as it is in PushMessageAsync.
        /// </summary>
        public async Task<CloudQueueMessage> UpdateMessageAsync<T>(T item, DateTime scheduledDeliveryDate, string messageId, string popReceipt)
        {
            try
            {
                AzureStorageQueueClientDIResolver.Log.Write("Updating message in Azure Queue. messageId:" + messageId, severity: Severity.Trace);

                //Update Message to Azure Storage Queue
                JObject jObject = JObject.Parse(JsonConvert.SerializeObject(item));
                // A message built from an id and pop receipt alone has no content, so
                // SetMessageContent supplies the new JSON body.
                CloudQueueMessage message = new CloudQueueMessage(messageId, popReceipt);
                message.SetMessageContent(jObject.ToString());

                TimeSpan visibilityInterval = scheduledDeliveryDate.Subtract(DateTime.UtcNow);

                var options = new QueueRequestOptions
                {
                    LocationMode = LocationMode.PrimaryOnly,
                    RequireEncryption = false,
                    ServerTimeout = TimeSpan.FromSeconds(_serverTimeOut),
                    RetryPolicy = new LinearRetry(TimeSpan.FromSeconds(_retryInterval), _retryCount)
                };

                if (_queue != null)
                {
                    // Both flags are given so the service replaces the body and also resets when
                    // the message next becomes visible.
                    await _queue.UpdateMessageAsync(message, visibilityInterval, MessageUpdateFields.Content | MessageUpdateFields.Visibility);
                }
                else
                {
                    AzureStorageQueueClientDIResolver.Log.Write("Azure Queue Storage is empty", severity: Severity.Trace);
                    return null;
                }

                Dictionary<string, string> dictionaryIds = GetIds(jObject);
                AzureStorageQueueClientDIResolver.Log.Write("Successfully updated message into Azure Queue storage", dictionaryIds["AccountId"], dictionaryIds["GroupId"], deviceId: dictionaryIds["DeviceId"]);
                return message;
            }
            catch (Exception err)
            {
                AzureStorageQueueClientDIResolver.Log.WriteException(err);
                return null;
            }

        }

        /// <summary>
        /// Removes one message by id and pop receipt. Returns true whenever no exception was
        /// thrown, including when there is no queue and nothing was deleted. Returns false after a
        /// logged failure.
        /// </summary>
        public async Task<bool> DeleteMessageAsync(string messageId, string popReceipt)
        {
            try
            {
                AzureStorageQueueClientDIResolver.Log.Write("Deleting the message from Azure Queue. messageId:" + messageId, severity: Severity.Trace);

                //Delete Message to Azure Storage Queue
                var options = new QueueRequestOptions
                {
                    LocationMode = LocationMode.PrimaryOnly,
                    RequireEncryption = false,
                    ServerTimeout = TimeSpan.FromSeconds(_serverTimeOut),
                    RetryPolicy = new ExponentialRetry(TimeSpan.FromSeconds(_retryInterval), _retryCount)
                };

                if (_queue != null)
                {
                    await _queue.DeleteMessageAsync(messageId, popReceipt, options, null);
                }
                else
                {
                    AzureStorageQueueClientDIResolver.Log.Write("Azure Queue Storage is empty", severity: Severity.Trace);
                }

                return true;
            }
            catch (Exception err)
            {
                AzureStorageQueueClientDIResolver.Log.WriteException(err);
                return false;
            }

        }

        /// <summary>
        /// Reads the top-level DeviceId, AccountId and GroupId tokens as text for log context. Each
        /// key is always present and holds null when its token is missing.
        /// </summary>
        private Dictionary<string, string> GetIds(JObject jObject)
        {
            Dictionary<string, string> dictionaryIds = new Dictionary<string, string>();
            dictionaryIds["DeviceId"] = jObject.SelectToken("DeviceId") != null ? jObject.SelectToken("DeviceId").ToString() : null;
            dictionaryIds["AccountId"] = jObject.SelectToken("AccountId") != null ? jObject.SelectToken("AccountId").ToString() : null;
            dictionaryIds["GroupId"] = jObject.SelectToken("GroupId") != null ? jObject.SelectToken("GroupId").ToString() : null;
            return dictionaryIds;
        }
    }
}
