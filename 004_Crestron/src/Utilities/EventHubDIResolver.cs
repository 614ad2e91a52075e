/*
 * Static holder for config and log, filled by EventHubMessageHandler's constructor.
 */
using microservice_configManagerLib;

namespace Crestron.Utilities
{
    static class EventHubDIResolver
    {
        public static IConfigManager Config { get; set; }
        public static ILog Log { get; set; }
    }
}
