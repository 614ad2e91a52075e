/*
 * Carries a TCP CIP event: an event type fixed at construction, a device id, a device address, an
 * attached CnsMsg and a caller object. It owns the attached message, because Dispose disposes that
 * CnsMsg and drops the reference. Any code holding the message must stop using it once the args
 * are disposed. Disposing twice does nothing more, because the reference is null after the first
 * call.
 */
using System;


namespace Crestron.Net.Socket
{
    /// <summary>
    /// Represents the Tcp/IP Cip event data.
    /// </summary>
    public sealed class TcpCipEventArgs : EventArgs, IDisposable
    {
        #region Data Members

        private TcpCipEventType m_eventType;
        /// <summary>
        /// -1 marks no device, but the only constructor always replaces it with iIpId.
        /// </summary>
        private int m_iDeviceId = -1;
        private CnsMsg m_msg;
        private string m_strDeviceAddr;
        private object m_objCustParam;

        #endregion Data Members

        #region Properties

        public TcpCipEventType CipEventType
        {
            get { return m_eventType; }
        }

        public int DeviceId
        {
            get { return m_iDeviceId; }
            set { m_iDeviceId = value; }
        }

        public string DeviceAddr
        {
            get { return m_strDeviceAddr; }
            set { m_strDeviceAddr = value; }
        }

        public CnsMsg CnsMsg
        {
            get { return m_msg; }
            set { m_msg = value; }
        }

        public object CustParam
        {
            get { return m_objCustParam; }
            set { m_objCustParam = value; }
        }

        #endregion Properties

        #region Constructors

		public TcpCipEventArgs(TcpCipEventType type, int iIpId)
        {
            m_eventType = type;
            m_iDeviceId = iIpId;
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
			if (bDisposing && m_msg != null)
			{
				m_msg.Dispose();
				m_msg = null;
			}
		}

        #endregion IDisposable Members
	}
}
