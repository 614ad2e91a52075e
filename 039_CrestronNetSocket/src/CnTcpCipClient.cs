/*
 * Manages a list of CIP client sockets, one per device, and routes traffic and events between
 * callers and those sockets. Each Initialize call creates a socket, tags it with its IP ID, device
 * ID and text encoding, and connects it. Sends, update requests and Dispose calls find their
 * target socket by device ID, or by address and port, by walking the client's own enumeration
 * under m_objSyncList. Events from each socket, DNS failures and socket closes are all re-raised
 * through CipEvent with this client as sender. Repeat digital sends go through a manager object
 * that is created on first use and disposed with the client.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
    #region CnTcpCipClient

    public class CnTcpCipClient : CnTcpClient<CnTcpCipClientSocket>, ICipClient
    {
        #region variables

        #endregion

        #region events

        /// <summary>
        /// Raised with this client as sender for events forwarded from owned sockets, for DNS
        /// resolution failures and for socket closes.
        /// </summary>
        public event Action<object, TcpCipEventArgs> CipEvent;

        #endregion

        #region public methods

        /// <summary>
        /// Each call creates and connects a new socket, so calling it once per device builds the
        /// list that GetSocket searches. The IP ID, device ID, encoding and CipEvent handler are
        /// all set before Connect, so they are in place when the connection starts.
        /// </summary>
        public void Initialize(string strIPAddr, int iPort, int iIpId, int iDeviceId, Encoding encoding)
        {
            CnTcpCipClientSocket socket = CreateCnSocketInstance();
            socket.IpId = iIpId;
            socket.DeviceId = iDeviceId;
            socket.TextEncoding = encoding;
            socket.CipEvent += OnCipEvent;

            Connect(socket, strIPAddr, iPort);
        }

        public void Initialize(string strIPAddr, int iIpId, int iDeviceId, Encoding encoder)
        {
            // Uses the CIP value of TcpPort as the port.
            Initialize(strIPAddr, (int)TcpPort.Cip, iIpId, iDeviceId, encoder);
        }
        
        #endregion

        private void OnCipEvent(object sender, TcpCipEventArgs args)
        {
            // The event is re-raised with this client, not the socket, as sender.
            CnsHelper.RaiseEvent(CipEvent, this, args);
        }

        protected override void OnDnsHostNameResolutionFailed(object sender, SocketEventArgs args)
        {
            // Keeps the socket event's CustParam and passes 0 as the second argument.
            TcpCipEventArgs e = new TcpCipEventArgs(TcpCipEventType.DnsHostNameResolutionFailed, 0);
            e.CustParam = args.CustParam;
            CnsHelper.RaiseEvent(CipEvent, this, e);
        }

        // called when a socket is closed, reports a disconnect for its device
        protected override void OnSocketedClosed(object sender, SocketEventArgs args)
        {
            CnTcpCipClientSocket socket = sender as CnTcpCipClientSocket;

            // The Disconnect event carries the closed socket's device ID, so listeners can tell
            // which device dropped.
            TcpCipEventArgs e = new TcpCipEventArgs(TcpCipEventType.Disconnect, 0);
            e.DeviceId = socket.DeviceId;

            CnsHelper.RaiseEvent(CipEvent, this, e);
        }

        // called when a host name of a peripheral device is resolved by AD protocol
        public void OnHostNameResolvedByAutoDiscovery(string hostName, string ipAddr)
        {
            // The host name is matched case-insensitively against each socket's IpHost, and with
            // no match the address is ignored. Errors from applying it are traced and not thrown.
            CnTcpCipClientSocket socket = GetSocket(hostName);
            if (socket != null)
            {
                try
                {
                    socket.SetIpResolvedByAutoDiscovery(ipAddr);
                }
                catch (Exception e)
                {
                    CnsDbg.TraceAlways(TraceEventType.Error, "Failed to proc host name resolved by AD msg, err={0}", e.Message.ToString());
                }
            }
        }
 
        protected override void Dispose(bool bDisposing)
        {
            // The repeat-digital manager exists only if SendDigitalRepeat was called. It is
            // disposed and cleared before base disposal runs.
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

        public void Dispose(string strIPAddr, int iPort, int iIpId, int iDeviceId)
        {
            try
            {
                // All four values must match: IP ID, host, port and device ID. If none match, null
                // is passed to UpdateSocketList. Any exception is traced locally and not rethrown.
                CnTcpCipClientSocket socket = GetSocket(strIPAddr, iPort, iIpId, iDeviceId);
                UpdateSocketList(socket, false);
            }
            catch (Exception e)
            {
                CnsDbg.TraceLocal("Failed to shut down socket, err={0}", e.Message.ToString());
            }
        }

        public void Dispose(int iDeviceId)
        {
            try
            {
                // The first socket carrying this device ID, or null if there is none, is passed to
                // UpdateSocketList with false.
                CnTcpCipClientSocket socket = GetSocket(iDeviceId);
                UpdateSocketList(socket, false);
            }
            catch (Exception e)
            {
                CnsDbg.TraceLocal("Failed to shut down socket, err={0}", e.Message.ToString());
            }
        }

        public CnTcpCipClientSocket GetSocket(string strIPAddr, int iPort, int iIpId, int iDeviceId)
        {
            try
            {
                // Searches in list order under m_objSyncList. Returning from inside the lock
                // releases it, and if two sockets share the same key the first one wins.
                lock (m_objSyncList)
                {
                    foreach (CnTcpCipClientSocket temp in this)
                    {
                        if (temp.IpId == iIpId && temp.IpHost == strIPAddr && temp.Port == iPort && temp.DeviceId == iDeviceId)
                        {
                            return temp;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CnsDbg.TraceLocal("Failed to retrieve socket, err={0}", e.Message.ToString());
            }
            return null;
        }

        public CnTcpCipClientSocket GetSocket(int iDeviceId)
        {
            try
            {
                // Only the device ID is compared, so with duplicates the earliest socket in the
                // list is returned. Null means no socket has that ID.
                lock (m_objSyncList)
                {
                    foreach (CnTcpCipClientSocket temp in this)
                    {
                        if (temp.DeviceId == iDeviceId)
                        {
                            return temp;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CnsDbg.TraceLocal("Failed to retrieve socket, err={0}", e.Message.ToString());
            }
            return null;
        }

        public CnTcpCipClientSocket GetSocket(string hostName)
        {
            try
            {
                lock (m_objSyncList)
                {
                    foreach (CnTcpCipClientSocket temp in this)
                    {
                        // string.Compare with true ignores case, so "Panel1" matches "panel1".
                        if (string.Compare(temp.IpHost, hostName, true) == 0)
                        {
                            return temp;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CnsDbg.TraceLocal("Failed to retrieve socket, err={0}", e.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// send out join update request
        /// </summary>
        public void SendUpdateRequest(int iDeviceId)
        {
            // As in SendJoin, an unknown device ID sends nothing.
            CnTcpCipClientSocket socket = GetSocket(iDeviceId);
            if (socket != null)
                socket.SendUpdateRequest();
        }

        /// <summary>
        /// send out join update request with updating connect state 
        /// to "EndOfUpdate" when it receives a corresponding message..
        /// </summary>
        public void SendUpdateRequestEOU(int iDeviceId)
        {
            CnTcpCipClientSocket socket = GetSocket(iDeviceId);
            if (socket != null)
                socket.SendUpdateRequestEOU();
        }

        /// <summary>
        /// send selective update request to the Ip table index, including all joins as request
        /// </summary>
        public void SendSelectiveUpdateRequest(int iDeviceId)
        {
            CnTcpCipClientSocket socket = GetSocket(iDeviceId);
            if (socket != null)
                socket.SendSelectiveUpdateRequest();
        }

        /// <summary>
        /// send EndofJoinQueryResponse after reveived selective update request
        /// </summary>
        public void SendEndofJoinQueryResponse(int iDeviceId)
        {
            CnTcpCipClientSocket socket = GetSocket(iDeviceId);
            if (socket != null)
                socket.SendEndofJoinQueryResponse();
        }

        /// <summary>
        /// indicated by message.pack 
        /// device = -1 indicates sending to all device
        /// </summary>
        public void SendJoin(CnsMsg msg, int iDeviceId)
        {
            // MsgId is used as the join number, and all other fields pass through unchanged.
            SendJoin(
                msg.MsgType,
                iDeviceId,
                msg.MsgId,
                msg.IntValue,
                msg.StringValue,
                msg.Slots);
        }

        public void SendJoin(CnsMsgType type, int iDeviceId, int iJoin, int iValue, string strValue, List<byte> slots)
        {
            try
            {
                // -1 sends to every socket. The lock is held for the whole loop, so the list
                // cannot change partway through, and each socket gets the same type and values.
                if (iDeviceId == -1)
                {
                    // indicated by message.pack
                    // send to all device
                    lock (m_objSyncList)
                    {
                        foreach (CnTcpCipClientSocket temp in this)
                        {
                            SendJoin(temp, type, iJoin, iValue, strValue, slots);
                        }
                    }
                    return;
                }

                // The search runs under the lock, but the send itself happens after the lock is
                // released.
                CnTcpCipClientSocket socket = null;
                lock (m_objSyncList)
                {
                    foreach (CnTcpCipClientSocket temp in this)
                    {
                        if (temp.DeviceId == iDeviceId)
                        {
                            socket = temp;
                            break;
                        }
                    }
                }

                if (socket != null)
                {
                    SendJoin(socket, type, iJoin, iValue, strValue, slots);
                }
            }
            catch (Exception e)
            {
                CnsDbg.TraceLocal("Failed to send join, err={0}", e.Message.ToString());
            }
        }

        private void SendJoin(CnTcpCipClientSocket socket, CnsMsgType type, int iJoin, int iValue, string strValue, List<byte> slots)
        {
            // Message types other than these four are dropped without error. Serial sends only
            // strValue, while the other three send only iValue.
            switch (type)
            {
                case CnsMsgType.Digital:
                    socket.SendDigital(iJoin, iValue, slots);
                    break;

                case CnsMsgType.DigitalRepeat:
                    socket.SendDigitalRepeat(iJoin, iValue, slots);
                    break;

                case CnsMsgType.Analog:
                    socket.SendAnalog(iJoin, iValue, slots);
                    break;

                case CnsMsgType.Serial:
                    socket.SendSerial(iJoin, strValue, slots);
                    break;
            }
        }

        public void SendDigital(int iDeviceId, int iJoin, int iValue, List<byte> slots)
        {
            // Digital joins have no string, so null is passed.
            SendJoin(CnsMsgType.Digital, iDeviceId, iJoin, iValue, null, slots);
        }

        public void SendDigitalRepeat(int iDeviceId, int iJoin, int iValue, List<byte> slots)
        {
            // The manager is created on first use and given this client, and later calls reuse it
            // until Dispose clears it.
            if (m_rpdtMgr == null)
            {
                m_rpdtMgr = new RepeatDigitalMgrClient();
                m_rpdtMgr.Initialize(this);
            }
            m_rpdtMgr.SendRepeatDigital(iDeviceId, iJoin, iValue, slots);
        }

        public void SendAnalog(int iDeviceId, int iJoin, int iValue, List<byte> slots)
        {
            SendJoin(CnsMsgType.Analog, iDeviceId, iJoin, iValue, null, slots);
        }

        public void SendSerial(int iDeviceId, int iJoin, string strValue, List<byte> slots)
        {
            // Serial joins pass 0 as the unused int value.
            SendJoin(CnsMsgType.Serial, iDeviceId, iJoin, 0, strValue, slots);
        }

    	RepeatDigitalMgrClient m_rpdtMgr;
    }

    #endregion
}
