using System;
using Crestron.Net.Utils;

namespace Crestron.Net.Socket {

    /// <summary>
    /// CnCipServerSocket represents the connection between cip client and user application.
    /// </summary>
	public class CnCipServerSocket : CnCipSocket
	{
	    /// <summary>
	    /// The constructor does not hook the parser. Initialize must be called afterwards, or
	    /// OnCipEvent never runs.
	    /// </summary>
	    internal CnCipServerSocket(CnTcpSocket socket)
		{
            m_parent = socket;
		}

		internal void Initialize()
		{
            m_parent.Parser.CipEvent += OnCipEvent;
		}

        /// <summary>
        /// Release unmanaged resource.
        /// </summary>
        public void Dispose()
        {
            // CIP Device - Connected - send disconnect
            if (m_bCipConnected)
            {
                // Only a peer that completed the CIP connect is told about the shutdown, and the
                // request always gives ControlSystemReboot as the reason.
                SendDisconnectRequest();
            }
        }

        #region Receive Functions

        private void OnCipEvent(object sender, TcpCipEventArgs args)
        {
            // Parser events that arrive before Connect or ConnectDhcp has finished are dropped.
            if (m_bCipConnected == false)
            {
                return;
            }
            try
            {
                // Stamps the parent's host address so subscribers can tell which device the event
                // came from.
                args.DeviceAddr = m_parent.IpHost;
                m_parent.Dispatch(args);
            }
            catch (Exception err)
            {
                // Exceptions from subscribers are traced and swallowed so they do not stop the
                // parser.
                DbgTrace.TraceAlways("Exception CnTcpCipServerSocket-OnCipEvent, err={0}", new object[] { err.Message });
            }
        }

        /// <summary>
        /// Parses the incoming data for Cip and Cnt data.
        /// We don't transfer data hear as raw data during this event.
        /// We decode the data as an event and trigger this event
        /// with a custom data type that has a small code and a value for small data.
        /// </summary>
        /// <param name="buf">a big buffer with all the incomming stream data.</param>
        /// <param name="iIndex">the current index of the big scan to start scanning from.</param>
        /// <param name="iTotalBytes">total bytes still left to be scanned.</param>
        /// <returns>ParseResult - the current reult of scanning for Cip packets.</returns>
        internal ParseResult ParsePacket(byte[] buf, ref int iIndex, int iTotalBytes)
        {
            // Marks the packet start. The reset at the end uses it to step past the whole packet,
            // however much the chosen branch consumed.
            var iPacketIndex = iIndex;

            // packet type: CIP Connect/Connect-Response, Cip Disconnect-Request/Response, Data
            TcpCipHeader header;
            ParseResult nState = m_parent.Parser.ParseTcpCipHeader(buf, ref iIndex, iTotalBytes, out header);
            if (nState != ParseResult.Ok)
            {
                // On any non-Ok header result, this returns before the reset below, leaving iIndex
                // wherever the header parser stopped.
                return nState;
            }

            switch (header.Type)
            {
                case TcpCipPacketType.Connect: // TSW Connect-Request
                    {
                        nState = ParseTcpCipConnect(buf, ref iIndex, iTotalBytes);
                        break;
                    }
                case TcpCipPacketType.ConnectDhcp:
                    {
                        nState = ParseTcpCipConnectDhcp(buf, ref iIndex, iTotalBytes);
                        break;
                    }
                case TcpCipPacketType.Disconnect:
                    {
                        DH.ReadInt16(buf, ref iIndex);
                        nState = ParseCipDisconnect(buf, ref iIndex, ref header);
                        break;
                    }
                case TcpCipPacketType.Data:
                    {
                        DH.ReadInt16(buf, ref iIndex); // current iIndex within cip2 payload
                        nState = ParseData(buf, ref iIndex, ref header, iTotalBytes);
                        break;
                    }
                case TcpCipPacketType.ProgramReady:
                    {
                        nState = ParseProgramReady(buf, ref iIndex);
                        break;
                    }

                case TcpCipPacketType.HeartbeatRequest:
                    {
                        DH.ReadInt16(buf, ref iIndex);
                        m_parent.OnHeartbeat();
                        break;
                    }

                case TcpCipPacketType.SocketNotLicensed:
                    {
                        nState = ParseFITCNotLicensed(buf, ref iIndex, iTotalBytes);
                        break;
                    }
                case TcpCipPacketType.FITCRedirect:
                    {
                        nState = ParseFITCRedirect(buf, ref iIndex, iTotalBytes);
                        break;
                    }
                default:
                    // Unknown packet types are not parsed but are still skipped by the reset
                    // below, so the next packet stays aligned.
                    break;

            }
            //reset iIndex to start of the next packet
            iIndex = iPacketIndex + 3 + header.PacketLen;
            return nState;
        }

        private ParseResult ParseProgramReady(byte[] buf, ref int iIndex)
        {
            var bReady = DH.ReadByte(buf, ref iIndex);

            //send out the event
            DbgTrace.TraceAlways("Program ready={0}", new object[] { bReady });
            var eargs = new TcpCipEventArgs(TcpCipEventType.ProgramReady, bReady);
            m_parent.Dispatch(eargs);

            return ParseResult.Ok;
        }

        private ParseResult ParseTcpCipConnect(byte[] buf, ref int iIndex, int iTotalBytes)
        {
            var iIpId = -1;
            // The parser writes m_connectMode through ref as a side effect of a successful
            // connect.
            var nState = m_parent.Parser.ParseTcpCipConnect(buf, ref iIndex, ref iIpId, ref m_connectMode);

            if (nState == ParseResult.Ok)
            {
                OnCipConnected(iIpId);
            }

            return nState;
        }

