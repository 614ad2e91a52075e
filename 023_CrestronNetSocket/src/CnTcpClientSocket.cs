/*
 * Keeps a client TCP connection to one remote address alive. Initialize creates a heartbeat timer
 * and the target endpoint; OnIpaCreated then makes a TcpClient and starts an asynchronous connect.
 * DoConnect finishes the connect and, through OnConnected, checks the optional secure session,
 * raises Connected, starts the read loop and restarts the heartbeat timer. Any connect or send
 * failure goes to OnSocketBadSend, which reports Closed if the link was up, drops the client and
 * restarts a retry timer. ReInitialize counts these retries and gives up with ConnectionFailed
 * once a positive maximum is reached, and connect errors are logged once until a connect succeeds.
 */
using System;
using System.Net.Sockets;
using System.Timers;
using Crestron.Net.Socket.Sockets.Secure;
using Crestron.Net.Utils;
using System.Net.NetworkInformation;

namespace Crestron.Net.Socket
{
    public abstract class CnTcpClientSocket : CnTcpSocket, ICnSocket
    {
        #region Private properties
		//
		//Timer variables
		//        
        private bool m_bLoggedConnectErrorMsg;
        private Timer m_heartbeatTimer;
        /// <summary>
        /// Read only when the timer is created in Initialize, so it must be set before Initialize
        /// to change the tick period. The value 1000 also turns on the tick skipping in
        /// OnHeartbeatTimer.
        /// </summary>
        private int m_iHeartbeatInterval = 1000;
        /// <summary>
        /// Counts ticks for the skipping pattern used with the 1000 ms interval; reset to zero on
        /// each connect.
        /// </summary>
        private int m_iHeartbeatCount;
        /// <summary>
        /// Reset to zero on each connect and exposed through MissedHeartbeat.
        /// </summary>
        protected int m_iMissedHeartbeat;
        private CnSecureClientSocket m_SecureClientSocket;
        private int m_iConnectRetrialCount;
        /// <summary>
        /// A value of zero or less means no limit, because ReInitialize only gives up when this is
        /// positive.
        /// </summary>
        private int m_iConnectRetrialCountMax;
        #endregion
        
        #region Events
        public event Action<object, HeartbeatEventArgs> HeartbeatEvent;
        #endregion 
        
        #region Public Properties
        public int HeartbeatInterval
        {
            get
            {
                return m_iHeartbeatInterval;
            }
            set
            {
                m_iHeartbeatInterval = value;
            }
        }
        public int MissedHeartbeat
        {
            get
            {
                return m_iMissedHeartbeat;
            }
        }
        internal bool LoggedConnectErrorMsg
        {
            set
            {
                m_bLoggedConnectErrorMsg = value;
            }
        }
        public int ConnectRetrialCountMax
        {
            get
            {
                return m_iConnectRetrialCountMax;
            }
            set
            {
                m_iConnectRetrialCountMax = value;
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// The base closes the streams and the client. The heartbeat timer is only stopped, not
        /// disposed, so OnConnected can start it again after a reconnect.
        /// </summary>
        protected override void DisposeClient()
        {
            base.DisposeClient();

             //Stop keepalive timer 
             if (null != m_heartbeatTimer)
             { 
                m_heartbeatTimer.Stop(); 
             }
        }
        #endregion
        
        #region Public Methods
        public void Initialize(string strIPAddr, int iPort)
        {            
            // Create heartbeat timer
            CreateHeartbeatTimer();
            NetworkChange.NetworkAvailabilityChanged += this.OnNetworkAvailabilityChanged;
            CreateIpa(strIPAddr, iPort);
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            var available = e.IsAvailable;
        }
        #endregion
        
        #region Protected Methods       
        /// <summary>
        /// Returns without connecting when no endpoint was made. A TcpClient is created only when
        /// none exists, which is the case after DisposeClient has set it to null, so each retry
        /// gets a fresh client.
        /// </summary>
        protected override void OnIpaCreated()
        
        {
            if (m_ipa == null) return;

            if (m_client == null)
            {
                m_client = new TcpClient();
                m_bClientDisposed = false;
            }

            Connect();
        }
		/// <summary>
		/// Each call counts one retry. Example with a maximum of 3: calls one and two return the
		/// result of base.ReInitialize(), while the third raises ConnectionFailed and returns true
		/// without trying again.
		/// </summary>
		protected override bool ReInitialize()
        {
            m_iConnectRetrialCount++;
            DbgTrace.TraceAlways("ReInitialize, m_iConnectRetrialCount = {0} m_iConnectRetrialCountMax={1}  time={2}, thread={3}", m_iConnectRetrialCount, m_iConnectRetrialCountMax, System.DateTime.Now.ToLongTimeString(),System.Threading.Thread.CurrentThread.ManagedThreadId); 
            
            bool bExceedMaxRetry=true;
            if (m_iConnectRetrialCountMax > 0 && m_iConnectRetrialCount >= m_iConnectRetrialCountMax)
            {
                RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.ConnectionFailed));
            }
            else
            {
                bExceedMaxRetry = base.ReInitialize();
            }

            return bExceedMaxRetry;
        }
		
