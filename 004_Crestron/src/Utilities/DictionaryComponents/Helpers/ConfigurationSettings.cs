/*
 * Collection names held as static fields. The first two read DIResolver.Config when the class is
 * first used, so Config must be assigned before that.
 */
namespace Crestron.Utilities.DictionaryComponents.Helpers
{
    public class ConfigurationSettings
    {
        public static string OutstandingEntriesCollection = DIResolver.Config["DocumentDBCollectionOutstandingEntries"];
        public static string DeviceEntriesCollection = DIResolver.Config["DocumentDBCollectionDeviceEntries"];
        public static string DeviceCollection = "Devices";
        public static string OutstandingUpdatesCollection = "OutstandingUpdates";
    }
}
