/*
 * Provides the base for TCP client sockets: it connects asynchronously, retries after failures,
 * runs optional secure validation and keeps the link alive with a heartbeat timer. Initialize
 * creates the timer and then the endpoint, and OnIpaCreated starts Connect. DoConnect either calls
 * OnConnected or routes the failure to OnSocketBadSend, which disposes the client and restarts the
 * retrial timer. ReInitialize counts attempts and gives up with ConnectionFailed once
 * ConnectRetrialCountMax is reached. A successful connection starts reading and the heartbeat
 * timer; subclasses supply SendHeartbeat and track missed responses in m_iMissedHeartbeat.
 */
namespace Crestron.Net.Socket
{
    using Crestron.Net.Protocol;
    using Crestron.Net.Utils;
    using Crestron.Net.Socket.Sockets.Secure;
    using System;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Threading;
    using System.Timers;

    public abstract class CnTcpClientSocket : CnTcpSocket, ICnSocket, IDisposable
    {
        /// <summary>
        /// Heartbeat interval in milliseconds, 1000 by default. OnHeartbeatTimer also compares
        /// against this value to decide its skip pattern.
        /// </summary>
        private int m_iHeartbeatInterval = 0x3e8;
        private bool m_bLoggedConnectErrorMsg;
        private System.Timers.Timer m_heartbeatTimer;
        private int m_iHeartbeatCount;
        /// <summary>
        /// Counts heartbeats sent without a response; subclasses raise and clear it, and
        /// OnConnected sets it back to zero.
        /// </summary>
        protected int m_iMissedHeartbeat;
        private CnSecureClientSocket m_SecureClientSocket;
        /// <summary>
        /// Counts ReInitialize calls; the maximum below stops retrying when it is greater than
        /// zero.
        /// </summary>
        private int m_iConnectRetrialCount;
        private int m_iConnectRetrialCountMax;

        public event Action<object, HeartbeatEventArgs> HeartbeatEvent;

        protected CnTcpClientSocket()
        {
        }

        /// <summary>
        /// Stops the heartbeat after the base client is disposed so that no tick sends on a dead
        /// client. The timer stays in place and OnConnected can start it again.
        /// </summary>
        protected override void DisposeClient()
        {
            base.DisposeClient();
            if (this.m_heartbeatTimer != null)
            {
                this.m_heartbeatTimer.Stop();
            }
        }

        /// <summary>
        /// The timer must exist before CreateIpa, because a connection can complete and call Start
        /// on it. It reads HeartbeatInterval only here, so set that property before calling
        /// Initialize.
        /// </summary>
        public void Initialize(string strIPAddr, int iPort)
        {
            this.CreateHeartbeatTimer();
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(this.OnNetworkAvailabilityChanged);
            this.CreateIpa(strIPAddr, iPort);
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
        }

        /// <summary>
        /// Creates a TcpClient only when none exists, for example after DisposeClient, and clears
        /// the disposed flag before starting the connect.
        /// </summary>
        protected override void OnIpaCreated()
        {
            if (m_ipa != null)
            {
                if (m_client == null)
                {
                    m_client = new TcpClient();
                    m_bClientDisposed = false;
                }
                this.Connect();
            }
        }

