/*
 * Server-side TCP CIP socket that reads a CIP header from each inbound packet and hands data
 * packets to socket-event listeners. Heartbeat requests go to HeartbeatRequestEvent subscribers,
 * or are answered automatically when there are none. Outbound joins and raw data are packed into
 * CIP messages and queued through the inherited Send, which drops them while the socket is not
 * connected.
 */
using System;
using System.Collections.Generic;

using Crestron.Net.Utils.Helpers;
using Crestron.Net.Packet;


namespace Crestron.Net.Socket
{
    public class CnTcpCipServerSocketPseudo : CnTcpServerSocket
    {
        public CnTcpCipServerSocketPseudo() : base() { }

        /// <summary>
        /// Clears the connected flag before the base class raises Closed, so Send and DoSend stop
        /// writing and the BeginRead that EndRead issues next returns without starting another
        /// read.
        /// </summary>
        override protected void OnSocketBadReceive()
        {
            m_bConnected = false;

            base.OnSocketBadReceive();
        }

        override protected ParseResult ParsePacket(byte[] buf, ref int iIndex, int iTotalBytes)
        {
            TcpCipHeader header;

            // A result other than Ok (incomplete or bad header) is passed straight back, so OnData
            // keeps or drops the buffered bytes.
            ParseResult result = Parser.ParseTcpCipHeader(buf, ref iIndex, iTotalBytes, out header);
            if (result != ParseResult.Ok)
            {
                return result;
            }

            // Packet types not listed here return Ok with the index just past the header, so the
            // rest of that packet is neither read nor raised.
            switch (header.Type)
            {
                case TcpCipPacketType.Data:
                    {
                        // The 16-bit value after the header is read only to move the index on and
                        // is not used.
                        DH.ReadInt16(buf, ref iIndex);
                        result = ParseData(buf, ref iIndex, ref header, iTotalBytes);
                    }
                    break;

                case TcpCipPacketType.HeartbeatRequest:
                    {
                        DH.ReadInt16(buf, ref iIndex);
                        // The heartbeat request reaches OnHeartbeat here as well as through the
                        // Parser.HeartbeatEvent subscription made in the base class's OnConnected.
                        OnHeartbeat();
                    }
                    break;
            }

            return result;
        }

        public event Action<object> HeartbeatRequestEvent;

        /// <summary>
        /// If anyone subscribes to HeartbeatRequestEvent, no automatic response is sent and the
        /// subscriber must reply, for example with SendHeartbeatResponse. Exceptions from the
        /// handler or the send are swallowed so that parsing continues.
        /// </summary>
        internal override void OnHeartbeat()
        {
            try
            {
                if (HeartbeatRequestEvent != null)
                {
                    HeartbeatRequestEvent(this);
                }
                else
                {
                    base.OnHeartbeat();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Listeners receive the buffer, the current index in IntValue and the total byte count in
        /// CustParam. They must set ParseResult, and on Ok put the index just past the data they
        /// consumed into IntValue. The index is moved only on Ok, so an incomplete result leaves it
        /// where it was.
        /// </summary>
        ParseResult ParseData(byte[] buf, ref int iIndex, ref TcpCipHeader header, int iTotalBytes)
        {
            SocketEventArgs args = new SocketEventArgs(SocketEventType.Data);
            args.Data = buf;
            args.IntValue = iIndex;
            args.CustParam = iTotalBytes;
            RaiseSocketEvent(this, args);

            if (args.ParseResult == ParseResult.Ok)
            {
                iIndex = args.IntValue;
            }

            return args.ParseResult;
        }

        /// <summary>
        /// Packs the CIP data header in place into buf from index 0, with iDataLen + 2 as its
        /// length field and the port as a short, then sends the first iDataLen + 5 bytes of buf.
        /// </summary>
        public void SendData(byte[] buf, int iDataLen, ushort iPort)
        {
            int iLen = 0;

            // wrap around data again in tcp cip packet
            CnsPacker.PackCipHeader(buf, ref iLen, TcpCipPacketType.Data, (short)iPort, (iDataLen + 2));

            Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iDataLen + 5));
        }

        public void SendDigital(int iJoin, short iValue, byte btSrcId)
        {
            int index = 0;
            byte[] bytes = CnsPacker.PackDigitalPseudo(0, iJoin, iValue, ref index, btSrcId);
            Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, index));
        }

        public void SendAnalog(int iJoin, short iValue, byte btSrcId)
        {
            int index = 0;
            byte[] bytes = CnsPacker.PackAnalogPseudo(0, iJoin, iValue, ref index, btSrcId);
            Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, index));
        }

        public void SendSerial(int iJoin, string strValue, byte btSrcId)
        {
            int index = 0;
            
            byte[] bytes = CnsPacker.PackSerialPseudo(0, iJoin, strValue, ref index, btSrcId);
            Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, index));
        }

        /// <summary>
        /// Slotted overloads pass the slot list to the packer as well; like the unslotted ones they
        /// use 0 as the first argument and send exactly the index bytes the packer reports.
        /// </summary>
        public void SendDigital(List<byte> slots, int iJoin, short iValue, byte btSrcId)
        {
            int index = 0;
            byte[] bytes = CnsPacker.PackSlottedDigitalPseudo(0, slots, iJoin, iValue, ref index, btSrcId);
            Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, index));
        }

        public void SendAnalog(List<byte> slots, int iJoin, short iValue, byte btSrcId)
        {
            int index = 0;
            byte[] bytes = CnsPacker.PackSlottedAnalogPseudo(0, slots, iJoin, iValue, ref index, btSrcId);
            Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, index));
        }

        public void SendSerial(List<byte> slots, int iJoin, string strValue, byte btSrcId)
        {
            int index = 0;
            byte[] bytes = CnsPacker.PackSlottedSerialPseudo(0, slots, iJoin, strValue, ref index, btSrcId);
            Send(CnsHelper.ConvertByteArrayToCnsMsg(bytes, index));
        }
    }
}
