/*
 * Lets one thread perform a one-time step while other threads wait. The first caller claims _state
 * by writing its thread id into it. Other threads spin until EndThreadSafe stores the done value,
 * and any later call returns false.
 */
using System.Threading;

namespace Crestron.Utilities
{
    public sealed class ThreadSafe
    {
        const int _notInitialized = int.MinValue;
        int _initialized;
        int _state = _notInitialized;

        /// <summary>
        /// Only the thread whose id is in _state can store the done value; calls from other threads
        /// change nothing.
        /// </summary>
        public void EndThreadSafe()
        {
            if (_state == _initialized)
            {
                return;
            }
            else if (_state == Thread.CurrentThread.ManagedThreadId)
            {
                _state = _initialized;
            }
        }

        /// <summary>
        /// Returns true only to the caller that must do the work and then call EndThreadSafe. For
        /// example, thread 7 gets true and _state becomes 7. Thread 9 then spins until
        /// EndThreadSafe sets _state to the done value, and gets false.
        /// </summary>
        public bool ExecuteThreadSafe(int initialized)
        {
            _initialized = initialized;

            if (_state == _initialized)
            {
                return false;
            }
            else
            {
                var managedThreadId = Thread.CurrentThread.ManagedThreadId;

                var original = Interlocked.CompareExchange(ref _state, managedThreadId, _notInitialized);

                if (original == _notInitialized)
                {
                    return true;
                }
                else if (original == initialized || original == managedThreadId)
                {
                    // A repeat call from the claiming thread returns false instead of spinning
                    // while waiting on itself.
                    return false;
                }
                else
                {
                    var spinWait = new SpinWait();

                    while (_state != initialized)
                    {
                        spinWait.SpinOnce();
                    }

                    return false;
                }
            }
        }
    }
}
