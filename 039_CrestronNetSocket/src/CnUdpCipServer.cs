/*
 * Extends the UDP server with a CnUdpCipServerSocket listener and re-raises its mouse, key,
 * auto-discovery and master-operation notifications as this object's own events, with this server
 * as sender. CreateListener and RegisterSocketEvent plug into the base Initialize, so the listener
 * already has the CnUdpCipServerSocket type when the handlers are attached. In this class, remote
 * peers are added to the list through auto-discovery queries that ask for host-name matching, and
 * SendAutoDiscoveryQueryResponse later finds such a peer by that name. The broadcast,
 * master-operation and host-name query methods cast m_listener, so Initialize must run first or
 * they throw a NullReferenceException.
 */
using System;
using System.Net;


using Crestron.Net.Utils;
using Crestron.Net.Utils.Helpers;

namespace Crestron.Net.Socket
{
    public class CnUdpCipServer : CnUdpServer<CnUdpRemoteClientSocket>, ICnsServer, IDisposable
    {
        // external events
        public event Action<object, Crestron.Net.Utils.SystemInput.MouseEventArgs> MouseEvent;
        public event Action<UInt16, UInt16, bool> KeyStateChanged;
        public event Action<object, AutoDiscoveryQueryEventArgs> AutoDiscoveryQueryEvent;
        public event Action<object, AutoDiscoveryQueryResponseEventArgs> AutoDiscoveryQueryResponseEvent;
        public event Action<object, MasterOperationEventArgs> MasterOperationEvent;

        //==================================================================================
        public void Initialize()
        {
            // Uses the UdpPort.Default port; the base Initialize(int) takes any other port.
            base.Initialize((int)UdpPort.Default);
        }
        //==================================================================================
        protected override CnUdpServerSocket CreateListener()
        {
            return new CnUdpCipServerSocket();
        }
        //==================================================================================
        protected override void RegisterSocketEvent()
        {
            // The base subscription runs first, so socket events still reach OnSocketEvent; the
            // cast below depends on CreateListener having returned a CnUdpCipServerSocket.
            base.RegisterSocketEvent();
            CnUdpCipServerSocket cipSocket = m_listener as CnUdpCipServerSocket;
 
            cipSocket.MouseEvent += new Action<object, Crestron.Net.Utils.SystemInput.MouseEventArgs>(OnMouseEvent);
            cipSocket.KeyStateChanged += new Action<UInt16, UInt16, bool>(OnKeyStateChanged);
            cipSocket.AutoDiscoveryQueryEvent += new Action<object, AutoDiscoveryQueryEventArgs>(OnAutoDiscoveryQueryEvent);
            cipSocket.AutoDiscoveryQueryResponseEvent += new Action<object, AutoDiscoveryQueryResponseEventArgs>(OnAutoDiscoveryQueryResponseEvent);
            cipSocket.MasterOperationEvent += new Action<object, MasterOperationEventArgs>(OnMasterOperationEvent);
        }
        //==================================================================================
        protected CnUdpRemoteClientSocket GetSocket(string hostName)
        {
            try
            {
                // The scan holds the shared list lock, so it cannot race AddSocket. The first
                // socket whose RemoteClientHostName equals hostName wins, and null means either no
                // match or a logged error.
                lock (m_objSyncList)
                {
                    if (this.Count > 0)
                    {
                        foreach (CnUdpRemoteClientSocket cnUdpClientSocket in this)
                        {
                            if (cnUdpClientSocket.RemoteClientHostName == hostName)
                                return cnUdpClientSocket;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CnsDbg.TraceLocal("Failed to retrieve socket, err={0}", ex.Message.ToString());
            }

            return null;
        }
        //==================================================================================
        void OnMouseEvent(object arg1, Crestron.Net.Utils.SystemInput.MouseEventArgs arg2)
        {
            // The listener's own sender argument is replaced with this server.
            CnsHelper.RaiseEvent(MouseEvent, this, arg2);
        }
        //==================================================================================
        void OnKeyStateChanged(UInt16 keyCode, UInt16 mod, bool bPressed)
        {
            CnsHelper.RaiseEvent(KeyStateChanged, keyCode, mod, bPressed);
        }
        //==================================================================================
        void OnAutoDiscoveryQueryEvent(object sender, AutoDiscoveryQueryEventArgs args)
        {
            // discard query packet coming from itself
            if (args.PacketType == UdpCipPacketType.AutoDiscoveryQuery &&
                args.HostName == EThernetHelper.GetHostName())
            {
                // Own broadcasts are dropped before any socket is added or any event is raised.
                return;
            }

            if (args.PacketType == UdpCipPacketType.AutoDiscoveryQuery &&
                (args.QueryFlag & AutoDiscoveryQueryFlag.MatchIpTableHostName) == AutoDiscoveryQueryFlag.MatchIpTableHostName &&
                args.CustParam != null)
            {
                CnUdpRemoteClientSocket socket = AddSocket((IPEndPoint)args.CustParam);
                // AddSocket can return null when it fails. A query sent again from the same
                // endpoint reuses the socket and overwrites its name.
                if (socket != null)
                    socket.RemoteClientHostName = args.HostName;
            }

            CnsHelper.RaiseEvent(AutoDiscoveryQueryEvent, this, args);
        }
        //==================================================================================
        void OnAutoDiscoveryQueryResponseEvent(object sender, AutoDiscoveryQueryResponseEventArgs args)
        {
            CnsHelper.RaiseEvent(AutoDiscoveryQueryResponseEvent, this, args);
        }
        //==================================================================================
        void OnMasterOperationEvent(object sender, MasterOperationEventArgs args)
        {
            CnsHelper.RaiseEvent(MasterOperationEvent, this, args);
        }
        //==================================================================================
        public void BroadcastHostNameAndAddress()
        {
            CnUdpCipServerSocket udpListener = m_listener as CnUdpCipServerSocket;
            udpListener.BroadcastHostNameAndAddress();
        }
        //==================================================================================
        public void SendAutoDiscoveryQueryResponse(string hostName, AutoDiscoveryQueryResponseFlag flag, int id, string strFirmwareVersion)
        {
            // An unknown host name sends nothing and reports no error.
            CnUdpRemoteClientSocket socket = GetSocket(hostName);

            if (socket != null)
            {
                socket.SendAutoDiscoveryQueryResponse(flag, id, strFirmwareVersion);
            }
        }
        //==================================================================================
        public void SendAutoDiscoveryQueryBroadcast()
        {
            CnUdpCipServerSocket udpListener = m_listener as CnUdpCipServerSocket;
            udpListener.BroadcastAutoDiscoveryQuery();
        }
        //==================================================================================
        public void SendMasterOperationResponse(MasterOperationEventArgs args, UdpCipPacketType type)
        {
            // This goes through the listener rather than a list socket, so it does not depend on
            // the peer having been discovered.
            CnUdpCipServerSocket udpListener = m_listener as CnUdpCipServerSocket;
            udpListener.SendMasterOperationResponse(args, type);
        }
        //==================================================================================
        public void SendHostNameQuery(string strHost)
        {
            CnUdpCipServerSocket udpListener = m_listener as CnUdpCipServerSocket;
            udpListener.BroadcastHostNameQuery(strHost);
        }
    }
}
