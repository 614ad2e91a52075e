/*
 * Repeats held digital joins for a CIP client. A press adds the join to a shared list under
 * m_objSync and sends it once. A timer then resends every listed join with value 1 until releases
 * empty the list and stop the timer. On disposal, a release with value 0 is sent for every join
 * still held.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

namespace Crestron.Net.Socket
{
    class RepeatDigitalMgrClient : RepeatDigitalMgr
    {
        CnTcpCipClient m_cipClient;
        internal void Initialize(CnTcpCipClient client)
        {
            m_cipClient = client;
            // Registers OnRpdtTimer as the repeat callback. The client is assigned first because
            // the callback sends through it.
            this.Initialize(500, OnRpdtTimer);
        }

        protected override void Dispose(bool bDisposing)
        {
            // Base disposal runs first. Then releases are sent for the held joins, and the thread
            // waits three seconds before dropping the list.
            base.Dispose(bDisposing);
            if (bDisposing)
            {
                SendAllRepeatDigitalRelease();
                Thread.Sleep(3000);
                m_rpdtJoins = null;
            }
        }
        #region RepeatDigital
        private void OnRpdtTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                bool bLocked = false;
                try
                {
                    // The lock is held for the whole loop so a press or release cannot change the
                    // list while it is being enumerated.
                    Monitor.Enter(m_objSync, ref bLocked);
                    foreach (RepeatDigitalInfo pair in m_rpdtJoins)
                    {
                        // Each timer tick resends value 1 with no string payload and keeps the
                        // original slots.
                        m_cipClient.SendJoin(
                            CnsMsgType.DigitalRepeat,
                            pair.DeviceId,
                            pair.Join,
                            1,
                            null,
                            pair.Slots);
                    }
                }
                finally
                {
                    if (bLocked)
                    {
                        Monitor.Exit(m_objSync);
                    }
                }
            }
            catch (Exception exc)
            {
                CnsDbg.TraceAlways(TraceEventType.Error,
                    "Failed to send repeat digital, err={0}", exc.Message.ToString());
            }
        }
        internal void SendRepeatDigital(int iDeviceId, int iJoin, int iValue, List<byte> slots)
        {
            try
            {
                // This stays true except when a press repeats a join that is already held.
                bool bNeedToDoQirmDevice = true;

                bool bLocked = false;
                try
                {
                    Monitor.Enter(m_objSync, ref bLocked);
                    if (iValue == 0) // release
                    {
                        // Releasing a join that is not in the list changes nothing, but the
                        // release is still sent below.
                        RepeatDigitalInfo info = GetRpdtInfo(iDeviceId, iJoin, slots);
                        if (info != null)
                        {
                            m_rpdtJoins.Remove(info);
                            if (m_rpdtJoins.Count == 0)
                            {
                                // The timer stops only when the last held join is released.
                                m_rpdtTimer.Stop();
                            }
                        }
                    }
                    else
                    {
                        RepeatDigitalInfo info = GetRpdtInfo(iDeviceId, iJoin, slots);
                        if (info == null)
                        {
                            m_rpdtJoins.Add(new RepeatDigitalInfo(iDeviceId, iJoin, slots));
                        }
                        else
                        {
                            // A repeated press is not added again or sent again, yet the timer is
                            // still started below.
                            bNeedToDoQirmDevice = false; //the digital is already active
                        }
                    }
                }
                finally
                {
                    if (bLocked)
                    {
                        Monitor.Exit(m_objSync);
                    }
                }

                // send join to control system
                if (bNeedToDoQirmDevice)
                {
                    m_cipClient.SendJoin(
                        CnsMsgType.DigitalRepeat, iDeviceId, iJoin, iValue, null, slots);
                }

                // Only value 1 starts the timer. Any other non-zero value adds the join without
                // starting it.
                if (iValue == 1)
                {
                    m_rpdtTimer.Start();
                }
            }
            catch (Exception exc)
            {
                CnsDbg.TraceAlways(TraceEventType.Error,
                    "Failed to send repeat digital, err={0}", exc.Message.ToString());
            }

        }
        private void SendAllRepeatDigitalRelease()
        {
            try
            {
                bool bLocked = false;
                try
                {
                    Monitor.Enter(m_objSync, ref bLocked);
                    foreach (RepeatDigitalInfo pair in m_rpdtJoins)
                    {
                        // Releases are sent through SendDigital with value 0, not as DigitalRepeat
                        // joins.
                        m_cipClient.SendDigital(pair.DeviceId, pair.Join, 0, pair.Slots);
                    }
                }
                finally
                {
                    if (bLocked)
                    {
                        Monitor.Exit(m_objSync);
                    }
                }
            }
            catch (Exception exc)
            {
                CnsDbg.TraceAlways(TraceEventType.Error,
                    "Failed to send repeat digital, err={0}", exc.Message.ToString());
            }
        }
        #endregion
    }
}
