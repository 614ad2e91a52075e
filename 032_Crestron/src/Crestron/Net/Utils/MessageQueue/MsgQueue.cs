/*
 * Queues messages for one device and delivers them one at a time to DispatchMsgEvent subscribers
 * on a thread-pool worker. Initialize must run before any push, because pushes and pops do nothing
 * while the list is null, and Dispose empties the list and stops new workers. Pushing starts a
 * worker when none is active. The worker pops in FIFO order and stops once the queue holds no more
 * than MsgBufCount items. A watchdog timer runs only while a message is dispatched; if it fires
 * during a dispatch, it aborts the worker thread so that one stuck handler cannot block the queue.
 * Two locks split the shared state: one for the list and the dispatch flags, one for the worker
 * thread and the in-dispatch flag.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

namespace Crestron.Net.Utils.MessageQueue
{
    public sealed class MsgQueue : IDisposable
    {
        /// <summary>
        /// Guards m_msgList, m_bExiting and m_bDispatchingMsg. ProcessMsgAsync is only called while
        /// this lock is held.
        /// </summary>
        private readonly object m_syncObj = new object();

        /// <summary>
        /// Pushes beyond this count are dropped without notice, and 0 means no limit.
        /// </summary>
        private int m_iMaxMsgCountInQueue = 500;

        /// <summary>
        /// Watchdog period in ms (default 120000). It is only read in Initialize, so a change made
        /// after Initialize has no effect.
        /// </summary>
        private uint m_iThreadTimerInterval = 120000;

        /// <summary>
        /// Shared by the worker and the timer thread, so that checking m_bInDispatch and aborting
        /// the worker happen as one step.
        /// </summary>
        private readonly object m_syncObjThreadAlive = new object();
        
        private DispatchMsgEventHandler dispatchMsgEvent;
        public event DispatchMsgEventHandler DispatchMsgEvent
        {
            add
            {
                DispatchMsgEventHandler handler = dispatchMsgEvent;
                DispatchMsgEventHandler eventHandler;
                do
                {
                    eventHandler = handler;
                    DispatchMsgEventHandler combined = (DispatchMsgEventHandler)Delegate.Combine(eventHandler, value);
                    // CompareExchange stores the new delegate only if the field still holds the
                    // value read. Otherwise it returns the newer value and the loop retries, so
                    // concurrent subscribes and unsubscribes are not lost without a lock.
                    handler = Interlocked.CompareExchange(
                                  ref dispatchMsgEvent, combined, eventHandler);
                } while (eventHandler != handler);
            }
            remove
            {
                DispatchMsgEventHandler handler = dispatchMsgEvent;
                DispatchMsgEventHandler eventHandler;
                
                do
                {
                    eventHandler = handler;
                    DispatchMsgEventHandler reset = (DispatchMsgEventHandler)Delegate.Remove(eventHandler, value);
                    
                    handler = Interlocked.CompareExchange(
                                  ref dispatchMsgEvent, reset, eventHandler);

                } while (eventHandler != handler);
            }
        }
        
        private int m_iDeviceId;

        /// <summary>
        /// Used only in trace text.
        /// </summary>
        public int DeviceId
        {
            get { return m_iDeviceId; }
        }

        public uint ResetThreadTimerInterval
        {
            set
            {
                // Values are clamped to at least one minute; for example, setting 30000 stores
                // 60000.
                if (value < 60 * 1000)
                {
                    m_iThreadTimerInterval = 60 * 1000;
                }
                else
                {
                    m_iThreadTimerInterval = value;
                }
            }
        }

        /// <summary>
        /// Setting this below the current count does not remove anything; only later pushes are
        /// refused.
        /// </summary>
        public int MaxMsgCountInQueue
        {
            set { m_iMaxMsgCountInQueue = value; }
        }

        /// <summary>
        /// PopMsg returns a message only while the count exceeds this value. For example, with 2
        /// set and 3 queued, one message is dispatched and two stay until more arrive.
        /// </summary>
        public int MsgBufCount
        {
            set { m_iMsgBufCount = value; }
        }
	
        /// <summary>
        /// The queue cannot hold messages until Initialize is called.
        /// </summary>
        public MsgQueue(int iDeviceId)
        {
            m_iDeviceId = iDeviceId;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            try
            {

                DbgTrace.TraceLocal("MsgQueue: Disposing, threadId={0}", Thread.CurrentThread.ManagedThreadId);

                // Clearing and nulling the list under the lock makes later pushes and pops no-ops.
                // m_bExiting stops ProcessMsgAsync from starting another worker.
                lock (m_syncObj)
                {
                    if (m_msgList != null)
                    {
                        m_msgList.Clear();
                        m_msgList = null;
                    }

                    m_bExiting = true;
                }

                // A worker that is already running is not stopped, but once the list is null its
                // next PopMsg returns null.
                if (m_threadKeepAliveTimer != null)
                {
                    m_threadKeepAliveTimer.Stop();
                    m_threadKeepAliveTimer.Close();
                }
			}
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to dispose MsgQueue, err={0}", ex.Message.ToString());
            }
        }

        // Message queue.
        private List<object> m_msgList;
        private int m_iMsgBufCount;
        private bool m_bExiting;
        /// <summary>
        /// True from the moment a worker is scheduled until PopMsg finds nothing to hand out, so at
        /// most one worker drains the queue at a time.
        /// </summary>
        private bool m_bDispatchingMsg;
        /// <summary>
        /// True only around the DispatchMsg call, so the timer aborts the worker only while a
        /// handler is running.
        /// </summary>
        private bool m_bInDispatch;

        // Main message processing thread.
        private Thread m_threadMsg;

        private System.Timers.Timer m_threadKeepAliveTimer;
		
        /// <summary>
        /// Calling this again replaces the list, and any queued messages are lost.
        /// </summary>
        public void Initialize()
        {
            DbgTrace.TraceLocal("MsgQueue: Initializing, threadId={0}", Thread.CurrentThread.ManagedThreadId);
            
            // Construct.
            m_msgList = new List<object>();

            m_threadKeepAliveTimer = new System.Timers.Timer(m_iThreadTimerInterval);
            // AutoReset stays true, but ProcessMsg starts and stops the timer around each message,
            // so each period measures a single dispatch.
            m_threadKeepAliveTimer.AutoReset = true;
            m_threadKeepAliveTimer.Elapsed += OnThreadKeepAliveTimer;

            m_bExiting = false;
            m_bDispatchingMsg = false;
            m_threadMsg = null;
        }

        /// <summary>
        /// Runs on a timer thread. If the worker is still inside a dispatch a full period after it
        /// began, the timer stops itself and aborts that worker.
        /// </summary>
        public void OnThreadKeepAliveTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            DbgTrace.TraceLocal("MsgQueue: Timer event, time={0}, deviceId={1}, threadid={2}",
                DateTime.Now.ToString(), m_iDeviceId, Thread.CurrentThread.ManagedThreadId);

            // No way to recover. We can only abandon the background thread to unblocking the msg queue.
            try
            {
                lock (m_syncObjThreadAlive)
                {
                    if (m_threadMsg != null && m_bInDispatch)
                    {
                        m_bInDispatch = false;
                        m_threadKeepAliveTimer.Stop();
                        // The abort raises ThreadAbortException inside ProcessMsg, which resets
                        // it. The current message is given up, and the worker goes on with the
                        // next one.
                        m_threadMsg.Abort();
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to abort msg thread, threadId={0}, deviceId={1}, err={2}",
                    Thread.CurrentThread.ManagedThreadId, m_iDeviceId, ex.Message.ToString());
            }
        }

        /// <summary>
        /// With true, records the calling thread as the worker. With false, clears the record only
        /// if it still names this thread, so a newer worker's record is kept.
        /// </summary>
        private void ResetMsgThread(bool bCurrentThread)
        {
            try
            {
                lock (m_syncObjThreadAlive)
                {
                    if (bCurrentThread)
                    {
                        m_threadMsg = Thread.CurrentThread;
                    }
                    else if (m_threadMsg == Thread.CurrentThread)
                    {
                        m_threadMsg = null;
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceLocal("Failed to reset msg thread, threadId={0}, deviceId={1}, err={2}",
                    Thread.CurrentThread.ManagedThreadId, m_iDeviceId, ex.Message.ToString());
            }
        }

        private void ProcessMsgAsync()
        {
            // Both flags are read under m_syncObj, which the push methods hold. A push therefore
            // either sees the active worker or starts a new one after PopMsg has cleared the flag.
            if (!m_bDispatchingMsg && !m_bExiting)
            {
                DbgTrace.TraceLocal("DispatchingMsg On, t={0}, threadid={1}",
                    DateTime.Now.ToString(), Thread.CurrentThread.ManagedThreadId);

                m_bDispatchingMsg = true;

                ThreadPool.QueueUserWorkItem(ProcessMsgs);
            }
        }

        private void ProcessMsgs(Object obj)
        {
            DbgTrace.TraceLocal("ProcessMsgs, threadId={0}, deviceId={1}",
                Thread.CurrentThread.ManagedThreadId, m_iDeviceId);

            try
            {
                ResetMsgThread(true);

                // The loop ends when PopMsg returns null, and PopMsg has already cleared
                // m_bDispatchingMsg at that point.
                for (object msg = PopMsg(); msg != null; msg = PopMsg())
                {
                    ProcessMsg(msg);
                }
            }
            finally
            {
                ResetMsgThread(false);
            }
        }

        private void ProcessMsg(object msg)
        {
            Stopwatch stopwatch = new Stopwatch();

            try
            {
                // The timer is restarted for each message, so the watchdog period applies to one
                // dispatch and not to the whole drain.
                m_threadKeepAliveTimer.Start();
                stopwatch.Start();

                lock (m_syncObjThreadAlive)
                {
                    m_bInDispatch = true;
                }

                DispatchMsg(msg);

                lock (m_syncObjThreadAlive)
                {
                    m_bInDispatch = false;
                }
            }
            catch (ThreadAbortException tae)
            {
                DbgTrace.TraceAlways("MsgQueue: THREAD ABORT EXCEPTION  time= {0}  deviceId= {1}  threadid= {2}  msg= {4}  {3}",
                                     DateTime.Now.ToString("s"), m_iDeviceId, Thread.CurrentThread.ManagedThreadId, tae, msg);

                // Cancels the abort so the thread keeps running; without this call the exception
                // would be rethrown when the catch block ends and would end the drain loop.
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("MsgQueue: PROCESS MESSAGE EXCEPTION  time= {0}  deviceId= {1}  threadid={2}  msg= {4}  {3}",
                                     DateTime.Now.ToString("s"), m_iDeviceId, Thread.CurrentThread.ManagedThreadId, ex, msg);
            }
            finally
            {
                stopwatch.Stop();

                // Dispatches over 45 seconds are logged even if they finish before the watchdog
                // fires.
                if (stopwatch.Elapsed > TimeSpan.FromSeconds(45))
                {
                    DbgTrace.TraceAlways("MsgQueue: MESSAGE PROCESSING LONG  time= {0}  deviceId= {1}  threadid={2}  msg= {4}  elapsed= {3}",
                                         DateTime.Now.ToString("s"), m_iDeviceId, Thread.CurrentThread.ManagedThreadId, stopwatch.Elapsed, msg);
                }

                m_threadKeepAliveTimer.Stop();
            }
        }

		public void PushMsg(object msg)
        {
            try
            {
                lock (m_syncObj)
                {
                    if (m_msgList != null)
                    {

                        // When the queue is full the message is dropped without a trace; nothing
                        // is thrown.
                        if (m_iMaxMsgCountInQueue == 0 || m_msgList.Count < m_iMaxMsgCountInQueue)
                        {
                            m_msgList.Add(msg);

                            DbgTrace.TraceLocal("Push msg, t={0}, threadid={1}",
                                DateTime.Now.ToString(), Thread.CurrentThread.ManagedThreadId);

                            ProcessMsgAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("MsgQueue: Failed to push msg to queue, time={0}, threadid={1}", 
                                     DateTime.Now.ToString(), ex.Message.ToString());
            }
        }

        public void PushMsgHead(object msg)
        {
            try
            {
                lock (m_syncObj)
                {
                    if (m_msgList != null)
                    {
                        if (m_iMaxMsgCountInQueue == 0 || m_msgList.Count < m_iMaxMsgCountInQueue)
                        {
                            // Inserting at index 0 makes this message the next one popped, after
                            // any message already being dispatched.
                            m_msgList.Insert(0, msg);

                            DbgTrace.TraceLocal("Push msg, t={0}", DateTime.Now.ToString());


                            ProcessMsgAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("MsgQueue: Failed to push msg to queue, time={0}, threadid={1}", 
                                     DateTime.Now.ToString(), ex.Message.ToString());
            }
        }

        /// <summary>
        /// Adds to the tail without starting a worker. The message is delivered when an active
        /// worker reaches it or a later PushMsg or PushMsgHead starts one.
        /// </summary>
        public void PushMsgNoDispatch(object msg)
        {
            try
            {
                lock (m_syncObj)
                {
                    if (m_msgList != null)
                    {
                        if(m_iMaxMsgCountInQueue == 0 || m_msgList.Count < m_iMaxMsgCountInQueue)
                        {
                            m_msgList.Add(msg);

                            DbgTrace.TraceLocal("Push msg, t={0}, threadid={1}",
                                DateTime.Now.ToString(), Thread.CurrentThread.ManagedThreadId);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("MsgQueue: Failed to push msg to queue, time={0}, threadid={1}",
                                     DateTime.Now.ToString(), ex.Message.ToString());
            }
        }

        public object PopMsg()
        {
            object msg = null;

            try
            {
                lock (m_syncObj)
                {
                    // A null list, an empty queue or a count at or below m_iMsgBufCount all return
                    // null. Each of these cases clears m_bDispatchingMsg so that the next push
                    // schedules a worker.
                    if (m_msgList != null && m_msgList.Count > m_iMsgBufCount)
                    {
                        msg = m_msgList[0];
                        m_msgList.RemoveAt(0);

                        DbgTrace.TraceLocal("Popup msg, t={0}, threadId={1}",
                            DateTime.Now.ToString(), Thread.CurrentThread.ManagedThreadId);
                    }
                    else
                    {
                        m_bDispatchingMsg = false;
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("MsgQueue: Failed to pop msg from queue, time={0}, threadid={1}", 
                                      DateTime.Now.ToString(), ex.Message.ToString());
            }

            return msg;
        }

        private void DispatchMsg(object msg)
        {
            try
            {
                if (dispatchMsgEvent != null)
                {
                    // Handler exceptions are caught and logged here, so the drain loop continues.
                    // In a multicast event, a throwing subscriber stops the subscribers after it
                    // from receiving that message.
                    DispatchMsgEventHandler handler = dispatchMsgEvent;
                    handler(this, msg);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to dispatch msg, deviceid={0}, thread={1}, err={2}",
                     m_iDeviceId, Thread.CurrentThread.ManagedThreadId, ex.Message.ToString());
            }
        }
    };
}
