namespace Crestron.Utilities
{
    /// <summary>
    /// This class is to get Event Hub connection configurations.
    /// </summary>
    public class EventHubInfo
    {
        /// <summary>
        /// Contains physical region.
        /// </summary>
        public string Region { get; set; }

        /// <summary>
        /// Contains event hub conection string
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Contains event hub name
        /// </summary>
        public string Name { get; set; }
    }
}
