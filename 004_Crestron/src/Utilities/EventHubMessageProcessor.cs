/*
 * Handles the events of one Event Hub partition. It filters each event by its enqueue age, splits
 * the body into lines, awaits a delegate for each line, and then checkpoints the batch. The host
 * calls OpenAsync, then ProcessEventsAsync for each batch, then CloseAsync. The properties record
 * that lifecycle, the last offset seen and the close reason. The constructor reads settings from
 * the static EventHubDIResolver, so that resolver must be filled before any processor is created.
 */
using microservice_configManagerLib;
using Microsoft.ServiceBus.Messaging;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;

namespace Crestron.Utilities
{
    public class EventHubMessageProcessor : IEventProcessor
    {
        /// <summary>
        /// Receives the event offset, one line of the body, and the event's user and system
        /// property maps.
        /// </summary>
        public delegate Task ProcessMessageDelegate(string offset, string Message, IDictionary<string, object> properties,
            IDictionary<string, object> SystemProperties);
        private readonly ProcessMessageDelegate EventHubMessageHandler = null;
        private Int32 totalMessages = 0;
        /// <summary>
        /// Kept as raw text and parsed for each event. A value that is not an integer means a
        /// 15-minute window.
        /// </summary>
        private readonly string EventHubMessageEnqueuedTime = string.Empty;
        private readonly bool EnableEventsSequentialExecution = false;

        public EventHubMessageProcessor(ProcessMessageDelegate eventHubMessageHandler)
        {
            this.EventHubMessageHandler = eventHubMessageHandler;            
            // -1 marks that no event has been seen yet.
            LastMessageOffset = "-1";
            EventHubMessageEnqueuedTime = EventHubDIResolver.Config.AppSettings["EventHubMessageEnqueuedTime"];
            // A missing key gives false. A present value goes through Convert.ToBoolean, so null
            // gives false, while any text other than true or false (case-insensitive) throws and
            // fails construction.
            EnableEventsSequentialExecution = EventHubDIResolver.Config.AppSettings
                .ContainsKey("EnableEventsSequentialExecution")
                ? Convert.ToBoolean(EventHubDIResolver.Config.AppSettings["EnableEventsSequentialExecution"])
                : false;
        }

        public bool IsInitialized { get; private set; }
        public bool IsClosed { get; private set; }

        public event EventHandler ProcessorClosed;
        /// <summary>
        /// Set by ProcessEventsAsync when a batch finishes after CloseAsync has already run.
        /// </summary>
        public bool IsReceivedMessageAfterClose { get; set; }

        public Int32 TotalMessages => totalMessages;
        public CloseReason CloseReason { get; private set; }

        public PartitionContext Context { get; private set; }
        public string LastMessageOffset { get; private set; }
        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public Task OpenAsync(PartitionContext context)
        {
            // Stores the partition context and marks the processor initialized. Nothing
            // asynchronous happens, so a completed task is returned.
            EventHubDIResolver.Log.Write(
                $"{DateTime.Now.ToString()} > Processor Initializing for PartitionId '{context.Lease.PartitionId}' and Owner: {context.Lease.Owner ?? string.Empty}.");
            Context = context;
            IsInitialized = true;
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Process individual message
        /// </summary>
        /// <param name="context"></param>
        /// <param name="messages"></param>
        /// <returns></returns>
        public async Task ProcessEventsAsync(PartitionContext context, IEnumerable<EventData> messages)
        {
            try
            {
                foreach (var message in messages)
                {
                    // The offset is recorded before the age check, so it also advances for skipped
                    // events.
                    LastMessageOffset = message.Offset;

                    int enqueuedTimeKey;
                    if (!Int32.TryParse(EventHubMessageEnqueuedTime, out enqueuedTimeKey))
                    {
                        enqueuedTimeKey = 15;
                    }
                    var eventDataMessage = message.EnqueuedTimeUtc;
                    // Example with the default window of 15: an event enqueued at 10:00 UTC is
                    // handled at 10:12, since 12 is at most 15, but skipped at 10:20, since 20
                    // exceeds 15.
                    if (DateTime.UtcNow.Subtract(eventDataMessage).TotalMinutes <= enqueuedTimeKey)
                    {
                        EventHubDIResolver.Log.Write($"Event Hub message in window - time (utc): {DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")}, enqueued time: {message.EnqueuedTimeUtc.ToString("yyyy-MM-dd HH:mm:ss")}, sequence number: {message.SequenceNumber.ToString()}, offset: {message.Offset}, partition Id: {message.PartitionKey}, partition Key: {context.Lease.PartitionId}");                     
                        if (this.EventHubMessageHandler != null)
                        {
                            // The body is decoded as UTF-8 and split on CRLF with empty entries
                            // removed, so "a\r\n\r\nb" yields "a" and "b". A body without CRLF is
                            // passed on as one line.
                            string[] serializedMessages = Encoding.UTF8
                                .GetString(message.GetBytes())
                                .Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                            // Lines are awaited one after another in order, and every line gets
                            // the same offset and property maps.
                            foreach (var item in serializedMessages)
                                await this.EventHubMessageHandler(LastMessageOffset, item,
                                message.Properties, message.SystemProperties);
                        }
                    }
                    else
                    {
                        EventHubDIResolver.Log.Write($"Event Hub message not in window - time (utc): {DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")}, enqueued time: {message.EnqueuedTimeUtc.ToString("yyyy-MM-dd HH:mm:ss")}, sequence number: {message.SequenceNumber.ToString()}, offset: {message.Offset}, partition Id: {context.Lease.PartitionId}, partition Key: {message.PartitionKey}");
                        EventHubDIResolver.Log.Write($"Bypassing incoming message on partition: {context.Lease.PartitionId}. Enqueued time out of window (15 minutes). Date/time: {eventDataMessage.ToString("yyyy-MM-dd hh:mm:ss")}",
                            "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Warning);
                    }
                }

                if (IsClosed) // Need to set close late message to True if case it jump into this with close value
                {
                    IsReceivedMessageAfterClose = true;
                }

                EventHubDIResolver.Log.Write($"Writing checkpoint - time (utc): {DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")}, partition Id: {context.Lease.PartitionId}");                
                // The checkpoint comes after the whole batch and so covers skipped events too,
                // which keeps them from being delivered again after a restart. An exception before
                // this line leaves the batch without a checkpoint.
                await context.CheckpointAsync();
            }
            catch (Exception err)
            {
                EventHubDIResolver.Log.WriteException(err);
                // Rethrown after logging so the host sees the failure.
                throw;
            }
        }
        /// <summary>
        /// Close processor
        /// </summary>
        /// <param name="context"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public Task CloseAsync(PartitionContext context, CloseReason reason)
        {
            EventHubDIResolver.Log.Write(
                $"Error: {DateTime.Now.ToString()} > Close called for processor with PartitionId '{context.Lease.PartitionId}' and Owner: {context.Lease.Owner ?? string.Empty} with reason '{reason}'.",
                "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error);
            // The flags are set and ProcessorClosed is raised before any checkpoint is attempted.
            IsClosed = true;
            CloseReason = reason;
            OnProcessorClosed();
            // On Shutdown no checkpoint is written; for any other reason the context is
            // checkpointed.
            if (reason == CloseReason.Shutdown)
                return Task.FromResult<object>(null);
            return context.CheckpointAsync();
        }

        protected virtual void OnProcessorClosed()
        {
            // Copying the delegate to a local first means a subscriber removed on another thread,
            // between the check and the call, cannot cause a call on null.
            EventHandler handler = ProcessorClosed;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
