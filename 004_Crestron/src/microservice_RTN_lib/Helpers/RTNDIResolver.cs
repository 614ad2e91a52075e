/*
 * Static holder for the config manager and logger that DeviceNotification's constructor sets and
 * its methods read.
 */
using microservice_configManagerLib;
using Crestron.Utilities;

namespace microservice_RTN_lib.Helpers
{
    static class RTNDIResolver
    {
        public static IConfigManager Config { get; set; }
        public static ILog Log { get; set; }
    }
}
