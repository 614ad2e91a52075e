using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;
using Crestron.Net.Utils;
using Crestron.Net.Utils.SystemInput;


namespace Crestron.Net.Socket
{
    //
    // Repeat digital manager for client only.
    // In client side, the wait time is 500ms.
    // On expire the repeat digital command is sent to the master.
    //
    class RepeatDigitalMgrClient : RepeatDigitalMgr
    {
        /// <summary>
        /// Set by Initialize, which must run before any send. Otherwise the first send or timer
        /// tick finds this null, and the failure is only logged.
        /// </summary>
        CnTcpCipClient m_cipClient;

        internal void Initialize(CnTcpCipClient client)
        {
            m_cipClient = client;
            // One 500 ms timer serves every held join; OnRpdtTimer resends all of them on each
            // tick.
            base.Initialize(500, OnRpdtTimer);
        }

        protected override void Dispose(Boolean bDisposing)
        {
            // The base class is disposed first; the releases below are sent afterwards through
            // m_cipClient.
            base.Dispose(bDisposing);
            if (bDisposing)
            {
                if (SendAllRepeatDigitalRelease())
                {
                    // Blocks the disposing thread for 2 seconds, but only when at least one
                    // release was sent. With no held joins, dispose returns at once.
                    System.Threading.Thread.Sleep(2000);
                }
                // After this, the list is null, so a later SendRepeatDigital or timer tick fails
                // inside its try block and is only logged.
                m_rpdtJoins = null;
            }
        }

        // Client repeat digital timer
        private void OnRpdtTimer(object sender, ElapsedEventArgs e)
        {
            try
            {
                // repeat everything every N msec. For simplicity, there is only one timer,
                // rather than one timer per digital join
                lock (m_objSync)
                {
                    foreach(RepeatDigitalInfo rpdt in m_rpdtJoins)
                    {
                        // Every held join is resent with value 1 under the lock, so
                        // SendRepeatDigital waits until the whole sweep is done. An exception ends
                        // this tick's sweep, and the joins after the failing one are skipped until
                        // the next tick.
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
        /// A value of 0 is a release and a non-zero value is a press. A join is keyed by device id,
        /// join number and slot list together. A repeated press of a held join is not resent here,
        /// because the timer already repeats it. A release is always sent, even for a join that was
        /// never held.
        /// </summary>
        internal void SendRepeatDigital(int iDeviceId, int iJoin, int iValue, List<byte> slots)
        {
            try
            {
                // must use a lock here, because we're going to perform dynamic changes to the repeat digital 
                // variables that will otherwise confict with the async version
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
                                // The timer stops when the last held join is released, so ticks
                                // happen only while something is held.
                                m_rpdtTimer.Stop();
                            }
                        }
                    }
                    else
                    {
                        RepeatDigitalInfo rpdt = GetRpdtInfo(iDeviceId, iJoin, slots);
                        if (rpdt == null)
                        {
                            m_rpdtJoins.Add(new RepeatDigitalInfo(iDeviceId, iJoin, slots));
                        }
                        else
                        {
                            // The join is already held, so this press is not sent again.
                            bSend = false;
                        }
                    }
                }
                if (bSend)
                    m_cipClient.SendJoin(CnsMsgType.DigitalRepeat, iDeviceId, iJoin, iValue, null, slots);
                // Only a value of exactly 1 starts the timer. Starting it is outside the lock.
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
        /// Returns false only when no join is held. It returns true even when a send throws, so
        /// Dispose still waits.
        /// </summary>
        private bool SendAllRepeatDigitalRelease()
        {
            try
            {
                lock (m_objSync)
                {
                    // send a release for all repeat digital joins
                    if (m_rpdtJoins.Count <= 0) return false;
                    foreach (RepeatDigitalInfo info in m_rpdtJoins)
                    {
                        // Releases use a plain digital message with value 0, not a DigitalRepeat
                        // message. The entries stay in the list; Dispose drops the list
                        // afterwards.
                        m_cipClient.SendDigital(info.DeviceId, info.Join, 0, info.Slots);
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
}
