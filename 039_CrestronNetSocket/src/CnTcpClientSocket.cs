/*
 * Provides the shared connection, retry and heartbeat logic for TCP client sockets. Initialize
 * creates the heartbeat timer and then the address. OnIpaCreated builds the TcpClient and its
 * helper once and then connects. OnConnected checks the secure mode, raises Connected, starts
 * reading and starts the heartbeat timer. Failed connects and bad sends both go through
 * ReInitialize, which stops heartbeats, raises Closed, counts retries and can give up with
 * ConnectionFailed. Subclasses supply the heartbeat packet by overriding SendHeartbeat.
 */
using System;


using System.Net.NetworkInformation;
using System.Net.Sockets;

using System.Diagnostics;
using System.Threading;

using System.Timers;
using Timer = System.Timers.Timer;

namespace Crestron.Net.Socket
{
    public abstract class CnTcpClientSocket : CnTcpSocket, ICnSocket, IDisposable
    {
        public event Action<object, HeartbeatEventArgs> HeartbeatEvent;
        // heartbeat interval 
        private int m_iHeartbeatInterval = 1000;
        /// <summary>
        /// The interval is read only when the timer is created in Initialize, so a later change
        /// does not alter the timer period. It still changes the skip rule in OnHeartbeatTimer,
        /// which compares against 1000 on every tick.
        /// </summary>
        public int HeartbeatInterval { get { return m_iHeartbeatInterval; } set { m_iHeartbeatInterval = value; } }
        // size of response missed 
        protected int m_iMissedHeartbeat;
        public int MissedHeartbeat { get { return m_iMissedHeartbeat; } }

        // flag to denote whether the disconnect error is logged 
        private bool m_bLoggedConnectErrorMsg;
        /// <summary>
        /// Setting this to false re-arms LogConnectErrorMessage, so the next connect error is
        /// logged again.
        /// </summary>
        internal bool LoggedConnectErrorMsg
        {
            set { m_bLoggedConnectErrorMsg = value; }
        }
        // --- client socket --- 
        private CnTcpClientSocketHelper m_helper;
        // set once the client has been torn down
        protected bool m_bClientDisposed;

        // timer on which to send heartbeat 
        private Timer m_heartbeatTimer;
        /// <summary>
        /// Counts heartbeat ticks while connected, for the every-third-tick skip at the default
        /// interval.
        /// </summary>
        private int m_iHeartbeatCount;

