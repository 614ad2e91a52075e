/*
 * Hosts one CIP TCP server per slave and connects its events to the IPC server and the main
 * window. StartListen creates the server and subscribes OnCipEvent, which handles each event under
 * a per-instance lock and routes it to virtual handlers. Connect records the peer's IP id and
 * host, and every Send method and query uses them later. ClearAll, calibration and serial-number
 * requests start a reserved join query sequence. Its end-of-query reply sends end-of-update and
 * tells the IPC server which port finished. Incoming joins are sorted by message type into
 * OnDigital, OnAnalog and OnSerial for subclasses to override.
 */
using System;
using System.Collections.Generic;
using Crestron.Net.Socket;
using Crestron.Net.Utils;
using CsMsgType = Crestron.Net.Socket.CnsMsgType;
using Newtonsoft.Json.Linq;

namespace Crestron.UtsSlaveMgr
{
    public abstract class SlaveServerBase : IDisposable
    {
        private string m_strHostName = "";
        /// <summary>
        /// Null until StartListen, and set back to null by Dispose or Disconnect. Every Send method
        /// uses it directly, so StartListen must run first.
        /// </summary>
        protected CnTcpCipServer m_serverCip;
        /// <summary>
        /// Set on each connect and used as the target of every send, so a later connection replaces
        /// the earlier target.
        /// </summary>
        private int m_iIpId;
        protected int m_iPort;
        protected IpcServer m_ipcServer;
        protected MainWindow m_mainWindow;
        /// <summary>
        /// Serializes the event handling in OnCipEvent for this instance; the Send methods do not
        /// take this lock.
        /// </summary>
        private object m_objSync = new object();
        protected SlaveType m_slaveType;
        
