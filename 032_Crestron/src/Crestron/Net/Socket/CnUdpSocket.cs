/*
 * Abstract UDP layer over CnSocket that owns a UdpClient and sends CnsMsg objects as datagrams.
 * DoSend serializes a message and sends it to the IPEndPoint in its CustParam, with up to three
 * tries. Socket-level send failures are passed to OnSocketBadSend for derived classes to handle.
 */
using System;
using System.Net.Sockets;
using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
    public abstract class CnUdpSocket : CnSocket
    {
        protected UdpClient m_udpClient;

        protected override void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                DisposeClient();
            }

            base.Dispose(bDisposing);
        }

        protected override void DisposeClient()
        {
            // A failure while closing is traced and not thrown. The base cleanup and the disposed
            // flag below then still run.
            try
            {
                if (m_udpClient != null)
                {
                    m_udpClient.Close();
                    m_udpClient = null;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("CnUdpSocket - excepton on DispaseClient, err={0}",
                    new object[] { ex.Message });
            }

            base.DisposeClient();

            // notify if client has been disposed
            m_bClientDisposed = true;
        }

        internal override bool DoSend(object sender, object obj)
        {
            try
            {
                CnsMsg cnsMsg = obj as CnsMsg;
                // A message without CustParam has no destination endpoint, so it is refused with
                // false.
                if (cnsMsg == null || cnsMsg.CustParam == null)
                {
                    return false;
                }

                int iBytes = 0;

                byte[] bytesToSend = CnsHelper.ConvertCnsMsgToByteArray(obj, ref iBytes);

                int iNumTries = 0;
                // Up to three tries, 100 ms apart, until a send reports all iBytes written.
                // Example: if the second try succeeds, iNumTries is 1 and the trace below reports
                // 1. A first-try success leaves it at 0 and logs nothing.
                for (; iNumTries < 3; iNumTries++)
                {
                    int bytesSent = m_udpClient.Send(bytesToSend, iBytes, (System.Net.IPEndPoint)cnsMsg.CustParam);

                    if (iBytes <= bytesSent)
                    {
                        break;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
                if (iNumTries > 0)
                {
                    DbgTrace.TraceAlways("Send udp packet multiple times={0}", new object[] { iNumTries });
                }

                return true;
            }
            catch (ObjectDisposedException ex)
            {
                DbgTrace.TraceError("Socket has been disposed-reInit, err={0}", new object[] { ex.Message.ToString() });

                // Disposed and socket errors are passed to OnSocketBadSend with SendDataFailed.
                // Any other exception is only traced, and both paths return false.
                OnSocketBadSend(RetrialTimerInterval.SendDataFailed);
            }
            catch (SocketException ex)
            {
                DbgTrace.TraceError("UdpClient is not accessable-reInit, err={0}", new object[] { ex.Message.ToString() });

                OnSocketBadSend(RetrialTimerInterval.SendDataFailed);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to send msg to server, err={0}", new object[] { ex.Message.ToString() });
            }

            return false;
        }

        /// <summary>
        /// Empty hook; derived classes override it to react to a failed send.
        /// </summary>
        internal virtual void OnSocketBadSend(RetrialTimerInterval time)
        {
            // for derived class
        }
    }
}
