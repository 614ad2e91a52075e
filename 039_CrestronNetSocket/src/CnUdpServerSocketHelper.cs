/*
 * Runs the receive loop for a CnUdpServerSocket over a shared UdpClient. BeginReceive arms one
 * asynchronous receive, and EndReceive hands the datagram and its sender endpoint to OnData before
 * re-arming. Initialize enables broadcast on the client.
 */
using System;
using System.Diagnostics;

using System.Net;
using System.Net.Sockets;

namespace Crestron.Net.Socket
{
    class CnUdpServerSocketHelper : IDisposable
    {
        private CnUdpServerSocket m_udpServerSocket;
        private UdpClient m_udpClient;

        internal CnUdpServerSocketHelper(CnUdpServerSocket socket, UdpClient udpClient)
        {
            m_udpServerSocket = socket;
            m_udpClient = udpClient;
        }

        internal void Initialize()
        {
            m_udpClient.EnableBroadcast = true;
        }

        public void Dispose() { }

        internal void BeginReceive()
        {
            CnsDbg.TraceLocal("Begin udp receive, time={0}, threadId={1}", DateTime.Now.ToString(), System.Threading.Thread.CurrentThread.ManagedThreadId);
            m_udpClient.BeginReceive(new AsyncCallback(EndReceive), m_udpClient);
        }

        private void EndReceive(IAsyncResult asyn)
        {
            try
            {
                UdpClient udpClient = (UdpClient)asyn.AsyncState;

                IPEndPoint iPEndPoint = null;
                // EndReceive fills iPEndPoint with the sender's address and port.
                Byte[] buffer = udpClient.EndReceive(asyn, ref iPEndPoint);
                CnsDbg.TraceLocal("End udp receive, addr={0}, port={1}", iPEndPoint.Address.ToString(), iPEndPoint.Port);
                m_udpServerSocket.OnData(buffer, iPEndPoint);
                buffer = null;
                // The loop re-arms only after OnData returns, so datagrams are handled one at a
                // time; an exception thrown by OnData lands in the handlers below.
                BeginReceive();
            }
            catch (ObjectDisposedException ex)
            {
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to retrieve udp data - System.ObjectDisposedException, err={0}", ex.Message.ToString());
            }
            catch (SocketException ex)
            {
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to retrieve udp data - System.Net.Sockets.SocketException, err={0}", ex.Message.ToString());
                try
                {
                    // A socket error is treated as transient and the loop is re-armed. A disposed
                    // client, or any other exception, ends the loop.
                    BeginReceive();
                }
                catch (Exception exRearm)
                {
                    CnsDbg.TraceAlways(TraceEventType.Error, "Failed to restart udp receive, err={0}", exRearm.Message.ToString());
                }
            }
            catch (Exception ex)
            {
                // After this the helper receives nothing more until BeginReceive is called again.
                CnsDbg.TraceAlways(TraceEventType.Error, "Failed to retrieve udp data - System.Exception, err={0}", ex.Message.ToString());
            }
        }
    }
}
