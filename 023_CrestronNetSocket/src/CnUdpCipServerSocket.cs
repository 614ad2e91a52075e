/*
 * Parses CIP datagrams received on the listening UDP port and sends discovery traffic from it.
 * Received packets go from ParsePacket to Parser, whose five events are hooked in the constructor
 * and raised again with this socket as sender. Host-name queries are the exception: they are
 * answered here and not passed on. Outgoing messages are packed by CnsPacker, dropped when the
 * packed length is zero, and queued through Send to either the broadcast endpoint on the listening
 * port or the endpoint carried in the event's CustParam.
 */
using System;
using System.Net;
using Crestron.Net.Utils;
using Crestron.Net.Utils.SystemInput;
using Crestron.Net.Utils.Consts;
using Crestron.Net.Utils.Helpers;

namespace Crestron.Net.Socket
{
	public class CnUdpCipServerSocket : CnUdpServerSocket
    {
        public event Action<object, MouseEventArgs> MouseEvent;
        public event Action<object, KeyboardEventArgs> KeyboardEvent;
        public event Action<object, AutoDiscoveryQueryEventArgs> AutoDiscoveryQueryEvent;
        public event Action<object, AutoDiscoveryQueryResponseEventArgs> AutoDiscoveryQueryResponseEvent;
        public event Action<object, MasterOperationEventArgs> MasterOperationEvent;

		/// <summary>
		/// Parser is hooked in the constructor, before Initialize can start receiving, so every
		/// parsed packet reaches these handlers.
		/// </summary>
		public CnUdpCipServerSocket()
		{
            Parser.MouseEvent += OnMouseEvent;
            Parser.KeyboardEvent += OnKeyStateChanged;
            Parser.AutoDiscoveryQueryEvent +=OnAutoDiscoveryQueryEvent;
            Parser.AutoDiscoveryQueryResponseEvent += OnAutoDiscoveryQueryResponseEvent;
            Parser.MasterOperationEvent += OnMasterOperationEvent;
        }

        private void OnMouseEvent(object arg1, MouseEventArgs arg2)
        {
            CnsHelper.RaiseEvent(MouseEvent, this, arg2);
        }


        /// <summary>
        /// Keyboard event received from the parser
        /// </summary>
        /// <param name="args"></param>
        private void OnKeyStateChanged(object sender, KeyboardEventArgs args)
        {
            CnsHelper.RaiseEvent(KeyboardEvent, this, args);
        }

        private void OnAutoDiscoveryQueryEvent(object sender, AutoDiscoveryQueryEventArgs args)
        {
            // Host-name queries are handled here and never raised to CnUdpCipServer. A reply goes
            // out only when the queried name equals this machine's host name, ignoring case.
            if (args != null && args.PacketType == UdpCipPacketType.HostNameQuery)
            {
                DbgTrace.TraceVerbose("Receive AutoDiscoveryQueryEvent for Host= " + args.HostName);
                string strHost = EThernetHelper.GetHostName();
                if (0 == string.Compare(args.HostName, strHost, StringComparison.OrdinalIgnoreCase))
                {
                    SendHostNameQueryResponse(args);
                }
            }
            else
            {
                // Every other packet type is passed up unchanged.
                CnsHelper.RaiseEvent(AutoDiscoveryQueryEvent, this, args);
            }
        }

        private void OnAutoDiscoveryQueryResponseEvent(object sender, AutoDiscoveryQueryResponseEventArgs args)
        {
            CnsHelper.RaiseEvent(AutoDiscoveryQueryResponseEvent, this, args);
        }
        private void OnMasterOperationEvent(object sender, MasterOperationEventArgs args)
        {
            CnsHelper.RaiseEvent(MasterOperationEvent, this, args);
        }

        protected override void ParsePacket(byte[] data, IPEndPoint ep)
        {
            // Called by CnUdpServerSocket.OnData for each datagram; OnData catches and logs
            // anything the parser throws, so one bad packet does not stop receiving.
            Parser.ParseUdpCipPacket(data, ep);
        }

        public void BroadcastAutoDiscoveryQuery()
        {
            int iLen = 0;
            byte[] data = CnsPacker.PackAutoDiscoveryQuery(ref iLen);
            // A zero length means the packer produced no packet, so nothing is queued; the same
            // check guards every send below.
            if (iLen == 0)
            {
                return;
            }
            // m_ipEpBroadcast is the broadcast address on the listening port, set in
            // CnUdpServerSocket.Initialize.
            Send(CnsHelper.ConvertByteArrayToCnsMsg(data, iLen, m_ipEpBroadcast));
        }

        /// <summary>
        /// Broadcast Host name query
        /// </summary>
        /// <param name="strHostName"></param>
        public void BroadcastHostNameQuery(string strHostName)
        {
            int iLen = 0;
            byte[] data = CnsPacker.PackAutoDiscoveryHostnameQuery(strHostName, ref iLen);
            if (iLen == 0)
            {
                return;
            }
            Send(CnsHelper.ConvertByteArrayToCnsMsg(data, iLen, m_ipEpBroadcast));
        }

        /// <summary>
        /// Broadcast host name and ip address
        /// </summary>
        public void BroadcastHostNameAndAddress()
        {
            int iLen = 0;
            // A null host name with the final argument true packs this host's own announcement;
            // SendHostNameQueryResponse packs the same message with the queried name and false.
            byte[] data = CnsPacker.PackAutoDiscoveryHostnameResonse(ref iLen, null, true);
            if (iLen == 0)
            {
                return;
            }
            DbgTrace.TraceAlways("Broadcast host name and ip address");
            Send(CnsHelper.ConvertByteArrayToCnsMsg(data, iLen, m_ipEpBroadcast));
        }

        /// <summary>
        /// Send master operation response
        /// </summary>
        /// <param name="args"></param>
        /// <param name="type"></param>
        public void SendMasterOperationResponse(MasterOperationEventArgs args, UdpCipPacketType type)
        {
            int iLen = 0;
            byte[] data = CnsPacker.PackMasterOperationResonse(ref iLen, args, type);
            if (iLen == 0)
            {
                return;
            }
            DbgTrace.TraceAlways("Send master operation response to server");
            // Replies to the endpoint held in args.CustParam, so args must come from a received
            // master operation event; a CustParam that is not an IPEndPoint makes the cast throw.
            Send(CnsHelper.ConvertByteArrayToCnsMsg(data, iLen, (IPEndPoint)args.CustParam));
        }
        
        /// <summary>
        /// Send host name query response to original server
        /// </summary>
        /// <param name="args"></param>
        private void SendHostNameQueryResponse(AutoDiscoveryQueryEventArgs args)
        {
            int iLen = 0;
            // Unlike BroadcastHostNameAndAddress, this goes only to the endpoint that asked.
            byte[] data = CnsPacker.PackAutoDiscoveryHostnameResonse(ref iLen, args.HostName, false);
            if (iLen == 0)
            {
                return;
            }
            DbgTrace.TraceError("Send host name and ip address query response");
            Send(CnsHelper.ConvertByteArrayToCnsMsg(data, iLen, (IPEndPoint)args.CustParam));
        }
    }
}
