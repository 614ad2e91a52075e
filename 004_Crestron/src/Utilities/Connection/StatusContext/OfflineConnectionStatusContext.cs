namespace Crestron.Utilities.Connection.StatusContext
{
    /// <summary>
    /// Context for determining the status of unclaimed devices.
    /// </summary>
    public class OfflineConnectionStatusContext : IConnectionStatusContext
    {
        /// <summary>
        /// Returns ConnectionStatus.Offline
        /// </summary>
        /// <returns>ConnectionStatus.Offline</returns>
        public ConnectionStatus GetConnectionStatus() => ConnectionStatus.Offline;
    }
}
