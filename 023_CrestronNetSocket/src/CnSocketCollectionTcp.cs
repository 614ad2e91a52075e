/*
 * Passes Connected and Disconnected socket events straight on to this collection's own SocketEvent
 * subscribers.
 */
namespace Crestron.Net.Socket
{
    public class CnSocketCollectionTcp<T> : CnSocketCollection<T>
    {

        protected override void OnConnected(object sender, SocketEventArgs args)
        {
            RaiseSocketEvent(sender, args);
        }

        protected override void OnDisconnected(object sender, SocketEventArgs args)
        {
            RaiseSocketEvent(sender, args);
        }

    }
}
