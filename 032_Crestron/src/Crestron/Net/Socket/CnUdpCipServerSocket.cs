namespace Crestron.Net.Socket
{
    using System;
    using System.Net;
    using Crestron.Net.Utils;
    using Crestron.Net.Utils.Helpers;
    using Crestron.Net.Utils.SystemInput;

    /// <summary>
    /// UDP server for the relay's control messages. Incoming packets go to Parser, and its events
    /// are re-raised here. Host-name queries meant for this machine are answered directly instead
    /// of being passed on.
    /// </summary>
    public class CnUdpCipServerSocket : CnUdpServerSocket
    {
        /// <summary>
        /// Raised when a mouse event is received.
        /// Used by the server's configuration application
        /// to display a remote device's mouse position along
        /// with it's current mouse button's up and down state.
        /// </summary>
        public event Action<object,MouseEventArgs> MouseEvent;

        /// <summary>
        /// Raised when a keyboard event is received.
        /// Used by the server's configuration application
        /// to get remote device's keyboard press and release information.
        /// </summary>
        public event Action<object,KeyboardEventArgs> KeyboardEvent;

        /// <summary>
        /// Gets raised on when auto discovery query was broadcast by one of the massters
        /// </summary>
        public event Action<object,AutoDiscoveryQueryEventArgs> AutoDiscoveryQueryEvent;

        /// <summary>
        /// Gets raised on when auto discovery response has been received
        /// </summary>
        public event Action<object,AutoDiscoveryQueryResponseEventArgs> AutoDiscoveryQueryResponseEvent;

        /// <summary>
        /// Gets raised on when Master Operation query was received
        /// </summary>
        public event Action<object, MasterOperationEventArgs> MasterOperationEvent;

        /// <summary>
        /// Constructs an instance
        /// </summary>
        public CnUdpCipServerSocket()
        {
            // Each Parser event is forwarded by a handler below, with this instance as the sender.
            Parser.MouseEvent += OnMouseEvent;
            Parser.KeyboardEvent += OnKeyStateChanged;
            Parser.AutoDiscoveryQueryEvent += OnAutoDiscoveryQueryEvent;
            Parser.AutoDiscoveryQueryResponseEvent += OnAutoDiscoveryQueryResponseEvent;
            Parser.MasterOperationEvent += OnMasterOperationEvent;
        }

        private void OnMouseEvent(object arg1, MouseEventArgs arg2)
        {
            CnsHelper.RaiseEvent(MouseEvent, this, arg2);
        }

        private void OnKeyStateChanged(object sender, KeyboardEventArgs args)
        {
            CnsHelper.RaiseEvent(KeyboardEvent, this, args);
        }

        private void OnAutoDiscoveryQueryEvent(object sender, AutoDiscoveryQueryEventArgs args)
        {
            // Relay service responds to it's own hostname auto discovery msg with it's IP address
            if ((args != null) && (args.PacketType == UdpCipPacketType.HostNameQuery)) 
            {
                string strHostName = EThernetHelper.GetHostName();
                // String == is an exact, case-sensitive match. A query for any other host name is
                // dropped without a reply.
                if (args.HostName == strHostName) 
                {
                   // The reply goes only to the querying endpoint, not to the broadcast address.
                   SendHostNameQueryResponse(args);
                }
            }
            else
            {
                CnsHelper.RaiseEvent(AutoDiscoveryQueryEvent, this, args);
            }
        }

        private void OnAutoDiscoveryQueryResponseEvent(object sender, AutoDiscoveryQueryResponseEventArgs args)
        {
            CnsHelper.RaiseEvent(AutoDiscoveryQueryResponseEvent, this, args);
        }

        private void OnMasterOperationEvent(object sender, MasterOperationEventArgs args)
        {
            CnsHelper.RaiseEvent(MasterOperationEvent,this,args);
        }

        protected override void ParsePacket(byte[] data, IPEndPoint ep)
        {
            Parser.ParseUdpCipPacket(data, ep);
        }

        /// <summary>
        /// Broadcast when this application is launched
        /// </summary>
        public void BroadcastAutoDiscoveryQuery()
        {
            int iLen = 0;
            byte[] buff = CnsPacker.PackAutoDiscoveryQuery(out iLen);

            // A zero length means packing produced no message, so nothing is sent.
            if (iLen == 0)
            {
                return;
            }

            Send(CnsHelper.ConvertByteArrayToCnsMsg(buff, iLen, m_ipEpBroadcast));
        }

        public void BroadcastHostNameQuery(string strHostName)
        {
            int iLen=0;
            byte[] buff = CnsPacker.PackAutoDiscoveryHostnameQuery(strHostName, out iLen);
            if (iLen == 0)
            {
                return;
            }

            Send(CnsHelper.ConvertByteArrayToCnsMsg(buff, iLen, m_ipEpBroadcast));
        }

        public void BroadcastHostNameAndAddress()
        {
            int iLen = 0;
            // Null host name here, whereas the query response packs the queried name.
            byte[] buff = CnsPacker.PackAutoDiscoveryHostnameResonse(out iLen, null);
            if (iLen == 0)
            {
                return;
            }

            DbgTrace.TraceAlways("Broadcast host name and ip address");

            // The same message is sent three times back to back, so receivers must tolerate seeing
            // it up to three times.
            for (int i = 0; i < 3; i++)
            {
                Send(CnsHelper.ConvertByteArrayToCnsMsg(buff, iLen, m_ipEpBroadcast));
            }
        }

        public void SendMasterOperationResponse(MasterOperationEventArgs args,UdpCipPacketType type)
        {
            int iLen = 0;
            byte[] buff = CnsPacker.PackMasterOperationResonse(out iLen,args,type);
            if (iLen == 0)
            {
                return;
            }

            DbgTrace.TraceAlways("Send master operation response to server");
            // CustParam must hold the requester's IPEndPoint. Any other type makes the cast throw
            // InvalidCastException.
            Send(CnsHelper.ConvertByteArrayToCnsMsg(buff, iLen, (IPEndPoint)args.CustParam));
        }

        private void SendHostNameQueryResponse(AutoDiscoveryQueryEventArgs args)
        {
            int iLen = 0;
            byte[] buff = CnsPacker.PackAutoDiscoveryHostnameResonse(out iLen,args.HostName);
            if (iLen == 0)
            {
                return;
            }

            DbgTrace.TraceError("Send host name and ip address query response");
            // Same CustParam rule: it must be the querying IPEndPoint.
            Send(CnsHelper.ConvertByteArrayToCnsMsg(buff, iLen, (IPEndPoint)args.CustParam));
        }
    }
}
