/*
 * Accepts incoming TCP clients in a loop. BeginAcceptClient starts an asynchronous accept, and
 * OnConnect finishes it, passes the new TcpClient to OnConnected, then starts the next accept
 * unless the listener is being disposed.
 */
using System;

using Crestron.Net.Utils;
using System.Net.Sockets;

namespace Crestron.Net.Socket
{
    public class CnTcpListener : CnsListener
    {
        protected override void BeginAcceptClient()
        {
            try
            {
                DbgTrace.TraceAlways("Begin tcp listen, port={0}, threadId={1}", m_iPort.ToString(), System.Threading.Thread.CurrentThread.ManagedThreadId);
                m_tcpListener.BeginAcceptTcpClient(OnConnect, m_tcpListener);
            }
            catch (Exception e)
            {
                // A failure to start accepting is only logged; no further accept is started from
                // here.
                DbgTrace.TraceError ("Failed to begin accept client, port={0}, err={1}", m_iPort, e.Message.ToString());
            }
        }

// ReSharper disable RedundantReturnStatement
        void OnConnect(IAsyncResult ar)
        {
            try
            {

                TcpClient client = ((TcpListener)ar.AsyncState).EndAcceptTcpClient(ar);
                OnConnected(client);
                return;

            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Exception in CnTcpListener, err={0}", e.Message.ToString());
                return;
            }
            finally
            {
                // Runs on both success and failure, so one failed accept does not stop listening.
                if (false == m_bDisposing)
                {
                    BeginAcceptClient();
                }
            }
        }
// ReSharper restore RedundantReturnStatement
    }
}
