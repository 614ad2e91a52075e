using microservice_configManagerLib;

namespace Crestron.Utilities
{
    /// <summary>
    /// Instance of config and log components are initialized at the time of consumption.
    /// </summary>
    internal static class EventHubClientDIResolver
    {
        /// <summary>
        /// Manager for configuring the source of application content like appsettings.json or a docker file.
        /// </summary>
        public static IConfigManager Config { get; set; }

        /// <summary>
        /// Logging component to push/write diagnostics/logging information
        /// </summary>
        public static ILog Log { get; set; }
    }
}
