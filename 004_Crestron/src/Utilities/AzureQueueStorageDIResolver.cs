/*
 * Static config manager and log shared by every caller of this class.
 */
using microservice_configManagerLib;

namespace Crestron.Utilities
{
    internal static class AzureQueueStorageDIResolver
    {
        public static IConfigManager Config { get; set; }
        public static ILog Log { get; set; }
    }
}