        /// <summary>
        /// The base client is torn down first. Then the helper is disposed and dropped.
        /// </summary>
        protected override void DisposeClient()
        {
            base.DisposeClient();
            if (m_helper != null)
            {
                m_helper.Dispose();
                m_helper = null;
            }
        }
        /// <summary>
        /// The heartbeat timer is created before the address, so it exists by the time OnConnected
        /// starts it.
        /// </summary>
        public void Initialize(
            string strIPAddr, int iPort)
        {
            CreateHeartbeatTimer();
            // initial
            NetworkChange.NetworkAvailabilityChanged +=
                new NetworkAvailabilityChangedEventHandler(
                    OnNetworkAvailabilityChanged);
            // initialize
            CreateIpa(strIPAddr, iPort);
        }
        private void OnNetworkAvailabilityChanged(object sender,
            NetworkAvailabilityEventArgs e)
        {
            bool isNetworkAvailable = e.IsAvailable;
        }
        /// <summary>
        /// With no address this does nothing. The TcpClient and helper are built only when no
        /// client exists, so a later call reuses them and only calls Connect again.
        /// </summary>
        protected override void OnIpaCreated()
        {
            if (m_ipa != null)
            {
                if (m_client == null)
                {
                    m_client = new TcpClient();
                    m_helper = new CnTcpClientSocketHelper(this,
                        m_client, m_ipa, m_iPort);
                    m_helper.Initialize();
                }
                Connect();
            }
        }
        /// <summary>
        /// Closed is raised only if the socket was connected. With ConnectRetrialCountMax at 3, the
        /// first two calls retry through the base, and the third raises ConnectionFailed and
        /// returns true without retrying.
        /// </summary>
        protected override bool ReInitialize()
        {
            m_heartbeatTimer.Stop();
            if (m_bConnected)
            {
                RaiseSocketEvent(this,
                    new SocketEventArgs(SocketEventType.Closed));
            }
            // Each call counts one retry; at ConnectRetrialCountMax (if above 0) ConnectionFailed
            // is raised instead of retrying.
            if (m_iConnectRetrialCountMax > 0 && ++m_iConnectRetrialCount >= m_iConnectRetrialCountMax)
            {
                RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.ConnectionFailed));
                return true;
            }
            return base.ReInitialize();
        }
        private int m_iConnectRetrialCount;
        private int m_iConnectRetrialCountMax;
        /// <summary>
        /// Number of connect retries before giving up; 0 or less retries without limit.
        /// </summary>
        public int ConnectRetrialCountMax
        {
            get { return m_iConnectRetrialCountMax; }
            set { m_iConnectRetrialCountMax = value; }
        }
        /// <summary>
        /// A failed send is handled like a lost connection and goes down the same path as a failed
        /// connect.
        /// </summary>
        internal override void OnSocketBadSend()
        {
            // 07/12/2010, TRK:40 For CEN-10 
            // re-inialize the socket  
            ReInitialize();
        }
        private void Connect()
        {
            if (m_helper != null)
                m_helper.Connect();
        }
        /// <summary>
        /// SecureType sets this field, and SecureValidation reads it.
        /// </summary>
        private Crestron.Net.Socket.Sockets.Secure.CnSecureClientSocket m_SecureClientSocket;

        /// <summary>
        /// None leaves the secure socket null, which makes SecureValidation pass.
        /// </summary>
        protected override void SecureType(SecureMode mode)
        {
            m_SecureClientSocket = mode == SecureMode.None ? null : new Crestron.Net.Socket.Sockets.Secure.CnSecureClientSocket(this, mode);
        }

        protected override bool SecureValidation()
        {
            return m_SecureClientSocket == null || m_SecureClientSocket.SecureValidation();
        }

        /// <summary>
        /// On a secure-mode mismatch the socket is marked disconnected and the mismatch event is
        /// raised, and no read or heartbeat is started. On success both heartbeat counters are
        /// zeroed, so a new connection does not inherit misses.
        /// </summary>
        internal override void OnConnected()
        {
            if (!SecureValidation())
            {
                m_bConnected = false;
                RaiseSocketEvent(this, new SocketEventArgs(SocketEventType.Connect_Failed_SecureModeMisMatch));
                return;
            }
            base.OnConnected();
            RaiseSocketEvent(this, 
                new SocketEventArgs(SocketEventType.Connected));
            // begin read 
            BeginRead();
            // start heartbeat timer 
            m_iHeartbeatCount = 0;
            m_iMissedHeartbeat = 0;
            m_heartbeatTimer.Start();
        }
        /// <summary>
        /// The retry delay is set before ReInitialize, so the next attempt waits this many
        /// milliseconds. The default is 2000, and subclasses may override it.
        /// </summary>
        internal void OnConnectFailed()
        {
            m_retrialTimer.Interval = GetRetrialTimerIntervalOnConnectFailed();

            CnsDbg.TraceLocal("OnConnectFailed, time={0}, thread={1}",
                DateTime.Now.ToLongTimeString(), Thread.CurrentThread.ManagedThreadId);

            ReInitialize();
        }
        protected virtual int GetRetrialTimerIntervalOnConnectFailed()
        {
            return 2000;
        }
        /// <summary>
        /// Only the first message is written until LoggedConnectErrorMsg is set back to false,
        /// which stops repeated retries from flooding the trace.
        /// </summary>
        internal void LogConnectErrorMessage(
            string format, params object[] arg)
        {
            if (!m_bLoggedConnectErrorMsg)
            {
                m_bLoggedConnectErrorMsg = true;
                CnsDbg.TraceAlways(
                     TraceEventType.Error,
                     format, arg);
            }
        }

        /// <summary>
        /// AutoReset makes the timer fire repeatedly until ReInitialize stops it.
        /// </summary>
        private void CreateHeartbeatTimer()
        {
            m_heartbeatTimer = new Timer();
            m_heartbeatTimer.Interval = m_iHeartbeatInterval;
            m_heartbeatTimer.AutoReset = true;
            m_heartbeatTimer.Elapsed += new ElapsedEventHandler(OnHeartbeatTimer);
        }
        /// <summary>
        /// Ticks while disconnected are ignored and not counted. At the 1000 ms interval, ticks 1
        /// and 2 send a heartbeat and tick 3 resets the count and sends nothing, giving two
        /// heartbeats every three seconds. Any other interval sends on every tick.
        /// </summary>
        private void OnHeartbeatTimer(object sender, ElapsedEventArgs e)
        {
            if (!m_bConnected)
                return;
            if (m_iHeartbeatInterval == 1000)
            {
                if (++m_iHeartbeatCount == 3)
                {
                    m_iHeartbeatCount = 0;
                    return;
                }
            }
            CnsDbg.TraceLocal("Send heartbeat, time={0}",
                DateTime.Now.ToLongTimeString());
            SendHeartbeat();
        }
        /// <summary>
        /// The base sends nothing, so heartbeats come only from subclasses that override this.
        /// </summary>
        protected virtual void SendHeartbeat() { }
        /// <summary>
        /// Exceptions thrown by subscribers are logged and not rethrown, so the timer callback that
        /// raises the event is not broken by a failing handler.
        /// </summary>
        protected void RaiseHeartbeatEvent(HeartbeatEventArgs args)
        {
            try
            {
                if (HeartbeatEvent != null)
                    HeartbeatEvent(this, args);
            }
            catch (Exception exp)
            {
                CnsDbg.TraceAlways(
                     TraceEventType.Error,
                     "Exception on RaiseHeartbeatEvent, err={0}", exp.Message);
            }
        }

    }
}
