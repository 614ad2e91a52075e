using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Crestron.Net.Utils;



namespace Crestron.Net.Socket
{
    /// <summary>
    /// TCP CIP Server Socket Interface
    /// </summary>
    public class CnTcpCipServer : CnTcpServer<CnTcpCipServerSocket>
    {
        /// <summary>
        /// Raised for every CIP event from any connected client, except Data messages of type
        /// DigitalRepeat, which go to m_rpdtMgr instead.
        /// </summary>
        public event Action<object, TcpCipEventArgs> CipEvent;
        private RepeatDigitalMgrServer m_rpdtMgr;

        /// <summary>
        /// Initializes a new instance of the <see cref="CnTcpCipServer"/> class.
        /// </summary>
        public CnTcpCipServer()
        {
            // The manager receives this server at initialization; OnCipEvent sends every
            // DigitalRepeat data message to it.
            m_rpdtMgr = new RepeatDigitalMgrServer();
            m_rpdtMgr.Initialize(this);
        }
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        protected override void Dispose(bool bDisposing)
        {
            try
            {
                // The repeat-digital manager is disposed before the base class. If its Dispose
                // throws, the catch below only traces the error, so base.Dispose is skipped for
                // that call.
                if(bDisposing && m_rpdtMgr != null)
                {
                    m_rpdtMgr.Dispose();
                    m_rpdtMgr = null;
                }
                base.Dispose(bDisposing);
            }
            catch (Exception e)
            {
                CnsDbg.TraceLocal("Failed to dispose cip socket, err={0}", e.Message.ToString());
            }
        }

        /// <summary>
        /// Disposes the specified i ip id.
        /// </summary>
        /// <param name="iIpId">The i ip id.</param>
        public void Dispose(int iIpId)
        {
            // Only the first socket found with this id is removed. Other hosts registered under
            // the same id stay connected. An unknown id does nothing.
            try
            {
                CnTcpCipServerSocket node = GetSocket(iIpId);
                if (node != null)
                {
                    UpdateSocketList(node, false);
                }
            }
            catch (Exception e)
            {
                CnsDbg.TraceLocal("Failed to shut down socket, err={0}", e.Message.ToString());
            }
        }


