using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;
using Crestron.Net.Utils;
using Crestron.Net.Utils.SystemInput;


namespace Crestron.Net.Socket
{
    /// <summary>
    /// The display list is stored by reference, so subscribers see the caller's list and any later
    /// changes to it.
    /// </summary>
    public class RemoteDisplaysResponseEventArgs : EventArgs
    {
        List<string>    m_strDisplayOutputList;
        string m_strRemoteDPDeviceName;
        object m_objCustParam;

        public string RemoteDPDeviceName { get { return m_strRemoteDPDeviceName; } }
        public List<string> DisplayOutputList { get { return m_strDisplayOutputList; } }
        public object CustParam { get { return m_objCustParam; } }

        public RemoteDisplaysResponseEventArgs(string strDPDeviceName, List<string> strDisplaylist, object custObj): base()
        {
            m_strRemoteDPDeviceName = strDPDeviceName;
            m_strDisplayOutputList = strDisplaylist;
            m_objCustParam = custObj;
        }
    }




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

    // This class is used to hold cns message
    public class CnsMsg : IDisposable
    {
        CnsMsgType m_type;
        int m_iId;
        int m_iValue;
        string m_strValue;
        byte[] m_byteData;

        List<byte> m_slots;

        // for passing customized data, such as the ws connection
        object m_objCustParam;

        // Convert to Serial msgs to a string to create the response string
        // This is needed for String Input-based send (such as CVPxxx on CDL)
        public string ToString()
        {
            string strOutput = "";
            if (m_slots != null)
            {
                foreach (byte val in m_slots)
                {
                    strOutput = strOutput + String.Format ("Slot {0}; ", val.ToString());
                }
            }
            strOutput = strOutput + String.Format("{0} Join {1}; ", m_type.ToString(), m_iId);
            if (m_type == CnsMsgType.Serial)
                strOutput = strOutput + m_strValue;
            else
                strOutput = strOutput + m_iValue.ToString();

            return strOutput;
        }

        public CnsMsgType MsgType
        {
            get
            {
                return m_type;
            }
            set
            {
                m_type = value;
            }
        }

        public int MsgId
        {
            get { return m_iId; }
            set { m_iId = value; }
        }

        public int IntValue
        {
            get
            {
                return m_iValue;
            }
            set
            {
                m_iValue = value;
            }
        }
        public string StringValue
        {
            get
            {
                return m_strValue;
            }
            set
            {
                m_strValue = value;
            }
        }

        public byte[] ByteData
        {
            get
            {
                return m_byteData;
            }
            set
            {
                m_byteData = value;
            }
        }

        public List<byte> Slots
        {
            get
            {
                return m_slots;
            }
            set
            {
                m_slots = value;
            }
        }

        public object CustParam
        {
            get
            {
                return m_objCustParam;
            }
            set
            {
                m_objCustParam = value;
            }
        }

        /// <summary>
        /// Returns 0 when there are no slots or nSlot is past the end, so a missing slot reads the
        /// same as a real slot of 0. A negative nSlot throws from the list indexer.
        /// </summary>
        public int GetSlot(int nSlot)
        {
            int val = 0;
            if (m_slots != null)
            {
                if (nSlot < m_slots.Count)
                {
                    val = m_slots[nSlot];
                }
            }
            return val;
        }

        internal CnsMsg(CnsMsgType type)
        {
            m_type = type;
        }

        public CnsMsg()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only drops references; no unmanaged resource is held. A second call just clears the
        /// fields again.
        /// </summary>
        private void Dispose(Boolean bDisposing)
        {
            if (bDisposing)
            {
                m_byteData = null;
                m_strValue = null;
                m_slots = null;
            }
        }
    }
}
