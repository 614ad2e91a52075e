/*
 * A per-device queue that hands queued objects to DispatchMsgEvent subscribers one at a time, in
 * order, on a thread-pool thread. Initialize must run before any push; before it and after
 * Dispose, pushes are dropped. A push schedules a worker only if none is active. The worker pops
 * until the queue is empty, or down to MsgBufCount items, and clears the dispatching flag under
 * the same lock, so at most one worker dispatches at a time. A keep-alive timer runs during each
 * dispatch and aborts the worker if it elapses; ProcessMsg then resets the abort and continues
 * with the next message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using Timer = System.Timers.Timer;

namespace Crestron.Net.Utils.MessageQueue
{
    public sealed class MsgQueue : IDisposable
    {
        int m_iDeviceId;
        List<object> m_msgList;
        readonly object m_syncObj = new object();
        readonly object m_syncObjThreadAlive = new object();
        /// <summary>
        /// 0 means no limit. Otherwise a push onto a full queue is dropped without error: at the
        /// default of 500, the 501st pending message is discarded.
        /// </summary>
        int m_iMaxMsgCountInQueue = 500;
        /// <summary>
        /// Number of messages PopMsg leaves in the list. For example, with 3 and five queued, two
        /// are dispatched and three wait until later pushes raise the count above 3.
        /// </summary>
        int m_iMsgBufCount;
        bool m_bExiting;
        /// <summary>
        /// True while a worker is scheduled or popping. Pushes set it and PopMsg clears it, both
        /// under m_syncObj.
        /// </summary>
        bool m_bDispatchingMsg;

        /// <summary>
        /// The worker thread currently draining the queue, recorded so the timer callback can abort
        /// it. Guarded by m_syncObjThreadAlive.
        /// </summary>
        Thread m_threadMsg;
        Timer m_threadKeepAliveTimer;
        uint m_iThreadTimerInterval = 2 * 60 * 1000;

        public int DeviceId { get { return m_iDeviceId; } }
        /// <summary>
        /// Values below one minute are raised to 60000 ms. The interval is read only when
        /// Initialize creates the timer, so set it before Initialize.
        /// </summary>
        public uint ResetThreadTimerInterval { set { if (value < 60 * 1000) m_iThreadTimerInterval = 60 * 1000; else m_iThreadTimerInterval = value; } }
        public int MaxMsgCountInQueue { set { m_iMaxMsgCountInQueue = value; } }
        public int MsgBufCount { set { m_iMsgBufCount = value; } }
        public event DispatchMsgEventHandler DispatchMsgEvent;

        public MsgQueue(int iDeviceId)
        {
            m_iDeviceId = iDeviceId;
        }

        /// <summary>
        /// Clears pending messages and drops the list, so later pushes are ignored and the worker's
        /// next PopMsg returns null. A message already being dispatched runs to completion, and the
        /// worker thread is not joined.
        /// </summary>
        public void Dispose()
        {
            try
            {
                DbgTrace.TraceLocal("MsgQueue: Disposing, threadId={0}", Thread.CurrentThread.ManagedThreadId);

                lock (m_syncObj)
                {
                    if (m_msgList != null)
                    {
                        m_msgList.Clear();
                        m_msgList = null;
                    }
                    m_bExiting = true;
                }

                if (m_threadKeepAliveTimer != null)
                {
                    m_threadKeepAliveTimer.Stop();
                    m_threadKeepAliveTimer.Close();
                }
            }
            catch (Exception exp)
            {
                DbgTrace.TraceLocal("Failed to dispose MsgQueue, err={0}", exp.Message.ToString());
            }
        }

        /// <summary>
        /// Must be called before the first push. It creates the list and the timer but does not
        /// start the timer; ProcessMsg starts it for each message. Calling it again replaces the
        /// list and drops any queued messages.
        /// </summary>
        public void Initialize()
        {
            DbgTrace.TraceLocal("MsgQueue: Initializing, threadId={0}", Thread.CurrentThread.ManagedThreadId);

            m_msgList = new List<object>();

            m_threadKeepAliveTimer = new Timer(m_iThreadTimerInterval);
            m_threadKeepAliveTimer.AutoReset = true;
            m_threadKeepAliveTimer.Elapsed += new ElapsedEventHandler(OnThreadKeepAliveTimer); 

            m_bExiting = false;
            m_bDispatchingMsg = false;
            m_threadMsg = null;
        }

        /// <summary>
        /// Fires only if a full interval passes before ProcessMsg stops the timer. The Enabled
        /// check sits under the same lock that ProcessMsg holds to stop the timer, so the abort is
        /// skipped once that stop has happened.
        /// </summary>
        public void OnThreadKeepAliveTimer(object sender, ElapsedEventArgs e)
        {
            DbgTrace.TraceLocal("MsgQueue: Timer event, time={0}, deviceId={1}, threadid={2}", DateTime.Now.ToString(), m_iDeviceId, Thread.CurrentThread.ManagedThreadId);
            try
            {
                lock (m_syncObjThreadAlive)
                {
                    if (m_threadMsg != null && m_threadKeepAliveTimer.Enabled)
                    {
                        m_threadKeepAliveTimer.Stop();
                        // Raises ThreadAbortException in the worker, where ProcessMsg catches it
                        // and resets it.
                        m_threadMsg.Abort();
                    }
                }
            }
            catch (Exception exp)
            {
                DbgTrace.TraceLocal("Failed to abort msg thread, threadId={0}, deviceId={1}, err={2}", Thread.CurrentThread.ManagedThreadId, m_iDeviceId, exp.Message.ToString());
            }
        }

        /// <summary>
        /// With true, records the calling worker thread. With false, clears the record only if it
        /// still names this thread, so a newer worker's record is kept.
        /// </summary>
        void ResetMsgThread(bool bCurrentThread)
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
            catch (Exception exp)
            {
                DbgTrace.TraceLocal("Failed to reset msg thread, threadId={0}, deviceId={1}, err={2}", Thread.CurrentThread.ManagedThreadId, m_iDeviceId, exp.Message.ToString());
            }
        }

        /// <summary>
        /// Called only from PushMsg and PushMsgHead while they hold m_syncObj, so the check and set
        /// of the flag cannot interleave with PopMsg clearing it.
        /// </summary>
        void ProcessMsgAsync()
        {
            if (!m_bDispatchingMsg && !m_bExiting)
            {
                DbgTrace.TraceLocal("DispatchingMsg On, t={0}, threadid={1}", DateTime.Now.ToString(), Thread.CurrentThread.ManagedThreadId);
                m_bDispatchingMsg = true;
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.ProcessMsgs));
            }
        }

        void ProcessMsgs(object obj)
        {
            DbgTrace.TraceLocal("ProcessMsgs, threadId={0}, deviceId={1}", Thread.CurrentThread.ManagedThreadId, m_iDeviceId);
            try
            {
                ResetMsgThread(true);

                // Loops until PopMsg returns null: on an empty queue, at the MsgBufCount
                // threshold, or after Dispose. PopMsg clears the dispatching flag in that same
                // step.
                for (object msg = PopMsg(); msg != null; msg = PopMsg())
                {
                    ProcessMsg(msg);
                }
            }
            finally
            {
                // Runs even if an exception leaves the loop, so the timer callback no longer
                // targets this pool thread.
                ResetMsgThread(false);
            }

        }

        /// <summary>
        /// The timer runs only for the span of one dispatch. The Stop inside the lock makes a
        /// pending timer callback see the timer disabled; the Stop in finally covers the abort and
        /// exception paths.
        /// </summary>
        void ProcessMsg(object msg)
        {
            var sw = new Stopwatch();
            try
            {
                m_threadKeepAliveTimer.Start();
                sw.Start();
                DispatchMsg(msg);
                lock (m_syncObjThreadAlive)
                {
                    m_threadKeepAliveTimer.Stop();
                }
            }
            catch (ThreadAbortException exp)
            {
                DbgTrace.TraceAlways("MsgQueue: THREAD ABORT EXCEPTION  time= {0}  deviceId= {1}  threadid= {2}  msg= {4}  {3}", DateTime.Now.ToString("s"), m_iDeviceId, Thread.CurrentThread.ManagedThreadId, exp, msg);
                // Cancels the abort so the pool thread survives and ProcessMsgs continues with the
                // next message.
                Thread.ResetAbort();
            }
            catch (Exception exp)
            {
                DbgTrace.TraceAlways("MsgQueue: PROCESS MESSAGE EXCEPTION  time= {0}  deviceId= {1}  threadid={2}  msg= {4}  {3}", DateTime.Now.ToString("s"), m_iDeviceId, Thread.CurrentThread.ManagedThreadId, exp, msg);
            }
            finally
            {
                sw.Stop();

                // report to the log if messages are long to process
                if (sw.Elapsed > TimeSpan.FromSeconds(45))
                {
                    DbgTrace.TraceAlways("MsgQueue: MESSAGE PROCESSING LONG  time= {0}  deviceId= {1}  threadid={2}  msg= {4}  elapsed= {3}", DateTime.Now.ToString("s"), m_iDeviceId, Thread.CurrentThread.ManagedThreadId, sw.Elapsed, msg);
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
                    // When the queue is full, or the list is missing before Initialize or after
                    // Dispose, the message is dropped silently.
                    if (m_msgList != null && (m_iMaxMsgCountInQueue == 0 || m_msgList.Count < m_iMaxMsgCountInQueue))
                    {
                        m_msgList.Add(msg);

                        DbgTrace.TraceLocal("Push msg, t={0}, threadid={1}", DateTime.Now.ToString(), Thread.CurrentThread.ManagedThreadId);

                        ProcessMsgAsync();
                    }
                }
            }
            catch (Exception exp)
            {
                DbgTrace.TraceError("MsgQueue: Failed to push msg to queue, time={0}, threadid={1}", DateTime.Now.ToString(), exp.Message.ToString());
            }
        }

        /// <summary>
        /// Inserts at the front, so this message is dispatched next, ahead of earlier pushes. The
        /// size limit still applies.
        /// </summary>
        public void PushMsgHead(object msg)
        {
            try
            {
                lock (m_syncObj)
                {
                    if (m_msgList != null && (m_iMaxMsgCountInQueue == 0 || m_msgList.Count < m_iMaxMsgCountInQueue))
                    {
                        m_msgList.Insert(0, msg);

                        DbgTrace.TraceLocal("Push msg, t={0}", DateTime.Now.ToString());
                        ProcessMsgAsync();
                    }
                }
            }
            catch (Exception exp)
            {
                DbgTrace.TraceError("MsgQueue: Failed to push msg to queue, time={0}, threadid={1}", DateTime.Now.ToString(), exp.Message.ToString());
            }
        }

        /// <summary>
        /// Queues without scheduling a worker. The message waits for a worker that is already
        /// running, or for a later PushMsg or PushMsgHead to start one.
        /// </summary>
        public void PushMsgNoDispatch(object msg)
        {
            try
            {
                lock (m_syncObj)
                {
                    if (m_msgList != null && (m_iMaxMsgCountInQueue == 0 || m_msgList.Count < m_iMaxMsgCountInQueue))
                    {
                        m_msgList.Add(msg);

                        DbgTrace.TraceLocal("Push msg, t={0}, threadid={1}", DateTime.Now.ToString(), Thread.CurrentThread.ManagedThreadId);
                    }
                }
            }
            catch (Exception exp)
            {
                DbgTrace.TraceError("MsgQueue: Failed to push msg to queue, time={0}, threadid={1}", DateTime.Now.ToString(), exp.Message.ToString());
            }
        }

        /// <summary>
        /// Returns the oldest message, or null when the list is missing or holds no more than
        /// MsgBufCount items. In the null case it also clears the dispatching flag, so the next
        /// push starts a fresh worker.
        /// </summary>
        public object PopMsg()
        {
            object msg = null;
            try
            {
                lock (m_syncObj)
                {
                    if (m_msgList != null && m_msgList.Count > m_iMsgBufCount)
                    {
                        msg = m_msgList[0];
                        m_msgList.RemoveAt(0);

                        DbgTrace.TraceLocal("Popup msg, t={0}, threadId={1}", DateTime.Now.ToString(), Thread.CurrentThread.ManagedThreadId);
                    }
                    else
                    {
                        // no more msg, end now
                        m_bDispatchingMsg = false;
                    }
                }
            }
            catch (Exception exp)
            {
                DbgTrace.TraceError("MsgQueue: Failed to pop msg from queue, time={0}, threadid={1}", DateTime.Now.ToString(), exp.Message.ToString());
            }

            return msg;
        }

        /// <summary>
        /// Subscriber exceptions are logged and swallowed here, so a failing message does not stop
        /// the queue. With no subscribers, messages are popped and discarded.
        /// </summary>
        void DispatchMsg(object msg)
        {
            try
            {
                if (DispatchMsgEvent != null)
                {
                    DispatchMsgEvent(this, msg);
                }
            }
            catch (Exception exp)
            {
                DbgTrace.TraceError("Failed to dispatch msg, deviceid={0}, thread={1}, err={2}", m_iDeviceId, Thread.CurrentThread.ManagedThreadId, exp.Message.ToString());
            }
        }
    }
}
