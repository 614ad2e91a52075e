/*
 * Runs a TCP client that frames traffic with CIP packet headers. Incoming bytes go through
 * ParsePacket: data packets are handed to socket-event subscribers, who consume the payload, and
 * heartbeat responses clear the missed-heartbeat count. CIP events from the shared Parser are
 * queued through Dispatch and come back in DoDispatch, which raises the public CipEvent. Outgoing
 * data, heartbeats and digital, analog and serial pseudo packets are packed into byte arrays and
 * wrapped as data messages for Send.
 */
using System;

using System.Net.Sockets;

namespace Crestron.Net.Socket
{
    public class CnTcpCipClientSocketPseudo : CnTcpClientSocket
    {
        public event Action<object, TcpCipEventArgs> CipEvent;
        /// <summary>
        /// The subscription is made in the constructor, so parser CIP events are routed through
        /// Dispatch from the moment the socket exists.
        /// </summary>
        public CnTcpCipClientSocketPseudo()
        {
            // register internal event 
            this.Parser.CipEvent += new Action<object,TcpCipEventArgs>(OnCipEvent);
        }
        private void OnCipEvent(object sender, TcpCipEventArgs args)
        {
            this.Dispatch(args);
        }

        /// <summary>
        /// The object is cast with as, so anything other than a TcpCipEventArgs reaches subscribers
        /// as null. The method reports the item as handled in every case.
        /// </summary>
        protected override bool DoDispatch(object sender, object obj)
        {
            TcpCipEventArgs args = obj as TcpCipEventArgs;
            CnsHelper.RaiseEvent(CipEvent, this, args);
            return true;
        }
        /// <summary>
        /// After a good header the index is moved past the whole packet, whatever the data handler
        /// consumed. For example, a packet starting at 10 with PacketLen 6 leaves iIndex at 10 + 1
        /// + 2 + 6 = 19. A header result other than Ok is returned unchanged.
        /// </summary>
        protected override ParseResult ParsePacket(byte[] buf, 
            ref int iIndex, int iTotalBytes)
        {
            int iBegIndex = iIndex;
            TcpCipHeader header;

            ParseResult result = Parser.ParseTcpCipHeader(buf, ref iIndex, iTotalBytes,
                out header);

            if (result != ParseResult.Ok)
                return result;
            // 
            switch (header.Type)
            {
                case TcpCipPacketType.Data:
                    // Two bytes ahead of the payload are read to advance the index, and their
                    // value is not kept.
                    DH.ReadInt16(buf, ref iIndex);
                    result = ParseData(buf,
                        ref iIndex, ref header, iTotalBytes);
                    break;
                case TcpCipPacketType.HeartbeatResponse:
                    // A response clears the count of unanswered heartbeats.
                    m_iMissedHeartbeat = 0;
                    break;
            }
            // 
            // move the pointer 
            iIndex = iBegIndex + 1 + 2 + header.PacketLen;
            return ParseResult.Ok;
        }
        /// <summary>
        /// Subscribers get the whole buffer, the current index in IntValue and the byte total in
        /// CustParam. They set ParseResult, and on Ok they write the new index back into IntValue,
        /// which is copied into iIndex.
        /// </summary>
        private ParseResult ParseData(byte[] buf, ref int iIndex, ref TcpCipHeader header,
            int iTotalBytes)
        {
            // raise the data event 
            SocketEventArgs args = new SocketEventArgs(
                SocketEventType.Data);
            args.Data = buf;
            args.IntValue = iIndex;
            args.CustParam = iTotalBytes;
            // raise the socket event 
            this.RaiseSocketEvent(this, args);
            if (args.ParseResult == ParseResult.Ok)
            {
                iIndex = args.IntValue;
            }
            return args.ParseResult;
        }
        #region API 
        /// <summary>
        /// The header is packed over the front of buf, so the caller must place the payload after
        /// it. For iDataLen 10, the header length field is 12 and 15 bytes are sent, so buf must
        /// hold at least iDataLen + 5 bytes.
        /// </summary>
        public void SendData(byte[] buf, int iDataLen, ushort iPort)
        {
            int iIndex = 0;
            CnsPacker.PackCipHeader(buf, ref iIndex, TcpCipPacketType.Data,
                (short)iPort, iDataLen + 2);
            // send out 
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iDataLen + 5));
        }
        #region from CnTcpClientSocket
        /// <summary>
        /// A count above zero means the last heartbeat got no response, so MissedResponse is raised
        /// before the next one is sent. ParsePacket clears the count on a HeartbeatResponse, and
        /// OnConnected clears it on connect.
        /// </summary>
        protected override void SendHeartbeat()
        {
            if (m_iMissedHeartbeat > 0)
            {
                RaiseHeartbeatEvent(new HeartbeatEventArgs(
                    HeartbeatEventType.MissedResponse));
            }
            int iSize = 0;
            byte[] buf = CnsPacker.PackHeartbeat(0, ref iSize);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iSize));
            m_iMissedHeartbeat++;
        }
        #endregion
        #region pseudo packet 
        /// <summary>
        /// Each pseudo sender has CnsPacker build a fresh array at offset 0 and report its length
        /// through iSize. Only that many bytes are sent.
        /// </summary>
        public void SendDigital(int iJoin, short iValue, byte btSrcId)
        {
            int iSize = 0;
            byte [] buf = CnsPacker.PackDigitalPseudo(0, iJoin, iValue, ref iSize,
                btSrcId);
            // send out 
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iSize));
        }
        public void SendAnalog(int iJoin, short iValue, byte btSrcId)
        {
            int iSize = 0;
            byte[] buf = CnsPacker.PackAnalogPseudo(0, iJoin, iValue, ref iSize,
                btSrcId);
            // send out 
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iSize));
        }
        public void SendSerial(int iJoin, string strValue, byte btSrcId)
        {
            int iSize = 0;
            byte[] buf = CnsPacker.PackSerialPseudo(0, iJoin, strValue, ref iSize,
                btSrcId);
            // send out 
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iSize));
        }
        #endregion
        #endregion
    }
}
