/*
 * Tracks held CIP digital joins and releases any that are not refreshed in time. OnRepeatDigital
 * forwards a digital press or release to the CIP server only when the join's held state changes. A
 * repeated press of a held join just resets its counter. A timer then counts ticks for every held
 * join, and once a join reaches four ticks without a refresh, the tick handler raises a synthetic
 * release for it. The join list and timer are shared under m_objSync.
 */
using System;
using System.Collections.Generic;
using Crestron.Net.Utils;

namespace Crestron.Net.Socket {

    /// <summary>
    /// Manages CIP digitals repeat until the digital is turned off
    /// </summary>
    internal class RepeatDigitalMgrServer : RepeatDigitalMgr
    {
        CnTcpCipServer m_cipServer;

        /// <summary>
        /// Runs only once: if the timer already exists, later calls return without replacing the
        /// server.
        /// </summary>
        internal void Initialize(CnTcpCipServer server)
        {
            if (m_rpdtTimer != null)
            {
                return;
            }
            m_cipServer = server;
            Initialize(250, OnRpdtTimer);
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
        /// Ticks age every held join, collect those that have expired, and stop the timer when none
        /// are left.
        /// </summary>
        private void OnRpdtTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                List<RepeatDigitalInfo> lst = null;
                lock (m_objSync)
                {
                    for (int i = 0; i < m_rpdtJoins.Count; i++)
                    {
                        RepeatDigitalInfo info = m_rpdtJoins[i];
                        info.TimerEventCount++;
                        // Example: a join pressed once and never repeated gets counts 1, 2, 3, 4
                        // over four ticks and is released on the fourth.
                        if (info.TimerEventCount >= 4)
                        {
                            if (lst == null)
                            {
                                lst = new List<RepeatDigitalInfo>();
                            }
                            lst.Add(info);
                            m_rpdtJoins.RemoveAt(i);
                            // Steps back so the element shifted into slot i by RemoveAt is not
                            // skipped.
                            i--;
                        }
                    }
                    if (m_rpdtJoins.Count == 0)
                    {
                        m_rpdtTimer.Stop();
                    }
                }
                // The releases are raised after the lock is released, so handlers run without
                // holding m_objSync.
                if (lst != null)
                {
                    foreach (RepeatDigitalInfo info in lst)
                    {
                        // A value of 0 produces the release the sender never sent.
                        TcpCipEventArgs args = CnsPacker.PackCipEventArgsDigital(info.DeviceId, info.Join, 0, info.Slots, CnsMsgType.Digital);
                        m_cipServer.RaiseCipEvent(args);
                    }
                }
                lst = null;
            }
            catch (Exception err)
            {
                DbgTrace.TraceAlways("Failed to send repeat digital, err={0}", new object[] { err.Message.ToString() });
            }
        }

        internal void OnRepeatDigital(TcpCipEventArgs args)
        {
            CnsMsg cnsMsg = args.CnsMsg;
            if (cnsMsg != null)
            {
                try
                {
                    bool sendFlag = false;
                    lock (m_objSync)
                    {
                        RepeatDigitalInfo info = GetRpdtInfo(args.DeviceId, cnsMsg.MsgId, cnsMsg.Slots);
                        // A release for a join that is not held is dropped, so duplicate releases
                        // are not forwarded.
                        if (cnsMsg.IntValue == 0)
                        {
                            if (info != null)
                            {
                                m_rpdtJoins.Remove(info);
                                sendFlag = true;
                                if (m_rpdtJoins.Count == 0)
                                {
                                    m_rpdtTimer.Stop();
                                }

                            }
                        }
                        else
                        {
                            if (info == null)
                            {
                                m_rpdtJoins.Add(new RepeatDigitalInfo(args.DeviceId, cnsMsg.MsgId, cnsMsg.Slots));
                                sendFlag = true;
                                m_rpdtTimer.Start();
                            }
                            else
                            {
                                // A repeated press keeps the join alive by restarting its count,
                                // and it is not forwarded again.
                                info.TimerEventCount = 0;
                            }
                        }
                    }

                    if (sendFlag)
                    {
                        m_cipServer.RaiseCipEvent(args);
                    }
                }
                catch (Exception err)
                {
                    DbgTrace.TraceError("Failed to send repeat digital, err={0}", new object[] { err.Message.ToString() });
                }
            }
        }
    }
}
