/*
 * Holds settable static references to an IConfigManager, ILog, IDocDB and IEventHubClient, shared
 * process-wide and null until assigned.
 */
using azure = Microsoft.Azure;
using microservice_configManagerLib;
using Microsoft.Azure;
using Hydrogen;

namespace Crestron.Utilities.Helpers
{
    internal static class ActivityLogDIResolver
    {
        public static IConfigManager Config { get; set; }
        public static ILog Log { get; set; }
        public static IDocDB DocDB { get; set; }
        public static IEventHubClient EventHubClient { get; set; }
    }
}
