/*
 * Wraps a repeating System.Timers.Timer that calls a string callback with the running tick count
 * and stops itself after a set number of ticks. StartJabraTimer replaces any running timer and
 * resets the count, and StopTheTimer disposes it.
 */
using System;


using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

using Crestron.Net.Utils;

namespace Crestron.UtsSlaveMgr.Slaves.JabraSlave
{
    class JabraTimer
    {
        private Timer m_JabraTimer;


        private Action<string> m_callback = null;

        private int currentRetryNbr;
        private int MaxRetries = Int32.MaxValue;

        public JabraTimer()
        {
        }
        /// <summary>
        /// Stores the callback and the limit but starts nothing; StartJabraTimer sets both again.
        /// </summary>
        public JabraTimer(Action<string> callback, int maxRetries)
        {
            this.MaxRetries = maxRetries;
            m_callback = callback;
        }

        public void StartJabraTimer(Action<string> callback, int maxRetries, int seconds)
        {
            try
            {
                StopTheTimer();

                this.MaxRetries = maxRetries;
                m_callback = callback;
                this.currentRetryNbr = 0;

                // The interval is given in seconds and converted to milliseconds. AutoReset makes
                // it fire every period until it is stopped.
                m_JabraTimer = new Timer(seconds*1000);
                m_JabraTimer.AutoReset = true;
                m_JabraTimer.Elapsed += OnJabraTimer;
                m_JabraTimer.Start();

                DbgTrace.TraceAlways("[JabraSlave] ...StartJabraTimer: {0}", DateTime.Now);
            }
            catch(Exception e)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exceptoin StartJabraTimer: {0}.", e.Message);
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread. The final tick still calls back: with maxRetries 3, the
        /// callback gets "1", "2" and "3", and the timer is stopped just before the third call.
        /// Callback exceptions are only logged.
        /// </summary>
        public void OnJabraTimer(Object sender, ElapsedEventArgs e)
        {
            try
            {

                this.currentRetryNbr = this.currentRetryNbr + 1;
                DbgTrace.TraceAlways("[JabraSlave] Timer, retry count: {0}", this.currentRetryNbr);

                if (currentRetryNbr >= MaxRetries)
                {
                    StopTheTimer();
                }
                m_callback(currentRetryNbr.ToString());
            }
            catch(Exception exc)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exceptoin OnJabraTimer: {0}.", exc.Message);
            }   
        }
        public void StopTheTimer()
        {
            if (m_JabraTimer != null)
            {
                m_JabraTimer.Stop();
                m_JabraTimer.Dispose();
                m_JabraTimer = null;
            }
        }
    }
}
