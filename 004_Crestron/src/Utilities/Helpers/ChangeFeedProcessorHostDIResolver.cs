using Microsoft.Azure;
using Microsoft.Azure.Documents;
using Microsoft.Azure.Documents.ChangeFeedProcessor;

namespace Crestron.Utilities.Helpers
{
    /// <summary>
    /// These properties are used in ChangeFeedProcessorHost which isn't managed by DI.
    /// </summary>
    internal static class ChangeFeedProcessorHostDIResolver
    {
        /// <summary>
        /// These stay null until assigned, so assign them before the change feed host reads them.
        /// </summary>
        public static microservice_configManagerLib.IConfigManager Config { get; set; }

        public static ILog Log { get; set; }
    }
}
