/*
 * Receives CIP-framed packets on a TCP server socket and sends digital, analog and serial join
 * values back. ParsePacket reads the header, skips a two-byte ack-mode field, and then either
 * hands the payload to socket-event subscribers or handles a heartbeat. The Send methods build a
 * packet with CnsPacker and queue it through the base Send. Each Send has a plain form and a form
 * that takes a list of slot bytes.
 */
using System;
using System.Collections.Generic;

namespace Crestron.Net.Socket
{
	/// <summary>
	/// TCP Server Socket
	/// </summary>
	public class CnTcpCipServerSocketPseudo : CnTcpServerSocket
	{
		/// <summary>
		/// Lets a subscriber take over heartbeat handling. While any handler is attached,
		/// OnHeartbeat raises this event instead of replying, so the handler must send the response
		/// itself.
		/// </summary>
		public event Action<object> HeartbeatRequestEvent;

		public CnTcpCipServerSocketPseudo()
		{
		}

		/// <summary>
		/// Sets m_bConnected to false before the base handling for a bad receive runs.
		/// </summary>
		protected override void OnSocketBadReceive()
		{
			m_bConnected = false;
			base.OnSocketBadReceive();
		}

		/// <summary>
		/// Parses one packet starting at iIndex and moves iIndex forward past what was consumed.
		/// Any result other than Ok from the header parse is returned as is. A packet type other
		/// than Data or HeartbeatRequest returns Ok with iIndex just past the header.
		/// </summary>
		protected override ParseResult ParsePacket(byte[] buf, ref int iIndex, int iTotalBytes)
		{
			// header
			TcpCipHeader header;
			ParseResult res = Parser.ParseTcpCipHeader(buf, ref iIndex, iTotalBytes, out header);
			if (res != ParseResult.Ok)
			{
				return res;

			}

			//packet type
			TcpCipPacketType PacketType = header.Type;

			switch (PacketType)
			{
				// The ack-mode value is read only to advance iIndex by two bytes, and is then
				// discarded.
				case TcpCipPacketType.Data://Process data
				{
					//Ack-Mode
					DH.ReadInt16(buf, ref iIndex);

					//data
					res = ParseData(buf, ref iIndex, ref header, iTotalBytes);
					break;
				}
				// A heartbeat has no payload after the ack-mode field, so res stays at the
				// header's Ok result.
				case TcpCipPacketType.HeartbeatRequest://Process heartbeat
				{
					//Ack-Mode
					DH.ReadInt16(buf, ref iIndex);
					OnHeartbeat();
				}
					break;
			}

			return res;

		}

		/// <summary>
		/// Any exception thrown by the event handler or by SendHeartbeatResponse is caught here, so
		/// it does not reach ParsePacket.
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
					SendHeartbeatResponse(); 
				}
			}
			catch(Exception ex)
			{

				ex.ToString();
			}
		}

		/// <summary>
		/// Hands the raw buffer to socket-event subscribers. The Data event carries the buffer, the
		/// current index in IntValue and the total byte count in CustParam. A subscriber reports
		/// the index it stopped at in IntValue and its result in ParseResult. The caller's iIndex
		/// moves only on Ok, so a partial or failed parse leaves it at the start of the data.
		/// </summary>
		private ParseResult ParseData(byte[] buf, ref int iIndex, ref TcpCipHeader header, int iTotalBytes)
		{
			SocketEventArgs msg = new SocketEventArgs(SocketEventType.Data);
			msg.Data = buf;
			msg.IntValue = iIndex;
			msg.CustParam = iTotalBytes;
			RaiseSocketEvent(this, msg);

			// update index if processing was ok, otherwise index should have been left from start of this data
			if (msg.ParseResult == ParseResult.Ok)
			{
				iIndex = msg.IntValue;
			}

			return msg.ParseResult;

		}

		/// <summary>
		/// Packs a single digital join value with source id btSrcId and sends only the first iLen
		/// bytes of the packed buffer.
		/// </summary>
		public void SendDigital(int iJoin, short iValue, byte btSrcId)
		{
			int iLen = 0;
			byte[] buf = CnsPacker.PackDigitalPseudo(0, iJoin, iValue, ref iLen, btSrcId);
			Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iLen));
		}

		/// <summary>
		/// Same as the plain overload, but the packet also carries the given slot bytes.
		/// </summary>
		public void SendDigital(List<byte> slots, int iJoin, short iValue, byte btSrcId)
		{
			int iLen = 0;
			byte[] buf = CnsPacker.PackSlottedDigitalPseudo(0, slots, iJoin, iValue, ref iLen, btSrcId);
			Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iLen));
		}

		public void SendAnalog(int iJoin, short iValue, byte btSrcId)
		{
			int iLen = 0;
			byte[] buf = CnsPacker.PackAnalogPseudo(0, iJoin, iValue, ref iLen, btSrcId);
			Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iLen));
		}

		public void SendAnalog(List<byte> slots, int iJoin, short iValue, byte btSrcId)
		{
			int iLen = 0;
			byte[] buf = CnsPacker.PackSlottedAnalogPseudo(0, slots, iJoin, iValue, ref iLen, btSrcId);
			Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iLen));
		}

		/// <summary>
		/// Sends a string value on a serial join. Its encoding and length come from CnsPacker.
		/// </summary>
		public void SendSerial(int iJoin, string strValue, byte btSrcId)
		{
			int iLen = 0;
			byte[] buf = CnsPacker.PackSerialPseudo(0, iJoin, strValue, ref iLen, btSrcId);
			Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iLen));
		}

		public void SendSerial(List<byte> slots, int iJoin, string strValue, byte btSrcId)
		{
			int iLen = 0;
			byte[] buf = CnsPacker.PackSlottedSerialPseudo(0, slots, iJoin, strValue, ref iLen, btSrcId);
			Send(CnsHelper.ConvertByteArrayToCnsMsg(buf, iLen));
		}

	}

}
