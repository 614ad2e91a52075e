/*
 * Abstract server base that adds a listener to a socket collection. Disposal releases the
 * collection first, then the listener.
 */
using Crestron.Net.Utils;
using Crestron.Net.Utils.Socket;

namespace Crestron.Net.Socket
{
    #region Server class
    public abstract class CnsServer<T> : CnSocketCollection<T>
    {
        protected ICnsListener m_listener;

        protected override void Dispose(bool bDisposing)
        {
            base.Dispose(bDisposing);

            if (bDisposing && m_listener != null)
            {
                m_listener.Dispose();
                m_listener = null;
            }
        }

        /// <summary>
        /// m_listener must be assigned by a derived class before this is called.
        /// </summary>
        public void StartListen(int iPort)
        {
            m_listener.StartListen(iPort);
        }
        
    }
    #endregion
}
