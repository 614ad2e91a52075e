/*
 * Holds the inbound CIP sockets accepted by CnTcpServer and sends joins, clear-all, reserved join
 * queries, end-of-update and calendar commands to them by IP id, or by IP id plus host. As each
 * socket is registered, its text encoding is set to ASCII and its CipEvent is wired to OnCipEvent.
 * OnCipEvent removes another socket reporting the same IP id on ConnectedIpIdData and hands
 * repeat-digital data to the RepeatDigitalMgrServer made in the constructor. Every other event is
 * re-raised as this server's CipEvent. Lookups scan the list under m_objSyncList and return the
 * first match or null, and a null target turns a send into a no-op. The base duplicate hook is
 * emptied, so duplicates are found only through ConnectedIpIdData.
 */
using System;
using System.Text;
using System.Collections.Generic;

using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
    public class CnTcpCipServer : CnTcpServer<CnTcpCipServerSocket>
    {
        /// <summary>
        /// Raised with this server as sender for every socket CIP event except inbound
        /// repeat-digital data, and for whatever is passed to RaiseCipEvent.
        /// </summary>
        public event Action<object, TcpCipEventArgs> CipEvent;

        public CnTcpCipServer() : base()
        {
            // Unlike the client, the repeat manager is created eagerly. This lets OnCipEvent call
            // m_rpdtMgr without a null check for as long as the server is not disposed.
            m_rpdtMgr = new RepeatDigitalMgrServer();
            m_rpdtMgr.Initialize(this);
        }

        protected override void Dispose(bool bDisposing)
        {
            // Any exception from releasing the manager or from the base Dispose is logged and not
            // rethrown.
            try
            {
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
            catch (Exception e)
            {
                DbgTrace.TraceLocal("Failed to dispose cip socket, err={0}", e.Message.ToString());
            }
        }

        public void Dispose(int iIpId)
        {
            try
            {
                // Matches on IP id only, ignoring host, so with the same IP id on two hosts only
                // the first socket in list order is closed. An unknown id does nothing.
                CnTcpCipServerSocket socket = GetSocket(iIpId);
                if (socket != null)
                {
                    UpdateSocketList(socket, false);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceLocal("Failed to shut down socket, err={0}", e.Message.ToString());
            }
        }

        /// <summary>
        /// This override replaces the base duplicate removal with nothing.
        /// RemoveDuplicateCipClientFromList does that job instead, once a socket's IP id arrives
        /// with ConnectedIpIdData.
        /// </summary>
        protected override void RemoveDuplicateTcpClientFromList<TSocket>(object sender)
        {
        }

        protected void RemoveDuplicateCipClientFromList(object sender, TcpCipEventArgs args)
        {
            // sender is the socket that raised ConnectedIpIdData, and args.DeviceId holds the IP
            // id it reported.
            CnTcpCipServerSocket socket = sender as CnTcpCipServerSocket;
            try
            {
                lock (m_objSyncList)
                {
                    foreach (CnTcpCipServerSocket toCompare in this)
                    {
                        // An existing socket other than the sender, on the same host, whose IpId
                        // equals args.DeviceId.
                        if (!object.ReferenceEquals(toCompare, socket) && toCompare.IpHost == socket.IpHost && toCompare.CipSocket.IpId == args.DeviceId)
                        {
                            // The old socket is taken out of the list before being disposed, both
                            // under the lock. The break removes at most one socket per event. For
                            // example, if A and B on host H both have IpId 3 and a new socket C on
                            // H reports 3, only whichever of A or B comes first is dropped.
                            Remove(toCompare);
                            toCompare.Dispose();
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceLocal("Failed to remove duplicate cip socket, err={0}", e.Message.ToString());
            }
        }

        protected override void RegisterSocketEvent<TSocket>(TSocket socketRef)
        {
            // Base registration runs first, then the CIP setup. Every accepted socket is forced to
            // ASCII text encoding, whereas the client takes its encoding as a parameter to
            // Initialize.
            base.RegisterSocketEvent<TSocket>(socketRef);
            CnTcpCipServerSocket socket = socketRef as CnTcpCipServerSocket;
            socket.CipSocket.TextEncoding = Encoding.ASCII;
            socket.CipSocket.CipEvent += new Action<object, TcpCipEventArgs>(OnCipEvent);
        }
        /// <summary>
        /// Handle cip event sent from CnTcpCipServerSocket,
        /// This is a myriad of Cip event types.
        /// </summary>
        private void OnCipEvent(object sender, TcpCipEventArgs args)
        {
            // A ConnectedIpIdData event triggers duplicate removal and a connection-count trace.
            // It then continues on and is still re-raised to CipEvent subscribers.
            if (args.CipEventType == TcpCipEventType.ConnectedIpIdData)
            {
                RemoveDuplicateCipClientFromList(sender, args);
                DbgTrace.TraceAlways("Cip connection count={0}", Count);
            }
            // Only Data events carrying a DigitalRepeat message are diverted. The early return
            // keeps them from also reaching CipEvent subscribers.
            if (args.CipEventType == TcpCipEventType.Data && args.CnsMsg != null &&
                args.CnsMsg.MsgType == CnsMsgType.DigitalRepeat)
            {
                // Process repeat digital state
                m_rpdtMgr.OnRepeatDigital(args);
                return;
            }
            CnsHelper.RaiseEvent(CipEvent, this, args);
        }

        /// <summary>
        /// Returns the first socket with this IP id across all hosts, or null. Exceptions during
        /// the scan are logged and also produce null.
        /// </summary>
        protected CnTcpCipServerSocket GetSocket(int iIpId)
        {
            try
            {
                lock (m_objSyncList)
                {
                    foreach (CnTcpCipServerSocket socket in this)
                    {
                        if (socket.CipSocket.IpId == iIpId)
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
        /// Both the IP id and the host must match. The host comparison is ordinal and
        /// case-sensitive, so differently cased host names do not match.
        /// </summary>
        protected CnTcpCipServerSocket GetSocket(int iIpId, string strHost)
        {
            try
            {
                lock (m_objSyncList)
                {
                    foreach (CnTcpCipServerSocket socket in this)
                    {
                        if (socket.CipSocket.IpId == iIpId && socket.IpHost == strHost)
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

        internal void RaiseCipEvent(TcpCipEventArgs args)
        {
            // Lets other code in this assembly raise CipEvent with this server as sender, which is
            // the same way OnCipEvent forwards events.
            CnsHelper.RaiseEvent(CipEvent, this, args);
        }
        /// <summary>
        /// Send a clear all cip command to TcpClient with specific ipid
        /// </summary>
        /// <param name="iIpId">ip id</param>
        public void SendClearAll(int iIpId)
        {
            // This overload finds the target by IP id alone. The overload below also requires the
            // host to match, which tells apart clients that share an IP id.
            CnTcpCipServerSocket socket = GetSocket(iIpId);
            if (socket != null)
            {
                DbgTrace.TraceAlways("ClearAll to client id={0}", iIpId);
                socket.CipSocket.SendClearAll();
            }
        }

        /// <summary>
        /// Send a clear all cip command to TcpClient with specific ipid
        /// </summary>
        /// <param name="iIpId">ip id</param>
        public void SendClearAll(int iIpId, string strHost)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);
            if (socket != null)
            {
                DbgTrace.TraceAlways("ClearAll to client id={0}, host={1}", iIpId, strHost);
                socket.CipSocket.SendClearAll();
            }
        }
        /// <summary>
        /// Send a clear all end of update cip command to TcpClient with specific ipid
        /// </summary>
        /// <param name="iIpId">ip id</param>
        public void SendClearAllEOU(int iIpId)
        {
            // Like the single-argument SendClearAll, the target is chosen by IP id only.
            CnTcpCipServerSocket socket = GetSocket(iIpId);
            if (socket != null)
            {
                DbgTrace.TraceAlways("ClearAllEOU to client id={0}", iIpId);
                socket.CipSocket.SendClearAllEOU();
            }
        }
        /// <summary>
        /// Send a selective clear all cip command with the given host name to TcpClient with specific ipid
        /// </summary>
        public void SendSelectiveClearAll(int iIpId, string str)
        {
            // str is only passed on to the socket and traced. The lookup ignores it and uses the
            // IP id alone.
            CnTcpCipServerSocket socket = GetSocket(iIpId);
            if (socket != null)
            {
                DbgTrace.TraceAlways("Selective ClearAll to client id={0}, host={1}", iIpId, str);
                socket.CipSocket.SendSelectiveClearAll(str);
            }
        }
        /// <summary>
        /// Send a resreved digital join query to TcpClient with specific ipid and host name
        /// </summary>
        public void SendReservedDigitalQuery(int iIpId, string strHost, short[] joins)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);
            if (socket != null)
            {
                DbgTrace.TraceAlways("SendReservedDigitalQuery to client id={0}, hotst={1}", iIpId, strHost);
                // The digital, analog and serial query senders differ only in the CntCmdType they
                // pass. Each requires both the IP id and the host to match.
                socket.CipSocket.SendReservedJoinQuery(CntCmdType.MultiDigitalJoinQuery, joins);
            }
        }
        /// <summary>
        /// Send a resreved analog join query to TcpClient with specific ipid and host name
        /// </summary>
        public void SendReservedAnalogQuery(int iIpId, string strHost, short[] joins)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);
            if (socket != null)
            {
                DbgTrace.TraceAlways("SendReservedAnalogQuery to client id={0}, hotst={1}", iIpId, strHost);
                socket.CipSocket.SendReservedJoinQuery(CntCmdType.MultiAnalogJoinQuery, joins);
            }
        }
        /// <summary>
        /// Send a resreved serial join query to TcpClient with specific ipid and host name
        /// </summary>
        public void SendReservedSerialQuery(int iIpId, string strHost, short[] joins)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);
            if (socket != null)
            {
                DbgTrace.TraceAlways("SendReservedSerialQuery to client id={0}, hotst={1}", iIpId, strHost);
                socket.CipSocket.SendReservedJoinQuery(CntCmdType.MultiSerialJoinQuery, joins);
            }
        }
        /// <summary>
        /// Send a End of Joins Query to TcpClient with specific ipid and host name
        /// </summary>
        public void SendEndofReservedJoinQuery(int iIpId, string strHost)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);
            if (socket != null)
            {
                DbgTrace.TraceAlways("SendEndofReservedJoinQuery to client id={0}, hotst={1}", iIpId, strHost);
                // Reuses SendReservedJoinQuery with a null join list, because this command carries
                // no joins. SendEndofUpdate follows the same pattern.
                socket.CipSocket.SendReservedJoinQuery(CntCmdType.EndofJoinQuery, null);
            }
        }
        /// <summary>
        /// Send a End of Update to TcpClient with specific ipid and host name
        /// </summary>
        public void SendEndofUpdate(int iIpId, string strHost)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);
            if (socket != null)
            {
                DbgTrace.TraceAlways("SendEndofUpdate to client id={0}, hotst={1}", iIpId, strHost);
                socket.CipSocket.SendReservedJoinQuery(CntCmdType.EndofUpdate, null);
            }
        }
        /// <summary>
        /// Send a set time/date command to the CnTcpClient with a given ID and host name.
        /// </summary>
        public void SendCalendarSetTimeAndDate(int iIpId, string strHost, byte bHour, byte bMinute, byte bSecond, byte bMonth, byte bDay, byte bYear)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);
            if (socket != null)
            {
                DbgTrace.TraceAlways("CnTcpCipServer::SendCalendarSetTimeAndDate to client id={0}, host={1}, Time=[{2} {3} {4} {5} {6} {7}]", iIpId, strHost,
                    bHour, bMinute, bSecond, bMonth, bDay, bYear);
                // The six bytes are passed in hour, minute, second, month, day, year order, and
                // nothing here checks their ranges.
                socket.CipSocket.SendCalendarSetTimeAndDate(bHour, bMinute, bSecond, bMonth, bDay, bYear);
            }
        }

        /// <summary>
        /// Send one join cms message to given client
        /// </summary>
        public void SendJoin(CnsMsgType type, int iIpId, int iJoin, int iValue, string strValue, List<byte> slots)
        {
            try
            {
                // An IP id of -1 broadcasts the join to every registered socket while the lock is
                // held.
                if (iIpId == -1)
                {
                    lock (m_objSyncList)
                    {
                        foreach (CnTcpCipServerSocket socket in this)
                        {
                            SendJoin(socket, type, iJoin, iValue, strValue, slots);
                        }
                    }
                }
                else
                {
                    CnTcpCipServerSocket dstClient = null;
                    lock (m_objSyncList)
                    {
                        foreach (CnTcpCipServerSocket socket in this)
                        {
                            if (socket.CipSocket.IpId == iIpId)
                            {
                                dstClient = socket;
                                break;
                            }
                        }
                        // Unlike the client, the single-target send happens while the lock is
                        // still held. Only the first socket with the IP id receives the join.
                        if (dstClient != null)
                        {
                            SendJoin(dstClient, type, iJoin, iValue, strValue, slots);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed. In broadcast mode, one failing socket stops
                // delivery to the sockets after it in the list.
                DbgTrace.TraceLocal("Failed to send join to client, err={0}", e.Message.ToString());
            }
        }

        /// <summary>
        /// There is no broadcast form here, so -1 matches only a socket whose IpId is -1. A missing
        /// target is traced with TraceAlways instead of being ignored silently.
        /// </summary>
        public void SendJoin(CnsMsgType type, string strHostName, int iIpId, int iJoin, int iValue, string strValue, List<byte> slots)
        {
            try
            {
                CnTcpCipServerSocket dstClient = null;
                lock (m_objSyncList)
                {
                    foreach (CnTcpCipServerSocket socket in this)
                    {
                        if (socket.CipSocket.IpId == iIpId && socket.IpHost == strHostName)
                        {
                            dstClient = socket;
                            break;
                        }
                    }
                    if (dstClient != null)
                    {
                        SendJoin(dstClient, type, iJoin, iValue, strValue, slots);
                    }
                    else
                    {
                        DbgTrace.TraceAlways("Failed to send join={0}, value={1}. No socket for host={2}, id={3}", 
                                            iJoin, iValue, strHostName, iIpId);
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceLocal("Failed to send join to client, err={0}", e.Message.ToString());
            }
        }

        private void SendJoin(CnTcpCipServerSocket socket, CnsMsgType type, int iJoin, int iValue, string strValue, List<byte> slots)
        {
            // Only Digital, Analog and Serial joins are sent. AnalogSmall and DigitalRepeat are
            // dropped, so outbound repeat digitals cannot be sent through the public SendJoin
            // overloads.
            switch (type)
            {
                case CnsMsgType.Digital:
                    socket.CipSocket.SendDigital(iJoin, iValue, slots);
                    break;
                case CnsMsgType.Analog:
                    socket.CipSocket.SendAnalog(iJoin, iValue, slots);
                    break;
                case CnsMsgType.Serial:
                    socket.CipSocket.SendSerial(iJoin, strValue, slots);
                    break;
                case CnsMsgType.AnalogSmall:
                case CnsMsgType.DigitalRepeat:
                default:
                    break;
            }
        }
        /// <summary>
        /// Send digital to client with specific ip id
        /// </summary>
        /// <param name="iIpId">ip id</param>
        /// <param name="iJoin">Join</param>
        /// <param name="iValue">Value</param>
        public void SendDigital(int iIpId, int iJoin, int iValue, List<byte> slots)
        {
            // Digitals carry no text, so strValue is null. A -1 IP id broadcasts through SendJoin.
            SendJoin(CnsMsgType.Digital, iIpId, iJoin, iValue, null, slots);
        }

        /// <summary>
        /// Send analog to client with specific ip id
        /// </summary>
        /// <param name="iIpId">ip id</param>
        /// <param name="iJoin">Join</param>
        /// <param name="iValue">Value</param>
        public void SendAnalog(int iIpId, int iJoin, int iValue, List<byte> slots)
        {
            SendJoin(CnsMsgType.Analog, iIpId, iJoin, iValue, null, slots);
        }

        /// <summary>
        /// Send serial to client with specific ip id
        /// </summary>
        /// <param name="iIpId">ip id</param>
        /// <param name="iJoin">Join</param>
        /// <param name="strValue">Value</param>
        public void SendSerial(int iIpId, int iJoin, string strValue, List<byte> slots)
        {
            // Serial joins carry text only, so the integer value is 0.
            SendJoin(CnsMsgType.Serial, iIpId, iJoin, 0, strValue, slots);
        }

        /// <summary>
        /// Created in the constructor and released in Dispose(bool). It receives every inbound Data
        /// event whose message type is DigitalRepeat.
        /// </summary>
        private RepeatDigitalMgrServer m_rpdtMgr;
    }
}
