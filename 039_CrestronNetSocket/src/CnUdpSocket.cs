/*
 * Sends queued messages over UDP. DoSend checks the message, converts it to bytes and sends it to
 * the endpoint in CustParam, trying up to three times when fewer bytes are sent than expected.
 * Errors that show a disposed or failing socket go to the OnSocketBadSend hook so subclasses can
 * recover.
 */
using System;
using System.Collections.Generic;
using Crestron.Net.Utils;
using System.Diagnostics;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using Crestron.Net.Utils.Helpers;

namespace Crestron.Net.Socket
{
	/// <summary>
	/// Abstract and Basic Udp Socket class
	/// </summary>
	public abstract class CnUdpSocket : CnSocket
	{
        #region Members
        protected UdpClient m_udpClient;   

        #endregion

        #region Send Receive Queue Helper
		/// <summary>
		/// on send msg - immediate send msg, no cache in opsQueue initially
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		protected override bool DoSend(object sender, object obj)
		{
			try
			{
				CnsMsg cnsMsg = obj as CnsMsg;
				// CustParam holds the destination IPEndPoint; a message without one is dropped.
				if (cnsMsg == null || cnsMsg.CustParam == null) 
					return false;
				int iDataLength = 0;
				byte[] data = CnsHelper.ConvertCnsMsgToByteArray(obj, ref iDataLength);

				int iSent = 0;
				int i = 0;
				// If the first send is complete, i stays 0 and nothing is logged; one short send
				// and then success gives i=1; three short sends give i=3 and still return true.
				for (; i < 3; i++)
				{
					iSent = m_udpClient.Send(data, iDataLength, (IPEndPoint)cnsMsg.CustParam);
					if (iSent >= iDataLength)
						break;
					else
						Thread.Sleep(100);
				}
				if (i > 0)
					CnsDbg.TraceAlways(TraceEventType.Information, "Send udp packet multiple times={0}", i);

				return true;
			}
			catch (ObjectDisposedException ex)
			{
				CnsDbg.TraceOut("Diagnostics", TraceEventType.Error, "Socket has been disposed-reInit, err={0}", ex.Message.ToString());
				// Local sockets override this to raise Closed and reinitialize.
				OnSocketBadSend();
			}
			catch (SocketException ex)
			{
				CnsDbg.TraceOut("Diagnostics", TraceEventType.Error, "UdpClient is not accessable-reInit, err={0}", ex.Message.ToString());
				OnSocketBadSend();
			}
			catch (Exception ex)
			{
				CnsDbg.TraceOut("Diagnostics", TraceEventType.Error, "Failed to send msg to server, err={0}", ex.Message.ToString());
			}
			return false;
		}

		internal virtual void OnSocketBadSend() { }

        #endregion
    }// end of CnUdpSocket
}
