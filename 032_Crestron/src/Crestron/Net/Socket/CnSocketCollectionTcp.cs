/*
 * Makes the base collection re-raise Connected and Disconnected events through SocketEvent
 * alongside Data events, instead of dropping them in the empty base hooks.
 */
using System;

namespace Crestron.Net.Socket
{
    public class CnSocketCollectionTcp<T> : CnSocketCollection<T>
    {
        protected override void OnConnected(Object sender, SocketEventArgs args)
        {
            // re-raise the event
            RaiseSocketEvent(sender, args);
        }

        protected override void OnDisconnected(Object sender, SocketEventArgs args)
        {
            // re-raise the event
            RaiseSocketEvent(sender, args);
        }      
    }
}