        /// <summary>
        /// With a maximum of 0 the retries are unlimited. With a maximum of 3, calls 1 and 2 go to
        /// the base ReInitialize. Call 3 raises ConnectionFailed and returns true without retrying.
        /// </summary>
        protected override bool ReInitialize()
        {
            this.m_iConnectRetrialCount++;
            DbgTrace.TraceAlways("ReInitialize, m_iConnectRetrialCount = {0} m_iConnectRetrialCountMax={1}  time={2}, thread={3}", new object[] { this.m_iConnectRetrialCount, this.m_iConnectRetrialCountMax, DateTime.Now.ToLongTimeString(), Thread.CurrentThread.ManagedThreadId });
            bool flag = true;
            if ((this.m_iConnectRetrialCountMax > 0) && (this.m_iConnectRetrialCount >= this.m_iConnectRetrialCountMax))
            {
                this.RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.ConnectionFailed));
            }
            else
            {
                flag = base.ReInitialize();
            }
            return flag;
        }

        /// <summary>
        /// A Closed event is raised only if the socket was connected. The client is then disposed
        /// and a retry is scheduled, unless the whole socket is being disposed.
        /// </summary>
        internal override void OnSocketBadSend(RetrialTimerInterval reTrialtime)
        {
            if (this.m_bConnected)
            {
                this.RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.Closed, this));
            }
            if (!this.m_bDisposing)
            {
                if (!this.m_bClientDisposed)
                {
                    this.DisposeClient();
                }
                this.RestartRetrialTime(reTrialtime, -1);
            }
        }

        /// <summary>
        /// Starts an asynchronous connect with DoConnect as the callback. Any exception thrown
        /// while starting it is logged once and sent into the same retry path as a failed connect.
        /// </summary>
        private void Connect()
        {
            try
            {
                DbgTrace.TraceLocal("Begin connect, time={0}, thread={1}", new object[] { DateTime.Now.ToLongTimeString(), Thread.CurrentThread.ManagedThreadId });
                this.m_client.BeginConnect(this.m_ipa, this.m_iPort, new AsyncCallback(this.DoConnect), this.m_client);
            }
            catch (SocketException exception)
            {
                this.LogConnectErrorMessage("Failed on BegineConnect - System.Net.Sockets.SocketException-reInit, addr={0}, err={1}", new object[] { this.m_ipa.ToString(), exception.Message.ToString() });
                this.OnSocketBadSend(RetrialTimerInterval.IpaResolveFailed);
            }
            catch (ObjectDisposedException exception2)
            {
                this.LogConnectErrorMessage("Failed on BegineConnect - System.ObjectDisposedException-reInit, addr={0}, err={1}", new object[] { this.m_ipa.ToString(), exception2.Message.ToString() });
                this.OnSocketBadSend(RetrialTimerInterval.IpaResolveFailed);
            }
            catch (Exception exception3)
            {
                this.LogConnectErrorMessage("Failed on BegineConnect - System.Exception, addr={0}, err={1}", new object[] { this.m_ipa.ToString(), exception3.Message.ToString() });
                this.OnSocketBadSend(RetrialTimerInterval.IpaResolveFailed);
            }
        }

        /// <summary>
        /// Runs on the completion thread. EndConnect throws on failure, and each exception type is
        /// logged once and then retried.
        /// </summary>
        private void DoConnect(IAsyncResult asyn)
        {
            try
            {
                this.m_client.EndConnect(asyn);
                DbgTrace.TraceLocal("End connect, time={0}, thread={1}", new object[] { DateTime.Now.ToLongTimeString(), Thread.CurrentThread.ManagedThreadId });
                // Clearing the flag lets the next connect failure be logged again.
                this.LoggedConnectErrorMsg = false;
                DbgTrace.TraceLocal("Connected to addr={0}, port={1}", new object[] { this.m_ipa.ToString(), this.m_iPort });
                this.OnConnected();
            }
            catch (SocketException exception)
            {
                this.LogConnectErrorMessage("Failed to connect server - System.Net.Sockets.SocketException, addr={0}, err={1}", new object[] { this.m_ipa.ToString(), exception.Message.ToString() });
                this.OnSocketBadSend(RetrialTimerInterval.IpaResolveFailed);
            }
            catch (ObjectDisposedException exception2)
            {
                this.LogConnectErrorMessage("Failed to connect server - System.ObjectDisposedException-reInit, addr={0}, err={1}", new object[] { this.m_ipa.ToString(), exception2.Message.ToString() });
                this.OnSocketBadSend(RetrialTimerInterval.IpaResolveFailed);
            }
            catch (InvalidOperationException exception3)
            {
                this.LogConnectErrorMessage("Failed to connect server - System.InvalidOperationException-reInit, addr={0}, err={1}", new object[] { this.m_ipa.ToString(), exception3.Message.ToString() });
                this.OnSocketBadSend(RetrialTimerInterval.IpaResolveFailed);
            }
            catch (Exception exception4)
            {
                this.LogConnectErrorMessage("Failed to connect server - System.Exception-reInit, addr={0}, err={1}", new object[] { this.m_ipa.ToString(), exception4.Message.ToString() });
                this.OnSocketBadSend(RetrialTimerInterval.IpaResolveFailed);
            }
        }

        /// <summary>
        /// If secure validation fails, the socket is marked disconnected and a Closed event is
        /// raised, with no reads and no heartbeat. Otherwise Connected is raised before reading
        /// starts, and both heartbeat counters are reset before the timer starts.
        /// </summary>
        internal override void OnConnected()
        {
            if (!this.SecureValidation())
            {
                this.m_bConnected = false;
                this.RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.Closed, this));
            }
            else
            {
                base.OnConnected();
                this.RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.Connected));
                this.BeginRead();
                this.m_iHeartbeatCount = 0;
                this.m_iMissedHeartbeat = 0;
                this.m_heartbeatTimer.Start();
            }
        }

        /// <summary>
        /// Logs only the first connect error until a connect succeeds, so repeated retries do not
        /// flood the trace.
        /// </summary>
        internal void LogConnectErrorMessage(string format, params object[] arg)
        {
            if (!this.m_bLoggedConnectErrorMsg)
            {
                this.m_bLoggedConnectErrorMsg = true;
                DbgTrace.TraceAlways(format, arg);
            }
        }

        private void CreateHeartbeatTimer()
        {
            this.m_heartbeatTimer = new System.Timers.Timer();
            this.m_heartbeatTimer.Interval = (double) this.m_iHeartbeatInterval;
            this.m_heartbeatTimer.AutoReset = true;
            this.m_heartbeatTimer.Elapsed += new ElapsedEventHandler(this.OnHeartbeatTimer);
        }

        /// <summary>
        /// Sends only while connected. At the default 1000 ms interval every third tick is skipped:
        /// ticks 1 and 2 send, and tick 3 resets the count and returns. That gives two heartbeats
        /// every three seconds; any other interval sends on every tick.
        /// </summary>
        private void OnHeartbeatTimer(object sender, ElapsedEventArgs e)
        {
            if (this.m_bConnected)
            {
                if (this.m_iHeartbeatInterval == 0x3e8)
                {
                    if (++this.m_iHeartbeatCount == 3)
                    {
                        this.m_iHeartbeatCount = 0;
                        return;
                    }
                }
                DbgTrace.TraceLocal("Send heartbeat, time={0}", new object[] { DateTime.Now.ToLongTimeString() });
                this.SendHeartbeat();
            }
        }

        /// <summary>
        /// The handler is copied to a local before the null check, and any exception a handler
        /// throws is traced instead of reaching the timer or parse thread.
        /// </summary>
        protected void RaiseHeartbeatEvent(HeartbeatEventArgs args)
        {
            try
            {
                Action<object, HeartbeatEventArgs> handler = this.HeartbeatEvent;
                if (handler != null)
                {
                    handler(this, args);
                }
            }
            catch (Exception exception)
            {
                DbgTrace.TraceError("Exception on RaiseHeartbeatEvent, err={0}", new object[] { exception.Message });
            }
        }

        /// <summary>
        /// For Disabled, no secure socket is created, and SecureValidation then passes.
        /// </summary>
        protected override void SecureType(SecureMode mode)
        {
            if (mode != SecureMode.Disabled)
            {
                this.m_SecureClientSocket = new CnSecureClientSocket(this, mode);
            }
        }

        protected override bool SecureValidation()
        {
            return ((this.m_SecureClientSocket == null) || this.m_SecureClientSocket.SecureValidation());
        }

        /// <summary>
        /// Does nothing in this class; subclasses override it to send credentials.
        /// </summary>
        public virtual void SendUserCredentials(string strUser, string strPwd)
        {
        }

        public int HeartbeatInterval
        {
            get
            {
                return this.m_iHeartbeatInterval;
            }
            set
            {
                this.m_iHeartbeatInterval = value;
            }
        }

        /// <summary>
        /// Read-only view of the unanswered heartbeat count.
        /// </summary>
        public int MissedHeartbeat
        {
            get
            {
                return this.m_iMissedHeartbeat;
            }
        }

        internal bool LoggedConnectErrorMsg
        {
            set
            {
                this.m_bLoggedConnectErrorMsg = value;
            }
        }

        public int ConnectRetrialCountMax
        {
            get
            {
                return this.m_iConnectRetrialCountMax;
            }
            set
            {
                this.m_iConnectRetrialCountMax = value;
            }
        }
    }
}
