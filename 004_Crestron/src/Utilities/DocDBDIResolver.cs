namespace Crestron.Utilities
{
    using microservice_configManagerLib;

    /// <summary>
    /// A Singleton base class to simulate DI of the Config File.
    /// </summary>
    internal static class DocDBDIResolver
    {
        /// <summary>
        /// Both stay null until assigned, and every reader shares the same static instance.
        /// </summary>
        public static IConfigManager Config { get; set; }
        public static ILog Log { get; set; }
    }
}