        private ParseResult ParseTcpCipConnectDhcp(byte[] buf, ref int iIndex, int iTotalBytes)
        {
            var iIpId = -1;
            var nState = m_parent.Parser.ParseTcpCipConnectDhcp(buf, ref iIndex, ref iIpId, ref m_connectMode);

            if (nState == ParseResult.Ok)
            {
                OnCipConnected(iIpId);
            }

            return nState;
        }

        private void OnCipConnected(int iIpId)
        {
            DbgTrace.TraceAlways("Cip connected, id={0}, time={1}", new object[]
				                                                           {
				                                                               iIpId, DateTime.Now.ToLongTimeString()
				                                                           });

            // Order matters. The response and the Connect dispatch happen before m_bCipConnected
            // is set, so OnCipEvent still drops parser events during this window.
            SendConnectResponse();

            var args2 = new TcpCipEventArgs(TcpCipEventType.Connect, iIpId);
            args2.DeviceAddr = m_parent.IpHost;
            DoDispatch(this, args2);
            m_iIpId = iIpId;
            m_bCipConnected = true;
        }

        private ParseResult ParseCipDisconnect(byte[] buf, ref int iIndex, ref TcpCipHeader header)
        {
            //make sure we have enough iTotalBytes.
            if (header.PacketLen == 3)
            {
                // Only a PacketLen of exactly 3 is acted on. Other lengths return Ok with no
                // response and no state change. The reason value is read only to advance iIndex.
                var tmpreason = (TcpCipDisconnectReason)DH.ReadInt16(buf, ref iIndex);

                // Currently, disconnect reason code has no meanings, just ignore it.

                SendDisconnectResponse();

                // The disconnect response is sent before the parent is flagged as disconnected.
                m_parent.Connected = false;

                // send out disconnect event
                TcpCipEventArgs eargs = new TcpCipEventArgs(TcpCipEventType.Disconnect, m_iIpId);
                eargs.DeviceAddr = m_parent.IpHost;
                m_parent.Dispatch(eargs);
                DbgTrace.TraceAlways("Cip disconnected, id={0}", new object[] { m_iIpId });
                // On a CnTcpServerCipClientSocket parent this call is overridden as a no-op, so
                // whether a retry timer starts depends on the parent type.
                m_parent.RestartRetrialTime(RetrialTimerInterval.CipConnectFailed, -1);
            }
            return ParseResult.Ok;
        }

        private ParseResult ParseData(byte[] buf, ref int iIndex, ref TcpCipHeader header, int iTotalBytes)
        {
            return m_parent.Parser.ParseCntData(buf, ref iIndex, iTotalBytes, ref header, m_iIpId);
        }

        private ParseResult ParseFITCNotLicensed(byte[] buf, ref int iIndex, int iTotalBytes)
        {
            return m_parent.Parser.ParseFITCNotLicensed(buf, ref iIndex, iTotalBytes);
        }

        private ParseResult ParseFITCRedirect(byte[] buf, ref int iIndex, int iTotalBytes)
        {
            return m_parent.Parser.ParseFITCRedirect(buf, ref iIndex, iTotalBytes);
        }
        #endregion

        #region Send Functions

        internal void SendProgramReady()
        {
            int iIndex = 0;
            // The packer advances iIndex to the packed length, and only that many bytes of buf go
            // into the message.
            var buf = CnsPacker.PackCipProgramReady(ref iIndex);

            DbgTrace.TraceAlways("Send program ready to cip client");
            m_parent.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iIndex));
        }

        internal void SendConnectResponse()
        {
            int iIndex = 0;
            // The connect response is always packed with zero for both values.
            var buf = CnsPacker.PackCipConnectResponse(0, 0, ref iIndex);
            m_parent.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iIndex));
        }

        internal void SendDisconnectResponse()
        {
            var iIndex = 0;
            var buf = CnsPacker.PackCipDisconnectResponse(0, ref iIndex);
            m_parent.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iIndex));
        }

        internal void SendDisconnectRequest()
        {
            int iIndex = 0;
            var buf = CnsPacker.PackCipDisconnect(0, ref iIndex, TcpCipDisconnectReason.ControlSystemReboot);
            m_parent.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iIndex));
        }

        /// <summary>
        /// Sends a synthetic CIP 'clear all' operation to the remote device.
        /// </summary>
        public void SendClearAll()
        {
            var iIndex = 0;
            // ClearAll and ClearAllEOU use the same packer and differ only in the command type.
            var buf = CnsPacker.PackCipClearAll(0, ref iIndex, CntCmdType.ClearAll);
            m_parent.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iIndex));
        }

        /// <summary>
        /// Sends a CIP 'clear all with EOU' operation to the remote device.
        /// </summary>
        public void SendClearAllEOU()
        {
            var iIndex = 0;
            var buf = CnsPacker.PackCipClearAll(0, ref iIndex, CntCmdType.ClearAllWithEOU);
            m_parent.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iIndex));
        }

        /// <summary>
        /// Sends a CIP 'selective clear all' operation to the remote device.
        /// </summary>
        /// <param name="str"></param>
        public void SendSelectiveClearAll(string str)
        {
            var iIndex = 0;
            var buf = CnsPacker.PackCipSelectiveClearAll(0, ref iIndex, str);
            m_parent.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iIndex));
        }

        /// <summary>
        /// Sends a CIP query for serial, analog, or digital joins up from a remote host.
        /// </summary>
        /// <param name="type">The join type in the query.</param>
        /// <param name="joins">An array of joins.</param>
        public void SendReservedJoinQuery(CntCmdType type, Int16[] joins)
        {
            int iIndex = 0;
            var buf = CnsPacker.PackReservedJoinQuery(0, ref iIndex, type, joins);
            m_parent.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iIndex));
        }
        #endregion
    }
}
