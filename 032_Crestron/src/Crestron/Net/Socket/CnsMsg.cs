using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;
using Crestron.Net.Utils;
using Crestron.Net.Utils.SystemInput;


namespace Crestron.Net.Socket
{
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