        /// <summary>
        /// Reached from connect failures and from DoSend failures. Closed is raised only when the
        /// link had been up, so a failed connect attempt raises nothing. While disposing, no retry
        /// is scheduled; otherwise the client is dropped first so the next attempt builds a new
        /// TcpClient.
        /// </summary>
        internal override void OnSocketBadSend(RetrialTimerInterval reTrialtime)
        {
            if (m_bConnected)
            {
                this.RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.Closed, this));
            }

            if (m_bDisposing == false)
            {
                if (false == m_bClientDisposed)
                {
                    DisposeClient();
                }

                RestartRetrialTime(reTrialtime, -1);
            }
        }
 
        /// <summary>
        /// Starts an asynchronous connect, passing the client as state; DoConnect runs on
        /// completion. A synchronous throw is treated like a failed connect and goes into the retry
        /// path.
        /// </summary>
        private void Connect()
        {
            try
            {
                DbgTrace.TraceLocal("Begin connect, time={0}, thread={1}", System.DateTime.Now.ToLongTimeString(), System.Threading.Thread.CurrentThread.ManagedThreadId); 
                m_client.BeginConnect(m_ipa, m_iPort, DoConnect, m_client);
            }
            catch (SocketException e)
            {
                LogConnectErrorMessage("Failed on BegineConnect - System.Net.Sockets.SocketException-reInit, addr={0}, err={1}", m_ipa.ToString(), e.Message.ToString());
                OnSocketBadSend(RetrialTimerInterval.TcpConnectFailed);
            }
            catch (ObjectDisposedException e)
            {
                LogConnectErrorMessage("Failed on BegineConnect - System.ObjectDisposedException-reInit, addr={0}, err={1}", m_ipa.ToString(), e.Message.ToString());
                OnSocketBadSend(RetrialTimerInterval.TcpConnectFailed);
            }
            catch (Exception e)
            {
                LogConnectErrorMessage("Failed on BegineConnect - System.Exception, addr={0}, err={1}", m_ipa.ToString(), e.Message.ToString());
                OnSocketBadSend(RetrialTimerInterval.TcpConnectFailed);
            }
        }
        
        /// <summary>
        /// Runs as the completion callback. Only a successful EndConnect clears the logged flag, so
        /// the first failure after a working connection is logged again.
        /// </summary>
        private void DoConnect(IAsyncResult asyn)
        {
            try
            {
                m_client.EndConnect(asyn);
                DbgTrace.TraceLocal("End connect, time={0}, thread={1}", System.DateTime.Now.ToLongTimeString(), System.Threading.Thread.CurrentThread.ManagedThreadId); 

                LoggedConnectErrorMsg = false;
                DbgTrace.TraceLocal ("Connected to addr={0}, port={1}", m_ipa.ToString(), m_iPort);
                OnConnected();
            }
            catch (SocketException e)
            {
                LogConnectErrorMessage("Failed to connect server - System.Net.Sockets.SocketException, addr={0}, err={1}", m_ipa.ToString(), e.Message.ToString());
                OnSocketBadSend(RetrialTimerInterval.TcpConnectFailed);
            }
            catch (ObjectDisposedException e)
            {
                LogConnectErrorMessage("Failed to connect server - System.ObjectDisposedException-reInit, addr={0}, err={1}", m_ipa.ToString(), e.Message.ToString());
                OnSocketBadSend(RetrialTimerInterval.TcpConnectFailed);
            }
            catch (InvalidOperationException e)
            {
                LogConnectErrorMessage("Failed to connect server - System.InvalidOperationException-reInit, addr={0}, err={1}", m_ipa.ToString(), e.Message.ToString());
                OnSocketBadSend(RetrialTimerInterval.TcpConnectFailed);
            }
            catch (Exception e)
            {
                LogConnectErrorMessage("Failed to connect server - System.Exception-reInit, addr={0}, err={1}", m_ipa.ToString(), e.Message.ToString());
                OnSocketBadSend(RetrialTimerInterval.TcpConnectFailed);
            }
        }
        
        /// <summary>
        /// On a failed certificate check the flag is cleared and VerifyCertFailed is raised, and
        /// neither reading nor the heartbeat starts. Otherwise the base prepares buffers and
        /// streams and sets the connected flag, which BeginRead needs. The heartbeat counters are
        /// zeroed before the timer starts, so skipping and miss counting begin fresh.
        /// </summary>
        internal override void OnConnected()
        {
            if (false == SecureValidation())
            {
                m_bConnected = false;
                RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.VerifyCertFailed, this));
                return;
            }
            base.OnConnected();

            RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.Connected));
            BeginRead();
			
            //Restart heartbeat timer
			m_iHeartbeatCount = 0;
			m_iMissedHeartbeat = 0;
            m_heartbeatTimer.Start();
        }        

        /// <summary>
        /// Logs only the first message after the flag was cleared; later calls are dropped until
        /// DoConnect succeeds.
        /// </summary>
        internal void LogConnectErrorMessage(string format, params object[] arg)
        {
            if (false == m_bLoggedConnectErrorMsg)
            {
                m_bLoggedConnectErrorMsg = true;
                DbgTrace.TraceAlways(format, arg);
            }
        }
        
        /// <summary>
        /// Repeating timer whose Elapsed handler runs on a thread pool thread, separate from the
        /// connect and read callbacks.
        /// </summary>
        private void CreateHeartbeatTimer()
        {
            m_heartbeatTimer = new Timer();
            m_heartbeatTimer.Interval = m_iHeartbeatInterval;
            m_heartbeatTimer.AutoReset = true;
            m_heartbeatTimer.Elapsed += this.OnHeartbeatTimer;
        }
        
        /// <summary>
        /// Sends nothing while disconnected. With the 1000 ms interval every third tick is skipped:
        /// ticks 1 and 2 send, and tick 3 resets the count, so two heartbeats go out every three
        /// seconds. Any other interval sends on every tick.
        /// </summary>
        private void OnHeartbeatTimer(object sender, ElapsedEventArgs e)
        {
            if(false == m_bConnected) return;
			
            if(m_iHeartbeatInterval == 1000)
            {
                if(++m_iHeartbeatCount == 3)
                {
                    m_iHeartbeatCount = 0;
                    return;
                }

            }
            DbgTrace.TraceLocal ("Send heartbeat, time={0}", System.DateTime.Now.ToLongTimeString());             
			            
            SendHeartbeat();
        }
        /// <summary>
        /// Exceptions thrown by subscribers are logged and swallowed, so they never reach the
        /// caller.
        /// </summary>
        protected void RaiseHeartbeatEvent(HeartbeatEventArgs args)
        {
            try
            {
                if (null != this.HeartbeatEvent)
                {
                    HeartbeatEvent(this, args);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Exception on RaiseHeartbeatEvent, err={0}", e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Called from the SessionSecureMode setter. A secure helper is made only for a mode other
        /// than None; setting None leaves any earlier helper in place.
        /// </summary>
        protected override void SecureType(SecureMode mode)
        {
            if (mode != SecureMode.None)
            {
                m_SecureClientSocket = new CnSecureClientSocket(this, mode);
            }
        }

        /// <summary>
        /// With no secure helper the connection passes; otherwise the helper decides.
        /// </summary>
        protected override bool SecureValidation()
    {
            return (m_SecureClientSocket == null || m_SecureClientSocket.SecureValidation());
        }

        /// <summary>
        /// Does nothing here; derived classes may override it.
        /// </summary>
        public virtual void SendUserCredentials(string strUser, string strPwd)
        {
        }
    }
}
