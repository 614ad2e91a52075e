using microservice_configManagerLib;
using Crestron.Utilities.TransientFaultHandling.Definition;
using Crestron.Utilities.TransientFaultHandling.DocumentDB;

namespace Crestron.Utilities
{
    /// <summary>
    /// Process-wide holder. It is empty until an EventHubMessageHandler has been constructed.
    /// </summary>
    static class EventHubDIResolver
    {
        public static IConfigManager Config { get; set; }
        public static ILog Log { get; set; }
    }
}
