/*
 * Runs the UDP CIP server side. Initialize gets a CnUdpCipServerSocket listener from
 * CreateListener, hooks its five events in RegisterSocketEvent, and only then initializes it on
 * the port, so the handlers exist before receiving starts. Each listener event is raised again
 * from this object with the server as sender. An auto-discovery query that asks for IP-table
 * host-name matching adds a remote client socket for the sender's endpoint and tags it with that
 * host name, and SendAutoDiscoveryQueryResponse later finds the socket by the same name.
 * Broadcasts and master-operation responses go straight through the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Crestron.Net.Utils;
using Crestron.Net.Utils.SystemInput;
using Crestron.Net.Utils.Consts;
using Crestron.Net.Utils.Helpers;

namespace Crestron.Net.Socket
{
	public class CnUdpCipServer : CnUdpServer<CnUdpRemoteClientSocket>, ICnsServer
	{
        public event Action<object, MouseEventArgs> MouseEvent;
        public event Action<object, KeyboardEventArgs> KeyboardEvent;
        public event Action<object, AutoDiscoveryQueryEventArgs> AutoDiscoveryQueryEvent;
        public event Action<object, AutoDiscoveryQueryResponseEventArgs> AutoDiscoveryQueryResponseEvent;
        public event Action<object, MasterOperationEventArgs> MasterOperationEvent;

		/// <summary>
		/// Initialize for data only
		/// </summary>
		public void Initialize()
		{
			// Uses a fixed default port; Initialize(int) takes any port and runs the same base
			// path.
			base.Initialize(41794);
		}

		/// <summary>
		/// Initialize for CIP session
		/// </summary>
		/// <param name="iPort"></param>
		public void Initialize(int iPort)
		{
			base.Initialize(iPort);
		}


		#region Listener Socket
		/// <summary>
		/// Oeverride method
		/// </summary>
		/// <returns></returns>
		protected override CnUdpServerSocket CreateListener()
		{
			// Returning the CIP subclass is what lets RegisterSocketEvent cast m_listener to
			// CnUdpCipServerSocket; the base Initialize calls this before RegisterSocketEvent.
			return new CnUdpCipServerSocket();
		}
		#endregion Listener

		/// <summary>
		/// Register event
		/// </summary>
		protected override void RegisterSocketEvent()
		{
			base.RegisterSocketEvent();
			// The cast succeeds because CreateListener supplies a CnUdpCipServerSocket;
			// base.RegisterSocketEvent has already hooked the generic SocketEvent.
			CnUdpCipServerSocket m_listenerCip = m_listener as CnUdpCipServerSocket;
            m_listenerCip.MouseEvent += OnMouseEvent;
            m_listenerCip.KeyboardEvent += OnKeyStateChanged;
            m_listenerCip.AutoDiscoveryQueryEvent += OnAutoDiscoveryQueryEvent;
            m_listenerCip.AutoDiscoveryQueryResponseEvent += OnAutoDiscoveryQueryResponseEvent;
            m_listenerCip.MasterOperationEvent += OnMasterOperationEvent;
		}

        /// <summary>
        /// Finds a remote client socket by the host name set in OnAutoDiscoveryQueryEvent, scanning
        /// under m_objSyncList so the list cannot change during the loop. The string comparison is
        /// exact and ordinal, so letter case must match the name from the query; returns null when
        /// nothing matches or the scan throws.
        /// </summary>
        protected CnUdpRemoteClientSocket GetSocket(string hostName)
        {
            try
            {
                lock (m_objSyncList)
                {
                    if (Count > 0)
                    {
                        foreach (CnUdpRemoteClientSocket sckt in this)
                        {
                            if (sckt.RemoteClientHostName == hostName)
                            {
                                return sckt;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to retrieve socket, err={0}", ex.Message.ToString());
            }
            return null;
        }

        private void OnMouseEvent(object arg1, MouseEventArgs arg2)
        {
            // Raised again with this server as sender, so subscribers never see the listener
            // object; the other handlers below follow the same pattern.
            CnsHelper.RaiseEvent(MouseEvent, this, arg2);
        }


        /// <summary>
        /// Keyboard event received from the listener
        /// </summary>
        /// <param name="args"></param>
        private void OnKeyStateChanged(object sender, KeyboardEventArgs args)
        {
            CnsHelper.RaiseEvent(KeyboardEvent, this, args);
        }

        private void OnAutoDiscoveryQueryEvent(object sender, AutoDiscoveryQueryEventArgs args)
        {
            //ignore the broadcast from ourself
            if (args.PacketType == UdpCipPacketType.AutoDiscoveryQuery && args.HostName == EThernetHelper.GetHostName())
            {
                // Returning here comes before any socket is added or any event is raised, so a
                // host never registers itself as a remote client.
                return;
            }

            // Only queries flagged MatchIpTableHostName that carry an endpoint in CustParam create
            // a socket; other packets are just raised again below.
            if (args.PacketType == UdpCipPacketType.AutoDiscoveryQuery
                && (args.QueryFlag & AutoDiscoveryQueryFlag.MatchIpTableHostName) == AutoDiscoveryQueryFlag.MatchIpTableHostName
                && args.CustParam != null)
            {
                // AddSocket returns the listed socket when one with the same endpoint string
                // already exists, so repeated queries from one sender reuse it and only refresh
                // its host name. It returns the default value on failure, hence the null check.
                CnUdpRemoteClientSocket sck = AddSocket((IPEndPoint)args.CustParam);
                if (sck != null)
                {
                    sck.RemoteClientHostName = args.HostName;
                }
            }
            // Raised for every query not sent by this host, whether or not a socket was added.
            CnsHelper.RaiseEvent(AutoDiscoveryQueryEvent, this, args);
        }

        private void OnAutoDiscoveryQueryResponseEvent(object sender, AutoDiscoveryQueryResponseEventArgs args)
        {
            CnsHelper.RaiseEvent(AutoDiscoveryQueryResponseEvent, this, args);
        }

        private void OnMasterOperationEvent(object sender, MasterOperationEventArgs args)
        {
            CnsHelper.RaiseEvent(MasterOperationEvent, this, args);
        }
        #region Data
        /// <summary>
        /// Called to submit its ip table info
        /// </summary>
        public void BroadcastHostNameAndAddress()
        {
            (m_listener as CnUdpCipServerSocket).BroadcastHostNameAndAddress();
        }

        /// <summary>
        /// Send auto discovery query response to server
        /// </summary>
        public void SendAutoDiscoveryQueryResponse(string hostName, AutoDiscoveryQueryResponseFlag flag, int id, string strFirmwareVersion)
        {
            // Works only if an earlier query from that host created and named the socket;
            // otherwise nothing is sent.
            CnUdpRemoteClientSocket sck = GetSocket(hostName);
            if (sck != null)
            {
                sck.SendAutoDiscoveryQueryResponse(flag, id, strFirmwareVersion);
            }
        }

        /// <summary>
        /// Send auto discovery query broadcast to all clients
        /// </summary>
        public void SendAutoDiscoveryQueryBroadcast()
        {
            (m_listener as CnUdpCipServerSocket).BroadcastAutoDiscoveryQuery();
        }

        /// <summary>
        /// Send master operation response to the corresponded server
        /// </summary>
        /// <param name="args"></param>
        /// <param name="type"></param>
        public void SendMasterOperationResponse(MasterOperationEventArgs args, UdpCipPacketType type)
        {
            (m_listener as CnUdpCipServerSocket).SendMasterOperationResponse(args, type);
        }

        /// <summary>
        /// Broadcast host name query
        /// </summary>
        /// <param name="strHost"></param>
        public void SendHostNameQuery(string strHost)
        {
            (m_listener as CnUdpCipServerSocket).BroadcastHostNameQuery(strHost);
        }

        #endregion Data
	}
}
