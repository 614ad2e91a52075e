/*
 * Tracks repeating digital joins on a CIP server and generates the release when refreshes stop
 * arriving. OnRepeatDigital forwards only changes: a nonzero value for an untracked join is stored
 * and forwarded, and a zero for a tracked join is removed and forwarded. A nonzero value for a
 * tracked join just resets its count, and a zero for an untracked join is dropped. A 250 ms timer
 * ages every entry and, after four ticks without a refresh, removes it and raises a value-0 event.
 * The list is guarded by m_objSync, events are raised outside the lock, and the timer stops
 * whenever the list empties.
 */
using System;
using System.Collections.Generic;

namespace Crestron.Net.Socket
{
    internal class RepeatDigitalMgrServer : RepeatDigitalMgr
    {
        private CnTcpCipServer m_cipServer;

        /// <summary>
        /// A second call returns early and keeps the first server. The 250 ms tick period is passed
        /// to the base initializer.
        /// </summary>
        internal void Initialize(CnTcpCipServer server)
        {
            if (m_rpdtTimer != null)
            {
                // already initialized 
                return;
            }
            m_cipServer = server;
            Initialize(250, new System.Timers.ElapsedEventHandler(OnRpdtTimer));
        }
        /// <summary>
        /// Base disposal runs first, then the join list is dropped.
        /// </summary>
        protected override void Dispose(bool bDisposing)
        {
            base.Dispose(bDisposing);
            if (bDisposing)
            {
                m_rpdtJoins = null;
            }
        }
        /// <summary>
        /// For example, a join added at time 0 with no refresh reaches count 4 at the 1000 ms tick
        /// and is released. After RemoveAt, i is decremented so the element that shifts into slot i
        /// is not skipped. Release events are raised after the lock is released.
        /// </summary>
        private void OnRpdtTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            List<RepeatDigitalInfo> lstRemovedJoins = null;
            try
            {
                lock (m_objSync)
                {
                    for (int i = 0; i < m_rpdtJoins.Count; i++)
                    {
                        RepeatDigitalInfo rpdt = m_rpdtJoins[i];
                        rpdt.TimerEventCount++;
                        if (rpdt.TimerEventCount >= 4)
                        {
                            if (lstRemovedJoins == null)
                            {
                                lstRemovedJoins = new List<RepeatDigitalInfo>();
                            }
                            lstRemovedJoins.Add(rpdt);
                            m_rpdtJoins.RemoveAt(i);
                            i--;
                        }
                    }
                    if (m_rpdtJoins.Count == 0)
                    {
                        m_rpdtTimer.Stop();
                    }
                }
                if (lstRemovedJoins != null)
                {
                    foreach (RepeatDigitalInfo info in lstRemovedJoins)
                    {
                        // The release reuses the stored device, join and slots with the value
                        // forced to 0.
                        TcpCipEventArgs args = CnsPacker.PackCipEventArgsDigital(
                            info.DeviceId, info.Join, 0, info.Slots, CnsMsgType.Digital);
                        m_cipServer.RaiseCipEvent(args);
                    }
                }
                lstRemovedJoins = null;

            }
            catch (Exception exp)
            {
                CnsDbg.TraceAlways(
                    System.Diagnostics.TraceEventType.Error,
                    "Failed to send repeat digital, err={0}", exp.Message.ToString());
            }
        }
        /// <summary>
        /// A message with no CnsMsg is ignored. An entry matches on device id, MsgId and Slots
        /// together, so the same join from another device or slot set is tracked separately.
        /// </summary>
        internal void OnRepeatDigital(TcpCipEventArgs args)
        {
            CnsMsg msg = args.CnsMsg;
            if (msg != null)
            {
                try
                {
                    bool isEventSent = false;
                    lock (m_objSync)
                    {
                        RepeatDigitalInfo rpdt = GetRpdtInfo(args.DeviceId, msg.MsgId, msg.Slots);
                        if (msg.IntValue == 0)
                        {
                            // change to false 
                            if (rpdt != null)
                            {
                                m_rpdtJoins.Remove(rpdt);
                                isEventSent = true;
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
                                // change to true but not interested yet so far 
                                m_rpdtJoins.Add(new RepeatDigitalInfo(args.DeviceId, msg.MsgId, msg.Slots));
                                isEventSent = true;
                                m_rpdtTimer.Start();
                            }
                            else
                            {
                                // reset the count 
                                rpdt.TimerEventCount = 0;
                            }
                        }
                    }
                    // The original event is forwarded outside the lock, so CIP handlers never run
                    // while m_objSync is held.
                    if (isEventSent)
                    {
                        // on a true to false (repeat to non-repeat) change 
                        // on a false to true (non-repeat to repeat) change 
                        // send the original signal 
                        m_cipServer.RaiseCipEvent(args);
                    }
                }
                catch (Exception exp)
                {
                    CnsDbg.TraceAlways(
                        System.Diagnostics.TraceEventType.Error,
                        "Failed to send repeat digital, err={0}", exp.Message.ToString());
                }
            }
        }


    }
}
