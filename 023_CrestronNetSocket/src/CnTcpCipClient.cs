/*
 * Manages a set of outbound CIP client sockets inherited from CnTcpClient and forwards the CIP
 * events of all of them through one CipEvent. Initialize builds a socket and gives it the secure
 * mode chosen in the constructor, an IP id, a device id and a text encoding. It then subscribes to
 * the socket's events and connects. Later calls find their target by scanning the socket list
 * under m_objSyncList, matching on device id, on host name, or on address, port, IP id and device
 * id together. When nothing matches, the call does nothing. Joins are sent by message type through
 * the socket's CipSocket, except public digital repeats, which go through a RepeatDigitalMgrClient
 * that is created on first use and released in Dispose.
 */
using System;
using System.Text;
using System.Collections.Generic;

using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
    public class CnTcpCipClient : CnTcpClient<CnTcpCipClientSocket>, ICipClient
    {
        /// <summary>
        /// Stays null until the first SendDigitalRepeat call creates and initializes it.
        /// Dispose(bool) disposes it and sets it back to null.
        /// </summary>
        private RepeatDigitalMgrClient m_rpdtMgr;

        /// <summary>
        /// Single outlet for CIP data, disconnect and DNS-failure notifications from every socket
        /// this client owns. It is always raised through CnsHelper.RaiseEvent with this client, not
        /// the individual socket, as sender.
        /// </summary>
        public event System.Action<object, TcpCipEventArgs> CipEvent;

        public CnTcpCipClient()
        {
            // SecureSession is copied onto each socket inside Initialize, so any change to it
            // affects only sockets created afterwards.
            SecureSession = SecureMode.None;
        }

        public CnTcpCipClient(SecureMode mode)
        {
            SecureSession = mode;
        }

        public void Initialize(string strIPAddr, int iPort, int iIpId, int iDeviceId, Encoding encoding)
        {
            // The socket is fully configured before Connect. Subscribing to CipEvent first means
            // events raised while connecting already reach OnCipEvent.
            CnTcpCipClientSocket cnClient = CreateCnSocketInstance();
            cnClient.SessionSecureMode = SecureSession;
            cnClient.CipSocket.IpId = iIpId;
            cnClient.CipSocket.DeviceId = iDeviceId;
            cnClient.CipSocket.TextEncoding = encoding;
            cnClient.CipSocket.CipEvent += new Action<object, TcpCipEventArgs>(OnCipEvent);
            Connect(cnClient, strIPAddr, iPort);
        }

        public void Initialize(string strIPAddr, int iIpId, int iDeviceId, Encoding encoder)
        {
            // This overload fixes the port at 41794. For example, Initialize("host", 3, 1, enc)
            // behaves exactly like Initialize("host", 41794, 3, 1, enc).
            Initialize(strIPAddr, 41794, iIpId, iDeviceId, encoder);
        }
        /// <summary>
        /// Handle cip event sent from CnTcpCipClientSocket,
        /// This is a myriad of Cip event types.
        /// </summary>
        private void OnCipEvent(object sender, TcpCipEventArgs args)
        {
            // The sending socket is dropped and replaced by this client, so subscribers cannot
            // tell from sender which socket produced the event. They must use the fields in args,
            // such as DeviceId.
            CnsHelper.RaiseEvent(CipEvent, this, args);
        }
        /// <summary>
        /// Provided as a virtual so derived zones can capture specialized events
        /// </summary>
        protected override void OnDnsHostNameResolutionFailed(object sender, SocketEventArgs args)
        {
            // The socket-level failure is turned into a CIP event with DnsHostNameResolutionFailed
            // and 0. CustParam is copied across so that whatever was attached to the socket
            // reaches CipEvent subscribers.
            TcpCipEventArgs eArgs = new TcpCipEventArgs(TcpCipEventType.DnsHostNameResolutionFailed, 0);
            eArgs.CustParam = args.CustParam;
            CnsHelper.RaiseEvent(CipEvent, this, eArgs);
        }
        /// <summary>
        /// This is provided so the derived zone handles CipSocket Close event
        /// </summary>
        protected override void OnSocketedClosed(object sender, SocketEventArgs args)
        {
            // Assumes sender is a CnTcpCipClientSocket. Its device id is placed on the Disconnect
            // event so listeners can tell which device's connection closed.
            CnTcpCipClientSocket cipSocket = sender as CnTcpCipClientSocket;
            TcpCipEventArgs eArgs = new TcpCipEventArgs(TcpCipEventType.Disconnect, 0);
            eArgs.DeviceId = cipSocket.CipSocket.DeviceId;
            CnsHelper.RaiseEvent(CipEvent, this, eArgs);
        }
        /// <summary>
        /// Handle host name resolution messages sent from AutoDiscoveryManager
        /// </summary>
        /// <param name="hostName">Controller host name</param>
        /// <param name="ipAddr">IP address of controller</param>
        public void OnHostNameResolvedByAutoDiscovery(string hostName, string ipAddr)
        {
            // The host match is case-insensitive and takes the first socket in list order. An
            // unknown host name is ignored without logging.
            CnTcpCipClientSocket cnSocket = GetSocket(hostName);
            if (cnSocket != null)
            {
                try
                {
                    // Any exception from applying the discovered address is logged at error level
                    // and swallowed, so the caller of this handler never sees it.
                    cnSocket.SetIpResolvedByAutoDiscovery(ipAddr);
                }
                catch (Exception e)
                {
                    DbgTrace.TraceError("Failed to proc host name resolved by AD msg, err={0}", e.Message.ToString());
                }
            }
        }

        protected override void Dispose(bool bDisposing)
        {
            // The repeat-digital manager is released only on explicit disposal. The base Dispose
            // runs in both cases, after the manager is released.
            if (bDisposing)
            {
                if (m_rpdtMgr != null)
                {
                    m_rpdtMgr.Dispose();
                    m_rpdtMgr = null;
                }
            }
            base.Dispose(bDisposing);
        }
        /// <summary>
        /// Close cip connection to the ip address with specific ip id and device id
        /// </summary>
        /// <param name="strIPAddr">IP address</param>
        /// <param name="iIpId">IP id</param>
        /// <param name="iDeviceId">device id</param>
        public void Dispose(string strIPAddr, int iPort, int iIpId, int iDeviceId)
        {
            try
            {
                // All four values must match the same socket. The result is handed to
                // UpdateSocketList with false, and any exception is logged locally instead of
                // propagating.
                CnTcpCipClientSocket cnSocket = GetSocket(strIPAddr, iPort, iIpId, iDeviceId);
                UpdateSocketList(cnSocket, false);
            }
            catch (Exception e)
            {
                DbgTrace.TraceLocal("Failed to shut down socket, err={0}", e.Message.ToString());
            }
        }
        /// <summary>
        /// Close cip connection to the device with specific device id
        /// </summary>
        /// <param name="iDeviceId">device id</param>
        public void Dispose(int iDeviceId)
        {
            try
            {
                // Only the first socket carrying this device id is closed. Any later socket with
                // the same device id stays in the list.
                CnTcpCipClientSocket cnSocket = GetSocket(iDeviceId);
                UpdateSocketList(cnSocket, false);
            }
            catch (Exception e)
            {
                DbgTrace.TraceLocal("Failed to shut down socket, err={0}", e.Message.ToString());
            }
        }

        /// <summary>
        /// Linear scan under m_objSyncList that returns the first socket matching all four fields.
        /// The IpHost test uses ordinal, case-sensitive equality, unlike the host-name lookup.
        /// Exceptions during the scan are logged and produce null.
        /// </summary>
        protected CnTcpCipClientSocket GetSocket(string strIPAddr, int iPort, int iIpId, int iDeviceId)
        {
            try
            {
                lock (m_objSyncList)
                {
                    foreach (CnTcpCipClientSocket socket in this)
                    {
                        if (socket.CipSocket.IpId == iIpId && socket.IpHost == strIPAddr && 
                            socket.Port == iPort && socket.CipSocket.DeviceId == iDeviceId)
                        {
                            return socket;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceLocal("Failed to retrieve socket, err={0}", e.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// Returns the first socket in list order with this device id, or null. Every per-device
        /// send and close in this class resolves its target here or through the same kind of scan.
        /// </summary>
        protected CnTcpCipClientSocket GetSocket(int iDeviceId)
        {
            try
            {
                lock (m_objSyncList)
                {
                    foreach (CnTcpCipClientSocket socket in this)
                    {
                        if (socket.CipSocket.DeviceId == iDeviceId)
                        {
                            return socket;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceLocal("Failed to retrieve socket, err={0}", e.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// Uses a case-insensitive comparison on IpHost. Unlike the other lookups, it logs failures
        /// at error level.
        /// </summary>
        private CnTcpCipClientSocket GetSocket(string hostName)
        {
            try
            {
                lock (m_objSyncList)
                {
                    foreach (CnTcpCipClientSocket socket in this)
                    {
                        if (string.Compare(socket.IpHost, hostName, true) == 0)
                        {
                            return socket;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Failed to retrieve socket, err={0}", e.Message.ToString());
            }
            return null;
        }

        public void SendUpdateRequest(int iDeviceId)
        {
            // An unknown device id sends nothing.
            CnTcpCipClientSocket cnSocket = GetSocket(iDeviceId);
            if (cnSocket != null)
                cnSocket.CipSocket.SendUpdateRequest();
        }

        /// <summary>
        /// Follows the same pattern as SendUpdateRequest: a device id with no socket makes the call
        /// a silent no-op.
        /// </summary>
        public void SendUpdateRequestEOU(int iDeviceId)
        {
            CnTcpCipClientSocket cnSocket = GetSocket(iDeviceId);
            if (cnSocket != null)
                cnSocket.CipSocket.SendUpdateRequestEOU();
        }

        public void SendSelectiveUpdateRequest(int iDeviceId)
        {
            CnTcpCipClientSocket cnSocket = GetSocket(iDeviceId);
            if (cnSocket != null)
                cnSocket.CipSocket.SendSelectiveUpdateRequest();
        }

        public void SendEndofJoinQueryResponse(int iDeviceId)
        {
            CnTcpCipClientSocket cnSocket = GetSocket(iDeviceId);
            if (cnSocket != null)
                cnSocket.CipSocket.SendEndofJoinQueryResponse();
        }
        /// <summary>
        /// Send one join cms message to given client
        /// </summary>
        public void SendJoin(CnsMsg msg, int iDeviceId)
        {
            // The message's MsgId is used as the join number. A DigitalRepeat message sent this
            // way goes straight to the socket's SendDigitalRepeat and bypasses the repeat manager
            // that the public SendDigitalRepeat uses.
            SendJoin(msg.MsgType, iDeviceId, msg.MsgId, msg.IntValue, 
                msg.StringValue, msg.Slots);
        }
        /// <summary>
        /// Send one join cms message to given client
        /// </summary>
        public void SendJoin(CnsMsgType type, int iDeviceId, int iJoin, int iValue, string strValue, List<byte> slots)
        {
            try
            {
                // A device id of -1 broadcasts to every socket in the list, and the lock is held
                // for the whole loop, including the sends.
                if (iDeviceId == -1)
                {
                    lock (m_objSyncList)
                    {
                        foreach (CnTcpCipClientSocket socket in this)
                        {
                            SendJoin(socket, type, iJoin, iValue, strValue, slots);
                        }
                    }
                }
                else
                {
                    // For a single device, the lock covers only the search, and the send runs
                    // after the lock is released. Only the first socket with the id receives the
                    // join.
                    CnTcpCipClientSocket dstClient = null;
                    lock (m_objSyncList)
                    {
                        foreach (CnTcpCipClientSocket socket in this)
                        {
                            if (socket.CipSocket.DeviceId == iDeviceId)
                            {
                                dstClient = socket;
                                break;
                            }
                        }
                    }
                    if (dstClient != null)
                    {
                        SendJoin(dstClient, type, iJoin, iValue, strValue, slots);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed. In broadcast mode, an exception from one
                // socket ends the loop, so sockets later in the list receive nothing.
                DbgTrace.TraceLocal("Failed to send join, err={0}", e.Message.ToString());
            }
        }

        private void SendJoin(CnTcpCipClientSocket socket, CnsMsgType type, int iJoin, int iValue, string strValue, List<byte> slots)
        {
            // strValue is used only for Serial, and iValue only for Analog, Digital and
            // DigitalRepeat. Any other type falls into the default case and sends nothing.
            switch (type)
            {
                case CnsMsgType.Analog:
                    socket.CipSocket.SendAnalog(iJoin, iValue, slots);
                    break;
                case CnsMsgType.Digital:
                    socket.CipSocket.SendDigital(iJoin, iValue, slots);
                    break;
                case CnsMsgType.DigitalRepeat:
                    socket.CipSocket.SendDigitalRepeat(iJoin, iValue, slots);
                    break;
                case CnsMsgType.Serial:
                    socket.CipSocket.SendSerial(iJoin, strValue, slots);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Send a digital to socket
        /// </summary>
        public void SendDigital(int iDeviceId, int iJoin, int iValue, List<byte> slots)
        {
            // Digital joins carry only an integer value, so the string slot is null.
            SendJoin(CnsMsgType.Digital, iDeviceId, iJoin, iValue, null, slots);
        }
        /// <summary>
        /// Send a digital repeat to socket
        /// </summary>
        public void SendDigitalRepeat(int iDeviceId, int iJoin, int iValue, List<byte> slots)
        {
            // The manager is created lazily and bound to this client. All later calls reuse the
            // same instance until Dispose.
            if (m_rpdtMgr == null)
            {
                m_rpdtMgr = new RepeatDigitalMgrClient();
                m_rpdtMgr.Initialize(this);
            }
            m_rpdtMgr.SendRepeatDigital(iDeviceId, iJoin, iValue, slots);
        }
        /// <summary>
        /// Send a analog to socket
        /// </summary>
        public void SendAnalog(int iDeviceId, int iJoin, int iValue, List<byte> slots)
        {
            // Analog joins take the same path as digitals, with no string value.
            SendJoin(CnsMsgType.Analog, iDeviceId, iJoin, iValue, null, slots);
        }
        /// <summary>
        /// Send a serial to socket
        /// </summary>
        public void SendSerial(int iDeviceId, int iJoin, string strValue, List<byte> slots)
        {
            // Serial joins carry text only, so the integer value passed along is 0.
            SendJoin(CnsMsgType.Serial, iDeviceId, iJoin, 0, strValue, slots);
        }
    }
}
