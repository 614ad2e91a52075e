/*
 * Keeps a locked collection of accepted CIP server sockets and routes traffic between them and the
 * application. Each accepted socket is hooked in RegisterSocketEvent, so its CIP events reach
 * OnCipEvent. There a VariableListUpdated event first evicts an older socket from the same host
 * with the same device ID. A DigitalRepeat data message goes to the repeat-digital manager and is
 * not raised. Every other event is re-raised as CipEvent with the server as sender. Outbound calls
 * find the target by IP ID, or by IP ID plus host, under m_objSyncList, and do nothing when no
 * socket matches.
 */
using System;
using System.Collections.Generic;
using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// This is a tcp/ip server class that is intented to be run as a cip master. This class
    /// holds a collection of CnTcpClientCipServerSocket class instances. This class takes care of
    /// communication with all the slaves instance.
    /// </summary>
    public class CnTcpCipServer : CnTcpServer<CnTcpCipServerSocket>
    {
        /// <summary>
        /// Backing delegate for CipEvent, kept private so it can be raised only from inside the
        /// server, through OnCipEvent or RaiseCipEvent.
        /// </summary>
        private event Action<object, TcpCipEventArgs> m_actCipEvent;
        /// <summary>
        /// Repeat-digital manager, created and bound to this server in the constructor, and
        /// released in Dispose(bool).
        /// </summary>
        private RepeatDigitalMgrServer m_rpdtMgr;

        /// <summary>
        /// Cip event that has occurred on the server. Different cip event could occur such as VariableListUpdated etc.
        /// </summary>
        public event Action<object, TcpCipEventArgs> CipEvent
        {
            add
            {
                m_actCipEvent += value;
            }
            remove
            {
                m_actCipEvent -= value;
            }
        }

        public CnTcpCipServer()
        {
            // Created before any socket is accepted, so OnCipEvent can always forward
            // DigitalRepeat messages to it.
            m_rpdtMgr = new RepeatDigitalMgrServer();
            m_rpdtMgr.Initialize(this);
        }

        protected override void Dispose(bool bDisposing)
        {
            try
            {
                // The manager is released only on explicit disposal and before the base class
                // tears down the socket list. Any exception is traced rather than thrown, so
                // Dispose never propagates a failure.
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
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to dispose cip socket, err={0}", new object[] { ex.Message.ToString() });
            }
        }

        /// <summary>
        /// Drops one client by IP ID: takes the first socket with that ID and hands it to
        /// UpdateSocketList with false. No match is a no-op, and errors are only traced.
        /// </summary>
        public void Dispose(int iIpId)
        {
            try
            {
                CnTcpCipServerSocket socket = GetSocket(iIpId);

                if (socket != null)
                {
                    // short circuit the removal
                    UpdateSocketList(socket, false);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to shut down socket, err={0}", new object[] { ex.Message.ToString() });
            }
        }

        /// <summary>
        /// Overridden to do nothing, so a new TCP connection never evicts an existing one by host
        /// alone. Duplicates are removed only once the CIP layer reports a device ID, in
        /// RemoveDuplicateCipClientFromList.
        /// </summary>
        protected override void RemoveDuplicateTcpClientFromList<TSocket>(object sender)
        {
            return;
        }

        /// <summary>
        /// Evicts an older connection that has the same host as the sender and an IP ID equal to
        /// args.DeviceId. The sender itself is skipped by reference. Example: a device on host A
        /// reconnects with ID 3 while a stale socket on A with ID 3 remains. The stale socket is
        /// removed and disposed, and the new one stays.
        /// </summary>
        protected void RemoveDuplicateCipClientFromList(object sender, TcpCipEventArgs args)
        {
            CnTcpCipServerSocket socket = sender as CnTcpCipServerSocket;
            try
            {
                lock (m_objSyncList)
                {
                    foreach (CnTcpCipServerSocket serverSocket in this)
                    {
                        if (!object.ReferenceEquals(serverSocket, socket) && serverSocket.IpHost == socket.IpHost)
                        {
                            if (serverSocket.CipSocket.IpId == args.DeviceId)
                            {
                                // Only the first match is removed. The break is required because
                                // Remove changes the collection this foreach is enumerating.
                                Remove(serverSocket);
                                serverSocket.Dispose();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to remove duplicate cip socket, err={0}", new object[] { ex.Message.ToString() });
            }
        }

        protected override void RegisterSocketEvent<TSocket>(TSocket socketRef)
        {
            // register socket event(s)
            base.RegisterSocketEvent<TSocket>(socketRef);

            CnTcpCipServerSocket cipSocket = socketRef as CnTcpCipServerSocket;
            // Forces ASCII text encoding for serial payloads on every accepted client.
            cipSocket.CipSocket.TextEncoding = System.Text.Encoding.ASCII;
            cipSocket.CipSocket.CipEvent += new Action<object, TcpCipEventArgs>(this.OnCipEvent);
        }

        // private method(s)
        private void OnCipEvent(object sender, TcpCipEventArgs args)
        {
            // remove connection of a client to which a client with the same ip address and ep number is connected
            // only do this for cip client socket that has client software (applet)
            if (args.CipEventType == TcpCipEventType.VariableListUpdated)
            {
                // Runs before CipEvent is raised below, so handlers of VariableListUpdated see the
                // collection without the stale duplicate.
                this.RemoveDuplicateCipClientFromList(sender, args);

                DbgTrace.TraceAlways("Cip connection count={0}", new object[] 
                {
                    this.Count
                });
            }

            if (args.CipEventType == TcpCipEventType.Data)
            {
                if (args.CnsMsg != null &&
                    args.CnsMsg.MsgType == CnsMsgType.DigitalRepeat)
                {
                    // forward repeat digital to all slaves
                    m_rpdtMgr.OnRepeatDigital(args);
                    // Returning here means DigitalRepeat data never reaches CipEvent subscribers;
                    // the manager alone handles it.
                    return;
                }
            }

            CnsHelper.RaiseEvent(m_actCipEvent, this, args);
        }

        /// <summary>
        /// Returns the first socket whose CIP IP ID matches, or null when there is none or
        /// enumeration throws. Several hosts can share one IP ID, so this picks whichever comes
        /// first in the collection.
        /// </summary>
        protected CnTcpCipServerSocket GetSocket(int iIpId)
        {
            try
            {
                lock (m_objSyncList)
                {
                    foreach (CnTcpCipServerSocket item in this)
                    {
                        if (item.CipSocket.IpId == iIpId)
                        {
                            return item;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to retrieve socket, err={0}", new object[] { ex.Message.ToString() });
            }

            return null;
        }

        /// <summary>
        /// Like the single-key lookup, but both IP ID and host string must match. This singles out
        /// one client when IDs repeat across hosts.
        /// </summary>
        protected CnTcpCipServerSocket GetSocket(int iIpId, string strHost)
        {
            try
            {
                lock (m_objSyncList)
                {
                    foreach (CnTcpCipServerSocket item in this)
                    {
                        if (item.CipSocket.IpId == iIpId &&
                            item.IpHost == strHost)
                        {
                            return item;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to retrieve socket, err={0}", new object[] { ex.Message.ToString() });
            }

            return null;
        }

        /// <summary>
        /// Lets other classes in the assembly raise CipEvent with the server as sender, skipping
        /// the filtering in OnCipEvent.
        /// </summary>
        internal void RaiseCipEvent(TcpCipEventArgs args)
        {
            CnsHelper.RaiseEvent(m_actCipEvent, this, args);
        }

        public void SendClearAll(int iIpId)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId);

            if (socket != null)
            {
                DbgTrace.TraceAlways("ClearAll to client id={0}", new object[] { iIpId });
                socket.CipSocket.SendClearAll();
            }
        }

        public void SendClearAll(int iIpId, string strHost)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);

            if (socket != null)
            {
                DbgTrace.TraceAlways("ClearAll to client id={0}, host={1}", new object[] { iIpId, strHost });
                socket.CipSocket.SendClearAll();
            }
        }

        public void SendClearAllEOU(int iIpId)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId);

            if (socket != null)
            {
                DbgTrace.TraceAlways("ClearAllEOU to client id={0}", new object[] { iIpId });
                socket.CipSocket.SendClearAllEOU();
            }
        }

        /// <summary>
        /// The lookup uses the IP ID only. The string argument is passed through to the CIP socket
        /// unchanged.
        /// </summary>
        public void SendSelectiveClearAll(int iIpId, string str)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId);
                        

            if (socket != null)
            {
                DbgTrace.TraceAlways("Selective ClearAll to client id={0}, host={1}",
                    new object[] { iIpId, str });
                socket.CipSocket.SendSelectiveClearAll(str);
            }
        }

        public void SendReservedDigitalQuery(int iIpId, string strHost, short[] joins)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);

            if (socket != null)
            {
                DbgTrace.TraceAlways("SendReservedDigitalQuery to client id={0}, hotst={1}",
                    new object[] { iIpId, strHost });
                socket.CipSocket.SendReservedJoinQuery(CntCmdType.MultiDigitalJoinQuery, joins);
            }
        }

        public void SendReservedAnalogQuery(int iIpId, string strHost, short[] joins)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);

            if (socket != null)
            {
                DbgTrace.TraceAlways("SendReservedAnalogQuery to client id={0}, hotst={1}",
                    new object[] { iIpId, strHost });
                socket.CipSocket.SendReservedJoinQuery(CntCmdType.MultiAnalogJoinQuery, joins);
            }
        }

        public void SendReservedSerialQuery(int iIpId, string strHost, short[] joins)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);

            if (socket != null)
            {
                DbgTrace.TraceAlways("SendReservedSerialQuery to client id={0}, hotst={1}",
                    new object[] { iIpId, strHost });
                socket.CipSocket.SendReservedJoinQuery(CntCmdType.MultiSerialJoinQuery, joins);
            }
        }

        public void SendEndofReservedJoinQuery(int iIpId, string strHost)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);
            if (socket != null)
            {
                DbgTrace.TraceAlways("SendEndofReservedJoinQuery to client id={0}, hotst={1}",
                    new object[] { iIpId, strHost });
                // The end-of-query and end-of-update markers are sent through the same call with a
                // null join list.
                socket.CipSocket.SendReservedJoinQuery(CntCmdType.EndofJoinQuery, null);
            }
        }

        public void SendEndofUpdate(int iIpId, string strHost)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);
            if (socket != null)
            {
                DbgTrace.TraceAlways("SendEndofUpdate to client id={0}, hotst={1}",
                    new object[] { iIpId, strHost });
                socket.CipSocket.SendReservedJoinQuery(CntCmdType.EndofUpdate, null);
            }
        }

        /// <summary>
        /// An IP ID of -1 broadcasts to every connected socket. Any other value targets only the
        /// first socket with that ID. The lock is held while sending, so the collection cannot
        /// change during the loop or between lookup and send.
        /// </summary>
        public void SendJoin(CnsMsgType type, int iIpId, int iJoin, int iValue, string strValue, List<byte> slots)
        {
            try
            {
                if (iIpId == -1)
                {
                    lock (m_objSyncList)
                    {
                        foreach (CnTcpCipServerSocket item in this)
                        {
                            SendJoin(item, type, iJoin, iValue, strValue, slots);
                        }
                    }

                    return;
                }

                CnTcpCipServerSocket socket = null;

                lock (m_objSyncList)
                {
                    //Find the Socket that corresponds to the ipid
                    foreach (CnTcpCipServerSocket item in this)
                    {
                        if (item.CipSocket.IpId == iIpId)
                        {
                            socket = item;
                            break;
                        }
                    }
                    //If we found a socket... send it out
                    if (socket != null)
                    {
                        SendJoin(socket, type, iJoin, iValue, strValue, slots);
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to send join to client, err={0}", new object[] { ex.Message.ToString() });
            }
        }

        /// <summary>
        /// Targets exactly one socket by IP ID and host. Unlike the other overload, a miss is
        /// traced with the join and value, and -1 has no broadcast meaning here.
        /// </summary>
        public void SendJoin(CnsMsgType type, string strHostName, int iIpId, int iJoin, int iValue, string strValue, List<byte> slots)
        {
            try
            {
                CnTcpCipServerSocket socket = null;
                lock (m_objSyncList)
                {
                    foreach (CnTcpCipServerSocket item in this)
                    {
                        if (item.CipSocket.IpId == iIpId &&
                            item.IpHost == strHostName)
                        {
                            socket = item;
                            break;
                        }
                    }

                    if (socket != null)
                    {
                        SendJoin(socket, type, iJoin, iValue, strValue, slots);
                    }
                    else
                    {
                        DbgTrace.TraceAlways("Failed to send join={0}, value={1}. No socket for host={2}, id={3}",
                            new object[]  
                    {
                        iJoin, iValue, strHostName, iIpId
                    });
                    }
                }

            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to send join to client, err={0}", new object[] { ex.Message.ToString() });
            }
        }

        /// <summary>
        /// Picks the send by message type: digital and analog use iValue, serial uses strValue. Any
        /// other CnsMsgType is silently ignored.
        /// </summary>
        private void SendJoin(CnTcpCipServerSocket socket, CnsMsgType type, int iJoin, int iValue, string strValue, List<byte> slots)
        {
            switch (type)
            {
                case CnsMsgType.Digital:
                    {
                        socket.CipSocket.SendDigital(iJoin, iValue, slots);
                        break;
                    }
                case CnsMsgType.Analog:
                    {
                        socket.CipSocket.SendAnalog(iJoin, iValue, slots);
                        break;
                    }
                case CnsMsgType.Serial:
                    {
                        socket.CipSocket.SendSerial(iJoin, strValue, slots);
                        break;
                    }
            }
        }

        public void SendDigital(int iIpId, int iJoin, int iValue, List<byte> slots)
        {
            // The string is null because digital joins carry only iValue. An IP ID of -1 reaches
            // every client.
            SendJoin(CnsMsgType.Digital, iIpId, iJoin, iValue, null, slots);
        }

        public void SendAnalog(int iIpId, int iJoin, int iValue, List<byte> slots)
        {
            SendJoin(CnsMsgType.Analog, iIpId, iJoin, iValue, null, slots);
        }

        public void SendSerial(int iIpId, int iJoin, string strValue, List<byte> slots)
        {
            // The value 0 fills the unused integer, since serial joins carry only strValue.
            SendJoin(CnsMsgType.Serial, iIpId, iJoin, 0, strValue, slots);
        }
    }
}
