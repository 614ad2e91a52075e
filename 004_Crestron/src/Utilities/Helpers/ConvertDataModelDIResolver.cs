
/*
 * Static slots for configuration, logging and the document store, set before ComponentsUtility or
 * Constants read them.
 */
namespace Crestron.Utilities.Helpers
{
    internal static class ConvertDataModelDIResolver
    {
        public static microservice_configManagerLib.IConfigManager Config { get; set; }

        public static ILog Log { get; set; }

        public static IDocDB DocDB { get; set; }
    }
}
