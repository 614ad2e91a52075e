/*
 * Runs the local TCP endpoint that firmware connects to, and keeps a table of slave servers with
 * at most one per SlaveType. Initialize opens the listener and registers the SlaveMgr slave.
 * Framed messages from firmware come in through OnFirmwareEvent and OnFirmwareData.
 * ProcessFirmwareRequest then either creates slaves or routes digital, analog and serial join
 * values to one slave by type, or to every slave for slotted values. Slaves send values back
 * through OnDigitalSlave, OnAnalogSlave and OnSerialSlave, which write to the most recently
 * connected firmware socket. FITC and Hydrogen slaves are only created when registry and ini
 * settings allow them.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Crestron.Net.Socket;
using Crestron.Net.Utils;
using Crestron.Net.Utils.Win32;
using System.Windows.Forms;
using Microsoft.Win32;
using Win32 = Crestron.Net.Utils.Win32;
namespace Crestron.UtsSlaveMgr
{
    public class IpcServer : IDisposable
    {
        /// <summary>
        /// One slave per SlaveType. CreateSlaveServer skips types already present, so repeated
        /// create requests from firmware do not make duplicates; the SlaveMgr entry is added by
        /// Initialize.
        /// </summary>
        private Dictionary<SlaveType, SlaveServerBase> m_dictSlaves = new Dictionary<SlaveType, SlaveServerBase>();
        private MainWindow m_mainWnd;
        /// <summary>
        /// Listening server on the IPC_SlaveMgr port; its SocketEvent drives all inbound traffic
        /// through OnFirmwareEvent.
        /// </summary>
        private CnTcpServer<CnTcpCipServerSocketPseudo> m_ipcServer = null;
        /// <summary>
        /// The firmware connection seen in the last Connected event, or null when there is none.
        /// Every outbound send goes through it, and the On*Slave methods drop values while it is
        /// null.
        /// </summary>
        private CnTcpCipServerSocketPseudo m_ipcFirmware = null;
        /// <summary>
        /// Closes the listener first, so no new firmware frames reach the slaves while they are
        /// being disposed.
        /// </summary>
        public void Dispose()
        {
            DisposeIpcServer();
            DisposeTSVServer();
        }
        public void DisposeIpcServer()
        {
            try
            {
                // Nulling the field after disposal makes a second call do nothing.
                if (m_ipcServer != null)
                {
                    m_ipcServer.Dispose();
                    m_ipcServer = null;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to dispose MpTcpServer, err={0}", ex.Message);
            }
        }
        public void DisposeTSVServer()
        {
            try
            {
                // Any exception from a slave's Dispose stops the loop and is only traced, so the
                // slaves after it in the enumeration are not disposed.
                foreach (KeyValuePair<SlaveType, SlaveServerBase> kvp in m_dictSlaves)
                {
                    kvp.Value.Dispose();
                }
                m_dictSlaves = null;
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to dispose MpTcpServer, err={0}", ex.Message);
            }
        }
        /// <summary>
        /// Must be called before any firmware traffic, because the slave constructors and the later
        /// On*Slave callbacks rely on m_mainWnd. An exception is traced and not rethrown, so a
        /// failure leaves the object partly set up.
        /// </summary>
        public void Initialize(MainWindow wnd)
        {
            m_mainWnd = wnd;
            try
            {
                m_ipcServer = new CnTcpServer<CnTcpCipServerSocketPseudo>();
                // The handler is attached before Initialize opens the port, so no early Connected
                // event is missed.
                m_ipcServer.SocketEvent += OnFirmwareEvent;
                m_ipcServer.Initialize((int)TcpPort.IPC_SlaveMgr);

                // SlaveMgr is always present, and it is the only slave created without a firmware
                // request.
                SlaveServerBase slave = new SlaveMgr(this, m_mainWnd, SlaveType.SlaveMgr);
                m_dictSlaves.Add(SlaveType.SlaveMgr, slave);
                slave.Initialize();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to initialize IPC server, err={0}", ex.Message);
            }
        }
        /// <summary>
        /// Handles socket callbacks from the listener. Any exception is traced so it does not reach
        /// the socket layer.
        /// </summary>
        private void OnFirmwareEvent(object sender, SocketEventArgs args)
        {
            try
            {
                switch (args.SocketEventType)
                {
                    case SocketEventType.Connected:
                        // CustParam carries the accepted socket. If it is not a
                        // CnTcpCipServerSocketPseudo, the as cast yields null and outbound sends
                        // stay disabled.
                        m_ipcFirmware = args.CustParam as CnTcpCipServerSocketPseudo;
                        DbgTrace.TraceAlways("Connected by firmware");
                        break;
                    case SocketEventType.Disconnected:
                        // Any Disconnected event clears the reference, whichever socket raised it.
                        m_ipcFirmware = null;
                        DbgTrace.TraceAlways("Disconnected by firmware");
                        break;
                    case SocketEventType.DataReceived:
                        OnFirmwareData(sender, args);
                        break;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to proc OnFirmwareEvent, err={0}", ex.Message);
            }
        }

        /// <summary>
        /// Reads the UTS "Secure Type" value under HKLM. Only the exact string "G1" counts as
        /// secure mode. A missing value gives the "" default, and any exception is traced and gives
        /// false. CreateSlaveServer uses it to block FITC.
        /// </summary>
        bool IsSecureMode()
        {
            bool is_secure_mode = false;
            try
            {
                string secure_type = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Crestron Electronics Inc.\UTS\", "Secure Type", "");
                if (secure_type == "G1")
                {
                    is_secure_mode = true;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception on IsSecureMode, err={0}", ex.Message);
            }
            return is_secure_mode;
        }

        /// <summary>
        /// Locates console.ini through the CRESTRON_SETTINGS environment variable, falling back to
        /// D:\SETTINGS\. The file name is appended with its own leading backslash.
        /// </summary>
        private bool IsFusionDisable()
        {
            bool disable = false;

            string strFolder = string.Empty;
            strFolder = System.Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");
            if (strFolder == null)
            {
                strFolder = @"D:\SETTINGS\";
            }

            strFolder += @"\console.ini";
            string value = IniReadValue("FITC", "Disable", strFolder);
            // Any non-empty FITC/Disable value counts as disabled, including text such as "0". A
            // missing key reads as "" through IniReadValue and leaves FITC allowed.
            if (value.Length > 0)
            {
                disable = true;
            }

            return disable;
        }

        /// <summary>
        /// Decides whether cloud registration may run for FITC. The console.ini flag is checked
        /// first, then the registry. Unlike the other checks, this method has side effects on the
        /// ini file and the firmware.
        /// </summary>
        private bool IsCloudEnable()
        {
            bool bool_cloud = true;

            string strFolder = string.Empty;
            strFolder = System.Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");
            if (strFolder == null)
            {
                strFolder = @"D:\SETTINGS\";
            }

            strFolder += @"\console.ini";

            string strConsole = IniReadValue("FITC", "CloudEnable", strFolder);

            // An "Off" value is consumed once. The ini value is rewritten to "On" and FITC_DISABLE
            // is pulsed 1 then 0 to firmware, tagged as coming from Hydrogen. This call returns
            // false, and the next call falls through to the registry check.
            if (strConsole == "Off")
            {
                DbgTrace.TraceAlways("[CreateSlaveServer] FITC is disabled previously by Hydrogen.  Send join and reset.");
                IniWriteValue("FITC", "CloudEnable", "On", strFolder);
                OnDigitalSlave(Digital.FITC_DISABLE, 1, SlaveType.Hydrogen);
                OnDigitalSlave(Digital.FITC_DISABLE, 0, SlaveType.Hydrogen);
                return false;
            }
            int cloud = 1;

            // The registry value defaults to 1 when absent. A value of 1 returns true, 0 returns
            // false, and any other integer reaches the final return of true.
            cloud = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Crestron Electronics Inc.\UTS\", "CloudEnable", 1);
            if (cloud == 1)
            {
                return true;
            }
            else if (cloud == 0)
            {
                return false;
            }
            return bool_cloud;
        }
        /// <summary>
        /// Same registry scheme as IsCloudEnable but reads "HydrogenEnable": absent or 1 gives
        /// true, 0 gives false, and any other integer also gives true. There is no ini check and no
        /// side effect.
        /// </summary>
        private bool IsHydrogenCloudEnable()
        {
            bool bool_cloud = true;
            int cloud = 1;

            cloud = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Crestron Electronics Inc.\UTS\", "HydrogenEnable", 1);

                if (cloud == 1)
                {
                    return true;
                }
                else if (cloud == 0)
                {
                    return false;
                }
            return bool_cloud;
        }

        /// <summary>
        /// Dispatches one framed request. iIndex points just past the 8-byte header and each
        /// handler reads its payload from there. Exceptions are traced here, so OnFirmwareData
        /// still advances past the frame. Message types not listed are ignored.
        /// </summary>
        private void ProcessFirmwareRequest(IpcMsgType type, ref int iIndex, SlaveType iFlag, int iDataLen, byte[] data)
        {
            try
            {
                switch (type)
                {
                    case IpcMsgType.CreateSlaveServer:
                        // CreateSlaveServer takes only the slave type from the header and ignores
                        // the payload.
                        CreateSlaveServer(iFlag);
                        break;
                    case IpcMsgType.RequestSlaveCalibrate:
                        RequestSlaveCalibrate(data, ref iIndex, iFlag);
                        break;
                    case IpcMsgType.GenericDigital:
                            SendDigital(data, ref iIndex, iFlag);
                        break;
                    case IpcMsgType.GenericAnalog:
                            SendAnalog(data, ref iIndex, iFlag);
                        break;
                    case IpcMsgType.GenericSerial:
                            SendSerial(data, ref iIndex, iFlag);
                        break;
                    case IpcMsgType.Cmd:
                        // Cmd is the only message whose handler receives the payload length.
                        OnConsoleCmd(data, iDataLen, ref iIndex);
                        break;
                    // The slotted handlers get iFlag but do not use it: they send to every
                    // registered slave.
                    case IpcMsgType.Slotted_Digital:
                        SendDigitalSlotted(data, ref iIndex, iFlag);
                        break;
                    case IpcMsgType.Slotted_Analog:
                        SendAnalogSlotted(data, ref iIndex, iFlag);
                        break;
                    case IpcMsgType.Slotted_Serial:
                        SendSerialSlotted(data, ref iIndex, iFlag);
                        break;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("IpcServer: OnFirmwareData Exception msg:{0}, {1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Parses one frame from the receive buffer. CustParam holds the number of valid bytes and
        /// IntValue the read offset. A frame is an 8-byte header (UInt16 message type, UInt16 whose
        /// high byte is the SlaveType, Int32 payload length) followed by the payload.
        /// </summary>
        private void OnFirmwareData(object sender, SocketEventArgs args)
        {
            try
            {
                int iLen = (int)args.CustParam;
                int iIndex = args.IntValue;
                const int iHeadLen = 8;
                // With fewer than 8 unread bytes the header cannot be read. Setting
                // InsufficientLength and returning leaves IntValue where it is.
                if ((iLen - iIndex) < iHeadLen)
                {
                    args.ParseResult = ParseResult.InsufficientLength;
                    return;
                }

                byte[] data = args.Data;
                IpcMsgType type = (IpcMsgType)DH.ReadUInt16(data, ref iIndex);
                ushort usValue = DH.ReadUInt16(data, ref iIndex);
                int iDataLen = DH.ReadInt32(data, ref iIndex);
                // Example: iLen 20, IntValue 0, and a header giving iDataLen 10. After the header
                // iIndex is 8, and 12 bytes remain, which is at least 10, so parsing goes on. With
                // iDataLen 14, 12 < 14, so the frame is reported short and IntValue stays 0.
                if ((iLen - iIndex) < iDataLen)
                {
                    args.ParseResult = ParseResult.InsufficientLength;
                    return;
                }

                // Only the high byte selects the slave. For example, usValue 0x0300 gives
                // SlaveType 3, and the low byte is discarded.
                SlaveType iFlag = (SlaveType)(usValue >> 8);

                if (iFlag == SlaveType.FusionRV)
                {
                    ProcessFirmwareRequest(type, ref iIndex, iFlag, iDataLen, data);
                }
 
                else
                    ProcessFirmwareRequest(type, ref iIndex, iFlag, iDataLen, data);

                // The offset is advanced from the header's length, not from how far the handler
                // moved iIndex. A handler that reads less, reads nothing (target slave missing),
                // or throws part way through still leaves the next frame aligned. In the example
                // above, IntValue goes from 0 to 18.
                args.IntValue += iHeadLen + iDataLen;
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception on proc ipc socket data, err={0}", ex.Message);
            }
        }
        /// <summary>
        /// Payload is an Int16 command type followed by an Int32 value. Shutdown and unknown types
        /// are read and then ignored. Trace replaces the trace flags with the value and logs it at
        /// error level, so the change shows up whatever the new flags are.
        /// </summary>
        public void OnConsoleCmd(byte[] data, int iLen, ref int iIndex)
        {
            try
            {
                CmpType type = (CmpType)DH.ReadInt16(data, ref iIndex);
                int v = DH.ReadInt32(data, ref iIndex);
                switch (type)
                {
                    case CmpType.Shutdown:
                        break;
                    case CmpType.Trace:
                        DbgTrace.SetTraceFlags(v);
                        DbgTrace.TraceError("OnConsoleCmd - trace, ivalue={0}", v);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception on proc suspend msg, err={0}", ex.Message);
            }
        }
        /// <summary>
        /// Creates and registers a slave for the requested type unless one already exists. Types
        /// without a case, and the FITC or Hydrogen cases whose conditions fail, leave slave null,
        /// and nothing is registered.
        /// </summary>
        internal void CreateSlaveServer(SlaveType type)
        {
            DbgTrace.TraceAlways("CreateSlaveServer, type={0}", type);
            try
            {
                SlaveServerBase slave = null;
                // TryGetValue resets slave to null on a miss, so the switch below starts from
                // null.
                if (!m_dictSlaves.TryGetValue(type, out slave))
                {
                    switch (type)
                    {
                        case SlaveType.TSV:
                            slave = new SlaveServerTSV(this, m_mainWnd, SlaveType.TSV);
                            break;
                        case SlaveType.DmTx:
                            slave = new SlaveDmTx(this, m_mainWnd, SlaveType.DmTx);
                            break;
                        case SlaveType.FusionRV:
                            slave = new SlaveFusion(this, m_mainWnd, SlaveType.FusionRV);
                            break;
                        case SlaveType.AVBoard:
                            slave = new SlaveAVBoard(this, m_mainWnd, SlaveType.AVBoard);
                            break;
                        case SlaveType.CCSTx:
                            slave = new SlaveCCSTx(this, m_mainWnd, SlaveType.CCSTx);
                            break;
                        case SlaveType.VMK:
                            slave = new SlaveVMK(this, m_mainWnd, SlaveType.VMK);
                            break;
                        case SlaveType.RigelDock:
                            slave = new SlaveRigelDock(this, m_mainWnd, SlaveType.RigelDock);
                            break;
                        case SlaveType.SfB:
                            slave = new SlaveSfB(this, m_mainWnd, SlaveType.SfB);
                            break;
                        case SlaveType.MTRStatus:
                            // Built in a separate non-inlined method, so a load failure of
                            // SlaveMTRStatus surfaces only when this case runs.
                            slave = NewMTRStatus();
                            break;
                        case SlaveType.LogitechSync:
                            slave = new SlaveLogitechSync(this, m_mainWnd, SlaveType.LogitechSync);
                            break;
                        case SlaveType.Hydrogen:
                            DbgTrace.TraceAlways("[CreateSlaveServer]Rec request to start Hydrogen");
                            // Hydrogen needs a non-empty registry Url and HydrogenEnable not set
                            // to 0. Both values are read before branching.
                            bool haveHydrogenUrl = HaveHydrogenUrl();
                            bool hydrogenCloud = IsHydrogenCloudEnable();
                            
                                if (haveHydrogenUrl)
                                {
                                    if (hydrogenCloud)
                                    {
                                        slave = new SlaveHydrogen(this, m_mainWnd, SlaveType.Hydrogen);
                                    }
                                    else
                                    {
                                        // When Hydrogen is switched off, its status keys in
                                        // hydrogen.ini are overwritten so stale values do not
                                        // remain. CurrentStateMachine is written twice, and the
                                        // later empty string is what stays in the file.
                                        SetHydrogenString("DeviceState", " ");
                                        SetHydrogenString("HttpsRegistrationRetryInterval", " ");
                                        SetHydrogenString("IoTHeartbeatInterval", " ");
                                        SetHydrogenString("IOTUrl", " ");
                                        SetHydrogenString("CurrentStateMachine", " ");
                                        SetHydrogenString("Online", "0");
                                        SetHydrogenString("CurrentStateMachine", "");
                                        SetHydrogenString("DFind", "");
                                        DbgTrace.TraceAlways("[CreateSlaveServer]Hydrogen is disable.");
                                    }
                                }
                                else
                                {
                                    DbgTrace.TraceAlways("[CreateSlaveServer]Rec request to start Hydrogen but URL is not found.");
                                }
                            break;
                        case SlaveType.FWTestRunner:
                            slave = new FWTestRunner(this, m_mainWnd, SlaveType.FWTestRunner);
                            break;
                        case SlaveType.FITC:
                            DbgTrace.TraceAlways("[CreateSlaveServer]Rec request to start FITC");
                            // All four checks run before branching, so IsCloudEnable's one-time
                            // reset of an "Off" console.ini flag and its firmware pulse happen
                            // even when no URL is set.
                            bool haveUrl = HaveFITCUrl();
                            bool secure_mode = IsSecureMode();
                            bool fusion_disable = IsFusionDisable();
                            bool cloud = IsCloudEnable();
                            
                            if (haveUrl)
                            {
                                if (cloud)
                                {
                                    // FITC starts only with a usable URL, cloud enabled, secure
                                    // mode off, and no FITC/Disable entry in console.ini. The
                                    // trace below records which of these blocked it.
                                    if ((!secure_mode) && (!fusion_disable))
                                    {
                                        slave = new SlaveFITC(this, m_mainWnd, SlaveType.FITC);
                                    }
                                    else
                                    {
                                        DbgTrace.TraceAlways("[CreateSlaveServer]FITC not started, HaveFITCUrl={0}  IsSecureMode={1} IsFusionDisable {2}", haveUrl.ToString(), secure_mode.ToString(), fusion_disable.ToString());
                                    }
                                }
                                else
                                {
                                    DbgTrace.TraceAlways("[CreateSlaveServer]CloudEnable is set to false. FITC or Cloud registration will not run.");
                                }
                            }
                            else
                            {
                                DbgTrace.TraceAlways("[CreateSlaveServer]FITC URL not set or set to MyCrestron. FITC or Cloud registration will not run.");
                            }
                            break;
                        case SlaveType.UCPR:
                            slave = new SlaveUCPR(this, m_mainWnd, SlaveType.UCPR);
                            break;
                        case SlaveType.HuddlySlave:
                            DbgTrace.TraceAlways("Huddly: case SlaveType.HuddlySlave:");
                            slave = new HuddlyDotNetSlave(this, m_mainWnd, SlaveType.HuddlySlave);
                            break;
                        case SlaveType.JabraSlave:
                            DbgTrace.TraceAlways("Jabra: case SlaveType.JabraSlave:");
                            slave = new JabraSlave(this, m_mainWnd, SlaveType.JabraSlave);
                            break;
                        case SlaveType.OccupancySensorSlave:
                            DbgTrace.TraceAlways("OccupancySensor: case SlaveType.OccupancySensorSlave:");
                            slave = new OccupancySensorSlave(this, m_mainWnd, SlaveType.OccupancySensorSlave);
                            break;
                        case SlaveType.CRSlave:
                            slave = new SlaveCR(this, m_mainWnd, SlaveType.CRSlave);
                            break;
                        case SlaveType.DetectDevice:
                            slave = new DetectDevice(this, m_mainWnd, SlaveType.DetectDevice);
                            break;
                        case SlaveType.Videobar70Slv:
                            DbgTrace.TraceAlways("Videobar70Slv: case SlaveType.Videobar70Slv:");
                            slave = new Videobar70Slv(this, m_mainWnd, SlaveType.Videobar70Slv);
                            break;
                    }

                    // The slave is added before Initialize. If Initialize throws, the entry stays
                    // in the table and later create requests for this type are skipped.
                    if (slave != null)
                    {
                        m_dictSlaves.Add(type, slave);
                        slave.Initialize();
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception OnCreateSlaveServer, err={0}", ex.Message);
            }
        }

        /// <summary>
        /// Kept out of CreateSlaveServer: SlaveMTRStatus holds an EventLogWatcher, and a runtime
        /// without the event log API fails to load it; that must not keep the other slaves from
        /// being created.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private SlaveServerBase NewMTRStatus()
        {
            return new SlaveMTRStatus(this, m_mainWnd, SlaveType.MTRStatus);
        }

        /// <summary>
        /// Payload is three Int32 values: left, top and start. They are read only when the target
        /// slave exists; otherwise the payload is left unread and OnFirmwareData skips it by
        /// length.
        /// </summary>
        internal void RequestSlaveCalibrate(byte[] buf, ref int iIndex, SlaveType type)
        {
            try
            {
                SlaveServerBase slave;
                if (m_dictSlaves.TryGetValue(type, out slave))
                {
                    int left = DH.ReadInt32(buf, ref iIndex);
                    int top = DH.ReadInt32(buf, ref iIndex);
                    int start = DH.ReadInt32(buf, ref iIndex);
                    DbgTrace.TraceAlways("RequestSlaveCalibrate, left={0}, top={1}, start={2}", left, top, start);
                    slave.RequestCalibration(left, top, start);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception RequestSlaveCalibrate, err={0}", ex.Message);
            }
        }
        /// <summary>
        /// Payload is an Int32 join followed by an Int16 value. If no slave of the header's type is
        /// registered, the message is dropped without a trace.
        /// </summary>
        private void SendDigital(byte[] buf, ref int iIndex, SlaveType type)
        {
            SlaveServerBase slave;
            int iJoin = 0;
            short iValue = 0;
            try
            {
                if (m_dictSlaves.TryGetValue(type, out slave))
                {
                    iJoin = DH.ReadInt32(buf, ref iIndex);
                    iValue = DH.ReadInt16(buf, ref iIndex);
                    DbgTrace.TraceVerbose("IpcServer: SendDigital From firmware, join={0}, value={1}, target={2}", iJoin, iValue, type.ToString());
                    slave.SendDigital(iJoin, iValue);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("IpcServer: SendDigital SlaveType:{0} iJoin:{1} iValue:{2}, Exception msg:{3}, {4}",
                                     type, iJoin, iValue, ex.Message, ex.StackTrace);
            }
        }
        /// <summary>
        /// Same 6-byte layout as SendDigital: Int32 join and Int16 value, passed unchanged to the
        /// slave's SendAnalog.
        /// </summary>
        private void SendAnalog(byte[] buf, ref int iIndex, SlaveType type)
        {
            SlaveServerBase slave;
            int iJoin = 0;
            short iValue = 0;
            try
            {
                if (m_dictSlaves.TryGetValue(type, out slave))
                {
                    iJoin = DH.ReadInt32(buf, ref iIndex);
                    iValue = DH.ReadInt16(buf, ref iIndex);
                    DbgTrace.TraceVerbose("IpcServer: SendAnalog From firmware, join={0},value={1}, target={2}", iJoin, iValue, type.ToString());
                    slave.SendAnalog(iJoin, iValue);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("IpcServer: SendAnalog SlaveType:{0} iJoin:{1} iValue:{2}, Exception msg:{3}, {4}",
                                     type, iJoin, iValue, ex.Message, ex.StackTrace);
            }
        }
        /// <summary>
        /// Payload is an Int32 join, an Int16 length, then that many bytes of string. A length of
        /// zero or less skips the read and sends an empty string.
        /// </summary>
        private void SendSerial(byte[] buf, ref int iIndex, SlaveType type)
        {
            SlaveServerBase slave;
            int iJoin = 0;
            short iLen = 0;
            string strValue = "";
            try
            {
                if (m_dictSlaves.TryGetValue(type, out slave))
                {
                    iJoin = DH.ReadInt32(buf, ref iIndex);
                    iLen = DH.ReadInt16(buf, ref iIndex);
                    if (iLen > 0)
                    {
                        strValue = DH.ReadString(buf, ref iIndex, iLen);
                    }
                    DbgTrace.TraceVerbose("Serial from firmware, join={0},value={1}, target={2}", iJoin, strValue, type.ToString());
                    slave.SendSerial(iJoin, strValue);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("IpcServer: SendSerial SlaveType:{0} iJoin:{1} iLen:{2} strValue:{3}, Exception msg:{4}, {5}",
                                     type, iJoin, iLen, strValue, ex.Message, ex.StackTrace);
            }
        }
        /// <summary>
        /// Payload starts with a one-byte slot count (0 to 255) and that many slot bytes, then an
        /// Int32 join and Int16 value. There is no try block here, so a short buffer throws into
        /// ProcessFirmwareRequest's handler.
        /// </summary>
        private void SendDigitalSlotted(byte[] buf, ref int iIndex, SlaveType type)
        {
            // This function is for slotted values.  Those are slot configurable versions of a generic join that can be mapped to work with any slave.
            List<byte> slots = new List<byte>();
            int count = DH.ReadByte(buf, ref iIndex);
            for (int i = 0; i < count; i++)
            {
                byte slot = DH.ReadByte(buf, ref iIndex);
                slots.Add(slot);
            }
            int iJoin = DH.ReadInt32(buf, ref iIndex);
            short iValue = DH.ReadInt16(buf, ref iIndex);

            DbgTrace.TraceVerbose("Slotted Digital from firmware, join={0}, value={1}, Slots={2}", iJoin, iValue, slots.ToString());

            // Every registered slave receives the value and the slot list; each slave's handler
            // decides whether any slot applies to it.
            foreach (SlaveServerBase slave in m_dictSlaves.Values)
            {
                slave.OnSlottedDigitalFromFirmware(iJoin, iValue, slots);
            }
        }
        /// <summary>
        /// Same layout and broadcast as SendDigitalSlotted, with the value sent to each slave's
        /// analog handler.
        /// </summary>
        private void SendAnalogSlotted(byte[] buf, ref int iIndex, SlaveType type)
        {
            // This function is for slotted values.  Those are slot configurable versions of a generic join that can be mapped to work with any slave.
            List<byte> slots = new List<byte>();
            int count = DH.ReadByte(buf, ref iIndex);
            for (int i = 0; i < count; i++)
            {
                byte slot = DH.ReadByte(buf, ref iIndex);
                slots.Add(slot);
            }
            int iJoin = DH.ReadInt32(buf, ref iIndex);
            short iValue = DH.ReadInt16(buf, ref iIndex);

            DbgTrace.TraceVerbose("Slotted Analog from firmware, join={0}, value={1}, Slots={2}", iJoin, iValue, slots.ToString());

            foreach (SlaveServerBase slave in m_dictSlaves.Values)
            {
                slave.OnSlottedAnalogFromFirmware(iJoin, iValue, slots);
            }
        }
        /// <summary>
        /// Slot list as in SendDigitalSlotted, then a serial payload laid out as in SendSerial:
        /// Int32 join, Int16 length, string bytes. A length of zero or less gives an empty string.
        /// </summary>
        private void SendSerialSlotted(byte[] buf, ref int iIndex, SlaveType type)
        {
            // This function is for slotted values.  Those are slot configurable versions of a generic join that can be mapped to work with any slave.
            List<byte> slots = new List<byte>();
            int count = DH.ReadByte(buf, ref iIndex);
            for (int i = 0; i < count; i++)
            {
                byte slot = DH.ReadByte(buf, ref iIndex);
                slots.Add(slot);
            }
            int iJoin = DH.ReadInt32(buf, ref iIndex);
            short iLen = DH.ReadInt16(buf, ref iIndex);
            string strValue = "";
            if (iLen > 0)
            {
                strValue = DH.ReadString(buf, ref iIndex, iLen);
            }

            DbgTrace.TraceVerbose("Slotted Serial from firmware, join={0}, value={1}, Slots={2}", iJoin, strValue, slots.ToString());

            foreach (SlaveServerBase slave in m_dictSlaves.Values)
            {
                slave.OnSlottedSerialFromFirmware(iJoin, strValue, slots);
            }
        }
        /// <summary>
        /// Reads URL from the FITC section of fitc.ini in the settings folder, located as in
        /// IsFusionDisable.
        /// </summary>
        private bool HaveFITCUrl()
        {
            bool haveUrl = false;

            string strFolder = string.Empty;
            strFolder = System.Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");
            if (strFolder == null)
            {
                strFolder = @"D:\SETTINGS\";
            }

            strFolder += @"\fitc.ini";
            string value = IniReadValue("FITC", "URL", strFolder);
            // An empty URL, or one containing api.my.crestron.com, counts as no URL, so the FITC
            // slave is not created for that endpoint.
            if (value.Length > 0 && !value.Contains("api.my.crestron.com"))
            {
                haveUrl = true;
            }

            return haveUrl;
        }
        /// <summary>
        /// Wraps the Win32 GetPrivateProfileString call. The default is "", so a missing file,
        /// section or key returns an empty string, never null. Values longer than the 255-character
        /// buffer come back truncated.
        /// </summary>
        private string IniReadValue(string Section, string Key, string path)
        {
            StringBuilder temp = new StringBuilder(255);
            Win32.PInvoke.GetPrivateProfileString(Section, Key, "", temp, 255, path);
            return temp.ToString();
        }
        /// <summary>
        /// Registry.GetValue returns null when the key itself is missing and the "" default when
        /// only the value is missing; the check below treats both as no URL.
        /// </summary>
        private bool HaveHydrogenUrl()
        {
            bool haveUrl = false;
            string value = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Crestron Electronics Inc.\UTS\Hydrogen", "Url", "");
            if ((value != null) && (value.Length > 0))
            {
                haveUrl = true;
            }

            return haveUrl;
        }
        /// <summary>
        /// Writes a key into the Details section of hydrogen.ini. Unlike the other lookups, this
        /// falls back to the current directory "." when CRESTRON_SETTINGS is unset. Returns the
        /// Win32 write result.
        /// </summary>
        public bool SetHydrogenString(string key, string value)
        {
            string strFolder = string.Empty;
            strFolder = System.Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");
            if (strFolder == null)
            {
                strFolder = ".";
            }

            strFolder += @"\hydrogen.ini";

            return IniWriteValue("Details", key, value, strFolder);
        }

        /// <summary>
        /// Thin wrapper over WritePrivateProfileString, which creates the file, section or key as
        /// needed. False means the write failed.
        /// </summary>
        public bool IniWriteValue(string Section, string Key, string value, string path)
        {
            bool rc = Win32.PInvoke.WritePrivateProfileString(Section, Key, value, path);
            return rc;
        }

        /// <summary>
        /// Builds a TxDStart message for firmware: UInt16 type, a byte for the source slave, a byte
        /// for the signal type, and an Int32 zero length. That is the 8-byte header layout
        /// OnFirmwareData parses.
        /// </summary>
        internal void OnSlaveUpdateRequest(SlaveType iSrcId)
        {
            byte[] buf = new byte[256];
            int iLen = 0;
            // Packing starts at offset 5, so the header occupies bytes 5 to 12. The length passed
            // to SendData is iLen - 5, which is 8, the header size.
            iLen += 5;
            DH.PackInt16(buf, ref iLen, (ushort)IpcMsgType.TxDStart);
            DH.PackByte(buf, ref iLen, (byte)iSrcId);
            DH.PackByte(buf, ref iLen, (byte)sigTypes.Undefined);
            DH.PackInt32(buf, ref iLen, 0);
            // There is no null check on m_ipcFirmware here, unlike the On*Slave methods, so this
            // call needs a connected firmware.
            m_ipcFirmware.SendData(buf, iLen - 5, (int)TcpPort.IPC_SlaveMgr);
            DbgTrace.TraceAlways("OnSlaveUpdateRequest, slave={0}", iSrcId.ToString());
        }
        internal void OnEndofUpdateSlave(int iPort)
        {
        }

        /// <summary>
        /// Sends a digital join value from a slave to firmware, tagged with the slave's type as one
        /// byte. A non-null slots list selects the slotted overload. With no firmware connected the
        /// value is dropped.
        /// </summary>
        internal void OnDigitalSlave(Digital iJoin, short iValue, SlaveType iSrcId, List<byte> slots = null)
        {
            try
            {
                if (m_ipcFirmware != null)
                {
                    if (slots != null)
                    {
                        m_ipcFirmware.SendDigital(slots, (int)iJoin, iValue, (byte)iSrcId);
                    }
                    else
                    {
                        m_ipcFirmware.SendDigital((int)iJoin, iValue, (byte)iSrcId);
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception - OnDigitalSlave, err={0}", ex.Message);
            }
        }
        /// <summary>
        /// Analog counterpart of OnDigitalSlave, with the same null-firmware and slots rules.
        /// </summary>
        internal void OnAnalogSlave(Analog iJoin, short iValue, SlaveType iSrcId, List<byte> slots = null)
        {
            try
            {
                if (m_ipcFirmware != null)
                {
                    if (slots != null)
                    {
                        m_ipcFirmware.SendAnalog(slots, (int)iJoin, iValue, (byte)iSrcId);
                    }
                    else
                    {
                        m_ipcFirmware.SendAnalog((int)iJoin, iValue, (byte)iSrcId);
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception - OnAnalogSlave, err={0}", ex.Message);
            }
        }
        /// <summary>
        /// Serial counterpart of OnDigitalSlave, with the same null-firmware and slots rules.
        /// </summary>
        internal void OnSerialSlave(Serial iJoin, string strValue, SlaveType iSrcId, List<byte> slots = null)
        {
            try
            {
                if (m_ipcFirmware != null)
                {
                    if (slots != null)
                    {
                        m_ipcFirmware.SendSerial(slots, (int)iJoin, strValue, (byte)iSrcId);
                    }
                    else
                    {
                        m_ipcFirmware.SendSerial((int)iJoin, strValue, (byte)iSrcId);
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception - OnSerialSlave, err={0}", ex.Message);
            }
        }
        /// <summary>
        /// Returns the registered slave for the type, or null if none has been created.
        /// </summary>
        internal SlaveServerBase GetSlave(SlaveType type)
        {
            SlaveServerBase slave;
            if (m_dictSlaves.TryGetValue(type, out slave))
            {
                return slave;
            }
            return null;
        }
        /// <summary>
        /// Matches against the enum name of each registered type. The comparison is exact and
        /// case-sensitive, and a name not matching any registered type returns null.
        /// </summary>
        internal SlaveServerBase GetSlave(string strSlaveName)
        {
            try
            {
                foreach (var slave in m_dictSlaves)
                {
                    if (slave.Key.ToString() == strSlaveName)
                    {
                        return slave.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to dispose MpTcpServer, err={0}", ex.Message);
            }
            return null;
        }
        /// <summary>
        /// True only while a firmware connection is held, which is also the condition for outbound
        /// values to be sent.
        /// </summary>
        public bool FirmwareConnected()
        {
            if (m_ipcFirmware != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Appends the enum name of each registered type to the caller's list without clearing it
        /// first.
        /// </summary>
        internal void GetSlaves(ref List<string> str)
        {
            try
            {
                foreach (var slave in m_dictSlaves)
                {
                    str.Add(slave.Key.ToString());
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to dispose MpTcpServer, err={0}", ex.Message);
            }
        }
    }
}
