/*
 * Static slots for the config manager, logger and document store; each is null until something
 * assigns it.
 */
using microservice_configManagerLib;

namespace Crestron.Utilities.ReModelledObject
{
    public class ReModelledObjectDIResolver
    {
        public static IConfigManager Config { get; set; }
        public static ILog Log { get; set; }
        public static IDocDB DocDB { get; set; }
    }
}
