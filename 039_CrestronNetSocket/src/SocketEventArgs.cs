using System;

namespace Crestron.Net.Socket
{
    #region SocketEventArgs

    /// <summary>
    /// Socket event args for event communication between sockets and more other objects.
    /// like disconnect, data received etc.
    /// </summary>
    public class SocketEventArgs : EventArgs
    {
        //
        // members
        private ParseResult m_parseResult = ParseResult.Ok;

        //
        // properties
        public SocketEventType SocketEventType
        {
            // Read-only, because the type is fixed by the constructor.
            get { return m_eventType; }
        }

        public byte[] Data
        {
            get { return m_byteData; }
            set { m_byteData = value; }
        }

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

        //
        // constructor

        public SocketEventArgs(SocketEventType type)
        {
            m_eventType = type;
        }

        //
        // store event type (enum)
        private SocketEventType m_eventType;

        //
        // store generic byte data
        private byte[] m_byteData;

        //
        // store generic int value
        private int m_iValue;

        //
        // store generic object value
        private object m_objCustParam;

    }
    #endregion
}
