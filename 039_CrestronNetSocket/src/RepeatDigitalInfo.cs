/*
 * Stores a device id, a join number and a list of slot bytes, plus a timer event counter that
 * callers set. IsSlotsIdentical compares a given slot list with the stored one.
 */
using System;
using System.Collections.Generic;

namespace Crestron.Net.Socket
{
    #region RepeatDigitalInfo
    /// <summary>
    /// actually we only save it lightly in a list
    /// </summary>
    internal class RepeatDigitalInfo
    {
        #region Members
        int m_iJoin;
        List<byte> m_slots;
        int m_iDeviceId;
        /// <summary>
        /// Not changed inside this class; callers read and write it through TimerEventCount.
        /// </summary>
        private int m_iTimerEventCount;
        #endregion

        #region Constructors
        internal RepeatDigitalInfo(int iDeviceId, int iJoin, List<byte> slots)
        {
            m_iDeviceId = iDeviceId;
            m_iJoin = iJoin;
            // The list is kept by reference, so later changes by the caller show through Slots and
            // affect IsSlotsIdentical.
            m_slots = slots;
        }
        #endregion

        #region Properties
        public List<byte> Slots
        {
            get { return m_slots; }
        }
        public int DeviceId
        {
            get { return m_iDeviceId; }
        }
        public int Join
        {
            get { return m_iJoin; }
        }
        #endregion

        #region Helper
        internal int TimerEventCount
        {
            get { return m_iTimerEventCount; }
            set { m_iTimerEventCount = value; }
        }
        /// <summary>
        /// Both null gives true, one null gives false, different counts give false; otherwise bytes
        /// are compared in order, so [1,2] vs [1,2] is true and [1,2] vs [1,3] is false at index 1.
        /// </summary>
        internal bool IsSlotsIdentical(List<byte> slots)
        {
            if ((m_slots == null) && (slots == null))
                return true;

            if (m_slots != null && slots != null && m_slots.Count == slots.Count )
            {
                for (int i = 0; i < slots.Count; i++)
                {
                    if (m_slots[i] != slots[i])
                        return false;
                }
                return true;
            }
            return false; // one is null and one is not
        }
        #endregion

    }
    #endregion
}
