/*
 * Connects to a local IPC socket on the loopback address, decodes the framed messages it receives,
 * and sends digital, analog and serial join values back over it. Initialize must run first. It
 * stores the UtsUpgradeManager, creates the socket and subscribes OnSocketEvent, which passes data
 * to OnData and reports connection to the manager. OnData reads an 8-byte header, hands the
 * payload to a per-type handler that reads its fields with DH, and then moves the socket's read
 * offset past the whole packet. Only serial messages and the connect event reach the manager;
 * digital and analog input is only traced, and console commands change trace settings.
 */
#region

using System;
using Crestron.Net.Socket;
using Crestron.Net.Utils.Win32;
using UtsWebUpgrader.Manager;
using UtsWebUpgrader.Trace;

#endregion

namespace UtsWebUpgrader.IPC
{
    internal class IpcClient
    {
        /// <summary>
        /// Null until Initialize runs and again after Dispose; every Send method dereferences it,
        /// so a call outside that window throws inside its try block and is only traced.
        /// </summary>
        CnTcpCipClientSocketPseudo m_clientSocket;
        /// <summary>
        /// Receives connect notifications and serial strings; it is set before the socket is
        /// created, so no event can see it unset.
        /// </summary>
        UtsUpgradeManager m_pUpdateMgr;

        public void Dispose()
        {
            if (m_clientSocket != null)
            {
                m_clientSocket.Dispose();
                // Clearing the field makes a second Dispose call do nothing.
                m_clientSocket = null;
            }
        }

        public void Initialize(UtsUpgradeManager mgr)
        {
            m_pUpdateMgr = mgr;
            try
            {
                m_clientSocket = new CnTcpCipClientSocketPseudo();
                // The socket may make up to 30 connection attempts.
                m_clientSocket.ConnectRetrialCountMax = 30;
                // The handler is attached before Initialize starts the connection, so the
                // Connected event can reach OnIpcConnect.
                m_clientSocket.SocketEvent += OnSocketEvent;
                m_clientSocket.Initialize("127.0.0.1", (int)TcpPort.IPC_Update);
            }
            catch (Exception ex)
            {
                // Setup errors are traced and not rethrown to the caller.
                UpdateTrace.TraceAlways("Failed to initialize test client, err={0}", ex.Message.ToString());
            }
        }

        private void OnSocketEvent(object sender, SocketEventArgs arg)
        {
            try
            {
                switch (arg.SocketEventType)
                {
                    case SocketEventType.Data:
                        OnData(sender, arg);
                        break;
                    case SocketEventType.Connected:
                        // The manager is told before the trace line is written.
                        m_pUpdateMgr.OnIpcConnect();
                        UpdateTrace.TraceAlways("Streaming socket connected");
                        break;
                    case SocketEventType.Disconnected:
                        UpdateTrace.TraceAlways("Streaming socket disconnected");
                        break;
                } // end switch
            } // end try
            catch (Exception e)
            {
                UpdateTrace.TraceAlways("Exception on proc OnSocketEvent, err={0}", e.Message);
            }
        } // end OnSocketEvent

        private void OnData(object sender, SocketEventArgs args)
        {
            try
            {
                // CustParam is treated as the end of valid data in the buffer and IntValue as the
                // current read position.
                int iLength = (int)args.CustParam;
                int iOffset = args.IntValue;
                // The header is 8 bytes: a 16-bit message type, a 16-bit target and a 32-bit
                // payload length. For example, with length 20 and offset 14 only 6 bytes remain,
                // so the packet is marked incomplete and IntValue is left unchanged.
                if (iLength - iOffset < 8)
                {
                    // Incomplete packet
                    args.ParseResult = ParseResult.IncompletePacket;
                    return;
                } // end if

                byte[] buf = args.Data;

                IpcMsgType type = (IpcMsgType)DH.ReadUInt16(buf, ref iOffset);
                ushort usTarget = DH.ReadUInt16(buf, ref iOffset);
                int iHdLen = DH.ReadInt32(buf, ref iOffset);
                // After the header is read, iOffset is 8 bytes further on, so this checks that the
                // whole payload given by iHdLen is already in the buffer.
                if (iLength - iOffset < iHdLen)
                {
                    // Incomplete packet
                    args.ParseResult = ParseResult.IncompletePacket;
                    return;
                } // end if
                switch (type)
                {
                    case IpcMsgType.GenericDigital:
                        {
                            // The high byte of the target selects the module and the low byte is
                            // dropped; for example, target 0x0305 gives module value 3.
                            OnDigital(buf, ref iOffset, (ModuleType)(usTarget >> 8));
                            break;
                        }
                    case IpcMsgType.GenericAnalog:
                        {
                            OnAnalog(buf, ref iOffset, (ModuleType)(usTarget >> 8));
                            break;
                        }
                    case IpcMsgType.GenericSerial:
                        {
                            OnSerial(buf, ref iOffset, (ModuleType)(usTarget >> 8));
                            break;
                        }
                    case IpcMsgType.Cmd:
                        {
                            OnConsoleCmd(buf, iHdLen, ref iOffset);
                            break;
                        }
                    // Unknown types are not read, but the offset step below still skips them.
                    default:
                        break;
                }   // end switch

                // The offset moves by header plus declared length, not by what the handler read,
                // so the next packet starts at the right place. For example, IntValue 0 with
                // iHdLen 6 puts the next packet at 14.
                args.IntValue += 8 + iHdLen;
                // Slide index to end of packet
            }   // end try
            catch (Exception e)
            {
                UpdateTrace.TraceCritical("Exception on OnData, err={0}", e.Message);
            }   // end catch
        } // end OnData

