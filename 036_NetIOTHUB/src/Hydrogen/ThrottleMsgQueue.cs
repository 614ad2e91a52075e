/*
 * Rate-limits objects handed to other code. Producers call PushMsg or PushMsgHead, and a
 * background thread started by Initialize raises DispatchMsgEvent for them in windows of
 * msgFrequency minutes, with at most maxMsg per window. Within a window the thread wakes once a
 * second, dispatches what the remaining allowance permits, and after reaching the cap dispatches
 * nothing more until the next window. In oldest-first mode messages leave in arrival order. In
 * latest mode, when more are queued than the allowance, the newest are sent and the older cleared.
 * Pushes are dropped while the list is null, and Dispose stops the thread and empties the queue.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Crestron.Net.Utils;


namespace Net.IOTHUB.Hydrogen
{

	
	
	/// <summary>
	/// The finalizer does nothing, so only Dispose sets Exiting and ends the worker thread.
	/// </summary>
	internal class ThrottleMsgQueue:IDisposable
	{
		private List<object> m_msgList;

		private object m_syncQueueObj = new object();

		private bool m_bExiting;

		private Thread m_threadMsg;

		private object m_syncExitObj = new object();

		private uint m_iProcessMsgTimerInterval;

		/// <summary>
		/// Count of messages dispatched in the current window; reset to zero at each window start
		/// and whenever it reaches m_iMaxMsgCount.
		/// </summary>
		private uint m_iMsgProcessCount;

		private uint m_iMaxMsgCount;

		/// <summary>
		/// When true, a window with a backlog sends only the newest messages; when false, messages
		/// go out oldest-first.
		/// </summary>
		private bool m_useLatestMsg;

		private bool m_ResetQueueOnLimitHit = true;

		/// <summary>
		/// Set once the window's cap is reached, making the remaining one-second ticks of that
		/// window skip dispatching until the outer loop clears it.
		/// </summary>
		private bool msqLimitedHit = false;

		private string m_queueName = string.Empty;

		/// <summary>
		/// Guarded by its own lock, so Dispose can set it while holding m_syncQueueObj and the
		/// worker can read it without taking the queue lock.
		/// </summary>
		private bool Exiting
		{
			get
			{
				lock (m_syncExitObj)
				{
					return m_bExiting;
				}
			}
			set
			{
				lock (m_syncExitObj)
				{
					m_bExiting = value;
				}
			}
		}

		public event DispatchThrottleMsgEventHandler DispatchMsgEvent;

		public ThrottleMsgQueue(string name)
		{
			m_queueName = name;
		}

		~ThrottleMsgQueue()
		{
		}

		/// <summary>
		/// msgFrequency is the window length in minutes and maxMsg the cap per window, so a maxMsg
		/// of 0 dispatches nothing. The thread starts before the list exists, and ProcessMsg checks
		/// for a null list.
		/// </summary>
		public void Initialize(uint msgFrequency, uint maxMsg, bool useLatestMsg)
		{
			m_threadMsg = new Thread(ProcessMsg);
			m_threadMsg.Start();
			m_useLatestMsg = useLatestMsg;
			m_iMaxMsgCount = maxMsg;
			m_iProcessMsgTimerInterval = msgFrequency;
			m_iMaxMsgCount = maxMsg;
			m_msgList = new List<object>();
			Exiting = false;
		}

		/// <summary>
		/// Drops the list so later pushes are ignored, flags Exiting, then sleeps a second while
		/// still holding the queue lock so the worker meets the flag on its next tick, and finally
		/// aborts the thread. Without a prior Initialize the thread is null, and the exception is
		/// caught and logged.
		/// </summary>
		public void Dispose()
		{
			try
			{
				lock (m_syncQueueObj)
				{
					if (m_msgList != null)
					{
						m_msgList.Clear();
						m_msgList = null;
					}
					Exiting = true;
					Thread.Sleep(1000);
					m_threadMsg.Abort();
					m_threadMsg = null;
				}
			}
			catch (Exception ex)
			{
				Log(string.Format("Failed to dispose MsgQueue, err={0}", ex.Message.ToString()));
			}
		}

		private void ProcessMsg()
		{
			object obj = null;
			int j = 0;
			while (!Exiting)
			{
				msqLimitedHit = false;

				m_iMsgProcessCount = 0u;
				try
				{
					// One tick per second: msgFrequency 2 gives 120 ticks, and 0 still gives one
					// tick through Math.Max.
					for (int i = 0; i < Math.Max(1, (int)(m_iProcessMsgTimerInterval * 60)); i++)
					{
						Thread.Sleep(1000);
						if (Exiting)
						{
							return;
						}
						if (msqLimitedHit)
						{
							continue;
						}
						lock (m_syncQueueObj)
						{
							if ((m_msgList != null) && (m_msgList.Count > 0) && (m_iMsgProcessCount < m_iMaxMsgCount))
							{
								if (m_useLatestMsg)
								{
									if (msqLimitedHit)
									{
										continue;
									}
									for (j = 0; j < m_iMaxMsgCount; j++)
									{
										if (0 == m_msgList.Count)
										{
											break;
										}
										// When fewer messages are queued than the remaining limit,
										// all of them are sent oldest-first.
										if ((m_iMaxMsgCount - m_iMsgProcessCount) > m_msgList.Count)
										{
											while (m_msgList.Count > 0)
											{
												obj = m_msgList[0];
												m_msgList.RemoveAt(0);
												DispatchMsg(obj);
												m_iMsgProcessCount++;
												if (m_iMsgProcessCount >= m_iMaxMsgCount)
												{
													m_iMsgProcessCount = 0;
													msqLimitedHit = true;
													break;
												}
											}
											if (msqLimitedHit)
												break;
											continue;
										}
										// num is the remaining allowance, so the item at Count -
										// num is the oldest of the newest num messages. Example
										// with cap 3 and queue [a,b,c,d,e]: num is 3, then 2, then
										// 1, and each pick takes index 2, sending c, d and e; the
										// cap is then hit and a and b are cleared.
										int num = (int)(m_iMaxMsgCount - m_iMsgProcessCount);
										obj = m_msgList[m_msgList.Count - num];
										m_msgList.RemoveAt(m_msgList.Count - num);
										DispatchMsg(obj);
										m_iMsgProcessCount++;
										if (m_iMsgProcessCount < m_iMaxMsgCount)
										{
											continue;
										}
										m_iMsgProcessCount = 0;
										msqLimitedHit = true;
										// With this flag at its initial true value, older messages
										// still queued are discarded instead of waiting for the
										// next window.
										if (m_ResetQueueOnLimitHit)
										{
											m_msgList.Clear();
                                            break;
                                        }
									}
									continue;
								}
								// Oldest-first mode: the shared counter stops the loop at the
								// remaining allowance, so no more than m_iMaxMsgCount go out in
								// one window.
								for (int l = 0; l < m_iMaxMsgCount; l++)
								{
									if (0 >= m_msgList.Count)
									{
										break;
									}
									obj = m_msgList[0];
									m_msgList.RemoveAt(0);
									DispatchMsg(obj);
									m_iMsgProcessCount++;
									if (m_iMsgProcessCount >= m_iMaxMsgCount)
									{
										m_iMsgProcessCount = 0;
										msqLimitedHit = true;
										break;
									}
								}
								continue;
							}
						}
					}
				}
				catch (Exception ex)
				{
					// An exception ends only the current window; the outer loop then starts a new
					// one with both counters reset.
					Log(string.Format("ThrottleMsgQueue - ProcessMsg Exception: time={0}, threadid={1}", DateTime.Now.ToString(), ex.Message.ToString()));
				}
			}
		}

		/// <summary>
		/// Virtual so a subclass can send log lines elsewhere; by default they go to
		/// DbgTrace.TraceAlways.
		/// </summary>
		protected virtual void Log(string msg)
		{
            DbgTrace.TraceAlways(msg);
    }

		/// <summary>
		/// Handlers run on the worker thread while it holds m_syncQueueObj, so pushes from other
		/// threads wait until they return; a handler's exception is logged and does not stop the
		/// loop.
		/// </summary>
		private void DispatchMsg(object msg)
		{
			try
			{
				if (DispatchMsgEvent != null)
				{
					DispatchMsgEvent( this, msg);
				}
			}
			catch (Exception ex)
			{
				Log(string.Format("ThrottleMsgQueue - Failed to dispatch msg, thread={0}, err={1}", Thread.CurrentThread.ManagedThreadId, ex.Message.ToString()));
			}
		}

		/// <summary>
		/// Appends at the tail; silently ignored while the list is null, meaning before Initialize
		/// creates it or after Dispose.
		/// </summary>
		internal void PushMsg(object msg)
		{
			try
			{
				lock (m_syncQueueObj)
				{
					if (m_msgList != null)
					{
						m_msgList.Add(msg);
					}
				}
			}
			catch (Exception ex)
			{
				Log(string.Format("ThrottleMsgQueue: Failed to push msg to queue, time={0}, threadid={1}", DateTime.Now.ToString(), ex.Message.ToString()));
			}
		}

		/// <summary>
		/// Inserts at the front: in oldest-first mode this message goes out next, but in latest
		/// mode it is among the first dropped when the backlog exceeds the allowance.
		/// </summary>
		public void PushMsgHead(object msg)
		{
			try
			{
				lock (m_syncQueueObj)
				{
					if (m_msgList != null)
					{
						m_msgList.Insert(0, msg);
					}
				}
			}
			catch (Exception ex)
			{
				Log(string.Format("ThrottleMsgQueue: Failed to push msg to queue, time={0}, threadid={1}", DateTime.Now.ToString(), ex.Message.ToString()));
			}
		}
    }

}