        /// <summary>
        /// Removes the duplicate client from list.
        /// </summary>
        /// <typeparam name="TSocket">The type of the T socket.</typeparam>
        /// <param name="sender">The sender.</param>
        protected override void RemoveDuplicateTcpClientFromList<TSocket>(object sender)
        {
        }
        /// <summary>
        /// Removes the duplicate client from list.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="TcpCipEventArgs"/> instance containing the event data.</param>
        protected void RemoveDuplicateCipClientFromList(object sender, TcpCipEventArgs args)
        {
            var socket = sender as CnTcpCipServerSocket;
            try
            {
                // The lock covers both the search and the removal, so no other list operation can
                // run between finding the stale entry and taking it out.
                lock (m_objSyncList)
                {
                    foreach (var node in this)
                    {
                        // A duplicate is an existing socket from the same host that already holds
                        // the device id announced in this registration.
                        if (node.IpHost == socket.IpHost && node.IpId == args.DeviceId)
                        {
                            Remove(node);
                            node.Dispose();
                            // The loop must stop right after Remove, because enumerating a
                            // collection after changing it throws. At most one duplicate is
                            // removed per registration.
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CnsDbg.TraceLocal("Failed to remove duplicate cip socket, err={0}", e.Message.ToString());
            }

        }

        /// <summary>
        /// Registers the socket event.
        /// </summary>
        /// <typeparam name="TSocket">The type of the T socket.</typeparam>
        /// <param name="socketRef">The socket reference.</param>
        protected override void RegisterSocketEvent<TSocket>(TSocket socketRef)
        {
            // The base registration runs first, then the CIP-specific setup.
            base.RegisterSocketEvent(socketRef);
            // Assumes TSocket is a CnTcpCipServerSocket. With any other type, s is null and the
            // next line throws NullReferenceException.
            var s = (object)socketRef as CnTcpCipServerSocket;
            s.TextEncoding = Encoding.ASCII;
            s.CipEvent += OnCipEvent;
        }

        /// <summary>
        /// Called when [cip event].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="TcpCipEventArgs"/> instance containing the event data.</param>
        private void OnCipEvent(object sender, TcpCipEventArgs args)
        {
            // On registration, stale sockets with the same host and id are removed first, so the
            // logged count does not include them.
            if (args.CipEventType == TcpCipEventType.Registration)
            {
                RemoveDuplicateCipClientFromList(sender, args);

                // Registration events still fall through and are raised to CipEvent subscribers
                // below.
                CnsDbg.TraceAlways(TraceEventType.Information, "Cip connection count={0}", Count);
            }
            if (args.CipEventType == TcpCipEventType.Data)
            {
                // DigitalRepeat data is handed to the repeat manager and not raised here.
                // Subscribers never see it directly from this path.
                if (args.CnsMsg != null && args.CnsMsg.MsgType == CnsMsgType.DigitalRepeat)
                {
                    m_rpdtMgr.OnRepeatDigital(args);
                    return;
                }
            }
            CnsHelper.RaiseEvent(CipEvent, this, args);
        }

        /// <summary>
        /// Gets the socket.
        /// </summary>
        /// <param name="iIpId">The i ip id.</param>
        /// <returns></returns>
        protected CnTcpCipServerSocket GetSocket(int iIpId)
        {
            // Matches on id only and returns the first hit. If the same id is registered from
            // several hosts, which one is returned depends on list order. Errors are traced and
            // give null.
            try
            {
                lock (m_objSyncList)
                {
                    foreach (var node in this)
                    {
                        if (node.IpId == iIpId)
                        {
                            return node;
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
        /// Gets the socket.
        /// </summary>
        /// <param name="iIpId">The i ip id.</param>
        /// <param name="strHost">The STR host.</param>
        /// <returns></returns>
        protected CnTcpCipServerSocket GetSocket(int iIpId, string strHost)
        {
            try
            {
                lock (m_objSyncList)
                {
                    foreach (var node in this)
                    {
                        // The host is compared with ==, an ordinal, case-sensitive string
                        // comparison. The text must match IpHost exactly.
                        if (node.IpId == iIpId && node.IpHost == strHost)
                        {
                            return node;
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
        /// Raises the cip event.
        /// </summary>
        /// <param name="args">The <see cref="TcpCipEventArgs"/> instance containing the event data.</param>
        internal void RaiseCipEvent(TcpCipEventArgs args)
        {
            CnsHelper.RaiseEvent(CipEvent, this, args);
        }
        /// <summary>
        /// Sends the clear all.
        /// </summary>
        /// <param name="iIpId">The i ip id.</param>
        public void SendClearAll(int iIpId)
        {
            // An unknown id is skipped silently; no error is traced.
            CnTcpCipServerSocket socket = GetSocket(iIpId);

            if (socket != null)
            {
                CnsDbg.TraceAlways(TraceEventType.Information, "ClearAll to client id={0}", iIpId);
                socket.SendClearAll();
            }
        }

        /// <summary>
        /// Same as SendClearAll(int), but the host picks one socket when several hosts share the
        /// id.
        /// </summary>
        public void SendClearAll(int iIpId, string strHost)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);

            if (socket != null)
            {
                CnsDbg.TraceAlways(TraceEventType.Information, "ClearAll to client id={0}", iIpId);
                socket.SendClearAll();
            }
        }

        /// <summary>
        /// Sends the clear all eou .
        /// </summary>
        /// <param name="iIpId">The i ip id.</param>
        public void SendClearAllEOU(int iIpId)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId);

            if (socket != null)
            {
                CnsDbg.TraceAlways(TraceEventType.Information, "ClearAllEOU to client id={0}", iIpId);
                socket.SendClearAllEOU();
            }
        }
        /// <summary>
        /// Sends the selective clear all.
        /// </summary>
        /// <param name="iIpId">The i ip id.</param>
        /// <param name="str">The string.</param>
        public void SendSelectiveClearAll(int iIpId, string str)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId);

            if (socket != null)
            {
                CnsDbg.TraceAlways(TraceEventType.Information, "Selective ClearAll to client id={0}", iIpId);
                socket.SendSelectiveClearAll(str);
            }
        }

        /// <summary>
        /// Sends the reserved digital query.
        /// </summary>
        /// <param name="iIpId">The i ip id.</param>
        /// <param name="strHost">The STR host.</param>
        /// <param name="joins">The joins.</param>
        public void SendReservedDigitalQuery(int iIpId, string strHost, short[] joins)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);

            if (socket != null)
            {
                CnsDbg.TraceAlways(TraceEventType.Information, "SendReservedDigitalQuery to client id={0}, hotst={1}", iIpId, strHost);
                socket.SendReservedJoinQuery(CntCmdType.MultiDigitalJoinQuery, joins);
            }
        }

        /// <summary>
        /// Sends the reserved analog query.
        /// </summary>
        /// <param name="iIpId">The i ip id.</param>
        /// <param name="strHost">The STR host.</param>
        /// <param name="joins">The joins.</param>
        public void SendReservedAnalogQuery(int iIpId, string strHost, short[] joins)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);

            if (socket != null)
            {
                CnsDbg.TraceAlways(TraceEventType.Information, "SendReservedAnalogQuery to client id={0}, hotst={1}", iIpId, strHost);
                socket.SendReservedJoinQuery(CntCmdType.MultiAnalogJoinQuery, joins);
            }
        }

        /// <summary>
        /// Sends the reserved serial query.
        /// </summary>
        /// <param name="iIpId">The i ip id.</param>
        /// <param name="strHost">The STR host.</param>
        /// <param name="joins">The joins.</param>
        public void SendReservedSerialQuery(int iIpId, string strHost, short[] joins)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);

            if (socket != null)
            {
                CnsDbg.TraceAlways(TraceEventType.Information, "SendReservedSerialQuery to client id={0}, hotst={1}", iIpId, strHost);
                socket.SendReservedJoinQuery(CntCmdType.MultiSerialJoinQuery, joins);
            }
        }

        /// <summary>
        /// Sends the endof reserved join query.
        /// </summary>
        /// <param name="iIpId">The i ip id.</param>
        /// <param name="strHost">The STR host.</param>
        public void SendEndofReservedJoinQuery(int iIpId, string strHost)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);

