/*
 * Holds the UdpClient shared by the UDP socket classes and sends queued CnsMsg objects through it.
 * DoSend needs a message whose CustParam is the destination IPEndPoint; it converts the message to
 * bytes and sends them. On a disposed or failing socket it calls OnSocketBadSend, which subclasses
 * override to report closure or schedule retries.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
	public abstract class CnUdpSocket : CnSocket
	{
		protected	UdpClient		m_udpClient = null;

		#region Cleanup/Release
		protected override void Dispose(bool bDisposing)
		{
			if(bDisposing)
			{
				DisposeClient();
			}
			base.Dispose(bDisposing);
		}

		protected override void DisposeClient()
		{
			try
			{
				if(m_udpClient != null)
				{
					m_udpClient.Close();
					m_udpClient = null;
				}
			}
			catch(Exception ex)
			{
				DbgTrace.TraceError("CnUdpSocket - excepton on DispaseClient, err={0}", ex.Message);
			}
			base.DisposeClient();
			m_bClientDisposed = true;
		}
        #endregion Cleanup/Release

		#region Send
		/// <summary>
		/// Send CS_MESSAGE
		/// </summary>
		internal override bool DoSend(object sender, object obj)
		{
			try
			{
				CnsMsg csMsg = obj as CnsMsg;
				// Messages without a destination are rejected with false before anything is sent.
				if (csMsg == null || csMsg.CustParam == null)
				{
					return false;
				}

				int iLen = 0;
				byte[] data = CnsHelper.ConvertCnsMsgToByteArray(obj, ref iLen);
				
				int iNumAttempts = 0;
				// Sends again while UdpClient.Send reports fewer bytes than iLen, up to three
				// attempts 100 ms apart. After a full first send, iNumAttempts stays 0 and nothing
				// is traced; after three short sends the method still returns true.
				while (iNumAttempts < 3)
				{
					// see how many bytes actually got sent
					int iNumBytesSent = m_udpClient.Send(data, iLen, (IPEndPoint)csMsg.CustParam);
					if (iLen <= iNumBytesSent) { break; }

					++iNumAttempts;

					Thread.Sleep(100);
				}
				if (iNumAttempts > 0)
				{
					DbgTrace.TraceAlways("Send udp packet multiple times={0}", iNumAttempts);
				}
				return true;
			}
			catch (ObjectDisposedException ex)
			{
				DbgTrace.TraceError("Socket has been disposed-reInit, err={0}", ex.Message.ToString());
				OnSocketBadSend(RetrialTimerInterval.SendDataFailed);
			}
			catch (SocketException ex)
			{
				DbgTrace.TraceError("UdpClient is not accessable-reInit, err={0}", ex.Message.ToString());				
				OnSocketBadSend(RetrialTimerInterval.SendDataFailed);
			}
			catch (Exception ex)
			{
				DbgTrace.TraceError("Failed to send msg to server, err={0}", ex.Message.ToString());
			}
			return false;
		}

		internal virtual void OnSocketBadSend(RetrialTimerInterval time)
		{
		}
		#endregion Send
	}
}
