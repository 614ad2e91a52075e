/*
 * Static holder for shared services. Each property is null until it is assigned, and
 * DictionaryEntries reads DocDB from here.
 */
using microservice_configManagerLib;

namespace Crestron.Utilities.DictionaryComponents.Helpers
{
    public class DIResolver
    {
        public static IConfigManager Config { get; set; }

        public static ILog Log { get; set; }

        public static IDocDB DocDB { get; set; }

        public static DeviceOperations DeviceDictionaryComponents { get; set; }
    }
}
