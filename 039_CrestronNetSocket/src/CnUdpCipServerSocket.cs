using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Crestron.Net.Utils;
using Crestron.Net.Utils.Helpers;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// UDP CIP Server Socket
    /// </summary>
    public class CnUdpCipServerSocket : CnUdpServerSocket
    {
        public event Action<object, Crestron.Net.Utils.SystemInput.MouseEventArgs> MouseEvent;
        public event Action<ushort, ushort, bool> KeyStateChanged;
        public event Action<object, AutoDiscoveryQueryEventArgs> AutoDiscoveryQueryEvent;
        public event Action<object, AutoDiscoveryQueryResponseEventArgs> AutoDiscoveryQueryResponseEvent;
        public event Action<object, MasterOperationEventArgs> MasterOperationEvent;

        /// <summary>
        /// Initializes a new instance of the <see cref="CnUdpCipServerSocket"/> class.
        /// </summary>
        public CnUdpCipServerSocket()
        {
            // Parser events are re-raised from this socket's own events with this socket as the
            // sender.
            Parser.MouseEvent += OnMouseEvent;
            Parser.KeyStateChanged += OnKeyStateChanged;
            Parser.AutoDiscoveryQueryEvent += OnAutoDiscoveryQueryEvent;
            Parser.AutoDiscoveryQueryResponseEvent += OnAutoDiscoveryQueryResponseEvent;
            Parser.MasterOperationEvent += OnMasterOperationEvent;
        }


        /// <summary>
        /// Called when [mouse event].
        /// </summary>
        /// <param name="arg1">The arg1.</param>
        /// <param name="arg2">The arg2.</param>
        private void OnMouseEvent(object arg1, Crestron.Net.Utils.SystemInput.MouseEventArgs arg2)
        {
            CnsHelper.RaiseEvent(MouseEvent, this, arg2);
        }

        /// <summary>
        /// Called when [key state changed].
        /// </summary>
        /// <param name="keyCode">The key code.</param>
        /// <param name="mod">The mod.</param>
        /// <param name="bPressed">if set to <c>true</c> [b pressed].</param>
        private void OnKeyStateChanged(ushort keyCode, ushort mod, bool bPressed)
        {
            CnsHelper.RaiseEvent(KeyStateChanged, keyCode, mod, bPressed);
        }

        /// <summary>
        /// Called when [auto discovery query event].
        /// Handle auto discovery request and send response
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="AutoDiscoveryQueryEventArgs"/> instance containing the event data.</param>
        private void OnAutoDiscoveryQueryEvent(object sender, AutoDiscoveryQueryEventArgs args)
        {
            // Host-name queries are handled here. A reply is sent only when the queried name
            // equals this machine's host name, compared case-sensitively.
            if (args != null && args.PacketType == UdpCipPacketType.HostNameQuery)
            {
                var strHostName = EThernetHelper.GetHostName();
                if (args.HostName == strHostName)
                {
                    SendHostNameQueryResponse(args);
                }

                // Host-name queries are never forwarded to AutoDiscoveryQueryEvent, whether or not
                // the name matched. Other query types, and null args, are raised to subscribers.
                return;
            }
            CnsHelper.RaiseEvent(AutoDiscoveryQueryEvent, this, args);
        }

        /// <summary>
        /// Called when [auto discovery query response event].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="AutoDiscoveryQueryResponseEventArgs"/> instance containing the event data.</param>
        private void OnAutoDiscoveryQueryResponseEvent(object sender, AutoDiscoveryQueryResponseEventArgs args)
        {
            CnsHelper.RaiseEvent(AutoDiscoveryQueryResponseEvent, this, args);
        }

        /// <summary>
        /// Called when [master operation event].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="MasterOperationEventArgs"/> instance containing the event data.</param>
        private void OnMasterOperationEvent(object sender, MasterOperationEventArgs args)
        {
            CnsHelper.RaiseEvent(MasterOperationEvent, this, args);
        }

        protected override void ParsePacket(byte[] data, IPEndPoint ep)
        {
            Parser.ParseUdpCipPacket(data, ep);
        }


        /// <summary>
        /// Broadcasts the auto discovery query.
        /// </summary>
        public void BroadcastAutoDiscoveryQuery()
        {
            int iLen = 0;
            var data = CnsPacker.PackAutoDiscoveryQuery(ref iLen);
            // A length of 0 means the packer produced nothing, so no message is sent. The other
            // send methods follow the same rule.
            if ( iLen == 0)
            {
                return;
            }
            var msg = CnsHelper.ConvertByteArrayToCnsMsg(data, iLen, m_ipEpBroadcast);
            Send(msg);

        }

        /// <summary>
        /// Broadcasts the host name query.
        /// </summary>
        /// <param name="strHostName">Name of the STR host.</param>
        public void BroadcastHostNameQuery(string strHostName)
        {
            int iLen = 0;
            var data = CnsPacker.PackAutoDiscoveryHostnameQuery(strHostName, ref iLen);
            if (iLen == 0)
            {
                return;
            }
            var msg = CnsHelper.ConvertByteArrayToCnsMsg(data, iLen, m_ipEpBroadcast);
            Send(msg);
        }


        /// <summary>
        /// Sends the host name query response.
        /// </summary>
        /// <param name="args">The <see cref="AutoDiscoveryQueryEventArgs"/> instance containing the event data.</param>
        private void SendHostNameQueryResponse(AutoDiscoveryQueryEventArgs args)
        {
            int iLen = 0;
            var data = CnsPacker.PackAutoDiscoveryHostnameResonse(ref iLen, args.HostName);
            if (iLen == 0)
            {
                return;
            }
            CnsDbg.TraceAlways(TraceEventType.Information, "Send host name and ip address query response");
            // CustParam must hold an IPEndPoint, or the cast throws InvalidCastException. The
            // reply is sent to that endpoint only, not broadcast.
            var msg = CnsHelper.ConvertByteArrayToCnsMsg(data, iLen, (IPEndPoint)args.CustParam);
            Send(msg);

        }


        /// <summary>
        /// Broadcasts the host name and address.
        /// </summary>
        public void BroadcastHostNameAndAddress()
        {
            int iLen = 0;
            var data = CnsPacker.PackAutoDiscoveryHostnameResonse(ref iLen, null);
            if (iLen == 0)
            {
                return;
            }
            CnsDbg.TraceAlways(TraceEventType.Information, "Broadcast host name and ip address");
            // Sent three times because UDP broadcast is unacknowledged. Receivers may get up to
            // three identical copies and must tolerate that.
            Send(CnsHelper.ConvertByteArrayToCnsMsg(data, iLen, m_ipEpBroadcast));
            Send(CnsHelper.ConvertByteArrayToCnsMsg(data, iLen, m_ipEpBroadcast));
            Send(CnsHelper.ConvertByteArrayToCnsMsg(data, iLen, m_ipEpBroadcast));


        }

        /// <summary>
        /// Sends the master operation response.
        /// </summary>
        /// <param name="args">The <see cref="MasterOperationEventArgs"/> instance containing the event data.</param>
        /// <param name="type">The type.</param>
        public void SendMasterOperationResponse(MasterOperationEventArgs args, UdpCipPacketType type)
        {
            int iLen = 0;
            var data = CnsPacker.PackMasterOperationResonse(ref iLen, args, type);
            if (iLen == 0)
            {
                return;
            }
            CnsDbg.TraceAlways(TraceEventType.Information, "Send master operation response to server");

            // Replies to the endpoint held in args.CustParam, which must be an IPEndPoint, or the
            // cast throws.
            var msg = CnsHelper.ConvertByteArrayToCnsMsg(data, iLen, (IPEndPoint)args.CustParam);
            Send(msg);
        }
    }
}
