/*
 * Opens the TCP connection for a CnTcpClientSocket and reports the outcome back to it. The
 * constructor stores the owning socket, a TcpClient, and the target address and port. Connect
 * starts an asynchronous connect, and DoConnect completes it on the callback thread. On success
 * DoConnect clears the owner's LoggedConnectErrorMsg, traces the endpoint and calls the owner's
 * OnConnected. A SocketException from EndConnect goes to OnConnectFailed, and every other failure,
 * in either method, goes to OnSocketBadSend after the owner logs it. Initialize and Dispose do
 * nothing, and this class does not close the TcpClient it was given.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Crestron.Net;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// CnTcpClientSocketHelper class
    /// </summary>
    internal class CnTcpClientSocketHelper : IDisposable
    {
        #region Variables
        
        /// <summary>
        /// CnTcpClientSocket object
        /// </summary>
        private CnTcpClientSocket m_tcpClientSocket;

        /// <summary>
        /// TcpClient object
        /// </summary>
        private TcpClient m_client;

        /// <summary>
        /// Server IP address
        /// </summary>
        private IPAddress m_ipa;

        /// <summary>
        /// Server port number
        /// </summary>
        private int m_iPort;
        #endregion

        #region Methods Public

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="socket"></param>
        /// <param name="client"></param>
        /// <param name="ipa"></param>
        /// <param name="port"></param>
        internal CnTcpClientSocketHelper(CnTcpClientSocket socket, TcpClient client, IPAddress ipa, int port)
        {
            // The owner and the TcpClient are shared with the caller and are only referenced here.
            m_tcpClientSocket = socket;
            m_client = client;
            m_ipa = ipa;
            m_iPort = port;
        }

        internal void Initialize()
        {
        }

        /// <summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {

        }
        #endregion

        /// <summary>
        /// Begin to connect
        /// </summary>
        public void Connect()
        {
            try
            {
                CnsDbg.TraceLocal("Begin connect, time={0}, thread={1}",
                    DateTime.Now.ToLongTimeString(), Thread.CurrentThread.ManagedThreadId);

                // The TcpClient is passed as async state, but DoConnect uses the m_client field
                // instead.
                m_client.BeginConnect(m_ipa, m_iPort, new AsyncCallback(DoConnect), m_client);
            }
            catch (SocketException ex)
            {
                m_tcpClientSocket.LogConnectErrorMessage(
                    "Failed on BegineConnect - System.Net.Sockets.SocketException-reInit, addr={0}, err={1}",
                    m_ipa.ToString(), ex.Message.ToString());
                // A failure thrown synchronously by BeginConnect never reaches DoConnect, so the
                // owner is notified here.
                m_tcpClientSocket.OnSocketBadSend();
            }
            catch (ObjectDisposedException ex)
            {
                m_tcpClientSocket.LogConnectErrorMessage(
                    "Failed on BegineConnect - System.ObjectDisposedException-reInit, addr={0}, err={1}",
                    m_ipa.ToString(), ex.Message.ToString());
                m_tcpClientSocket.OnSocketBadSend();
            }
            catch (Exception ex)
            {
                m_tcpClientSocket.LogConnectErrorMessage(
                    "Failed on BegineConnect - System.Exception, addr={0}, err={1}",
                    m_ipa.ToString(), ex.Message.ToString());
                m_tcpClientSocket.OnSocketBadSend();
            }
        }


        /// <summary>
        /// Return value to BeginConnect method, create the data streaming 
        /// </summary>
        /// <param name="asyn"></param>
        private void DoConnect(IAsyncResult asyn)
        {
            try
            {
                // EndConnect rethrows the failure of the attempt, which the catch blocks below
                // sort by type.
                m_client.EndConnect(asyn);

                CnsDbg.TraceLocal("End connect, time={0}, thread={1}",
                    DateTime.Now.ToLongTimeString(), Thread.CurrentThread.ManagedThreadId);

                // reset error msg
                m_tcpClientSocket.LoggedConnectErrorMsg = false;
                CnsDbg.TraceAlways(System.Diagnostics.TraceEventType.Information, "Connected to addr={0}, port={1}", m_ipa.ToString(), m_iPort);

                // Runs on the async callback thread. For CnTcpCipClientSocket, this sends the CIP
                // connect request.
                m_tcpClientSocket.OnConnected();
            }
            catch (SocketException ex)
            {
                m_tcpClientSocket.LogConnectErrorMessage(
                    "Failed to connect server - System.Net.Sockets.SocketException, addr={0}, err={1}",
                    m_ipa.ToString(), ex.Message.ToString());
                // Only a SocketException from the connect attempt is treated as a connect failure.
                // The other exception types below go to OnSocketBadSend.
                m_tcpClientSocket.OnConnectFailed();
            }
            catch (ObjectDisposedException ex)
            {
                m_tcpClientSocket.LogConnectErrorMessage(
                    "Failed to connect server - System.ObjectDisposedException-reInit, addr={0}, err={1}",
                    m_ipa.ToString(), ex.Message.ToString());
                m_tcpClientSocket.OnSocketBadSend();
            }
            catch (InvalidOperationException ex)
            {
                m_tcpClientSocket.LogConnectErrorMessage(
                    "Failed to connect server - System.InvalidOperationException-reInit, addr={0}, err={1}",
                    m_ipa.ToString(), ex.Message.ToString());
                m_tcpClientSocket.OnSocketBadSend();
            }
            catch (Exception ex)
            {
                m_tcpClientSocket.LogConnectErrorMessage(
                    "Failed to connect server - System.Exception-reInit, addr={0}, err={1}",
                    m_ipa.ToString(), ex.Message.ToString());
                m_tcpClientSocket.OnSocketBadSend();
            }
        }
    }
}
