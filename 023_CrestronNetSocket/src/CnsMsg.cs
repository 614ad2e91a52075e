/*
 * Holds one CNS message with a type, a join id, an int value, a string value, a byte payload, a
 * list of slot numbers and a caller object, all read and written through plain properties.
 * CnsHelper builds Data messages that use IntValue as the payload length and ByteData as the
 * payload. ToString formats the slots, type and join id, followed by either the string or the int
 * value. Dispose drops the payload, string and slot list references, so a disposed message reports
 * null for them.
 */
using System;
using System.Collections.Generic;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// Represents a CNS message.
    /// </summary>
    public class CnsMsg : IDisposable
    {
        #region Data Members

        private CnsMsgType m_type;
        private int m_iId;
        private int m_iValue;
        private string m_strValue;
        private byte[] m_byteData;
        private List<byte> m_slots;
        private object m_objCustParam;

        #endregion Data Members

        /// <summary>
        /// Lists each slot first, then the type and join id, then the string value for Serial
        /// messages or the int value for any other type. For example, slots 1 and 2, type Serial,
        /// id 5 and value "abc" give "Slot 1; Slot 2; Serial Join 5; abc".
        /// </summary>
        public string ToString()
        {
            string strDesc = "";
            if (m_slots != null)
            {
                foreach (byte slot in m_slots)
                {
                    strDesc += string.Format("Slot {0}; ", slot.ToString());
                }
            }
            strDesc += string.Format("{0} Join {1}; ", m_type.ToString(), m_iId);
            if (m_type == CnsMsgType.Serial)
            {
                strDesc += m_strValue;
            }
            else
            {
                strDesc += m_iValue.ToString();
            }
            return strDesc;
        }

        #region Properties

        public CnsMsgType MsgType
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public int MsgId
        {
            get { return m_iId; }
            set { m_iId = value; }
        }

        public int IntValue
        {
            get { return m_iValue; }
            set { m_iValue = value; }
        }

        public string StringValue
        {
            get { return m_strValue; }
            set { m_strValue = value; }
        }

        public byte[] ByteData
        {
            get { return m_byteData; }
            set { m_byteData = value; }
        }

        public List<byte> Slots
        {
            get { return m_slots; }
            set { m_slots = value; }
        }

        public object CustParam
        {
            get { return m_objCustParam; }
            set { m_objCustParam = value; }
        }

        /// <summary>
        /// Returns the slot at index nSlot, or 0 when there is no slot list or nSlot is at or past
        /// Count, so a result of 0 can also mean a missing slot.
        /// </summary>
        public int GetSlot(int nSlot)
        {
            int slot = 0;
            if (m_slots != null && nSlot < m_slots.Count)
            {
                slot = m_slots[nSlot];
            }

            return slot;
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Being internal, this constructor can be called only from this assembly, as CnsHelper
        /// does for Data messages. The public constructor leaves MsgType at its enum's zero value.
        /// </summary>
        internal CnsMsg(CnsMsgType type)
        {
            m_type = type;
        }
        public CnsMsg()
        {
        }
        #endregion Constructors

        #region IDisposable Members

        /// <summary>
        /// Disposes all managed and unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

		/// <summary>
		/// Implements the Dispose method with a finalizing flag
		/// </summary>
		private void Dispose(bool bDisposing)
		{
			if (bDisposing)
			{
				m_byteData = null;
				m_strValue = null;
				m_slots = null;
			}
		}

		#endregion IDisposable Members
	}
}
