using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;
using Crestron.Net.Utils;
using Crestron.Net.Utils.SystemInput;


namespace Crestron.Net.Socket
{
    // A simple class to keep the digital repeat join info
    class RepeatDigitalInfo
    {
        int m_iJoin;
        List<byte> m_slots;
        int m_iDeviceId;
        int m_iTimerEventCount;

        internal RepeatDigitalInfo(int iDeviceId, int iJoin, List<byte> slots)
        {
            m_iDeviceId = iDeviceId;
            m_iJoin = iJoin;
            m_slots = slots;
        }

        public List<byte> Slots { get { return m_slots; } }
        public int DeviceId { get { return m_iDeviceId; } }
        public int Join { get { return m_iJoin; } }
        internal int TimerEventCount
        {
            get
            {
                return m_iTimerEventCount;
            }
            set
            {
                m_iTimerEventCount = value;
            }
        }

        /// <summary>
        /// Two null lists match, but null never matches a non-null list, even an empty one. The
        /// order matters: [1,2] against [2,1] is false, and [1,2] against [1,2] is true.
        /// </summary>
        internal Boolean IsSlotsIdentical(List<byte> slots)
        {
            // null slots pass as identical
            if (m_slots == null && slots == null)
                return true;

            // if both lists are the same size, compare each byte
            // if not the same size, will return false
            if (m_slots != null && slots != null && m_slots.Count == slots.Count)
            {
                for (int i = 0; i < slots.Count; i++)
                {
                    if (m_slots[i] != slots[i])
                        return false;
                }
                return true;
            }
            return false;
        }
    }
}
