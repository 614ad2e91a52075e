/*
 * Bridges join messages between an AV board's CIP link and the IPC server, translating board joins
 * and slot numbers into CCS200 joins in both directions. Incoming digital, analog and serial
 * messages are filtered by join and slot and forwarded to the IPC server before reaching the base
 * handlers. Messages tagged with the ColdPlug slot are also forwarded under their own join id with
 * that slot attached. Outgoing joins go through the Send overrides, which rewrite certain CCS200
 * joins into slotted or renamed board joins before falling back to the base senders.
 * Horizontal-resolution reports update three per-input flags that together decide which video
 * source is announced as active.
 */
using Crestron.CrestronIO;
using Crestron.Net.Utils;
using Crestron.Utilities;
using System;
using System.Collections.Generic;
using Crestron.CrestronIO;
using Crestron.Net.Socket;

namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// Each override wraps its bridging in try/catch; exceptions raised inside those blocks are
    /// logged and not rethrown.
    /// </summary>
    class SlaveAVBoard : SlaveServerBase
    {
        /// <summary>
        /// The three input flags start false and change only in OnHorzVideoResolution; each keeps
        /// its value until a new resolution report arrives for its own slot, and all three are read
        /// together to choose the active source.
        /// </summary>
        private bool m_bDMInputStatus; // true – there is a valid source on the board or input
        private bool m_bHDMIInputStatus; // false - no source. Clr01537
        private bool m_bVGAInputStatus;  // true – there is a valid source on the board or input
        public SlaveAVBoard(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
            : base(ipcServer, mainWindow, type)
        {

        }
        public override void Initialize()
        {
            // Listening starts here, not in the constructor.
            StartListen(49348);
        }

        protected override void OnCipConnect(TcpCipEventArgs args)
        {
            // The base handler runs first and outside the try block, so an exception from it is
            // not caught here and skips the notifications below.
            base.OnCipConnect(args);
            try
            {
                // Writing 1 and then 0 sends a momentary pulse and leaves the join low, so the
                // next connect can pulse it again.
                m_ipcServer.OnDigitalSlave(Digital.CCS200_AV_Board_CIP_Connected, 1, SlaveType.AVBoard);
                m_ipcServer.OnDigitalSlave(Digital.CCS200_AV_Board_CIP_Connected, 0, SlaveType.AVBoard);
                // The main window's dock indicator follows the CIP link state: true here, false on
                // disconnect.
                m_mainWindow.SetRigelDockConnected(true);
                DbgTrace.TraceAlways("AVBoard Slave CIP Connected.");
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception on OnCipConnect, err={0}", ex.Message);
            }
        }

        protected override void OnCipDisconnect(TcpCipEventArgs args)
        {
            base.OnCipDisconnect(args);
            try
            {
                // Same pulse pattern as on connect, on the disconnected join.
                m_ipcServer.OnDigitalSlave(Digital.CCS200_AV_Board_CIP_Disconnected, 1, SlaveType.AVBoard);
                m_ipcServer.OnDigitalSlave(Digital.CCS200_AV_Board_CIP_Disconnected, 0, SlaveType.AVBoard);
                m_mainWindow.SetRigelDockConnected(false);
                DbgTrace.TraceAlways("AVBoard Slave CIP Disconnected.");
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception on OnCipConnect, err={0}", ex.Message);
            }
        }

        protected override void OnClearAll(TcpCipEventArgs args)
        {
            base.OnClearAll(args);
            try
            {
                // CCS doesn't have a clear all function on the board, but simulate it.
                SendDigital(1, 423, 1); //Clear Setup Mode
                SendDigital(2, 423, 1); //Clear Setup Mode
            }
            catch (Exception ex) { DbgTrace.TraceError("Exception SlaveAVBoard-OnClearAll, err={0}", ex.Message); }

        }

        protected override void OnEndofReservedJoinQueryReply()
        {
            base.OnEndofReservedJoinQueryReply();
            try
            {
                // Pulses the update-complete join only after the base class has handled the end of
                // the reserved join query reply.
                m_ipcServer.OnDigitalSlave(Digital.CCS200_AV_Board_Update_Complete, 1, SlaveType.AVBoard);
                m_ipcServer.OnDigitalSlave(Digital.CCS200_AV_Board_Update_Complete, 0, SlaveType.AVBoard);                

                
            }
            catch (Exception ex) { DbgTrace.TraceError("Exception SlaveAVBoard-OnEndofReservedJoinQueryReply, err={0}", ex.Message); }
        }

        protected override void OnDigital(TcpCipEventArgs args)
        {
            try
            {
                // MsgId is cast to the Digital enum; ids not listed here skip the switch and go
                // straight to the ColdPlug check and the base handler.
                switch ((Digital)args.CnsMsg.MsgId)
                {
                    case Digital.AV_BOARD_DM_Out_EDID_Valid:
                        DbgTrace.TraceAlways("AV Board EDID Join - Slot:{0} Value:{1}", args.CnsMsg.GetSlot(0), args.CnsMsg.IntValue);
                        // The first slot picks which CCS200 EDID join receives the value; a slot
                        // other than the three outputs forwards nothing. IntValue is narrowed to
                        // short.
                        switch ((Slot)(byte)args.CnsMsg.GetSlot(0))
                        {
                            case Slot.DMOutput:
                                m_ipcServer.OnDigitalSlave(Digital.CCS200_DM_EDID_Valid, (short)args.CnsMsg.IntValue, SlaveType.AVBoard);
                                break;
                            case Slot.HDMIOutput1:
                                m_ipcServer.OnDigitalSlave(Digital.CCS200_HDMI_1_EDID_Valid, (short)args.CnsMsg.IntValue, SlaveType.AVBoard);
                                break;
                            case Slot.HDMIOutput2:
                                m_ipcServer.OnDigitalSlave(Digital.CCS200_HDMI_2_EDID_Valid, (short)args.CnsMsg.IntValue, SlaveType.AVBoard);
                                break;
                        }
                        // The early return means EDID joins never reach the ColdPlug bridging or
                        // base.OnDigital, whatever their slot.
                        return; //CCS Firmware does not recognize slotted join - no further processing required.
                    case Digital.AV_BOARD_Mic_Phantom_Power_On:

                        // Phantom power is forwarded only when tagged with the AnalogInput slot;
                        // otherwise the case just breaks and processing continues below.
                        if ((byte)args.CnsMsg.GetSlot(0) == (byte)Slot.AnalogInput) //Need to support Turrim on Boot
                        {
                            DbgTrace.TraceError("AV Board Phantom Power On - Slot:{0} Value:{1}", args.CnsMsg.GetSlot(0), args.CnsMsg.IntValue);
                            m_ipcServer.OnDigitalSlave(Digital.CCS200_Analog_Mic_Phantom_Power_On, (short)args.CnsMsg.IntValue, SlaveType.AVBoard);
                        }
                        break;
                    case Digital.AV_BOARD_Mic_Phantom_Power_Off:
                        if ((byte)args.CnsMsg.GetSlot(0) == (byte)Slot.AnalogInput) //Need to support Turrim on Boot
                        {
                            DbgTrace.TraceAlways("AV Board Phantom Power Off - Slot:{0} Value:{1}", args.CnsMsg.GetSlot(0), args.CnsMsg.IntValue);
                            m_ipcServer.OnDigitalSlave(Digital.CCS200_Analog_Mic_Phantom_Power_Off, (short)args.CnsMsg.IntValue, SlaveType.AVBoard);
                        }
                        break;
                    case Digital.AV_BOARD_Setup_Button:
                        // Only a setup button message tagged with slot 0 is forwarded.
                        if ((byte)args.CnsMsg.GetSlot(0) == 0) //Need to support Turrim Test Setup
                        {
                            DbgTrace.TraceAlways("AV Board Setup Button - Slot:{0} Value:{1}", args.CnsMsg.GetSlot(0), args.CnsMsg.IntValue);
                            m_ipcServer.OnDigitalSlave(Digital.CCS200_Setup_Button, (short)args.CnsMsg.IntValue, SlaveType.AVBoard);
                        }
                        break;
                }
                //CCS has a vestigial slot on the board that always tags with slot 1
                if ((byte)args.CnsMsg.GetSlot(0) == (byte)Slot.ColdPlug)
                {
                    // Forwards the board's own join id and value with a one-element slot list, in
                    // addition to any CCS200 mapping done in the switch above.
                    List<byte> lSlots = new List<byte>();
                    lSlots.Add((byte)Slot.ColdPlug);
                    m_ipcServer.OnDigitalSlave((Digital)args.CnsMsg.MsgId, (short)args.CnsMsg.IntValue, SlaveType.AVBoard, lSlots);
                    
                }

                // Because this call is inside the try, an exception earlier in the method skips
                // it, unlike in OnAnalog and OnSerial.
                base.OnDigital(args);

            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception on SlaveAVBoard OnDigital, err={0}", ex.Message);
            }
        }

        protected override void OnAnalog(TcpCipEventArgs args)
        {
            try
            {
                Analog aMsg = (Analog)args.CnsMsg.MsgId;
                switch (aMsg)
                {
                    // A board video-source report produces no CCS200 join here; it is bridged only
                    // if tagged ColdPlug and still reaches the base handler.
                    case Analog.AV_BOARD_Video_Source:
                        break;
                    case Analog.AV_BOARD_Video_Res_Horz:
                        // Not bridged to API, but fire Active Video Source analog.
                        OnHorzVideoResolution(args.CnsMsg.IntValue, (Slot)(byte)args.CnsMsg.GetSlot(0));                        
                        break;
                }

                //CCS has a slot on the board that always tags with slot 1
                if ((byte)args.CnsMsg.GetSlot(0) == (byte)Slot.ColdPlug)
                {
                    List<byte> lSlots = new List<byte>();
                    lSlots.Add((byte)Slot.ColdPlug);
                    m_ipcServer.OnAnalogSlave((Analog)args.CnsMsg.MsgId, (short)args.CnsMsg.IntValue, SlaveType.AVBoard, lSlots); //Ignore server slots.
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception on SlaveAVBoard OnAnalog, err={0}", ex.Message);
            }
            // Outside the try, so the base handler runs even when the bridging above threw.
            base.OnAnalog(args);
        }

        protected override void OnSerial(TcpCipEventArgs args)
        {
            try
            {
                //Bridge serial messages to CCS API for Server Manager Integration.
                //CCS has a vestigial slot on the board that always tags with slot 1
                if ((byte)args.CnsMsg.GetSlot(0) == (byte)Slot.ColdPlug)
                {
                    // Only ColdPlug-tagged serial messages are bridged; all others reach only the
                    // base handler.
                    List<byte> lSlots = new List<byte>();
                    lSlots.Add((byte)Slot.ColdPlug);
                    m_ipcServer.OnSerialSlave((Serial)args.CnsMsg.MsgId, args.CnsMsg.StringValue, SlaveType.AVBoard, lSlots);
                   
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception on SlaveAVBoard OnSerial, err={0}", ex.Message);
            }
            base.OnSerial(args);
        }

        // access from serverMgr
        // communication to firmware (cip)
        public override void SendDigital(int iJoin, int iValue)
        {
            try
            {
                // Translation happens only for value 1; the same joins sent with 0 fall through to
                // the base sender with their CCS200 join id unchanged.
                if (iValue == 1)
                {
                    switch ((Digital)iJoin)
                    {
                        case Digital.CCS200_HDMI_1_Output_Enable:
                            // Example: CCS200_HDMI_2_Output_Disable with value 1 becomes
                            // AV_BOARD_Input_Disable with value 1 on the HDMIOutput2 slot, and the
                            // return skips the unslotted send below.
                            base.SendDigital((byte)Slot.HDMIOutput1, (int)Digital.AV_BOARD_Input_Enable, iValue);
                            return;
                        case Digital.CCS200_HDMI_1_Output_Disable:
                            base.SendDigital((byte)Slot.HDMIOutput1, (int)Digital.AV_BOARD_Input_Disable, iValue);
                            return;
                        case Digital.CCS200_HDMI_2_Output_Enable:
                            base.SendDigital((byte)Slot.HDMIOutput2, (int)Digital.AV_BOARD_Input_Enable, iValue);
                            return;
                        case Digital.CCS200_HDMI_2_Output_Disable:
                            base.SendDigital((byte)Slot.HDMIOutput2, (int)Digital.AV_BOARD_Input_Disable, iValue);
                            return;
                        case Digital.CCS200_Analog_Mic_Phantom_Power_On:
                            DbgTrace.TraceAlways("Phantom Power On from Firmware");
                            base.SendDigital((byte)Slot.AnalogInput, (int)Digital.AV_BOARD_Mic_Phantom_Power_On, iValue);
                            return;
                        case Digital.CCS200_Analog_Mic_Phantom_Power_Off:
                            DbgTrace.TraceAlways("Phantom Power Off from Firmware");
                            base.SendDigital((byte)Slot.AnalogInput, (int)Digital.AV_BOARD_Mic_Phantom_Power_Off, iValue);
                            return;
                    }
                }
            }
            catch (Exception ex) { DbgTrace.TraceError("Exception SlaveAVBoard-SendDigital, err={0}", ex.Message); }
            // Reached for every untranslated join and also after a caught exception, so a failed
            // slotted send is followed by an unslotted send of the original join.
            base.SendDigital(iJoin, iValue);
        }



        // access from serverMgr
        // communication to firmware (cip)
        public override void SendAnalog(int iJoin, int iValue)
        {
            try
            {
                // These two joins are renamed to board joins with the value unchanged and no slot;
                // matched cases return and skip the fallback.
                switch ((Analog)iJoin)
                {
                    case Analog.CCS200_Video_Input_Source:
                        base.SendAnalog((int)Analog.AV_BOARD_Video_Source, iValue);
                        return;
                    case Analog.CCS200_Setup_LED_Flash_Rate:
                        base.SendAnalog((int)Analog.AV_BOARD_LED_Rate , iValue);
                        return;
                }
            }
            catch (Exception ex) { DbgTrace.TraceError("Exception SlaveAVBoard-SendAnalog, err={0}", ex.Message); }
            base.SendAnalog(iJoin, iValue);
        }

        // communication to firmware
        public override void SendSerial(int iJoin, string str)
        {
            try
            {
                switch ((Serial)iJoin)
                {
                    case Serial.CCS200_HDMI_1_CEC_Send:
                        base.SendSerial((byte)Slot.HDMIOutput1, (int)Serial.AV_BOARD_CEC_Out, str);
                        // These cases use break rather than return, so after the slotted CEC send
                        // the fallback below also sends the same string under the original CCS200
                        // join.
                        break;
                    case Serial.CCS200_HDMI_2_CEC_Send:
                        base.SendSerial((byte)Slot.HDMIOutput2, (int)Serial.AV_BOARD_CEC_Out, str);
                        break;
                }
            }
            catch (Exception ex) { DbgTrace.TraceError("Exception SlaveAVBoard-SendSerial, err={0}", ex.Message); }
            base.SendSerial(iJoin, str);
        }

        #region Slotted CCS Functions
        public override void OnSlottedDigitalFromFirmware(int iJoin, int iValue, List<byte> lSlots)
        {   

           // Forwarded only when the list holds exactly one slot and it is ColdPlug; anything else
           // is dropped without a log. No try block here, so a null list throws to the caller. The
           // slotted SendDigital bypasses the CCS200 translation in the two-argument override.
           if(lSlots.Count == 1 && lSlots[0] == (byte)Slot.ColdPlug)
            {
                DbgTrace.TraceVerbose("Slotted digital to AV Board: Join {0} Value {1} Slot {2}", iJoin, iValue, lSlots.ToString());
                SendDigital((byte)Slot.ColdPlug, iJoin, iValue);
            }

        }
        public override void OnSlottedAnalogFromFirmware(int iJoin, int iValue, List<byte> lSlots)
        {
            // Same single-ColdPlug-slot filter as for digitals.
            if (lSlots.Count == 1 && lSlots[0] == (byte)Slot.ColdPlug)
            {
                DbgTrace.TraceVerbose("Slotted analog to AV Board: Join {0} Value {1} Slots {2}", iJoin, iValue, lSlots.ToString());
                SendAnalog((byte)Slot.ColdPlug, iJoin, iValue);
            }
            
        }
        public override void OnSlottedSerialFromFirmware(int iJoin, string str, List<byte> lSlots)
        {
           
            // Same single-ColdPlug-slot filter; the string goes out unchanged through the slotted
            // sender.
            if (lSlots.Count == 1 && lSlots[0] == (byte)Slot.ColdPlug)
            {
                DbgTrace.TraceVerbose("Slotted serial to AV Board: Join {0} Value {1} Slots {2}", iJoin, str, lSlots.ToString());
                SendSerial((byte)Slot.ColdPlug, iJoin, str);
                  
            }
        }

        #endregion

        public void OnHorzVideoResolution(int nResolution, Slot nSourceSlot)
        {
            // Reports from any other slot are ignored and send no active-source update.
            if (nSourceSlot == Slot.DMInput ||
                nSourceSlot == Slot.HDMIInput ||
                nSourceSlot == Slot.VGAInput)
            {
                DbgTrace.TraceAlways("AV Board: OnHorzVideoResolution: Resolution {0} Slot {1}", nResolution, nSourceSlot);
                switch (nSourceSlot)
                {
                    case Slot.DMInput:
                        // Any nonzero resolution marks a source present; zero marks it absent.
                        m_bDMInputStatus = nResolution == 0 ? false : true;
                        break;
                    case Slot.HDMIInput:
                        m_bHDMIInputStatus = nResolution == 0 ? false : true;
                        break;
                    case Slot.VGAInput:
                        m_bVGAInputStatus = nResolution == 0 ? false : true;
                        break;
                }
                // Later assignments override earlier ones, giving priority DM over HDMI over VGA.
                // Example: HDMI and VGA true, DM false yields HDMI; all three false leaves None.
                VideoSource eVideoSourcePort = VideoSource.None;
                if (m_bVGAInputStatus == true) { eVideoSourcePort = VideoSource.VGA; }
                if (m_bHDMIInputStatus == true) { eVideoSourcePort = VideoSource.HDMI; }
                if (m_bDMInputStatus == true) { eVideoSourcePort = VideoSource.DM; }
                // Sent on every qualifying report, even when the chosen source has not changed;
                // the enum value is sent as a byte.
                m_ipcServer.OnAnalogSlave(Analog.CCS200_Active_Video_Input_Source, (byte)eVideoSourcePort, SlaveType.AVBoard);
            }

        }
    }
}
