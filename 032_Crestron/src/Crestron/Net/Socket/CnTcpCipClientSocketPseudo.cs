/*
 * Implements a TCP CIP client socket that sends digital, analog and serial join values and raises
 * received CIP data to subscribers. The parser's CipEvent goes through the base Dispatch, which
 * calls back into DoDispatch to raise this class's CipEvent. ParsePacket reads one header at a
 * time. Data packets are handed to SocketEvent handlers, which parse them in place. Heartbeat
 * responses clear the missed-heartbeat count that SendHeartbeat raises on each send.
 */
namespace Crestron.Net.Socket
{
    using Crestron.Net.Protocol;
    using Crestron.Net.Utils;
    using System;
    using System.Collections.Generic;
    using System.Net.Sockets;

    public class CnTcpCipClientSocketPseudo : CnTcpClientSocket
    {
        public event Action<object, TcpCipEventArgs> CipEvent;

        public CnTcpCipClientSocketPseudo()
        {
            // Parser events are not raised directly; they go through Dispatch so that DoDispatch
            // raises them.
            this.Parser.CipEvent += new Action<object, TcpCipEventArgs>(this.OnCipEvent);
        }

        private void OnCipEvent(object sender, TcpCipEventArgs args)
        {
            base.Dispatch(args);
        }

        /// <summary>
        /// Receives the object that Dispatch queued and raises it as a CipEvent with this socket as
        /// sender; it returns true in every case.
        /// </summary>
        internal override bool DoDispatch(object sender, object obj)
        {
            TcpCipEventArgs args = obj as TcpCipEventArgs;
            CnsHelper.RaiseEvent(this.CipEvent, this, args);
            return true;
        }

        protected override ParseResult ParsePacket(byte[] buf, ref int iIndex, int iTotalBytes)
        {
            // The packet's start offset is saved so the index can be moved to the next packet
            // however far the parsing got.
            int num = iIndex;
            TcpCipHeader header;
            ParseResult result = Parser.ParseTcpCipHeader(buf, ref iIndex, iTotalBytes, out header);
            if (result != ParseResult.Ok)
            {
                return result;
            }
            switch (header.Type)
            {
                case TcpCipPacketType.Data:
                    // Skips a 16-bit field after the header; its value is not used here.
                    DH.ReadInt16(buf, ref iIndex);
                    result = this.ParseData(buf, ref iIndex, ref header, iTotalBytes);
                    break;

                case TcpCipPacketType.HeartbeatResponse:
                    // A response clears the count of sends kept in SendHeartbeat.
                    base.m_iMissedHeartbeat = 0;
                    break;
            }
            // Jumps to the start of the next packet: three bytes of type and length plus the
            // payload length, counted from the saved start. For example, a start of 10 and a
            // PacketLen of 5 give 10 + 1 + 2 + 5 = 18.
            iIndex = (num + 1) + 2 + header.PacketLen;
            return ParseResult.Ok;
        }

        private ParseResult ParseData(byte[] buf, ref int iIndex, ref TcpCipHeader header, int iTotalBytes)
        {
            // Handlers receive the whole buffer, the current offset in IntValue and the total byte
            // count in CustParam. They report success by setting ParseResult and the new offset
            // back in IntValue.
            SocketEventArgs args = new SocketEventArgs(SocketEventType.Data) {
                Data = buf,
                IntValue = iIndex,
                CustParam = iTotalBytes
            };
            this.RaiseSocketEvent(this, args);
            if (args.ParseResult == ParseResult.Ok)
            {
                // The handler's offset is taken only on success; otherwise the index stays where
                // the header parse left it.
                iIndex = args.IntValue;
            }
            return args.ParseResult;
        }

        /// <summary>
        /// A count above zero means the previous heartbeat got no response before this tick, so a
        /// MissedResponse event is raised before the next heartbeat goes out.
        /// </summary>
        internal override void SendHeartbeat()
        {
            if (base.m_iMissedHeartbeat > 0)
            {
                this.RaiseHeartbeatEvent(new HeartbeatEventArgs(HeartbeatEventType.MissedResponse));
            }
            base.SendHeartbeat();
            base.m_iMissedHeartbeat++;
        }

        /// <summary>
        /// Each send method packs the join value with a leading 0 argument, takes the packed length
        /// through iDataLen and wraps the bytes into a message for Send.
        /// </summary>
        public void SendDigital(int iJoin, short iValue, byte btSrcId)
        {
            int iDataLen = 0;
            byte[] vpkt = CnsPacker.PackDigitalPseudo(0, iJoin, iValue, ref iDataLen, btSrcId);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(vpkt, iDataLen));
        }

        /// <summary>
        /// This overload also packs the list of slot bytes through the slotted packer.
        /// </summary>
        public void SendDigital(List<byte> slots, int iJoin, short iValue, byte btSrcId)
        {
            int iDataLen = 0;
            byte[] vpkt = CnsPacker.PackSlottedDigitalPseudo(0, slots, iJoin, iValue, ref iDataLen, btSrcId);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(vpkt, iDataLen));
        }

        public void SendAnalog(int iJoin, short iValue, byte btSrcId)
        {
            int iDataLen = 0;
            byte[] vpkt = CnsPacker.PackAnalogPseudo(0, iJoin, iValue, ref iDataLen, btSrcId);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(vpkt, iDataLen));
        }

        public void SendAnalog(List<byte> slots, int iJoin, short iValue, byte btSrcId)
        {
            int iDataLen = 0;
            byte[] vpkt = CnsPacker.PackSlottedAnalogPseudo(0, slots, iJoin, iValue, ref iDataLen, btSrcId);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(vpkt, iDataLen));
        }

        /// <summary>
        /// The serial overloads pack a string value in place of a 16-bit number.
        /// </summary>
        public void SendSerial(int iJoin, string strValue, byte btSrcId)
        {
            int iDataLen = 0;
            byte[] vpkt = CnsPacker.PackSerialPseudo(0, iJoin, strValue, ref iDataLen, btSrcId);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(vpkt, iDataLen));
        }

        public void SendSerial(List<byte> slots, int iJoin, string strValue, byte btSrcId)
        {
            int iDataLen = 0;
            byte[] vpkt = CnsPacker.PackSlottedSerialPseudo(0, slots, iJoin, strValue, ref iDataLen, btSrcId);
            this.Send(CnsHelper.ConvertByteArrayToCnsMsg(vpkt, iDataLen));
        }
    }
}
