/*
 * Runs a repeating timer that passes the retry count, as text, to a stored callback and stops
 * itself once the count reaches the limit. StartDeviceTimer disposes any earlier timer before it
 * builds a new one, so each instance has at most one live schedule.
 */
using System;
using System.Timers;

namespace DetectDevices
{
    class DeviceTimer
    {
        private System.Timers.Timer m_DeviceTimer;
        private int MaxRetries = int.MaxValue;
        private Action<string> m_callback;

        // Keep track of current retry count
        private int currentRetryNbr;

        public DeviceTimer()
        {
        }

        /// <summary>
        /// Only stores the callback and the limit; nothing runs until StartDeviceTimer, which
        /// overwrites both.
        /// </summary>
        public DeviceTimer(Action<string> callback, int maxRetries)
        {
            MaxRetries = maxRetries;
            m_callback = callback;
        }

        public void StartDeviceTimer(Action<string> callback, int maxRetries, int seconds)
        {
            try
            {
                //clear previous tiemr
                StopTheTimer();

                MaxRetries = maxRetries;

                m_callback = callback;

                currentRetryNbr = 0;
                // Seconds become milliseconds. A zero or negative value makes the Timer
                // constructor throw; that is caught below, and by then the old timer has already
                // been stopped.
                m_DeviceTimer = new System.Timers.Timer(seconds * 1000);
                m_DeviceTimer.AutoReset = true;
                m_DeviceTimer.Elapsed += new ElapsedEventHandler(OnDeviceTimer);
                m_DeviceTimer.Start();
            }
            catch (Exception exHub)
            {
                Crestron.Net.Utils.DbgTrace.TraceAlways("[DetectDevices] Exceptoin StartDeviceTimer: {0}.", exHub.Message);
            }
        }

        /// <summary>
        /// With maxRetries 1 and 5 seconds, the count becomes 1 at 5 s and the callback gets "1".
        /// At 10 s, 1 &gt;= 1 stops the timer, so the callback runs once. Callback exceptions are
        /// traced and the timer keeps ticking.
        /// </summary>
        public void OnDeviceTimer(Object sender, ElapsedEventArgs e)
        {
            try
            {
                if (currentRetryNbr >= MaxRetries)
                {
                    StopTheTimer();
                }
                else
                {
                    currentRetryNbr++;
                    Crestron.Net.Utils.DbgTrace.TraceAlways("[DetectDevices] Timer, retry count: {0}", currentRetryNbr);

                    m_callback.Invoke(currentRetryNbr.ToString());
                }
            }
            catch (Exception exHub)
            {
                Crestron.Net.Utils.DbgTrace.TraceAlways("[DetectDevices] Exceptoin OnDeviceTimer: {0}.", exHub.Message);
            }
        }

        /// <summary>
        /// Does nothing when no timer exists. Otherwise it also drops the callback, so a later
        /// StartDeviceTimer must supply a new one.
        /// </summary>
        public void StopTheTimer()
        {
            if (m_DeviceTimer != null)
            {
                m_DeviceTimer.Stop();
                m_DeviceTimer.Dispose();
                m_DeviceTimer = null;
                m_callback = null;
            }
        }
    }
}
