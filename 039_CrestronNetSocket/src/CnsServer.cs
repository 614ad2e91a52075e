/*
 * Server base that owns an ICnsListener, which a derived class must assign before StartListen, and
 * disposes it after the socket collection.
 */
namespace Crestron.Net.Socket
{
    public abstract class CnsServer<T> : CnSocketCollection<T>
    {
        protected ICnsListener m_listener;

        override protected void Dispose(bool bDisposing)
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

        public void StartListen(int iPort)
        {
            m_listener.StartListen(iPort);
        }
    }
}
