/*
 * Connection status context that ignores all state and always reports CloudConnectorOffline.
 */
namespace Crestron.Utilities.Connection.StatusContext
{
    public class CloudConnectorOfflineConnectionStatusContext : IConnectionStatusContext
    {
        public ConnectionStatus GetConnectionStatus()
        {
            return ConnectionStatus.CloudConnectorOffline;
        }
    }
}
