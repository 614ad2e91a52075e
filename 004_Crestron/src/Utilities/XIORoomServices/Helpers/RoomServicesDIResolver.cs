/*
 * Static holder for the configuration, log, document databases and search helper that these
 * helpers read, which must be assigned before they run.
 */
using microservice_configManagerLib;

namespace Crestron.Utilities.XIORoomServices.Helpers
{
    public class RoomServicesDIResolver
    {
        public static IConfigManager Config { get; set; }
        public static ILog Log { get; set; }
        public static IDocDB UserDB { get; set; }
        public static IDocDB AccountDB { get; set; }
        public static IDocDB DeviceDB { get; set; }
        public static IDocDB GroupDB { get; set; }
        public static SearchServiceHelper SearchServiceHelper { get; set; }

    }
}
