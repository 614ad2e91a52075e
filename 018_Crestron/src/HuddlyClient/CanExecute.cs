using System.Threading;

namespace HuddlyClient
{
    /// <summary>
    /// A non-blocking gate: TryEnter lets one caller in and turns the others away at once; Exit opens
    /// the gate again.
    /// </summary>
    class CanExecute
    {
        private int m_iBusy = 0;

        public bool TryEnter()
        {
            return Interlocked.CompareExchange(ref m_iBusy, 1, 0) == 0;
        }

        public void Exit()
        {
            Interlocked.Exchange(ref m_iBusy, 0);
        }
    }
}