            if (socket != null)
            {
                CnsDbg.TraceAlways(TraceEventType.Information, "SendEndofReservedJoinQuery to client id={0}, hotst={1}", iIpId, strHost);
                // No join list is sent with the end marker. EndofUpdate below does the same.
                socket.SendReservedJoinQuery(CntCmdType.EndofJoinQuery, null);
            }
        }


        /// <summary>
        /// Sends the endof update.
        /// </summary>
        /// <param name="iIpId">The i ip id.</param>
        /// <param name="strHost">The STR host.</param>
        public void SendEndofUpdate(int iIpId, string strHost)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);

            if (socket != null)
            {
                CnsDbg.TraceAlways(TraceEventType.Information, "SendEndofUpdate to client id={0}, hotst={1}", iIpId, strHost);
                socket.SendReservedJoinQuery(CntCmdType.EndofUpdate, null);
            }
        }

        /// <summary>
        /// Send a set time/date command to the client with a given ID and host name.
        /// </summary>
        public void SendCalendarSetTimeAndDate(int iIpId, string strHost, byte bHour, byte bMinute, byte bSecond, byte bMonth, byte bDay, byte bYear)
        {
            CnTcpCipServerSocket socket = GetSocket(iIpId, strHost);
            if (socket != null)
            {
                CnsDbg.TraceAlways(TraceEventType.Information, "SendCalendarSetTimeAndDate to client id={0}, host={1}, Time=[{2} {3} {4} {5} {6} {7}]", iIpId, strHost,
                    bHour, bMinute, bSecond, bMonth, bDay, bYear);
                socket.SendCalendarSetTimeAndDate(bHour, bMinute, bSecond, bMonth, bDay, bYear);
            }
        }

        /// <summary>
        /// Sends the join.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="iIpId">The i ip id.</param>
        /// <param name="iJoin">The i join.</param>
        /// <param name="iValue">The i value.</param>
        /// <param name="strValue">The STR value.</param>
        /// <param name="slots">The slots.</param>
        public void SendJoin(CnsMsgType type, int iIpId, int iJoin, int iValue, string strValue, List<byte> slots)
        {
            try
            {

                // An id of -1 sends the join to every connected socket.
                if (iIpId == -1)
                {
                    // Sending happens while the list lock is held, so no socket can be removed
                    // mid-send. Every other list operation waits until all sends finish.
                    lock (m_objSyncList)
                    {
                        // The try wraps the whole loop. If one socket throws, the remaining
                        // sockets do not get the join.
                        foreach (var socket in this)
                        {
                            SendJoin(socket, type, iJoin, iValue, strValue, slots);
                        }
                    }
                }
                else
                {
                    CnTcpCipServerSocket nd = null;

                    lock (m_objSyncList)
                    {
                        foreach (var node in this)
                        {
                            if (node.IpId == iIpId)
                            {
                                nd = node;
                                break;
                            }
                        }

                        if (nd != null)
                        {
                            SendJoin(nd, type, iJoin, iValue, strValue, slots);
                        }
                    }
                }
            }
            catch (Exception e)
            {

                CnsDbg.TraceLocal("Failed to send join to client, err={0}", e.Message.ToString());
            }
        }

        /// <summary>
        /// Sends the join.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="strHostName">Name of the STR host.</param>
        /// <param name="iIpId">The i ip id.</param>
        /// <param name="iJoin">The i join.</param>
        /// <param name="iValue">The i value.</param>
        /// <param name="strValue">The STR value.</param>
        /// <param name="slots">The slots.</param>
        public void SendJoin(CnsMsgType type, string strHostName, int iIpId, int iJoin, int iValue, string strValue, List<byte> slots)
        {
            try
            {

                CnTcpCipServerSocket nd = null;

                lock (m_objSyncList)
                {
                    foreach (var node in this)
                    {
                        // Needs both id and exact host text to match. The first socket that
                        // matches gets the join.
                        if (node.IpId == iIpId && node.IpHost == strHostName)
                        {
                            nd = node;
                            break;
                        }
                    }

                    if (nd != null)
                    {
                        SendJoin(nd, type, iJoin, iValue, strValue, slots);
                    }
                }
            }
            catch (Exception e)
            {

                CnsDbg.TraceLocal("Failed to send join to client, err={0}", e.Message.ToString());
            }
        }

        /// <summary>
        /// Sends the join.
        /// </summary>
        /// <param name="socket">The socket.</param>
        /// <param name="type">The type.</param>
        /// <param name="iJoin">The i join.</param>
        /// <param name="iValue">The i value.</param>
        /// <param name="strValue">The STR value.</param>
        /// <param name="slots">The slots.</param>
        private void SendJoin(CnTcpCipServerSocket socket, CnsMsgType type, int iJoin, int iValue, string strValue, List<byte> slots)
        {
            // Only Digital, Analog and Serial are sent. Any other type is ignored without a trace.
            // strValue is read only for Serial, iValue only for Digital and Analog.
            switch (type)
            {
                case CnsMsgType.Digital:
                    socket.SendDigital(iJoin, iValue, slots);
                    break;
                case CnsMsgType.Analog:
                    socket.SendAnalog(iJoin, iValue, slots);
                    break;
                case CnsMsgType.Serial:
                    socket.SendSerial(iJoin, strValue, slots);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sends the digital.
        /// </summary>
        /// <param name="iIpId">The i ip id.</param>
        /// <param name="iJoin">The i join.</param>
        /// <param name="iValue">The i value.</param>
        /// <param name="slots">The slots.</param>
        public void SendDigital(int iIpId, int iJoin, int iValue, List<byte> slots)
        {
            SendJoin(CnsMsgType.Digital, iIpId, iJoin, iValue, null, slots);
        }

        /// <summary>
        /// Sends the analog.
        /// </summary>
        /// <param name="iIpId">The i ip id.</param>
        /// <param name="iJoin">The i join.</param>
        /// <param name="iValue">The i value.</param>
        /// <param name="slots">The slots.</param>
        public void SendAnalog(int iIpId, int iJoin, int iValue, List<byte> slots)
        {
            SendJoin(CnsMsgType.Analog, iIpId, iJoin, iValue, null, slots);
        }

        /// <summary>
        /// Sends the serial.
        /// </summary>
        /// <param name="iIpId">The i ip id.</param>
        /// <param name="iJoin">The i join.</param>
        /// <param name="strValue">The STR value.</param>
        /// <param name="slots">The slots.</param>
        public void SendSerial(int iIpId, int iJoin, string strValue, List<byte> slots)
        {
            // Serial joins carry text only. The 0 is never used for them.
            SendJoin(CnsMsgType.Serial, iIpId, iJoin, 0, strValue, slots);
        }
    }
}
