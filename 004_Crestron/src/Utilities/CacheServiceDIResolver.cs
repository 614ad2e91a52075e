/*
 * Static config and log read by the cache builders and services.
 */
using microservice_configManagerLib;
namespace Crestron.Utilities
{
    public class CacheServiceDIResolver
    {
        public static IConfigManager Config { get; set; }
        public static ILog Log { get; set; }
    }
}
