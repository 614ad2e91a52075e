// Stands in for the Service Bus messages and the queue, topic and subscription clients.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.ServiceBus.Messaging
{
    public class BrokeredMessage
    {
        private readonly byte[] body;
        internal Entity Owner;
        internal bool Locked;

        public BrokeredMessage() : this(new byte[0]) { }

        /// <summary>The object is written with a DataContractSerializer, as GetBody&lt;T&gt;() reads it.</summary>
        public BrokeredMessage(object serializableObject)
        {
            using (var stream = new MemoryStream())
            {
                if (serializableObject != null) new DataContractSerializer(serializableObject.GetType()).WriteObject(stream, serializableObject);
                body = stream.ToArray();
            }
        }

        /// <summary>The stream's bytes are the body as they are.</summary>
        public BrokeredMessage(Stream messageBodyStream)
        {
            using (var copy = new MemoryStream())
            {
                messageBodyStream.CopyTo(copy);
                body = copy.ToArray();
            }
        }

        private BrokeredMessage(byte[] body) { this.body = body; }

        public string Label { get; set; }
        public string PartitionKey { get; set; }
        public string MessageId { get; set; }
        public string CorrelationId { get; set; }
        public DateTime ScheduledEnqueueTimeUtc { get; set; }
        public DateTime EnqueuedTimeUtc { get; internal set; }
        public long SequenceNumber { get; internal set; }
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public T GetBody<T>() => GetBody<T>(new DataContractSerializer(typeof(T)));

        public T GetBody<T>(XmlObjectSerializer serializer)
        {
            using (var stream = new MemoryStream(body))
                return (T)serializer.ReadObject(stream);
        }

        public Stream GetBodyStream() => new MemoryStream(body, false);

        public void Complete()
        {
            lock (Broker.Sync) Owner?.Messages.Remove(this);
        }

        public Task CompleteAsync()
        {
            Complete();
            return Task.CompletedTask;
        }

        internal BrokeredMessage Clone(Entity owner)
        {
            var copy = new BrokeredMessage(body)
            {
                Label = Label, PartitionKey = PartitionKey, MessageId = MessageId, CorrelationId = CorrelationId,
                ScheduledEnqueueTimeUtc = ScheduledEnqueueTimeUtc, EnqueuedTimeUtc = EnqueuedTimeUtc, SequenceNumber = SequenceNumber, Owner = owner
            };
            foreach (var property in Properties) copy.Properties[property.Key] = property.Value;
            return copy;
        }
    }

    /// <summary>Sending side shared by queues and topics.</summary>
    public abstract class SenderClient
    {
        internal Entity Entity;

        public Task SendAsync(BrokeredMessage message) => ScheduleMessageAsync(message, DateTimeOffset.UtcNow);

        public Task<long> ScheduleMessageAsync(BrokeredMessage message, DateTimeOffset scheduleEnqueueTimeUtc)
        {
            message.ScheduledEnqueueTimeUtc = scheduleEnqueueTimeUtc.UtcDateTime;
            message.Owner = Entity;
            return Task.FromResult(Broker.Enqueue(Entity, message));
        }

        /// <summary>The first message still held whose sequence number is at least the one given.</summary>
        public BrokeredMessage Peek(long fromSequenceNumber)
        {
            lock (Broker.Sync) return Entity.Messages.Where(m => m.SequenceNumber >= fromSequenceNumber).OrderBy(m => m.SequenceNumber).FirstOrDefault();
        }

        public Task CancelScheduledMessageAsync(long sequenceNumber)
        {
            lock (Broker.Sync)
            {
                Entity.Messages.RemoveAll(m => m.SequenceNumber == sequenceNumber);
                foreach (var subscription in Entity.Subscriptions.Values)
                    subscription.Messages.RemoveAll(m => m.SequenceNumber == sequenceNumber);
            }
            return Task.CompletedTask;
        }

        public void Close() { }
    }

    public class TopicClient : SenderClient
    {
        public static TopicClient CreateFromConnectionString(string connectionString, string path)
            => new TopicClient { Entity = Broker.Find(connectionString, path) ?? throw new MessagingEntityNotFoundException(path) };
    }

    public class QueueClient : SenderClient
    {
        public static QueueClient CreateFromConnectionString(string connectionString, string path)
            => new QueueClient { Entity = Broker.Find(connectionString, path) ?? throw new MessagingEntityNotFoundException(path) };
    }

    public class OnMessageOptions
    {
        public int MaxConcurrentCalls { get; set; } = 1;
        public bool AutoComplete { get; set; } = true;
    }

    public class MessageReceiver
    {
        internal Entity Entity;

        /// <summary>The next due message, or null when there is none.</summary>
        public Task<BrokeredMessage> ReceiveAsync() => Task.FromResult(Broker.Take(Entity));
    }

    public class SubscriptionClient : MessageReceiver
    {
        private CancellationTokenSource pump;

        public static SubscriptionClient CreateFromConnectionString(string connectionString, string topicPath, string name)
            => new SubscriptionClient { Entity = NamespaceManager.Subscription(connectionString, topicPath, name) };

        public static string FormatDeadLetterPath(string topicPath, string subscriptionName)
            => topicPath + "/Subscriptions/" + subscriptionName + "/$DeadLetterQueue";

        /// <summary>Hands each due message to the callback, one at a time, until the client is closed.</summary>
        public void OnMessageAsync(Func<BrokeredMessage, Task> callback, OnMessageOptions options)
        {
            pump = new CancellationTokenSource();
            var token = pump.Token;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    var message = Broker.Take(Entity);
                    if (message == null)
                    {
                        await Task.Delay(20);
                        continue;
                    }
                    try
                    {
                        await callback(message);
                        if (options.AutoComplete) message.Complete();
                    }
                    catch (Exception)
                    {
                        lock (Broker.Sync)
                        {
                            Entity.Messages.Remove(message);
                            Entity.DeadLetter?.Messages.Add(message);
                            message.Owner = Entity.DeadLetter;
                            message.Locked = false;
                        }
                    }
                }
            });
        }

        public Task CloseAsync()
        {
            pump?.Cancel();
            return Task.CompletedTask;
        }
    }

    public class MessagingFactory
    {
        private readonly string connectionString;

        private MessagingFactory(string connectionString) { this.connectionString = connectionString; }

        public static MessagingFactory CreateFromConnectionString(string connectionString) => new MessagingFactory(connectionString);

        /// <summary>Queues, and the dead-letter queues of subscriptions ("topic/Subscriptions/name/$DeadLetterQueue").</summary>
        public MessageReceiver CreateMessageReceiver(string entityPath)
        {
            var parts = entityPath.Split('/');
            if (parts.Length == 4 && parts[1] == "Subscriptions" && parts[3] == "$DeadLetterQueue")
                return new MessageReceiver { Entity = NamespaceManager.Subscription(connectionString, parts[0], parts[2]).DeadLetter };
            return new MessageReceiver { Entity = Broker.Find(connectionString, entityPath) ?? throw new MessagingEntityNotFoundException(entityPath) };
        }
    }
}
