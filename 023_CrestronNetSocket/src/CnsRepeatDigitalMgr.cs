/*
 * Tracks digital joins that are held down (value nonzero) and keeps them alive with timers. Client
 * and server subclasses share a list of held joins, a repeating timer and one lock. An entry is
 * keyed by device id, join and slot list. The client resends every held join as DigitalRepeat with
 * value 1 every 500 ms and releases all of them on dispose. The server raises a press when it is
 * first seen and resets its count on each repeat. If no repeat arrives for four 250 ms ticks, it
 * removes the entry and raises a release (value 0).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Threading;
using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
	internal class RepeatDigitalInfo
	{
		private int m_iJoin;
		private List<byte> m_slots;
		private int m_iDeviceId;

		/// <summary>
		/// Number of server timer ticks since this join was last pressed or repeated. It is reset
		/// to 0 on each repeat.
		/// </summary>
		private int m_iTimerEventCount = 0;

		internal RepeatDigitalInfo(int iDeviceId, int iJoin, List<byte> slots)
		{
			m_iDeviceId = iDeviceId;
			m_iJoin = iJoin;
			m_slots = slots;
		}

		public List<byte> Slots
		{
			get { return m_slots; }
		}

		public int DeviceId
		{
			get { return m_iDeviceId; }
		}

		public int Join
		{
			get { return m_iJoin; }
		}

		internal int TimerEventCount
		{
			get { return m_iTimerEventCount; }
			set { m_iTimerEventCount = value; } 
		}

		/// <summary>
		/// Two null lists count as equal, and a null and a non-null list do not. Otherwise lists
		/// match only with the same count and the same bytes in the same order, so [1,2] and [2,1]
		/// are different keys.
		/// </summary>
		internal bool IsSlotsIdentical(List<byte> slots)
		{
			if ((m_slots == null && slots == null))
			{
			    return true;
			}
            else if (m_slots != null && slots != null && m_slots.Count == slots.Count)
			{
				for (int i = 0; i < slots.Count; i++)
				{
					if (m_slots[i] != slots[i])
					{
						return false;
					}
				}
				return true;
			}

			return false;
		}
	}

	internal class RepeatDigitalMgrServer : RepeatDigitalMgr
	{
		CnTcpCipServer m_cipServer;

		/// <summary>
		/// Returns early if a timer already exists, so a repeated call does not replace the server
		/// reference or reset the list.
		/// </summary>
		internal void Initialize(CnTcpCipServer server)
		{
			if (m_rpdtTimer != null)
			{
				return;
			}
			m_cipServer = server;
			base.Initialize(250, OnRpdtTimer);
		}

		protected override void Dispose(bool bDisposing)
		{
			base.Dispose(bDisposing);
			if (bDisposing)
			{
				m_rpdtJoins = null;
			}
		}

		/// <summary>
		/// At 250 ms per tick, a join reaches 4 about one second after its last refresh. A client
		/// repeating every 500 ms resets it before the count gets above 2. Expired entries are
		/// gathered under the lock, and events are raised after the lock is released, so handlers
		/// run without m_objSync held.
		/// </summary>
		private void OnRpdtTimer(object sender, ElapsedEventArgs e)
		{
			try
			{
				List<RepeatDigitalInfo> repeatList = null;
				lock (m_objSync)
				{
					for (int i = 0; i < m_rpdtJoins.Count; i++)
					{
						RepeatDigitalInfo rptDigitalForRemove = m_rpdtJoins[i];
						rptDigitalForRemove.TimerEventCount++;

						if (rptDigitalForRemove.TimerEventCount >= 4)
						{
							if (repeatList == null)
							{
								repeatList = new List<RepeatDigitalInfo>();
							}
							repeatList.Add(rptDigitalForRemove);
							// Stepping i back after RemoveAt keeps the element that moved into
							// slot i from being skipped.
							m_rpdtJoins.RemoveAt(i);
							i--;
						}
					}

					// Stops the timer once nothing is held. OnRepeatDigital starts it again when a
					// new press arrives.
					if (m_rpdtJoins.Count == 0)
					{
						m_rpdtTimer.Stop();
					}
				}

				if (repeatList != null)
				{
					foreach (RepeatDigitalInfo rp in repeatList)
					{
						TcpCipEventArgs args = CnsPacker.PackCipEventArgsDigital(rp.DeviceId, rp.Join, 0, rp.Slots, CnsMsgType.Digital);
						m_cipServer.RaiseCipEvent(args);
					}
				}

				repeatList = null;
			}
			catch (Exception ex)
			{
				DbgTrace.TraceAlways("Failed to send repeat digital, err={0}", ex.Message.ToString());
			}
		}

		/// <summary>
		/// A release for an unknown join is dropped. A release for a tracked join is removed and
		/// passed on. A new press is tracked and passed on. A repeat of a tracked press only resets
		/// its count, so a held button raises one press event and not one event per repeat.
		/// </summary>
		internal void OnRepeatDigital(TcpCipEventArgs args)
		{
			CnsMsg msg = args.CnsMsg;
			if (msg != null)
			{
				try
				{
					bool bSend = false;
					lock (m_objSync)
					{
						RepeatDigitalInfo rpdt = GetRpdtInfo(args.DeviceId, msg.MsgId, msg.Slots);
						if (msg.IntValue == 0)
						{
							if (rpdt != null)
							{
								m_rpdtJoins.Remove(rpdt);
								bSend = true;
								if (m_rpdtJoins.Count == 0)
								{
									m_rpdtTimer.Stop();
								}
							}
						}
						else
						{
							if (rpdt == null)
							{
								m_rpdtJoins.Add(new RepeatDigitalInfo(args.DeviceId, msg.MsgId, msg.Slots));
								bSend = true;
								m_rpdtTimer.Start();
							}
							else
							{
								rpdt.TimerEventCount = 0;
							}
						}
					}
					if (bSend)
					{
						m_cipServer.RaiseCipEvent(args);
					}
				}
				catch (Exception ex)
				{
					DbgTrace.TraceError("Failed to send repeat digital, err={0}", ex.Message.ToString());
				}
			}
		}
	}


	internal class RepeatDigitalMgrClient : RepeatDigitalMgr
	{
		CnTcpCipClient m_cipClient;

		/// <summary>
		/// Sets up a 500 ms repeat timer. Unlike the server, there is no guard against a second
		/// call, so each call creates a new list and a new timer.
		/// </summary>
		internal void Initialize(CnTcpCipClient client)
		{
			m_cipClient = client;
            base.Initialize(500, OnRpdtTimer);
		}

		/// <summary>
		/// The base disposal stops and closes the timer first, so no repeat goes out after the
		/// release. If any join was still held, the release is sent and the thread sleeps 2 s
		/// before the list is cleared.
		/// </summary>
		protected override void Dispose(bool bDisposing)
		{
			base.Dispose(bDisposing);
			if (bDisposing)
			{
				if (SendAllRepeatDigitalRelease())
				{
					Thread.Sleep(2000);
				}
				m_rpdtJoins = null;
			}
		}

		private void OnRpdtTimer(object sender, ElapsedEventArgs e)
		{
			try
			{
				lock (m_objSync)
				{
					foreach (RepeatDigitalInfo rpdt in m_rpdtJoins)
					{
						m_cipClient.SendJoin(CnsMsgType.DigitalRepeat, rpdt.DeviceId, rpdt.Join, 1, null, rpdt.Slots);
					}
				}
			}
			catch (Exception ex)
			{
				DbgTrace.TraceError("Failed to send repeat digital, err={0}", ex.Message.ToString());
			}
		}

		/// <summary>
		/// A release is always sent, even for an untracked join. A press already in the list is not
		/// sent again. Any call with iValue 1 starts the timer, including a duplicate press.
		/// </summary>
		internal void SendRepeatDigital(int iDeviceId, int iJoin, int iValue, List<byte> slots)
		{
			try
			{
				bool bSend = true;
				
				lock (m_objSync)
				{
					if (iValue == 0)
					{
						RepeatDigitalInfo rpdt = GetRpdtInfo(iDeviceId, iJoin, slots);
						if (rpdt != null)
						{
							m_rpdtJoins.Remove(rpdt);
							if (m_rpdtJoins.Count == 0)
							{
								m_rpdtTimer.Stop();
							}
						}
					}
					else
					{
						if (GetRpdtInfo(iDeviceId, iJoin, slots) == null)
						{
							m_rpdtJoins.Add(new RepeatDigitalInfo(iDeviceId, iJoin, slots));
						}
						else
						{
							bSend = false;
						}
					}
				}
				if (bSend)
				{
					m_cipClient.SendJoin(CnsMsgType.DigitalRepeat, iDeviceId, iJoin, iValue, null, slots);
				}
				if (iValue == 1)
				{
					m_rpdtTimer.Start();
				}
			}
			catch (Exception ex)
			{
				DbgTrace.TraceError("Failed to send repeat digital, err={0}", ex.Message.ToString());
			}
		}

		/// <summary>
		/// Returns false only when the list is empty. It returns true once releases were attempted,
		/// even if sending threw partway through.
		/// </summary>
		private bool SendAllRepeatDigitalRelease()
		{
			try
			{
				lock (m_objSync)
				{
					if (m_rpdtJoins.Count <= 0)
					{
						return false;
					}

					foreach (RepeatDigitalInfo rpdt in m_rpdtJoins)
					{
						m_cipClient.SendDigital(rpdt.DeviceId, rpdt.Join, 0, rpdt.Slots);
					}                    
				}
			}
			catch (Exception ex)
			{
				DbgTrace.TraceAlways("Failed to send repeat digital, err={0}", ex.Message.ToString());
			}           
			return true;     
		}
	}

	internal abstract class RepeatDigitalMgr : IDisposable
	{
		protected List<RepeatDigitalInfo> m_rpdtJoins;
		protected System.Timers.Timer m_rpdtTimer;
		protected readonly object m_objSync = new object();

		/// <summary>
		/// AutoReset keeps the timer firing every iInterval milliseconds until it is stopped. It is
		/// created stopped, so ticks begin only when a subclass calls Start.
		/// </summary>
		protected void Initialize(int iInterval, ElapsedEventHandler handler)
		{
			m_rpdtJoins = new List<RepeatDigitalInfo>();
            m_rpdtTimer = new System.Timers.Timer(iInterval);
			m_rpdtTimer.AutoReset = true;
			m_rpdtTimer.Elapsed += handler.Invoke;
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool bDisposing)
		{
			if (bDisposing)
			{
				if (m_rpdtTimer != null)
				{
					m_rpdtTimer.Stop();
					m_rpdtTimer.Close();
					m_rpdtTimer = null;
				}
			}
		}

		#endregion

		/// <summary>
		/// Returns the first match by device id, join and slot contents, or null. Callers hold
		/// m_objSync while calling it.
		/// </summary>
		protected RepeatDigitalInfo GetRpdtInfo(int iDeviceId, int iJoin, List<byte> slots)
		{
			foreach (RepeatDigitalInfo rpdt in m_rpdtJoins)
			{
				if (rpdt.DeviceId == iDeviceId && rpdt.Join == iJoin && rpdt.IsSlotsIdentical(slots))
				{
					return rpdt;
				}
			}
			return null;
		}
	}
}
