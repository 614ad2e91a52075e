// Stands in for Microsoft.ServiceBus.NamespaceManager and its connection string builder.
using System;
using System.Threading.Tasks;
using Microsoft.ServiceBus.Messaging;

namespace Microsoft.ServiceBus
{
    public class NamespaceManager
    {
        private readonly string connectionString;

        private NamespaceManager(string connectionString)
        {
            Broker.Namespace(connectionString);
            this.connectionString = connectionString;
        }

        public static NamespaceManager CreateFromConnectionString(string connectionString) => new NamespaceManager(connectionString);

        public bool TopicExists(string path) => Broker.Find(connectionString, path)?.Description is TopicDescription;
        public TopicDescription GetTopic(string path) => (TopicDescription)Broker.Find(connectionString, path)?.Description ?? throw new MessagingEntityNotFoundException(path);
        public TopicDescription CreateTopic(TopicDescription description)
        {
            if (Broker.Find(connectionString, description.Path) != null) throw new MessagingEntityAlreadyExistsException(description.Path);
            Broker.GetOrCreate(connectionString, description.Path, description);
            return description;
        }

        public bool QueueExists(string path) => Broker.Find(connectionString, path)?.Description is QueueDescription;
        public QueueDescription GetQueue(string path) => (QueueDescription)Broker.Find(connectionString, path)?.Description ?? throw new MessagingEntityNotFoundException(path);
        public QueueDescription CreateQueue(QueueDescription description)
        {
            if (Broker.Find(connectionString, description.Path) != null) throw new MessagingEntityAlreadyExistsException(description.Path);
            Broker.GetOrCreate(connectionString, description.Path, description);
            return description;
        }

        public Task<bool> SubscriptionExistsAsync(string topicPath, string name)
        {
            var topic = Broker.Find(connectionString, topicPath);
            lock (Broker.Sync) return Task.FromResult(topic != null && topic.Subscriptions.ContainsKey(name));
        }

        public Task<SubscriptionDescription> CreateSubscriptionAsync(SubscriptionDescription description, RuleDescription rule)
        {
            var topic = Broker.Find(connectionString, description.TopicPath) ?? throw new MessagingEntityNotFoundException(description.TopicPath);
            lock (Broker.Sync)
            {
                if (topic.Subscriptions.ContainsKey(description.Name)) throw new MessagingEntityAlreadyExistsException(description.Name);
                topic.Subscriptions[description.Name] = new Entity { Description = description, Rule = rule, DeadLetter = new Entity() };
            }
            return Task.FromResult(description);
        }

        internal static Entity Subscription(string connectionString, string topicPath, string name)
        {
            var topic = Broker.Find(connectionString, topicPath) ?? throw new MessagingEntityNotFoundException(topicPath);
            lock (Broker.Sync)
                return topic.Subscriptions.TryGetValue(name, out var subscription) ? subscription : throw new MessagingEntityNotFoundException(topicPath + "/Subscriptions/" + name);
        }
    }

    public class ServiceBusConnectionStringBuilder
    {
        private readonly string connectionString;

        public ServiceBusConnectionStringBuilder(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public override string ToString() => connectionString;
    }
}

namespace Microsoft.ServiceBus.Messaging
{
    public class MessagingEntityNotFoundException : Exception
    {
        public MessagingEntityNotFoundException(string path) : base("Messaging entity not found: " + path) { }
    }

    public class MessagingEntityAlreadyExistsException : Exception
    {
        public MessagingEntityAlreadyExistsException(string path) : base("Messaging entity already exists: " + path) { }
    }

    public class TopicDescription
    {
        public TopicDescription(string path) { Path = path; }
        public string Path { get; }
        public bool EnablePartitioning { get; set; }
        public bool SupportOrdering { get; set; }
    }

    public class QueueDescription
    {
        public QueueDescription(string path) { Path = path; }
        public string Path { get; }
        public bool EnablePartitioning { get; set; }
        public bool SupportOrdering { get; set; }
    }

    public class SubscriptionDescription
    {
        public SubscriptionDescription(string topicPath, string name) { TopicPath = topicPath; Name = name; }
        public string TopicPath { get; }
        public string Name { get; }
    }

    public abstract class Filter
    {
        public abstract bool Match(BrokeredMessage message);
    }

    public class CorrelationFilter : Filter
    {
        public CorrelationFilter(string correlationId) { CorrelationId = correlationId; }
        public string CorrelationId { get; }
        public override bool Match(BrokeredMessage message) => string.Equals(message.CorrelationId, CorrelationId, StringComparison.Ordinal);
    }

    public class RuleDescription
    {
        public RuleDescription(string name, Filter filter) { Name = name; Filter = filter; }
        public string Name { get; }
        public Filter Filter { get; }
    }
}