        //console cmd
        public void OnConsoleCmd(byte[] data, int iLen, ref int iIndex)
        {
            try
            {
                // The payload starts with a 16-bit command type followed by a 32-bit value.
                CmpType cType = (CmpType)DH.ReadInt16(data, ref iIndex);
                int iValue = DH.ReadInt32(data, ref iIndex);

                switch (cType)
                {
                    default:
                        break;
                    case CmpType.Trace:
                        {
                            // The value is applied in memory first. It is then written to the
                            // Update/TraceFlag entry of ~Debug.ini, the same entry UpdateTrace's
                            // static constructor reads, so the trace level carries over to the
                            // next start.
                            UpdateTrace.SetTraceFlags(iValue);
                            UpdateTrace.TraceCritical("OnConsoleCmd - trace, ivalue={0}", iValue);

                            string strFile = Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");
                            strFile += "\\~Debug.ini";
                            PInvoke.WritePrivateProfileString("Update", "TraceFlag", iValue.ToString(), strFile);
                            break;
                        }

                    //for shutdown command and module isn't used by the process, do nothing
                    case CmpType.Shutdown:
                        {                            
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                UpdateTrace.TraceCritical("Exception on proc suspend msg, err={0}", e.Message);
            }
        } // end OnConsoleCmd

        //NOTE: handle the IPC data from below GUI
        //digital 
        private void OnDigital(byte[] buf, ref int iIndex, ModuleType type)
        {
            // A digital payload is a 32-bit join and a 16-bit value, 6 bytes in all.
            int join = DH.ReadInt32(buf, ref iIndex);
            short value = DH.ReadInt16(buf, ref iIndex);
            UpdateTrace.TraceDetail("Digital from firmware, join={0},value={1}, target={2}", join, value, type.ToString());
        }

        //analog 
        private void OnAnalog(byte[] buf, ref int iIndex, ModuleType type)
        {
            int join = DH.ReadInt32(buf, ref iIndex);
            short value = DH.ReadInt16(buf, ref iIndex);
            UpdateTrace.TraceDetail("Analog from firmware, join={0},value={1}, target={2}", join, value, type.ToString());
        }

        //serial 
        private void OnSerial(byte[] buf, ref int iIndex, ModuleType type)
        {
            int join = DH.ReadInt32(buf, ref iIndex);
            // A serial payload is a 32-bit join, a 16-bit byte count and that many bytes of text;
            // the count is passed on to the manager with the string.
            ushort usLen = DH.ReadUInt16(buf, ref iIndex);
            string value = DH.ReadString(buf, ref iIndex, usLen);
            UpdateTrace.TraceDetail("Serial from firmware, join={0},value={1}, target={2}", join, value, type.ToString());

            m_pUpdateMgr.OnSerial(join, value, usLen);
        }

        internal void SendDigital(Digital iJoin, short iValue)
        {
            try
            {
                // The join enum is cast to its integer join number.
                m_clientSocket.SendDigital((int)iJoin, iValue, 0);
                UpdateTrace.TraceDetail("SendDigital, join={0}, value={1}", iJoin, iValue);
            }
            catch (Exception e)
            {
                UpdateTrace.TraceCritical("Exception - OnDigitalSlave, err={0}", e.Message);
            }
        }

        internal void SendAnalog(Analog iJoin, short iValue)
        {
            try
            {
                m_clientSocket.SendAnalog((int)iJoin, iValue, 0);
                UpdateTrace.TraceDebug("SendAnalog, join={0}, value={1}", iJoin, iValue);
            }
            catch (Exception e)
            {
                UpdateTrace.TraceCritical("Exception - OnAnalogSlave, err={0}", e.Message);
            }
        }

        internal void SendSerial(Serial iJoin, string strValue)
        {
            try
            {
                m_clientSocket.SendSerial((int)iJoin, strValue, 0);
                UpdateTrace.TraceDetail("SendSerial, join={0}, value={1}", iJoin, strValue);
            }
            catch (Exception e)
            {
                UpdateTrace.TraceCritical("Exception - OnSerialSlave, err={0}", e.Message);
            }
        }
    }
}
