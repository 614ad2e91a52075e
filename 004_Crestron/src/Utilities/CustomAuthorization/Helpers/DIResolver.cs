/*
 * Static settable holders for the Config, Log and DocDB services, null until a caller assigns
 * them.
 */
using microservice_configManagerLib;


namespace Crestron.Utilities.CustomAuthorization.Helpers
    {
    public class DIResolver
        {
        public static IConfigManager Config { get; set; }
        public static ILog Log { get; set; }
        public static IDocDB DocDB { get; set; }
        }
    }
