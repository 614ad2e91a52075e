/*
 * Static holder for the configuration, log and document databases shared by the authorization
 * code; CrestronAuthorizeAttribute.Initialize fills all of them except GroupDB.
 */
using Crestron.Utilities.CustomAuthorization.Helpers;
using microservice_configManagerLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Net.Http;

namespace Crestron.Utilities
{
    public class CrestronAuthorizeDIResolver
    {
        public static IConfigManager Config { get; set; }
        public static ILog Log { get; set; }
        public static IDocDB UserDB { get; set; }
        public static IDocDB AccountDB { get; set; }
        public static IDocDB DeviceDB { get; set; }
        public static IDocDB GroupDB { get; set; }

    }
}
