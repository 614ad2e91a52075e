/*
 * Holds settable static IConfigManager and ILog references shared process-wide; both stay null
 * until assigned.
 */
using azure = Microsoft.Azure;
using microservice_configManagerLib;
using Microsoft.Azure;
using Hydrogen;

namespace Crestron.Utilities.Helpers
{
    internal static class AzureBlobbStorageDIResolver
    {
        public static IConfigManager Config { get; set; }
        public static ILog Log { get; set; }
    }
}