        public SlaveType SlaveType
        {
            get { return m_slaveType; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Only the managed CIP server is released, and only when called from Dispose. Any failure
        /// is traced rather than thrown.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            try
            {
                if (bDisposing)
                    if (m_serverCip != null)
                    {
                        m_serverCip.Dispose();
                        m_serverCip = null;
                    }
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Exception on SlaveServerBase Dispose, err={0}", e.Message);
            }
        }

        public SlaveServerBase(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
        {
            m_mainWindow = mainWindow;
            m_ipcServer = ipcServer;
            m_slaveType = type;
        }

        public virtual void Initialize()
        {
            
        }

        /// <summary>
        /// Calling this again replaces m_serverCip without disposing the earlier server. Disconnect
        /// first when restarting.
        /// </summary>
        public void StartListen(int iPort)
        {
            m_iPort = iPort;

            m_serverCip = new CnTcpCipServer();
            // Subscribed before Initialize, so events raised while the port opens still reach
            // OnCipEvent.
            m_serverCip.CipEvent += new Action<object, TcpCipEventArgs>(OnCipEvent);
            m_serverCip.Initialize(iPort);
        }

        /// <summary>
        /// Does the same release as Dispose, and leaves the object ready for another StartListen.
        /// </summary>
        public virtual void Disconnect()
        {
            if (m_serverCip != null)
            {
                m_serverCip.Dispose();
                m_serverCip = null;
            }
        }

        protected void OnCipEvent(object sender, TcpCipEventArgs args)
        {
            try
            {
                // Events are handled one at a time for this slave. A handler that blocks therefore
                // holds up later events on the same instance.
                lock (m_objSync)
                {
                    switch (args.CipEventType)
                    {
                        case TcpCipEventType.Connect:
                            OnCipConnect(args);
                            break;
                        case TcpCipEventType.Disconnect:
                            OnCipDisconnect(args);
                            break;
                        case TcpCipEventType.ClearAll:
                        // Calibration and serial-number requests get exactly the same treatment as
                        // ClearAll, including the ClearAll trace.
                        case TcpCipEventType.RequestCalibration:
                        case TcpCipEventType.RequestSerialNumber:
                            DbgTrace.TraceAlways("On ClearAll, port={0}", m_iPort);
                            OnClearAll(args);
                            break;
                        case TcpCipEventType.EndofJoinQueryReply:
                            DbgTrace.TraceAlways("EndofJoinReply, port={0}", m_iPort);
                            // This handler has no try/catch of its own, so its exceptions end up
                            // in the catch below.
                            OnEndofReservedJoinQueryReply();
                            break;
                        case TcpCipEventType.Join: // Data Received from Master
                            OnData(args);
                            break;
                        case TcpCipEventType.FITCNotLic:
                            OnFITCNotLic(args);
                            break;
                        case TcpCipEventType.FITCRedirect:
                            OnFITCRedirect(args);
                            break;
                        case TcpCipEventType.ProgramReady:
                            OnProgramReady(args);
                            break;
                        case TcpCipEventType.Heartbeat:
                            OnHeartbeat(args);
                            break;
                        // Event types not listed here are ignored.
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Catches anything the handlers let through, so a failing event never reaches
                // CnTcpCipServer.
                DbgTrace.TraceError("Exception Slave-OnCipEvent, err={0}", e.Message);
            }
        }

        protected virtual void OnCipConnect(TcpCipEventArgs args)
        {
            try
            {
                // Stored for every later send and query; the latest connection replaces any
                // earlier values.
                m_iIpId = args.DeviceId;
                m_strHostName = args.DeviceAddr;

                DbgTrace.TraceAlways("OnConnect, ipid={0}, host={1}, port={2}", m_iIpId, m_strHostName, m_iPort);
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Exception on OnCipConnect, err={0}", e.Message);
            }
        }

        protected virtual void OnCipDisconnect(TcpCipEventArgs args)
        {
            try
            {
                DbgTrace.TraceAlways("OnDisConnect, ipid={0}, host={1}, port={2}", m_iIpId, m_strHostName, m_iPort);
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Exception on OnCipConnect, err={0}", e.Message);
            }
        }

        protected virtual void OnClearAll(TcpCipEventArgs args)
        {
            try
            {
                // The clear-all reply goes to the device named in the event. The reserved join
                // queries that follow go to the id and host stored at the last connect.
                m_serverCip.SendClearAll(args.DeviceId, args.DeviceAddr);

                m_serverCip.SendReservedDigitalQuery(m_iIpId, m_strHostName, null);
                m_serverCip.SendReservedAnalogQuery(m_iIpId, m_strHostName, null);
                m_serverCip.SendReservedSerialQuery(m_iIpId, m_strHostName, null);
                // The end-of-query marker follows the three queries. Its reply raises
                // EndofJoinQueryReply, which completes the update in
                // OnEndofReservedJoinQueryReply.
                m_serverCip.SendEndofReservedJoinQuery(m_iIpId, m_strHostName);

                // Asks the IPC server to refresh this slave type while the query sequence runs.
                m_ipcServer.OnSlaveUpdateRequest(m_slaveType);
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Exception on OnCipConnect, err={0}", e.Message);
            }
        }

        protected virtual void OnEndofReservedJoinQueryReply()
        {
            DbgTrace.TraceAlways("OnEndofReservedJoinQueryReply, port={0}", m_iPort);

            // Closes the update toward the device, then reports this slave's port to the IPC
            // server.
            m_serverCip.SendEndofUpdate(m_iIpId, m_strHostName);

            m_ipcServer.OnEndofUpdateSlave(m_iPort);
        }

        private void OnData (TcpCipEventArgs args)
        {
            try
            {
                switch (args.CnsMsg.MsgType)
                {                    
                    case CsMsgType.Digital:
                    // Pulse messages go through the digital path.
                    case CsMsgType.Pulse:

                        // TSV slaves skip the verbose trace, but their joins are still dispatched.
                        if (m_slaveType != SlaveType.TSV)
                            DbgTrace.TraceVerbose("OnDigital, join={0}, value={1}, slave={2}, slot={3}", 
                                (ushort)args.CnsMsg.MsgId, args.CnsMsg.IntValue, m_slaveType, args.CnsMsg.GetSlot(0));

                        OnDigital(args);
                        
                        break;

                    case CsMsgType.Analog:

                        if (m_slaveType != SlaveType.TSV)
                            DbgTrace.TraceVerbose("OnAnalog, join={0}, value={1}, slave={2}, slot={3}",
                                (ushort)args.CnsMsg.MsgId, args.CnsMsg.IntValue, m_slaveType, args.CnsMsg.GetSlot(0));

                        OnAnalog(args);

                        break;

                    case CsMsgType.StringData:

                        if (m_slaveType != SlaveType.TSV)
                            DbgTrace.TraceVerbose("OnSerial, join={0}, value={1}, slave={2}, slot={3}",
                                (ushort)args.CnsMsg.MsgId, args.CnsMsg.StringValue, m_slaveType, args.CnsMsg.GetSlot(0));

                        OnSerial(args);
                    
                        break;
                   
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Exception on OnData, port={0}, err={1}", m_iPort, e.Message);
            }
        }

        /// <summary>
        /// Empty in the base class; subclasses override it to forward incoming digital joins.
        /// </summary>
        protected virtual void OnDigital(TcpCipEventArgs args)
        {
        }

        protected virtual void OnAnalog(TcpCipEventArgs args)
        {
        }

        protected virtual void OnSerial(TcpCipEventArgs args)
        {
        }

        protected virtual void OnFITCNotLic(TcpCipEventArgs args)
        {
        }

        protected virtual void OnFITCRedirect(TcpCipEventArgs args)
        {
        }

        protected virtual void OnProgramReady(TcpCipEventArgs args)
        {
        }

        protected virtual void OnHeartbeat(TcpCipEventArgs args)
        {
        }

        /// <summary>
        /// No effect unless a subclass overrides it.
        /// </summary>
        public virtual void RequestCalibration(int iLeft, int iTop, int iStart)
        {
        }

        public virtual void SendDigital(int iJoin, int iValue, List<Byte> lSlots)
        {
            m_serverCip.SendJoin(CsMsgType.Digital, m_strHostName, m_iIpId, iJoin, iValue, null, lSlots);

            DbgTrace.TraceVerbose("Digital to host={0}, join={1}, value={2}, slots={3}, IPId={4}", 
                m_strHostName, iJoin, iValue, lSlots.ToString(), m_iIpId);
        }

        /// <summary>
        /// Slot 0 means no slot, so the join is sent with a null slot list. Any other value sends a
        /// one-element list.
        /// </summary>
        public virtual void SendDigital(byte bSlot, int iJoin, int iValue)
        {
            if (bSlot != 0)
            {
                List<byte> lSlots = new List<byte>();
                lSlots.Add(bSlot);

                m_serverCip.SendJoin(CsMsgType.Digital, m_strHostName, m_iIpId, iJoin, iValue, null, lSlots);

                DbgTrace.TraceVerbose("Digital to host={0}, join={1}, value={2}, slot={3}, IPId={4}", 
                    m_strHostName, iJoin, iValue, bSlot, m_iIpId);
            }
            else
            {
                m_serverCip.SendJoin(CsMsgType.Digital, m_strHostName, m_iIpId, iJoin, iValue, null, null);

                DbgTrace.TraceVerbose("Digital to host={0}, join={1}, value={2}, IPId={3}", 
                    m_strHostName, iJoin, iValue, m_iIpId);
            }
        }

        /// <summary>
        /// Sends without slots to the stored IP id and host.
        /// </summary>
        public virtual void SendDigital(int iJoin, int iValue)
        {
            m_serverCip.SendJoin(CsMsgType.Digital, m_strHostName, m_iIpId, iJoin, iValue, null, null);

            DbgTrace.TraceVerbose("Digital to host={0}, join={1}, value={2}, IPId={3}", 
                m_strHostName, iJoin, iValue, m_iIpId);
        }

        /// <summary>
        /// The caller's slot list goes to SendJoin as given.
        /// </summary>
        public virtual void SendAnalog(int iJoin, int iValue, List<Byte> lSlots)
        {
            m_serverCip.SendJoin(CsMsgType.Analog, m_strHostName, m_iIpId, iJoin, iValue, null, lSlots);

            DbgTrace.TraceVerbose("Analog to host={0}, join={1}, value={2}, slots={3}, IPId={4}", 
                m_strHostName, iJoin, iValue, lSlots.ToString(), m_iIpId);
        }

        /// <summary>
        /// Same slot-0 rule as the digital overload.
        /// </summary>
        public virtual void SendAnalog(byte bSlot, int iJoin, int iValue)
        {
            if (bSlot != 0)
            {
                List<byte> lSlots = new List<byte>();
                lSlots.Add(bSlot);

                m_serverCip.SendJoin(CsMsgType.Analog, m_strHostName, m_iIpId, iJoin, iValue, null, lSlots);

                DbgTrace.TraceVerbose("Analog to host={0}, join={1}, value={2}, slot={3}, IPId={4}", 
                    m_strHostName, iJoin, iValue, bSlot, m_iIpId);
            }
            else
            {
                m_serverCip.SendJoin(CsMsgType.Analog, m_strHostName, m_iIpId, iJoin, iValue, null, null);

                DbgTrace.TraceVerbose("Analog to host={0}, join={1}, value={2}, IPId={3}", 
                    m_strHostName, iJoin, iValue, m_iIpId);
            }
        }

        public virtual void SendAnalog(int iJoin, int iValue)
        {
            m_serverCip.SendJoin(CsMsgType.Analog, m_strHostName, m_iIpId, iJoin, iValue, null, null);

            DbgTrace.TraceVerbose("Analog to host={0}, join={1}, value={2}, IPId={3}", 
                m_strHostName, iJoin, iValue, m_iIpId);
        }

        /// <summary>
        /// Serial joins pass -1 as the integer value and carry their payload in str.
        /// </summary>
        public virtual void SendSerial(int iJoin, string str, List<Byte> lSlots)
        {
            m_serverCip.SendJoin(CsMsgType.StringData, m_strHostName, m_iIpId, iJoin, -1, str, lSlots);

            DbgTrace.TraceVerbose("Serial to host={0}, join={1}, value={2}, slots={3}, IPId={4}", 
                m_strHostName, iJoin, str, lSlots.ToString(), m_iIpId);
        }

        /// <summary>
        /// Same slot-0 rule as the digital overload, with -1 for the integer value.
        /// </summary>
        public virtual void SendSerial(byte bSlot, int iJoin, string str)
        {
            if (bSlot != 0)
            {
                List<byte> lSlots = new List<byte>();
                lSlots.Add(bSlot);

                m_serverCip.SendJoin(CsMsgType.StringData, m_strHostName, m_iIpId, iJoin, -1, str, lSlots);

                DbgTrace.TraceVerbose("Serial to host={0}, join={1}, value={2}, slot={3}, IPId={4}", 
                    m_strHostName, iJoin, str, bSlot, m_iIpId);
            }
            else
            {
                m_serverCip.SendJoin(CsMsgType.StringData, m_strHostName, m_iIpId, iJoin, -1, str, null);

                DbgTrace.TraceVerbose("Serial to host={0}, join={1}, value={2}, IPId={3}", 
                    m_strHostName, iJoin, str, m_iIpId);
            }
        }

        public virtual void SendSerial(int iJoin, string str)
        {
            m_serverCip.SendJoin(CsMsgType.StringData, m_strHostName, m_iIpId, iJoin, -1, str, null);

            DbgTrace.TraceVerbose("Serial to host={0}, join={1}, value={2}, IPId={3}", 
                m_strHostName, iJoin, str, m_iIpId);
        }

        /// <summary>
        /// No effect by default; subclasses decide which slot lists they accept and send.
        /// </summary>
        public virtual void OnSlottedDigitalFromFirmware(int iJoin, int iValue, List<Byte> lSlots)
        {
            return;
        }

        public virtual void OnSlottedAnalogFromFirmware(int iJoin, int iValue, List<Byte> lSlots)
        {
            return;
        }

        public virtual void OnSlottedSerialFromFirmware(int iJoin, string str, List<Byte> lSlots)
        {
            return;
        }

        /// <summary>
        /// Puts the tens digit in the high nibble and the units in the low nibble. 45 becomes
        /// 4*16+5 = 69, which is 0x45. Inputs of 100 or more give a high nibble above 9.
        /// </summary>
        private byte UNBCD(byte num)
        {
            return (byte)(((num / 10) * 16) + (num % 10));
        }
        /// <summary>
        /// Each field is packed the same way from local time before sending. Hours use the 0 to 23
        /// range of DateTime.Hour.
        /// </summary>
        public virtual void SendCalendarTimeAndDate()
        {
            byte hour, min, sec, month, day, year;

            DateTime currentTime = DateTime.Now;
            hour = this.UNBCD((byte)currentTime.Hour);
            min = this.UNBCD((byte)currentTime.Minute);
            sec = this.UNBCD((byte)currentTime.Second);
            month = this.UNBCD((byte)currentTime.Month);
            day = this.UNBCD((byte)currentTime.Day);

            // Years after 1999 have 2000 subtracted and earlier years 1900, so only a two-digit
            // year is packed.
            if (currentTime.Year > 1999)
            {
                year = this.UNBCD((byte)(currentTime.Year - 2000));
            }
            else
            {
                year = this.UNBCD((byte)(currentTime.Year - 1900));
            }

            DbgTrace.TraceAlways("SlaveServerBase::SendCalendarSetTimeAndDate to client id={0}, host={1},"
                    + " Time=[{2} {3} {4} {5} {6} {7}]", m_iIpId, m_strHostName, hour, min, sec, month, day, year);
            
            // Goes to the stored connection, so it needs a prior connect as well as StartListen.
            m_serverCip.SendCalendarSetTimeAndDate(m_iIpId, m_strHostName, hour, min, sec, month, day, year);
        }
    }
}
