/*
 * Static holder for the config manager and log that AzureQueueStorageClient sets when constructed.
 */
using microservice_configManagerLib;

namespace Crestron.Utilities
{
    internal static class AzureStorageQueueClientDIResolver
	{
        public static IConfigManager Config { get; set; }
        public static ILog Log { get; set; }
    }
}
