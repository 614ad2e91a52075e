/*
 * Polls an Azure Storage queue in a loop, hands each message's text to a delegate supplied by the
 * caller, and deletes the message once the delegate finishes without throwing. The constructor
 * reads the queue, batch size, delay, timeouts, retry settings and visibility timeout from
 * configuration. It also stores the config manager and log in the static
 * AzureQueueStorageDIResolver, which the other methods log through. Start runs the loop,
 * ProcessMessagesAsync invokes the delegate and logs, and GetIds pulls id fields for that log.
 * Stop only logs, so cancelling the token given to the constructor is what ends the listener.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Queue;
using Microsoft.WindowsAzure.Storage.RetryPolicies;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using microservice_configManagerLib;
using System.Linq;
using System.Collections.Generic;
using static Crestron.Utilities.Log;
using Microsoft.ApplicationInsights.DataContracts;
using System.Diagnostics;

namespace Crestron.Utilities
{
    /// <summary>
    /// Class that manages message from Azure Storage queue
    /// </summary>
    public class AzureQueueStorageMessageHandler : IAzureQueueStorageMessageHandler
    {
        private readonly CloudStorageAccount _account;
        private readonly CloudQueueClient _queueClient;
        private readonly CloudQueue _queue;
        private readonly UnparsedMessageDelegateAQS unparsedMessageObject;
        /// <summary>
        /// A token rather than a source: the listener can only observe cancellation, which whoever
        /// owns the source triggers.
        /// </summary>
        private readonly CancellationToken _cts;
        /// <summary>
        /// Maximum number of messages fetched per poll.
        /// </summary>
        private readonly int _messageCount;
        /// <summary>
        /// Milliseconds waited before each poll, as passed to Task.Delay.
        /// </summary>
        private readonly int _taskDelay;
        private readonly int _serverTimeOut;
        private readonly int _retryInterval;
        private readonly int _retryCount;
        /// <summary>
        /// Minutes a fetched message stays hidden from other readers. A message not deleted within
        /// that time becomes visible again and is fetched again.
        /// </summary>
        private readonly int _visibilityTimeout;

        /// <summary>
        /// Constructor for Azure Storage queue
        /// </summary>
        /// <param name="configManager">Confuration Manager for the MicroService</param>
        /// <param name="log">Log Framework</param>
        /// <param name="unparsedMessageDelegate">Delegate invoked with the content of each message</param>
        /// <param name="cts">Cancellation token to abort the running Task</param>
        /// <param name="storageConnectionString">Connection string for the queue</param>
        /// <param name="storageQueueName">Queue name</param>
        public AzureQueueStorageMessageHandler(IConfigManager configManager, ILog log, UnparsedMessageDelegateAQS unparsedMessageDelegate, CancellationToken cts, string storageConnectionString = "AzureStorageConnectionString", string storageQueueName = "storageQueueName")
        {
            // Failures are logged and swallowed, so a bad setting leaves _queue null. Start then
            // throws on its first fetch and returns false.
            try
            {
                AzureQueueStorageDIResolver.Config = configManager;
                AzureQueueStorageDIResolver.Log = log;
                _account = CloudStorageAccount.Parse(AzureQueueStorageDIResolver.Config[storageConnectionString]);
                _queueClient = _account.CreateCloudQueueClient();
                _queue = _queueClient.GetQueueReference(AzureQueueStorageDIResolver.Config[storageQueueName]);
                _messageCount = Convert.ToInt32(AzureQueueStorageDIResolver.Config["StorageQueueMessageCount"]);
                _taskDelay = Convert.ToInt32(AzureQueueStorageDIResolver.Config["TaskDelay"]);
                _serverTimeOut = Convert.ToInt32(AzureQueueStorageDIResolver.Config["QueueReqOptsServerTimeOut"]);
                _retryInterval = Convert.ToInt32(AzureQueueStorageDIResolver.Config["RetryInterval"]);
                _retryCount = Convert.ToInt32(AzureQueueStorageDIResolver.Config["RetryCount"]);
                _visibilityTimeout = Convert.ToInt32(AzureQueueStorageDIResolver.Config["VisibilityTimeout"]);
                _cts = cts;
                // With a null delegate the field stays null, and invoking it in
                // ProcessMessagesAsync throws. Every message is then logged as failed and left in
                // the queue.
                if (unparsedMessageDelegate != null)
                {
                    unparsedMessageObject = unparsedMessageDelegate;
                }

            }
            catch (Exception err)
            {
                AzureQueueStorageDIResolver.Log.WriteException(err);
            }
        }

        /// <summary>
        /// Method to start listening for the message in the queue
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Start()
        {
            // Polls until the token is cancelled, waiting before every fetch, the first one
            // included. An exception outside the per-message block ends the loop, and the method
            // then returns false.
            try
            {
                // Built once and reused by every fetch in the loop.
                var options = new QueueRequestOptions
                {
                    ServerTimeout = TimeSpan.FromSeconds(_serverTimeOut),
                    RetryPolicy = new ExponentialRetry(TimeSpan.FromSeconds(_retryInterval), _retryCount)
                };

                //Get Message from queue
                while (!_cts.IsCancellationRequested)
                {
                    // Cancellation is checked only at the top of each pass. Neither this delay nor
                    // the fetch receives the token, so stopping waits for the current delay, fetch
                    // and batch to finish.
                    await Task.Delay(_taskDelay);
                    // Fetches up to _messageCount messages and hides them for _visibilityTimeout
                    // minutes. For example, with 32 and 5, a batch of up to 32 messages stays
                    // hidden for five minutes while it is handled.
                    IEnumerable<CloudQueueMessage> cloudQueueMessages = await _queue.GetMessagesAsync(_messageCount, TimeSpan.FromMinutes(_visibilityTimeout), options, null);
                    if (cloudQueueMessages != null && cloudQueueMessages.Count() > 0)
                    {
                        AzureQueueStorageDIResolver.Log.Write($"Queue Messsage count is {cloudQueueMessages.Count()} - {DateTime.UtcNow}", severity: Severity.Trace);
                        // Logs each message's id and pop receipt as a JSON array, to trace which
                        // receipts this batch holds.
                        var msgIdsAndpopReceipts = cloudQueueMessages.Select(e => new { id = e.Id, popReceipt = e.PopReceipt }).ToList();
                        var jmsgIdsAndpopReceipts = JArray.FromObject(msgIdsAndpopReceipts);
                        AzureQueueStorageDIResolver.Log.Write("Queue Messages information: " + jmsgIdsAndpopReceipts.ToString(), severity: Severity.Trace);

                        // The delete runs only after ProcessMessagesAsync returns. Because that
                        // method rethrows the handler's exceptions, a message is not deleted
                        // when the handler fails.
                        await cloudQueueMessages.ForEachAsync(async (cloudQueueMessage) =>
                        {
                            try
                            {
                                await ProcessMessagesAsync(cloudQueueMessage);
                                await _queue.DeleteMessageAsync(cloudQueueMessage.Id, cloudQueueMessage.PopReceipt);
                            }
                            catch (Exception err)
                            {
                                // Per-message failures are caught here so one bad message does not
                                // end the loop. The failed message reappears after its visibility
                                // timeout.
                                AzureQueueStorageDIResolver.Log.WriteException(err, "Azure Queue storage listener exception: " + JsonConvert.SerializeObject(cloudQueueMessage));
                            }
                        });
                    }
                }
            }
            catch (Exception err)
            {
               AzureQueueStorageDIResolver.Log.WriteException(err);
               return false;
            }
            // Reached only after cancellation ends the loop.
            return true;
        }

        /// <summary>
        /// Method to process only message in the queues
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private async Task ProcessMessagesAsync(CloudQueueMessage message)
        {
            try
            {
                AzureQueueStorageDIResolver.Log.Write($"Got the message from Storage Queue with ExpirationTime: {message.ExpirationTime}, InsertionTime{message.InsertionTime}, and NextVisibleTime:{message.NextVisibleTime} message: {message.AsString}", severity: Severity.Trace);
                // The delegate receives the raw message body as a string.
                await unparsedMessageObject(message.AsString);
                // Serializes the CloudQueueMessage object itself, not its body, and GetIds reads
                // the id fields from that. Any field it lacks comes back null.
                JObject jObject = JObject.Parse(JsonConvert.SerializeObject(message));
                Dictionary<string, string> dictionaryIds = GetIds(jObject);
                AzureQueueStorageDIResolver.Log.Write($"Successfully message processed from Azure Queue storage", dictionaryIds["AccountId"], dictionaryIds["GroupId"], deviceId: dictionaryIds["DeviceId"]);
            }
            catch (Exception err)
            {
                AzureQueueStorageDIResolver.Log.WriteException(err);
                // Logged here and again by the caller in Start, which adds the serialized message
                // to its entry.
                throw;
            }
        }

        /// <summary>
        /// Method to cancel the Task
        /// </summary>
        /// <returns></returns>
        public async Task Stop()
        {
            // Only writes a warning and cancels nothing. The Start loop keeps polling until the
            // constructor's token is cancelled.
            AzureQueueStorageDIResolver.Log.Write("Received Stop command for Queue", severity: Severity.Warning);
        }

        /// <summary>
        /// Same lookup as in the queue client: all three keys always exist, holding null when the
        /// token is absent.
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
