namespace Crestron.Utilities.ServiceBus.Helpers
{
    #region NameSpaces

    using Microsoft.ServiceBus;
    using Microsoft.ServiceBus.Messaging;
    using System.Threading.Tasks;

    #endregion NameSpaces

    /// <summary>
    /// Extension methods to the NamespaceManager class.
    /// </summary>
    public static class NamespaceManagerExtensions
    {
        /// <summary>
        /// Asynchronously creates a new subscription if it does not exist
        /// </summary>
        /// <param name="namespaceManager">the namespace manager extension.</param>
        /// <param name="topicPath">The topic path.</param>
        /// <param name="subscriptionName">The subscription name.</param>
        /// <param name="ruleDescription">The rule description.</param>
        public static async Task CreateSubscriptionIfNotExists(this NamespaceManager namespaceManager, string topicPath, string subscriptionName, RuleDescription ruleDescription)
        {
            // The existence check and the create are separate calls. If another client creates the
            // subscription in between, the create throws. An existing subscription keeps its
            // rules, because ruleDescription applies only on creation.
            bool subscriptionExists = await namespaceManager.SubscriptionExistsAsync(topicPath, subscriptionName);
            if (!subscriptionExists)
            {
                await namespaceManager.CreateSubscriptionAsync(new SubscriptionDescription(topicPath, subscriptionName), ruleDescription);
            }
        }
    }
}
