/*
 * Abstracts a source that reports a single ConnectionStatus value on demand.
 */
namespace Crestron.Utilities.Connection.StatusContext
{
    public interface IConnectionStatusContext
    {
        ConnectionStatus GetConnectionStatus();
    }
}
