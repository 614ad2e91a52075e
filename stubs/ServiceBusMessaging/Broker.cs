// Stands in for the Service Bus namespace: entities (queues, topics, subscriptions, event hubs)
// live in this process, keyed by the connection string's Endpoint and the entity path.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ServiceBus.Messaging;

namespace Microsoft.ServiceBus
{
    internal sealed class Entity
    {
        public object Description;
        public readonly List<BrokeredMessage> Messages = new List<BrokeredMessage>();
        public readonly Dictionary<string, Entity> Subscriptions = new Dictionary<string, Entity>(StringComparer.OrdinalIgnoreCase);
        public RuleDescription Rule;
        public Entity DeadLetter;
        public long NextSequence = 1;
    }

    internal static class Broker
    {
        private static readonly Dictionary<string, Entity> entities = new Dictionary<string, Entity>(StringComparer.OrdinalIgnoreCase);
        internal static readonly object Sync = new object();

        public static string Namespace(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString)) throw new ArgumentException("Connection string is empty.");
            var endpoint = connectionString.Split(';').Select(p => p.Trim())
                .FirstOrDefault(p => p.StartsWith("Endpoint=", StringComparison.OrdinalIgnoreCase));
            return (endpoint ?? connectionString).TrimEnd('/');
        }

        private static string Key(string connectionString, string path) => Namespace(connectionString) + "|" + path;

        public static Entity Find(string connectionString, string path)
        {
            lock (Sync)
            {
                entities.TryGetValue(Key(connectionString, path), out var entity);
                return entity;
            }
        }

        public static Entity GetOrCreate(string connectionString, string path, object description = null)
        {
            lock (Sync)
            {
                var key = Key(connectionString, path);
                if (!entities.TryGetValue(key, out var entity))
                    entities[key] = entity = new Entity { Description = description };
                return entity;
            }
        }

        /// <summary>A topic copies each message to every subscription whose rule accepts it.</summary>
        public static long Enqueue(Entity entity, BrokeredMessage message)
        {
            lock (Sync)
            {
                message.SequenceNumber = entity.NextSequence++;
                message.EnqueuedTimeUtc = DateTime.UtcNow;
                entity.Messages.Add(message);
                foreach (var subscription in entity.Subscriptions.Values)
                {
                    if (subscription.Rule == null || subscription.Rule.Filter == null || subscription.Rule.Filter.Match(message))
                        subscription.Messages.Add(message.Clone(subscription));
                }
                return message.SequenceNumber;
            }
        }

        /// <summary>Takes the first message that is due, or null.</summary>
        public static BrokeredMessage Take(Entity entity)
        {
            lock (Sync)
            {
                var now = DateTime.UtcNow;
                var message = entity.Messages.FirstOrDefault(m => !m.Locked && m.ScheduledEnqueueTimeUtc <= now);
                if (message != null) message.Locked = true;
                return message;
            }
        }
    }
}
