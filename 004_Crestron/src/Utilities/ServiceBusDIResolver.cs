/*
 * Holds a config manager and log in static properties shared process-wide.
 */
using microservice_configManagerLib;

namespace Crestron.Utilities
{
    internal static class ServiceBusDIResolver
    {
        public static IConfigManager Config { get; set; }
        
        public static ILog Log { get; set; }
    }
}
