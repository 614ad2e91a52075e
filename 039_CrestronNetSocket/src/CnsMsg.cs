using System;
using System.Collections.Generic;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// Cn-Socket Message class
    /// </summary>
    public class CnsMsg : IDisposable
    {
        /// <summary>
        /// Declared without override, so it hides Object.ToString. Only calls through a
        /// CnsMsg-typed reference reach it. Slots must not be null, since foreach over null throws,
        /// and both the default constructor and Dispose leave it null. Example: "Slot 1; Digital
        /// Join 5; 1".
        /// </summary>
        public string ToString()
        {
            string str = "";
            foreach (Byte slot in m_slots)
            {
                str += String.Format("Slot {0}; ", slot.ToString());
            }
            str += String.Format("{0} Join {1}; ", m_type.ToString(), m_iId);
            if (m_type == CnsMsgType.Serial)
            {
                str += m_strValue;
            }
            else
            {
                str +=m_iValue.ToString();
            }
            return str;
        }


        #region Variables

        /// <summary>
        /// Message type (of Crestron Cip protocol) 
        /// </summary>
        private CnsMsgType m_type;
        public CnsMsgType MsgType
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// User assigned message id - used to get/set value for a particular object
        /// </summary>
        private int m_iId;
        public int MsgId
        {
            get { return m_iId; }
            set { m_iId = value; }
        }

        /// <summary>
        /// Int type data value
        /// </summary>
        private int m_iValue;
        public int IntValue
        {
            get { return m_iValue; }
            set { m_iValue = value; }
        }

        /// <summary>
        /// String type data value
        /// </summary>
        private String m_strValue;
        public String StringValue
        {
            get { return m_strValue; }
            set { m_strValue = value; }
        }


        /// <summary>
        /// Byte[] typle data value
        /// </summary>
        private Byte[] m_byteData;
        public Byte[] ByteData
        {
            get { return m_byteData; }
            set { m_byteData = value; }
        }

        /// <summary>
        /// Array of slots - refers to destinations of the message sending/receive to/from
        /// </summary>
        private List<Byte> m_slots;
        public int GetSlot(int nSlot)
        {
            int slot = 0;
            if (m_slots != null && nSlot < m_slots.Count)
            {
                slot = m_slots[nSlot];
            }

            return slot;
        }

        public List<Byte> Slots
        {
            get { return m_slots; }
            set { m_slots = value; }
        }

        /// <summary>
        /// Customer assigned data
        /// </summary>
        private Object m_objCustParam;
        public Object CustParam
        {
            get { return m_objCustParam; }
            set { m_objCustParam = value; }
        }
        #endregion
        
        #region Methods Public

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type"></param>
        internal CnsMsg(CnsMsgType type)
        {
            m_type = type;
        }

        /// <summary>
        /// Leaves the type as Digital (the enum's zero value), the ids at 0 and Slots null.
        /// </summary>
        public CnsMsg()
        {
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This only drops managed references. After it, Slots is null, so ToString throws.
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

        #endregion
    }
}
