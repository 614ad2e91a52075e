/*
 * Base for repeat-digital managers: keeps a list of RepeatDigitalInfo entries and an
 * auto-resetting timer whose Elapsed handler the derived class supplies.
 */
using System;
using System.Collections.Generic;
using System.Timers;


namespace Crestron.Net.Socket
{
    abstract class RepeatDigitalMgr : IDisposable
    {
        protected readonly object m_objSync = new object();
        protected List<RepeatDigitalInfo> m_rpdtJoins;
        protected System.Timers.Timer m_rpdtTimer;

        /// <summary>
        /// The timer is created and wired but not started here. Calling Initialize again replaces
        /// the list and timer without disposing the old timer.
        /// </summary>
        protected void Initialize(int iInterval, ElapsedEventHandler handler)
        {
            m_rpdtJoins = new List<RepeatDigitalInfo>();

            m_rpdtTimer = new System.Timers.Timer(iInterval);
            m_rpdtTimer.AutoReset = true;
            m_rpdtTimer.Elapsed += handler;
        }
        // IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only the timer is stopped and released; the join list is left as it is.
        /// </summary>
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
        /// <summary>
        /// Linear search that returns the first entry matching the device id, join and slot list,
        /// or null if none matches.
        /// </summary>
        protected RepeatDigitalInfo GetRpdtInfo(int iDeviceId, int iJoin, List<byte> slots)
        {
            foreach (RepeatDigitalInfo rpdtInfo in m_rpdtJoins)
            {
                if (rpdtInfo.DeviceId == iDeviceId && rpdtInfo.Join == iJoin && rpdtInfo.IsSlotsIdentical(slots))
                    return rpdtInfo;
            }
            return null;
        }
    }
}
