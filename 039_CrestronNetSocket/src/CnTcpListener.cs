/*
 * Accepts TCP clients in a continuous asynchronous loop. BeginAcceptClient arms one accept, and
 * OnConnect completes it, hands the TcpClient to CnsListener.OnConnected and re-arms in its
 * finally block. The loop re-arms after each completed attempt, whether it succeeded or failed,
 * unless m_bDisposing is set, which CnsListener.Dispose does before it stops the listener.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;


namespace Crestron.Net.Socket
{
	public class CnTcpListener : CnsListener
	{
		//================================================================================

		//================================================================================
		protected override void BeginAcceptClient()
		{
			try
			{
                CnsDbg.TraceAlways(TraceEventType.Verbose, "Begin tcp listen, port={0}, threadId={1}", m_iPort.ToString(), Thread.CurrentThread.ManagedThreadId);
				//do the asynchronous waiting of a new tcp client connection
				m_tcpListener.BeginAcceptTcpClient(new AsyncCallback(OnConnect), m_tcpListener);
			}
			catch (Exception ex)
			{
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to begin accept client, port={0}, err={1}", m_iPort, ex.Message.ToString());
			}
		}
		//================================================================================
		void OnConnect(IAsyncResult ar)
		{
			try
			{
				// The listener comes from AsyncState, so the completed accept uses the instance
				// that started it even if m_tcpListener has since been cleared.
				TcpListener listener = (TcpListener)ar.AsyncState;
				TcpClient client = listener.EndAcceptTcpClient(ar); // notify client is connected

				OnConnected(client);
			}
			catch (Exception ex)
			{
                CnsDbg.TraceAlways(TraceEventType.Error, "Exception in CnTcpListener, err={0}", ex.Message.ToString());
			}
			finally
			{
				if (m_bDisposing == false)
					BeginAcceptClient();
			}
		}
	}
}
