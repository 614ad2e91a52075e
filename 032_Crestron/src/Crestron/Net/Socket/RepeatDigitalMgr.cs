/*
 * Base for a manager of repeat-digital entries driven by a repeating timer. A subclass calls
 * Initialize with an interval in milliseconds and its Elapsed handler. It then looks up entries by
 * device id, join and slot list through GetRpdtInfo. m_objSync is provided for subclasses, since
 * GetRpdtInfo takes no lock itself.
 */
using System.Collections.Generic;
using System.Timers;

namespace Crestron.Net.Socket
{
    #region RepeatDigitalMgr class
    /// <summary>
    /// Summary description for RepeatDigitalMgr.
    /// </summary>
    internal abstract class RepeatDigitalMgr : System.IDisposable
    {
        #region data
        protected readonly object m_objSync = new object();
        protected List<RepeatDigitalInfo> m_rpdtJoins;
        protected Timer m_rpdtTimer;
        #endregion

        #region initialzer
        protected void Initialize(int iInterval, ElapsedEventHandler handler)
        {
            m_rpdtJoins = new List<RepeatDigitalInfo>();
            m_rpdtTimer = new Timer(iInterval);
            // AutoReset keeps the timer firing at each interval until Dispose stops it; this
            // method does not start it.
            m_rpdtTimer.AutoReset = true;
            m_rpdtTimer.Elapsed += handler;
        }
        #endregion
        #region dispose methods
        public void Dispose() 
        { 
            Dispose(true); 
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                // Only the timer is released. The entry list is left as it is.
                if (m_rpdtTimer != null)
                {
                    m_rpdtTimer.Stop();
                    m_rpdtTimer.Close();
                    m_rpdtTimer = null;
                }
            }
        }
        #endregion
        #region protected methods

        /// <summary>
        /// Linear search that returns the first entry matching the device, join and identical
        /// slots, or null when none matches.
        /// </summary>
        protected RepeatDigitalInfo GetRpdtInfo(int iDeviceId, int iJoin, List<byte> slots)
        {
            foreach (RepeatDigitalInfo rpdtInfo in m_rpdtJoins)
            {
                if (rpdtInfo.DeviceId == iDeviceId && rpdtInfo.Join == iJoin 
                    && rpdtInfo.IsSlotsIdentical(slots))
                {
                    return rpdtInfo;
                }
            }

            return null;
        }
        #endregion protected methods
    }
    #endregion
}
