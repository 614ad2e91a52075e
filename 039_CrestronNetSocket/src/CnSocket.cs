/*
 * Holds a socket's target host and port and turns the host into an IPAddress. It tries a literal
 * parse first, then an IP supplied by auto-discovery, then DNS. On success it calls the
 * OnIpaCreated hook so a subclass can build its transport. On failure ReInitialize tears the
 * client down and starts the retrial timer, whose handler runs CreateIpa again with the stored
 * host and port. Outgoing messages go onto a send MsgQueue that calls the overridable DoSend, and
 * a dispatch queue calls DoDispatch in the same way. The m_iDoingRetrial flag lets only one
 * ReInitialize run at a time.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Crestron.Net.Utils;
using Crestron.Net.Utils.MessageQueue;
using System.Diagnostics;
using System.Timers;
using System.Threading;


namespace Crestron.Net.Socket
{
	/// <summary>
	/// Abstract socket class
	/// </summary>
	public abstract class CnSocket : IDisposable
	{
		#region Callback protocol

		/// <summary>
		/// Raised through RaiseSocketEvent; for a DNS failure the host name travels in CustParam.
		/// </summary>
		public event Action<object, SocketEventArgs> SocketEvent;

		#endregion

		#region Members
		protected IPAddress m_ipa;		// target ip		
		protected IPEndPoint m_ipEp;		// target ip end point
        protected int m_iPort;            // local port

		protected String m_strIpHost;	// ip host name

		#region logic to support auto-discovery of hostname if DNS is not configured
		/// <summary>
		/// Written by SetIpResolvedByAutoDiscovery and used once by the next ResolveIpFromHostName,
		/// which clears it; both reach it only under the lock object below.
		/// </summary>
		protected string m_strAutoDiscoveryResolvedIP;
		private readonly object m_syncObjAutoDiscoveryResolveHostName = new object();
		#endregion

		/// <summary>
		/// Each tick runs OnRetrialTimer, which calls CreateIpa again.
		/// </summary>
		protected System.Timers.Timer m_retrialTimer;
		/// <summary>
		/// Cycles 0,1,2,3; the tick that finds 3 resets it to 0 and sleeps 1 s, so every fourth
		/// retry pauses longer.
		/// </summary>
		protected int m_iReTryCount;
		/// <summary>
		/// 0 or 1, swapped with Interlocked; 1 means a ReInitialize has claimed the retry, and each
		/// CreateIpa outcome resets it to 0.
		/// </summary>
		protected int m_iDoingRetrial;

		/// <summary>
		/// Keeps LogIpResolutionErrMsg to one log line per failure streak; a successful resolution
		/// sets it back to false.
		/// </summary>
		private bool m_iLoggedIpResError=false;

		protected MsgQueue m_msgQueueSend;
		protected MsgQueue m_msgQueueDispatch;

		#region Cns Msg Parser
		/// <summary>
		/// cns msg parser
		/// </summary>
		private CnsParser m_parser;
		/// <summary>
		/// get cns parser
		/// </summary>
		public CnsParser Parser
		{
			get { return m_parser; }
		}
		#endregion

		#region Cns Helper

		/// <summary>
		/// port
		/// </summary>
		public int Port
		{
            get { return m_iPort;}
            set { m_iPort = value; }
		}
		/// <summary>
		/// ip host (for tcp client only)
		/// </summary>
		public String IpHost
		{
			get
			{
				return m_strIpHost;
			}
		}
		/// <summary>
		/// ip endpoint
		/// </summary>
		public IPEndPoint IpEp
		{
			get
			{
				return m_ipEp;
			}
		}
		#endregion

		#endregion

		#region constructor

		/// <summary>
		/// constructor
		/// </summary>
		public CnSocket()
		{
			m_parser=new CnsParser();
			// AutoReset is true, but OnRetrialTimer stops the timer on entry, so each Start gives
			// one tick.
			m_retrialTimer = new System.Timers.Timer(2000);
			m_retrialTimer.AutoReset=true;
			m_retrialTimer.Elapsed+=new ElapsedEventHandler(OnRetrialTimer);
		}

		#endregion

		#region Desstructor

		/// <summary>
		/// thread safe
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// dispose method
		/// </summary>
		/// <param name="bDisposing"></param>
        protected virtual void Dispose(bool bDisposing)
		{
			if (bDisposing)
			{
				try
				{
					// The timer is stopped and dropped first so no further retry starts CreateIpa
					// on a disposed socket.
					DestroyRetrialTimer();
					// destroy cns parser if it is required
					if (m_parser != null)
					{
						m_parser.Dispose();
						m_parser = null;
					}
				}
				catch (Exception ex)
				{
					CnsDbg.TraceLocal("Failed to dispose cns socket, err={0}", ex.Message.ToString());
				}
			}
		}
		/// <summary>
		/// Subclasses extend this to close their transport; the base disposes both queues but keeps
		/// the references, so a later Initialize*MsgQueue call re-initializes the same objects.
		/// </summary>
		protected virtual void DisposeClient()
		{
			m_ipEp = null;
			DisposeSendReceiveQueue();
		}

		/// <summary>
		/// Swallows failures from an override so the repeated calls in ReInitialize keep going.
		/// </summary>
		private void DoDisposeClient()
		{
			try
			{
				DisposeClient();
            }
			catch (Exception ex)
			{
				CnsDbg.TraceLocal("Failed to perform DisposeClietn action, err={0}", ex.Message.ToString());
			}
		}

		private void DisposeSendReceiveQueue()
		{
			if (m_msgQueueSend != null) m_msgQueueSend.Dispose();
			if (m_msgQueueDispatch != null) m_msgQueueDispatch.Dispose();
		}
		#endregion

		#region Event Handling

		protected void RaiseSocketEvent(object sender, SocketEventArgs args)
		{
			CnsHelper.RaiseEvent(SocketEvent, sender, args);
        }
        #endregion

        #region Socket Creation and Reconnect Logic
        /// <summary>
		/// create ipa and init tcp client
		/// </summary>
		protected void CreateIpa(string strIpHost, int iPort)
		{
            // Stored before resolving so OnRetrialTimer can retry with the same values.
            m_strIpHost = strIpHost;
            m_iPort = iPort;
			try
			{
				// resolve ip address
				if (ResolveIpAddress(strIpHost, iPort))
				{
					CnsDbg.TraceAlways(TraceEventType.Information, "Resolved ip addr={0}", strIpHost);

                    // Cleared so a later failure can claim a new ReInitialize.
                    Interlocked.Exchange(ref m_iDoingRetrial, 0);

					m_iLoggedIpResError = false;
					// press on
					OnIpaCreated();
				}
				else
				{
					Interlocked.Exchange(ref m_iDoingRetrial, 0);

					CnsDbg.TraceLocal("CreateIpEndPoint failed, time={0}, thread={1}",
										DateTime.Now.ToLongTimeString(),
                                        Thread.CurrentThread.ManagedThreadId);

					// retrial
					m_retrialTimer.Interval = 2000;
					// The flag was just cleared, so this call normally goes ahead and starts the
					// timer.
					ReInitialize();
				}
			}
            catch (ArgumentOutOfRangeException ex)
            {
                // Reached only from OnIpaCreated, because ResolveIpAddress catches its own errors
                // (for example an IPEndPoint port out of range); this path schedules no retry.
                m_ipEp = null;
                CnsDbg.TraceAlways(TraceEventType.Warning, "Failed to create ip end point, ip={0}, err={1}", m_strIpHost, ex.Message.ToString());
			} //end of try
		}
		protected virtual void OnIpaCreated() { }


		protected virtual bool ReInitialize()
		{
			// Atomic 0→1 swap: a second caller that finds 1 returns false and does nothing.
			if (Interlocked.Exchange(ref m_iDoingRetrial, 1) == 1)
				return false;

			DoDisposeClient();
			// One call plus four loop passes gives five DisposeClient calls and about 1000 ms of
			// blocking (4 × 250 ms) before the timer starts.
			int iCount = 4;
			while (iCount-- > 0)
			{
				Thread.Sleep(250);
				DoDisposeClient();
			}

            if (m_retrialTimer != null)
                m_retrialTimer.Start(); 			
            
            return true;
		}

		private bool ResolveIpAddress(string strIPAddr, int iPort)
		{
			try
			{
				m_ipa = IPAddress.Parse(strIPAddr);
				return true;
			}
			catch (FormatException ex)
			{
				// This is the host-name path; the result of that lookup decides the return value.
				LogIpResolutionErrMsg("Failed to resolve ip addr - invalid format, {0}, err={1}", strIPAddr, ex.Message.ToString());

				// this Parse() precess could fail because we did not supply
				// the correct host name as a parameter. Instead we supplied
				// something like "www.abccom" which is an Internet address 
				// instead of a machine name. In this case we would need to try
				// to resolve the IP address.
				if (ResolveIpFromHostName(strIPAddr))
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				// Any other exception, such as a null argument to Parse, returns false without
				// trying DNS.
				LogIpResolutionErrMsg("Failed to resolve ip addr={0}, err={1}", strIPAddr, ex.Message.ToString());
			}

			return false;
		}

		private bool ResolveIpFromHostName(string strHostName)
		{
			try
			{
				// process logic to support auto discovery resolution
				lock (m_syncObjAutoDiscoveryResolveHostName)
				{
					// An IP from auto-discovery takes priority over DNS and is used only once, so
					// later attempts query DNS again unless it is set anew.
					if (!string.IsNullOrEmpty(m_strAutoDiscoveryResolvedIP))
					{
						m_ipa = IPAddress.Parse(m_strAutoDiscoveryResolvedIP);
						m_strAutoDiscoveryResolvedIP = null;

						return true;
					}
				}

				// or else
				IPHostEntry ipHostEntry = Dns.GetHostEntry(strHostName);
				// Takes whichever address DNS lists first; an empty list throws here, one of the
				// catch blocks below handles it, and the method returns false.
				m_ipa = ipHostEntry.AddressList[0];
				return true;
			}
			catch (ArgumentNullException ex)
			{
				LogIpResolutionErrMsg("Failed to resolve ip addr={0}, err={1}", strHostName, ex.Message.ToString());
				return false;
			}
			// includes support for addressList[0] failure
			catch (ArgumentOutOfRangeException ex)
			{
				LogIpResolutionErrMsg("Failed to resolve ip addr={0}, err={1}", strHostName, ex.Message.ToString());
				return false;
			}
			catch (SocketException ex)
			{
				// Only this DNS failure asks listeners for auto-discovery help.
				LogIpResolutionErrMsg("Failed to resolve ip addr from host name={0}, err={1}", strHostName, ex.Message.ToString());

				// process here to suppor auto-discovery resolution
				InitHostNameResolutionByAutoDiscovery(strHostName);

				return false;
			}
			catch (Exception ex)
			{
				LogIpResolutionErrMsg("Failed to resolve ip addr={0}, err={1}", strHostName, ex.Message.ToString());
				return false;
			}
		}

		private void InitHostNameResolutionByAutoDiscovery(string strHostName)
		{
			SocketEventArgs e = new SocketEventArgs(SocketEventType.DnsHostNameResolutionFailed);
			e.CustParam = strHostName;

			RaiseSocketEvent(this, e);
		}

		public void SetIpResolvedByAutoDiscovery(string strIP)
		{
			try
			{
				lock (m_syncObjAutoDiscoveryResolveHostName)
				{
					m_strAutoDiscoveryResolvedIP = strIP;
				}
			}
			catch (Exception)
			{
				CnsDbg.TraceAlways(TraceEventType.Error, "Failed to set IP resolved by auto-discovery");
			}
		}
		internal virtual void RestartRetrialTime(RetrialTimerInterval reTrialTime, int iRecursiveTime)
		{
			if (m_retrialTimer != null)
			{
				// The enum value is the interval in milliseconds.
				m_retrialTimer.Interval = (int)reTrialTime;
				m_retrialTimer.Start();
			}
		}

		internal void StopRetrialTimer()
		{
			if (m_retrialTimer != null)
			{
				m_retrialTimer.Stop();
			}

			CnsDbg.TraceLocal("Stop retrial timer");
		}

		/// <summary>
		/// Leaves m_retrialTimer null; the restart and stop methods and ReInitialize check for null
		/// before using it.
		/// </summary>
		protected void DestroyRetrialTimer()
		{
			if (m_retrialTimer != null)
			{
				// stop retrial event handling
				m_retrialTimer.Stop();
				m_retrialTimer.Close();
				m_retrialTimer = null;
			}
		}
		/// <summary>
		/// On RetrialTimer
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRetrialTimer(object sender, ElapsedEventArgs e)
		{
			// Stopped before the slow work (sleeps, DNS) so ticks don't overlap; only ReInitialize
			// or RestartRetrialTime starts it again.
			m_retrialTimer.Stop();

			CnsDbg.TraceLocal("Reintialize, timerInterval={0}, time={1}", 
								m_retrialTimer.Interval,
								DateTime.Now.ToLongTimeString());

			if (m_iReTryCount == 3)
			{
				m_iReTryCount = 0;
				Thread.Sleep(1000);
			}
			else
			{
				m_iReTryCount++;
			}

			// reconnect to tcp client
			CreateIpa(m_strIpHost, m_iPort);
		}

		private void LogIpResolutionErrMsg(string format, params object[] arg)
		{
			// for retry only; need to log only once
			if (!m_iLoggedIpResError)
			{
				m_iLoggedIpResError = true;
				CnsDbg.TraceAlways(TraceEventType.Error, format, arg);
			}
		}
		#endregion

		#region Send Queue Methods
		/// <summary>
		/// Initialize send msg queue
		/// </summary>
		protected void InitializeSendMsgQueue()
		{
			// Created once; later calls only re-initialize the existing queue, for example after
			// DisposeClient has disposed it.
			if (m_msgQueueSend==null)
			{
				m_msgQueueSend = new MsgQueue(0);
				m_msgQueueSend.ResetThreadTimerInterval = 60000;
				m_msgQueueSend.MaxMsgCountInQueue = 0;
				// DoSend is called for each message the queue hands out.
				m_msgQueueSend.DispatchMsgEvent += new DispatchMsgEventHandler(DoSend);
			}
			m_msgQueueSend.Initialize();
		}

		internal void Send(byte[] data, int iDataLen)
		{
			CnsMsg msg=new CnsMsg(CnsMsgType.Data);
			msg.ByteData=data;
			// IntValue carries the byte count, which may be smaller than data.Length.
			msg.IntValue=iDataLen;
			Send(msg);
		}

		protected internal virtual void Send(CnsMsg msg)
		{
			// InitializeSendMsgQueue must have run first; UDP subclasses call it from
			// OnIpaCreated.
			m_msgQueueSend.PushMsg(msg);
		}

		protected virtual bool DoSend(object sender, object obj)
		{
			// The base does no sending; CnUdpSocket overrides it.
			return false;
		}

		#endregion

		#region Dispatch Queue Methods
		/// <summary>
		/// Initialize dispatch msg queue
		/// </summary>
		protected void InitializeDispatchMsgQueue()
		{
			if (m_msgQueueDispatch == null)
			{
				m_msgQueueDispatch = new MsgQueue(0);
				m_msgQueueDispatch.ResetThreadTimerInterval = 120000;
				m_msgQueueDispatch.MaxMsgCountInQueue = 0;
				m_msgQueueDispatch.DispatchMsgEvent += new DispatchMsgEventHandler(DoDispatch);
			}
			m_msgQueueDispatch.Initialize();
		}

		protected internal virtual void Dispatch(TcpCipEventArgs msg)
		{
			// InitializeDispatchMsgQueue must have run first, or m_msgQueueDispatch is null.
			m_msgQueueDispatch.PushMsg(msg);
		}

		protected virtual bool DoDispatch(object sender, object obj)
		{
			return false;
		}
		#endregion
	}
}
