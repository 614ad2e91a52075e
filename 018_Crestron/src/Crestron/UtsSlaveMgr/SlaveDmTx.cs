/*
 * Bridges one DM transmitter control connection on a fixed TCP port to the IPC server, in both
 * directions. Incoming digital, analog and serial joins get the two-slot prefix 1,1 placed ahead
 * of their own slots and go to the IPC server tagged SlaveType.DmTx. Slotted joins from firmware
 * go the other way. A list of exactly 1,1 is sent unslotted; a list of 1,1,n is sent to slot n;
 * any other list is dropped.
 */
using System;
using System.Collections.Generic;
using Crestron.Net.Socket;
using Crestron.Net.Utils;
using Crestron.Net.Utils.Win32;
using CsMsgType = Crestron.Net.Socket.CnsMsgType;

namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// Slave bound to the DM transmitter; the connection handling, query sequence and send paths
    /// all come from SlaveServerBase.
    /// </summary>
    class SlaveDmTx : SlaveServerBase
    {
        public SlaveDmTx(IpcServer ipcServer, MainWindow mainWindow, SlaveType type) : base(ipcServer, mainWindow, type)
        {
        
        }
        public override void Initialize()
        {
            // Fixed listening port for this slave; the base class keeps it in m_iPort and reports
            // it to the IPC server when the end-of-update step runs.
            StartListen(49349);
        }

        protected override void OnEndofReservedJoinQueryReply()
        {
            base.OnEndofReservedJoinQueryReply();
        }

        protected override void OnDigital(TcpCipEventArgs args)
        {
            try
            {
                // Every incoming join gets the prefix 1,1 before the message's own slots. A
                // message with slot 3, for example, is forwarded as 1,1,3, and one with no slots
                // as 1,1.
                List<byte> lSlots = new List<byte>();
                lSlots.Add(1);
                lSlots.Add(1);

                if (args.CnsMsg.Slots != null)
                {
                    foreach (byte b in args.CnsMsg.Slots)
                    {
                        lSlots.Add(b);
                    }
                }

                // The value is cast to short, so an IntValue of 40000 arrives as -25536.
                m_ipcServer.OnDigitalSlave((Digital)args.CnsMsg.MsgId, (short)args.CnsMsg.IntValue, SlaveType.DmTx, lSlots);
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Exception on SlaveDmTX OnDigital, err={0}", e.Message);
            }
            // Runs after the try/catch, so the base handler still runs when forwarding throws; the
            // base version is empty.
            base.OnDigital(args);
        }

        protected override void OnAnalog(TcpCipEventArgs args)
        {
            try
            {
                
                // Same 1,1 prefix as OnDigital, so analog joins carry the same slot layout.
                List<byte> lSlots = new List<byte>();
                lSlots.Add(1);
                lSlots.Add(1);
                
                if (args.CnsMsg.Slots != null)
                {
                    foreach (byte b in args.CnsMsg.Slots)
                    {
                        lSlots.Add(b);
                    }
                }

                m_ipcServer.OnAnalogSlave((Analog)args.CnsMsg.MsgId, (short)args.CnsMsg.IntValue, SlaveType.DmTx, lSlots);
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Exception on SlaveDmTX OnAnalog, err={0}", e.Message);
            }
            base.OnAnalog(args);
        }

        protected override void OnSerial(TcpCipEventArgs args)
        {
            try
            {
                // Same 1,1 prefix as the other join types; the string value goes through
                // unchanged.
                List<byte> lSlots = new List<byte>();
                lSlots.Add(1);
                lSlots.Add(1);
               
                if (args.CnsMsg.Slots != null)
                {
                    foreach (byte b in args.CnsMsg.Slots)
                    {
                        lSlots.Add(b);
                    }
                }

                m_ipcServer.OnSerialSlave((Serial)args.CnsMsg.MsgId, args.CnsMsg.StringValue, SlaveType.DmTx, lSlots);

            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Exception on SlaveDmTX OnSerial, err={0}", e.Message);
            }            

            base.OnSerial(args);
        }

        public override void SendDigital(int iJoin, int iValue)
        {
            base.SendDigital(iJoin, iValue);
        }

        public override void SendAnalog(int iJoin, int iValue)
        {
            base.SendAnalog(iJoin, iValue);
        }

        public override void SendSerial(int iJoin, string str)
        {
            base.SendSerial(iJoin, str);
        }

        /// <summary>
        /// Only two list shapes are handled, and anything else is ignored. Because Count differs
        /// between the two checks, at most one branch runs for a given list.
        /// </summary>
        public override void OnSlottedDigitalFromFirmware(int iJoin, int iValue, List<Byte> lSlots)
        {
            // Don't need the first two slots as they are reserved by UI
            if ((lSlots.Count == 2) && (lSlots[0] == 1) && (lSlots[1] == 1))
            {
                DbgTrace.TraceVerbose("Slotted digital to DMTX: Join {0} Value {1} Slots {2}", iJoin, iValue, lSlots.ToString());

                SendDigital(iJoin, iValue);
              
            }

            // A third slot selects the target slot, so 1,1,4 sends the join on slot 4.
            if ((lSlots.Count == 3) && (lSlots[0] == 1) && (lSlots[1] == 1))
            {
                DbgTrace.TraceVerbose("Slotted digital to DMTX: Join {0} Value {1} Slots {2}", iJoin, iValue, lSlots.ToString());
                // Goes to the byte-slot overload, which sends with no slots when lSlots[2] is 0.
                SendDigital(lSlots[2], iJoin, iValue);
            }
        }

        public override void OnSlottedAnalogFromFirmware(int iJoin, int iValue, List<Byte> lSlots)
        {
            // Don't need the first two slots as they are reserved by UI
            if ((lSlots.Count == 2) && (lSlots[0] == 1) && (lSlots[1] == 1))
            {
                DbgTrace.TraceVerbose("Slotted analog to DMTX: Join {0} Value {1} Slots {2}", iJoin, iValue, lSlots.ToString());

                SendAnalog(iJoin, iValue);
            }

            if ((lSlots.Count == 3) && (lSlots[0] == 1) && (lSlots[1] == 1))
            {
                DbgTrace.TraceVerbose("Slotted analog to DMTX: Join {0} Value {1} Slots {2}", iJoin, iValue, lSlots.ToString());

                // Same three-slot rule as the digital path; a third slot of 0 also sends
                // unslotted.
                SendAnalog(lSlots[2], iJoin, iValue);
            }
        }

        public override void OnSlottedSerialFromFirmware(int iJoin, string str, List<Byte> lSlots)
        {
            // Don't need the first two slots as they are reserved by UI
            if ((lSlots.Count == 2) && (lSlots[0] == 1) && (lSlots[1] == 1))
            {
                DbgTrace.TraceVerbose("Slotted serial to DMTX: Join {0} Value {1} Slots {2}", iJoin, str, lSlots.ToString());

                SendSerial(iJoin, str);
            }
            if ((lSlots.Count == 3) && (lSlots[0] == 1) && (lSlots[1] == 1))
            {
                DbgTrace.TraceVerbose("Slotted serial to DMTX: Join {0} Value {1} Slots {2}", iJoin, str, lSlots.ToString());
                // Same three-slot rule as the digital path.
                SendSerial(lSlots[2], iJoin, str);
            }
        }
    }

}
