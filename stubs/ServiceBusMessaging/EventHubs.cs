// Stands in for the Event Hubs client and EventProcessorHost: events sent to a hub are handed, in
// batches, to the processors registered on that hub in this process (one partition, "0").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.ServiceBus.Messaging
{
    public class EventData
    {
        private readonly byte[] body;

        public EventData(byte[] byteArray) { body = byteArray; }

        public string PartitionKey { get; set; }
        public string Offset { get; internal set; }
        public long SequenceNumber { get; internal set; }
        public DateTime EnqueuedTimeUtc { get; internal set; }
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public IDictionary<string, object> SystemProperties { get; } = new Dictionary<string, object>();

        public byte[] GetBytes() => body;
    }

    internal sealed class EventHub
    {
        public readonly List<EventData> Events = new List<EventData>();
    }

    public class EventHubClient
    {
        private static readonly Dictionary<string, EventHub> hubs = new Dictionary<string, EventHub>(StringComparer.OrdinalIgnoreCase);
        private readonly EventHub hub;

        private EventHubClient(EventHub hub, string path) { this.hub = hub; Path = path; }

        public string Path { get; }

        internal static EventHub Hub(string connectionString, string path)
        {
            lock (hubs)
            {
                var key = Microsoft.ServiceBus.Broker.Namespace(connectionString) + "|" + path;
                if (!hubs.TryGetValue(key, out var hub)) hubs[key] = hub = new EventHub();
                return hub;
            }
        }

        public static EventHubClient CreateFromConnectionString(string connectionString, string path) => new EventHubClient(Hub(connectionString, path), path);

        public Task SendAsync(EventData data)
        {
            lock (hub.Events)
            {
                data.SequenceNumber = hub.Events.Count;
                data.Offset = data.SequenceNumber.ToString();
                data.EnqueuedTimeUtc = DateTime.UtcNow;
                data.SystemProperties["x-opt-partition-key"] = data.PartitionKey;
                hub.Events.Add(data);
            }
            return Task.CompletedTask;
        }
    }

    public enum CloseReason
    {
        LeaseLost,
        Shutdown
    }

    public class Lease
    {
        public string PartitionId { get; internal set; }
        public string Owner { get; internal set; }
        public string Offset { get; internal set; }
    }

    public class PartitionContext
    {
        public Lease Lease { get; internal set; }
        internal string LastOffset;

        /// <summary>Records the offset of the last event handed over.</summary>
        public Task CheckpointAsync()
        {
            Lease.Offset = LastOffset;
            return Task.CompletedTask;
        }
    }

    public interface IEventProcessor
    {
        Task OpenAsync(PartitionContext context);
        Task ProcessEventsAsync(PartitionContext context, IEnumerable<EventData> messages);
        Task CloseAsync(PartitionContext context, CloseReason reason);
    }

    public interface IEventProcessorFactory
    {
        IEventProcessor CreateEventProcessor(PartitionContext context);
    }

    public class ExceptionReceivedEventArgs : EventArgs
    {
        public ExceptionReceivedEventArgs(Exception exception, string action) { Exception = exception; Action = action; }
        public Exception Exception { get; }
        public string Action { get; }
    }

    public class EventProcessorOptions
    {
        /// <summary>Returns the DateTime from which a partition is read.</summary>
        public Func<string, object> InitialOffsetProvider { get; set; }
        public int MaxBatchSize { get; set; } = 10;
        public event EventHandler<ExceptionReceivedEventArgs> ExceptionReceived;

        internal void OnException(Exception exception, string action) => ExceptionReceived?.Invoke(this, new ExceptionReceivedEventArgs(exception, action));
    }

    public class EventProcessorHost
    {
        private readonly EventHub hub;
        private CancellationTokenSource pump;
        private Task pumpTask;
        private IEventProcessor processor;
        private PartitionContext context;

        public EventProcessorHost(string hostName, string eventHubPath, string consumerGroupName, string eventHubConnectionString, string storageConnectionString, string leaseContainerName)
        {
            HostName = hostName;
            hub = EventHubClient.Hub(eventHubConnectionString, eventHubPath);
        }

        public string HostName { get; }

        public async Task RegisterEventProcessorFactoryAsync(IEventProcessorFactory factory, EventProcessorOptions options)
        {
            context = new PartitionContext { Lease = new Lease { PartitionId = "0", Owner = HostName } };
            processor = factory.CreateEventProcessor(context);
            await processor.OpenAsync(context);
            var from = options.InitialOffsetProvider?.Invoke("0") as DateTime? ?? DateTime.MinValue;
            int next;
            lock (hub.Events) next = hub.Events.Count(e => e.EnqueuedTimeUtc < from);
            pump = new CancellationTokenSource();
            var token = pump.Token;
            pumpTask = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    List<EventData> batch;
                    lock (hub.Events) batch = hub.Events.Skip(next).Take(options.MaxBatchSize).ToList();
                    if (batch.Count == 0)
                    {
                        await Task.Delay(20);
                        continue;
                    }
                    next += batch.Count;
                    context.LastOffset = batch.Last().Offset;
                    try
                    {
                        await processor.ProcessEventsAsync(context, batch);
                    }
                    catch (Exception exception)
                    {
                        options.OnException(exception, "ProcessEvents");
                    }
                }
            });
        }

        public async Task UnregisterEventProcessorAsync()
        {
            if (pump == null) return;
            pump.Cancel();
            await pumpTask;
            await processor.CloseAsync(context, CloseReason.Shutdown);
            pump = null;
        }
    }
}
