/*
 * Resolves a host string to an IP address, retries failed resolution on a one-shot timer, and
 * moves outgoing and incoming messages through two message queues. CreateIpa stores the host and
 * port, then tries three sources in turn: a literal address parse, an address handed in by
 * auto-discovery, and DNS. Success calls the OnIpaCreated hook; failure starts the retrial timer.
 * When the timer fires, ReInitialize tears down the client and calls CreateIpa again, so the cycle
 * repeats until resolution succeeds or the timer is destroyed. Send and Dispatch push onto queues
 * whose handlers, DoSend and DoDispatch, return false here and are virtual for derived sockets to
 * override.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Timers;
using System.Threading;

using Crestron.Net.Utils;
using Crestron.Net.Utils.MessageQueue;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// The members here manage only resolution, retries and queueing; derived classes supply the
    /// connection itself through OnIpaCreated, DisposeClient, DoSend and DoDispatch.
    /// </summary>
    public abstract class CnSocket : IDisposable
    {
        /// <summary>
        /// Holds the address from the last successful resolution; it is set to null when parsing
        /// throws anything other than a format error.
        /// </summary>
        protected IPAddress m_ipa;
        /// <summary>
        /// Endpoint exposed through IpEp; DisposeClient clears it, and CnSocketCollection reads it
        /// to build the connection ID and to match ports.
        /// </summary>
        protected IPEndPoint m_ipEp;
        protected int m_iPort;
        protected string m_strIpHost;

        //task#120651 - Control Subsystem dropping connection after 4m20s when not communicating
        protected string m_strAutoDiscoveryResolvedIP;

        private string m_connectionID = string.Empty;

        /// <summary>
        /// One-shot timer, since AutoReset is false: each Start fires OnRetrialTimer at most once.
        /// It is null after DestroyRetrialTimer.
        /// </summary>
        protected System.Timers.Timer m_retrialTimer = null;
        /// <summary>
        /// Retrial guard, used only through Interlocked: it is 1 while a ReInitialize pass runs,
        /// and CreateIpa sets it back to 0 once it resolves or schedules the next retry.
        /// </summary>
        protected int m_iDoingRetrial = 0;
        /// <summary>
        /// Set back to false after each successful CreateIpa, so one failure message is logged per
        /// outage rather than once for the object's lifetime.
        /// </summary>
        bool m_iLoggedIpResError = false; //only log error once so it does not kill performance if network is down

        /// <summary>
        /// Outgoing queue created by InitializeSendMsgQueue; DoSend is its handler.
        /// </summary>
        protected MsgQueue m_msgQueueSend = null;
        /// <summary>
        /// Incoming queue created by InitializeDispatchMsgQueue; DoDispatch is its handler.
        /// </summary>
        protected MsgQueue m_msgQueueDispatch = null;

        private CnsParser m_parser = null;

        public event Action<object, SocketEventArgs> SocketEvent;

        protected bool m_bDisposing = false;
        /// <summary>
        /// ReInitialize reads this to decide whether DisposeClient still has to run; nothing in
        /// this class sets it.
        /// </summary>
        protected bool m_bClientDisposed = false;

        public string ConnectionID
        {
            get
            {
                return m_connectionID;
            }
            set
            {
                m_connectionID = value;
            }
        }
        public CnsParser Parser
        {
            get
            {
                return m_parser;
            }
        }
        public int Port
        {
            get
            {
                return m_iPort;
            }
            set
            {
                m_iPort = value;
            }
        }

        public string IpHost
        {
            get
            {
                return m_strIpHost;
            }
        }

        public IPEndPoint IpEp
        {
            get
            {
                return m_ipEp;
            }
            set
            {
                m_ipEp = value;
            }
        }

        //task#120651 - Control Subsystem dropping connection after 4m20s when not communicating
        private readonly object m_syncObjAutoDiscoveryResolveHostName = new object();

        /// <summary>
        /// Creates the parser and the retrial timer up front. The timer is wired to OnRetrialTimer
        /// but does not run until RestartRetrialTime starts it.
        /// </summary>
        public CnSocket()
        {
            m_parser = new CnsParser();
            m_retrialTimer = new System.Timers.Timer();
            m_retrialTimer.AutoReset = false;
            m_retrialTimer.Elapsed += new ElapsedEventHandler(OnRetrialTimer);
        }

        // IDisposable
        public void Dispose()
        {
            // Raised before Dispose(true) runs, so any code running during that call already sees
            // it.
            m_bDisposing = true;

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the retrial timer and the parser; the message queues are left to DisposeClient.
        /// Any exception is traced and not rethrown.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            try
            {
                if (bDisposing)
                {
                    DestroyRetrialTimer();

                    if (m_parser != null)
                    {
                        m_parser.Dispose();
                        m_parser = null;
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to dispose cns socket, err={0}",
                    ex.Message.ToString());
            }
        }

        /// <summary>
        /// Clears the endpoint and disposes both queues but keeps the references, so a later
        /// InitializeSendMsgQueue or InitializeDispatchMsgQueue calls Initialize on the same
        /// MsgQueue objects.
        /// </summary>
        protected virtual void DisposeClient()
        {
            try
            {
                m_ipEp = null;

                if (m_msgQueueSend != null)
                    m_msgQueueSend.Dispose();

                if (m_msgQueueDispatch != null)
                    m_msgQueueDispatch.Dispose();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Exception on CnSocket-DisposeClient, err={0}",
                    ex.Message.ToString());
            }
        }

        
        protected void RaiseSocketEvent(object sender, SocketEventArgs args)
        {
            CnsHelper.RaiseEvent(SocketEvent, sender, args);
        }

        /// <summary>
        /// Stores the host and port before resolving, even if resolution then fails, so
        /// ReInitialize can retry with the same values.
        /// </summary>
        protected void CreateIpa(string strIpHost, int iPort)
        {
            m_strIpHost = strIpHost;
            m_iPort = iPort;

            try
            {
                if (ResolveIpAddress(strIpHost, iPort))
                {
                    DbgTrace.TraceInformation("Resolved ip addr, hostname={0}, ipa={1}",
                        strIpHost, (m_ipa!=null)?m_ipa.ToString():"");

                    // Clears the retrial guard so that the next timer-driven ReInitialize is
                    // allowed to run.
                    Interlocked.Exchange(ref m_iDoingRetrial, 0);
                    m_iLoggedIpResError = false; //reset
                    
                    OnIpaCreated(); 
                }
                else
                {
                    //can't resolve m_ipEp, have a retrial timer to try again
                    Interlocked.Exchange(ref m_iDoingRetrial, 0);

                    DbgTrace.TraceLocal("CreateIpEndPoint failed, time={0}, thread={1}",
                        DateTime.Now.ToLongTimeString(), Thread.CurrentThread.ManagedThreadId);

                    // Starts the one-shot timer with the IpaResolveFailed interval; when it fires,
                    // OnRetrialTimer calls ReInitialize, which comes back here.
                    RestartRetrialTime(RetrialTimerInterval.IpaResolveFailed, -1);
                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Only ArgumentOutOfRangeException is handled on this path: the endpoint is
                // dropped and no retry is scheduled.
                m_ipEp = null;
                DbgTrace.TraceError("Failed to create ip end point, ip={0}, err={1}",
                    m_strIpHost, ex.Message.ToString());
            }
        }

        protected virtual void OnIpaCreated()
        {
        }

        /// <summary>
        /// Returns false at once if another pass already holds the guard. Otherwise it tears down
        /// the client, waits for the teardown, re-resolves and returns true.
        /// </summary>
        protected virtual bool ReInitialize()
        {
            //'doingretrial' is to control onRetrialTimer() and CnTcpClientSocket.ResolveIpAddress()
            if (Interlocked.Exchange(ref m_iDoingRetrial, 1) == 1)
            {
                return false;
            }

            // wait for disconnect to process (if still necessary)...
            if ( !m_bClientDisposed )
                DisposeClient();
            
            
            // Runs up to four rounds of 250 ms, about one second in all. A round ends the loop
            // early if m_bClientDisposed is set; otherwise it sleeps and calls DisposeClient
            // again.
            for(int n=4; n-- > 0;)
            {
                if ( m_bClientDisposed )
                    break;

                Thread.Sleep(250);

                DisposeClient();
            }


            // CreateIpa clears m_iDoingRetrial on both its resolved and unresolved paths, which
            // releases the guard taken above.
            CreateIpa(m_strIpHost, m_iPort);

            return true;
        }

        
        private bool ResolveIpAddress(string strIPAddr, int iPort)
        {
            try
            {
                m_ipa = IPAddress.Parse(strIPAddr);

                return true;
            }
            catch (FormatException fex)
            { //IF we fail to Parse IP -> GO TO Resolve HostName
                LogIpResolutionErrMsg("Failed to resolve ip addr - invalid format, {0}, err={1}",
                    strIPAddr, fex.Message.ToString());

                if (ResolveIpFromHostName(strIPAddr))
                    return true;
            }
            catch (Exception ex)
            {
                // Any other parse error leaves no usable address.
                m_ipa = null;
                LogIpResolutionErrMsg("Failed to resolve ip addr={0}, err={1}",
                    strIPAddr, ex.Message.ToString());
            }

            return false;
        }

        /// <summary>
        /// Prefers an address set by SetIpResolvedByAutoDiscovery and consumes it, so it is used
        /// for one attempt only; otherwise it asks DNS and takes the first IPv4 entry. After a DNS
        /// answer it returns true even if the answer held no IPv4 address, and m_ipa then keeps its
        /// previous value.
        /// </summary>
        private bool ResolveIpFromHostName(string strHostName)
        {
            try
            {
                DbgTrace.TraceAlways("Try to resolve Ip From HostName");

                //task#120651 - Control Subsystem dropping connection after 4m20s when not communicating
                lock (m_syncObjAutoDiscoveryResolveHostName)
                {
                    DbgTrace.TraceAlways("First Check if Auto Discovery Resolved IP is available");

                    // The check and the clear run under the same lock SetIpResolvedByAutoDiscovery
                    // uses, so an address set concurrently is either taken now or kept for the
                    // next call.
                    if (!string.IsNullOrEmpty(m_strAutoDiscoveryResolvedIP))
                    {
                        DbgTrace.TraceAlways("Founded Auto Discovery Resolved IP");

                        //such resolving is only try once, and set it to null for further resovling reference
                        m_ipa = IPAddress.Parse(m_strAutoDiscoveryResolvedIP);

                        m_strAutoDiscoveryResolvedIP = null;
                        return true;

                    }
                }

                // Throws SocketException when the name cannot be resolved, and that exception
                // triggers the auto-discovery request in the handler below.
                IPHostEntry hostEntry = Dns.GetHostEntry(strHostName);

                #region For Test only
                // Tracing only; its own catch stops a tracing error from aborting resolution.
                try
                {
                    int n = 0;
                    DbgTrace.TraceAlways("Count of IP addesses resolved by DNS server for host name {0} = {1}",
                        strHostName, hostEntry.AddressList.Length);
                    foreach (IPAddress addr in hostEntry.AddressList)
                    {
                        DbgTrace.TraceAlways("Resolved addr by DNS: Index={0}, AddressFamily={1}, addr={2}",
                        ++n, addr.AddressFamily.ToString(), addr.ToString());
                    }
                }
                catch (Exception ex)
                {
                    DbgTrace.TraceError("Trace IPv6 err={0}", ex.Message.ToString());
                }
                #endregion For Test only

                // Only InterNetwork (IPv4) addresses are accepted; IPv6 entries are skipped.
                foreach (IPAddress addr in hostEntry.AddressList)
                {
                    if (addr.AddressFamily == AddressFamily.InterNetwork)
                    {
                        m_ipa = addr;
                        break;
                    }
                }
                return true;
            }
            catch (ArgumentNullException anex)
            {
                LogIpResolutionErrMsg("Failed to resolve ip addr={0}, err={1}",
                            strHostName, anex.Message.ToString());
                return false;
            }
            catch (ArgumentOutOfRangeException aorex)
            {
                LogIpResolutionErrMsg("Failed to resolve ip addr={0}, err={1}",
                            strHostName, aorex.Message.ToString());
                return false;
            }
            catch (SocketException sktex)
            {
                LogIpResolutionErrMsg("Failed to resolve ip addr from host name={0}, err={1}",
                    strHostName, sktex.Message.ToString());

                // A DNS failure is the only case that raises DnsHostNameResolutionFailed, with the
                // host name in CustParam. A listener that resolves the name can return the address
                // through SetIpResolvedByAutoDiscovery, and the next retry picks it up.
                InitHostNameResolutionByAutoDiscovery(strHostName);

                return false;
            }
            catch (Exception ex)
            {
                LogIpResolutionErrMsg("Failed to resolve ip addr={0}, err={1}",
                    strHostName, ex.Message.ToString());
                return false;
            }
        }

        private void InitHostNameResolutionByAutoDiscovery(string strHostName)
        {
            SocketEventArgs args = new SocketEventArgs(SocketEventType.DnsHostNameResolutionFailed);
            args.CustParam = strHostName;
            RaiseSocketEvent(this, args);
        }

        /// <summary>
        /// Only stores the string for the next ResolveIpFromHostName call; it is not parsed or
        /// checked here.
        /// </summary>
        public void SetIpResolvedByAutoDiscovery(string strIP)
        {
            try
            {
                DbgTrace.TraceAlways("Ip Resolved By AutoDiscover ip =" + strIP);

                //task#120651 - Control Subsystem dropping connection after 4m20s when not communicating
                lock (m_syncObjAutoDiscoveryResolveHostName)
                {
                    m_strAutoDiscoveryResolvedIP = strIP;
                }
            }
            catch (Exception)
            {
                DbgTrace.TraceError("Failed to set IP resolved by auto-discovery");
            }
        }

        /// <summary>
        /// After this runs, StopRetrialTimer and RestartRetrialTime do nothing, because both check
        /// for null.
        /// </summary>
        protected void DestroyRetrialTimer()
        {
            if (m_retrialTimer != null)
            {
                m_retrialTimer.Stop();
                m_retrialTimer.Close();
                m_retrialTimer = null;
            }
        }

        internal void StopRetrialTimer()
        {
            if (m_retrialTimer != null)
            {
                m_retrialTimer.Stop();
            }

            DbgTrace.TraceLocal("Stop retrial timer");
        }

        /// <summary>
        /// The enum value becomes the timer interval in milliseconds; iRecursiveTime appears only
        /// in the trace.
        /// </summary>
        internal virtual void RestartRetrialTime(RetrialTimerInterval reTrialTime, int iRecursiveTime)
        {
            if (m_retrialTimer != null)
            {
                m_retrialTimer.Interval = (int)reTrialTime;
                m_retrialTimer.Start();
            }

            DbgTrace.TraceLocal("Restart retrial timer = {0}, {1}", reTrialTime.ToString(), iRecursiveTime.ToString());
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so ReInitialize, including
        /// its sleeps, blocks that thread rather than the caller of CreateIpa.
        /// </summary>
        private void OnRetrialTimer(object sender, ElapsedEventArgs e)
        {
            StopRetrialTimer();
            ReInitialize();
        }

        /// <summary>
        /// Logs only the first message after the flag was cleared; later failures are dropped until
        /// CreateIpa succeeds again.
        /// </summary>
        private void LogIpResolutionErrMsg(string format, params object[] arg)
        {
            if (!m_iLoggedIpResError)
            {
                m_iLoggedIpResError = true;
                DbgTrace.TraceAlways(format, arg);
            }
        }


        /// <summary>
        /// Creates the queue and subscribes DoSend only once; repeated calls just call Initialize
        /// again, so the handler is never added twice.
        /// </summary>
        protected void InitializeSendMsgQueue()
        {
            if (m_msgQueueSend == null)
            {
                m_msgQueueSend = new MsgQueue(0);
                m_msgQueueSend.ResetThreadTimerInterval = 60000;
                m_msgQueueSend.MaxMsgCountInQueue = 0;
                m_msgQueueSend.DispatchMsgEvent +=
                    new DispatchMsgEventHandler(DoSend);
            }
            m_msgQueueSend.Initialize();
        }

        /// <summary>
        /// Wraps a buffer as a Data message; IntValue carries iDataLen alongside the buffer.
        /// </summary>
        internal void Send(byte[] data, int iDataLen)
        {
            CnsMsg newMsg = new CnsMsg(CnsMsgType.Data);
            newMsg.ByteData = data;
            newMsg.IntValue = iDataLen;

            Send(newMsg);
        }

        /// <summary>
        /// Errors from PushMsg, including a null queue when InitializeSendMsgQueue never ran, are
        /// swallowed and nothing reaches the caller.
        /// </summary>
        internal virtual void Send(CnsMsg msg)
        {
            try
            {
                m_msgQueueSend.PushMsg(msg);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Queue handler for outgoing messages; this base version handles nothing and returns
        /// false.
        /// </summary>
        internal virtual bool DoSend(object sender, object obj)
        {
            return false;
        }

        /// <summary>
        /// Same pattern as InitializeSendMsgQueue, with DoDispatch as the handler and a 120000
        /// reset interval.
        /// </summary>
        protected void InitializeDispatchMsgQueue()
        {
            if (m_msgQueueDispatch == null)
            {
                m_msgQueueDispatch = new MsgQueue(0);
                m_msgQueueDispatch.ResetThreadTimerInterval = 120000;
                m_msgQueueDispatch.MaxMsgCountInQueue = 0;
                m_msgQueueDispatch.DispatchMsgEvent +=
                    new DispatchMsgEventHandler(DoDispatch);
            }
            m_msgQueueDispatch.Initialize();
        }

        /// <summary>
        /// Unlike Send, a push failure here is traced.
        /// </summary>
        internal virtual void Dispatch(TcpCipEventArgs msg)
        {
            try
            {
                m_msgQueueDispatch.PushMsg(msg);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception Error= {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Queue handler for incoming messages; this base version returns false.
        /// </summary>
        internal virtual bool DoDispatch(object sender, object obj)
        {
            return false;
        }
    }
}
