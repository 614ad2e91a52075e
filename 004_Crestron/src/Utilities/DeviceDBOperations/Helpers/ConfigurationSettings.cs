namespace Crestron.Utilities.DeviceDBOperations.Helpers
{
    /// <summary>
    /// These names are mutable static fields, so assigning one changes it for the whole process.
    /// </summary>
    public class ConfigurationSettings
    {
        /// <summary>
        /// Provides the device collection in database.
        /// </summary>
        public static string DeviceCollection = "Devices";

        /// <summary>
        /// Provides the outstanding updates in database.
        /// </summary>
        public static string OutstandingUpdatesCollection = "OutstandingUpdates";
    }
}
