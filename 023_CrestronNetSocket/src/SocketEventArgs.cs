using System;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// Class used as event arguments for Socket events exposed by the socket abstraction classes.
    /// </summary>
    public class SocketEventArgs : EventArgs
    {
        #region Data Members

        private SocketEventType m_eventType;
        private byte[] m_byteData;
        private int m_iValue;
        private object m_objCustParam;
        /// <summary>
        /// Starts as Ok, so only code that finds a parse problem needs to set it.
        /// </summary>
        private ParseResult m_parseResult = ParseResult.Ok;

#endregion Data Members

#region Properties

        public SocketEventType SocketEventType
        {
            get { return m_eventType; }
        }

        public byte[] Data
        {
            get { return m_byteData; }
            set { m_byteData = value; }
        }

        /// <summary>
        /// This value is depend on the type of Socket Event
        /// </summary>
        public int IntValue
        {
            get { return m_iValue; }
            set { m_iValue = value; }
        }

        public object CustParam
        {
            get { return m_objCustParam; }
            set { m_objCustParam = value; }
        }

		public ParseResult ParseResult
		{
			get { return m_parseResult; }
			set { m_parseResult = value; }
		}

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Data and CustParam start null and IntValue starts at 0 until set.
		/// </summary>
		public SocketEventArgs(SocketEventType type)
        {
            m_eventType = type;
        }
		/// <param name="type">event type</param>
		/// <param name="custObj">custom parameter</param>
		public SocketEventArgs(SocketEventType type, object custObj)
		{
			// Same as the single-argument constructor, plus a custom parameter handed back to
			// handlers unchanged.
			m_eventType = type;
			m_objCustParam = custObj;
		}

		#endregion Constructors

		}
}
