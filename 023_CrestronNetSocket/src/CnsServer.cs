/*
 * Server-side socket collection that owns a listener in addition to its sockets.
 */
namespace Crestron.Net.Socket
{
    public abstract class CnsServer<T> : CnSocketCollection<T>
    {

        protected ICnsListener m_listener;

        /// <summary>
        /// Base disposal runs first and closes the sockets; the listener is disposed afterwards.
        /// </summary>
        protected override void Dispose(bool bDisposing)
        {
            base.Dispose(bDisposing);

            if (bDisposing)
            {
                if (m_listener != null)
                {
                    m_listener.Dispose();
                    m_listener = null;
                }
            }
        }

        
        /// <summary>
        /// A subclass must have set m_listener first; otherwise this throws.
        /// </summary>
        public void StartListen(int iPort)
        {
            m_listener.StartListen(iPort);
        }

        protected CnsServer() : base()
        {
        }
    }
}
