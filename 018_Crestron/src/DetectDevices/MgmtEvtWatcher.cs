using System;
using System.Windows.Forms;
using System.Management;
using System.Net.NetworkInformation;
using Crestron.Net.Utils;

namespace DetectDevices
{
    /// <summary>
    /// Listens for WMI device arrival (EventType 2) and removal (EventType 3). After a delay it
    /// rebuilds the shared device list and raises EventFromDevice0.
    /// </summary>
    public class MgmtEvtWatcher : IDisposable
    {
        /// <summary>
        /// Static, so every watcher instance shares one timer, and any event from any instance
        /// restarts it.
        /// </summary>
        static private DeviceTimer m_UpdateDeviceListTimer = new DeviceTimer();

        public delegate void Notify0();
        public static event Notify0 EventFromDevice0;

        ManagementEventWatcher watcherAttach;
        ManagementEventWatcher watcherRemove;
        Form m_form;

        /// <summary>
        /// Raised on the timer's thread, not the form's, so handlers that touch controls must
        /// marshal to the UI thread.
        /// </summary>
        static public void OnUpdateSlave0()
        {
            if (EventFromDevice0 != null)
                EventFromDevice0();
        }

        public MgmtEvtWatcher(Form frm)
        {
            m_form = frm;

            watcherAttach = new System.Management.ManagementEventWatcher();
            watcherAttach.EventArrived
                += new System.Management.EventArrivedEventHandler(watcher_EventArrived);
            watcherAttach.Query =
                new System.Management.WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2");
            watcherAttach.Start();

            watcherRemove = new System.Management.ManagementEventWatcher();
            watcherRemove.EventArrived
                += new System.Management.EventArrivedEventHandler(watcher_EventRemoved);
            watcherRemove.Query =
                new System.Management.WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3");
            watcherRemove.Start();

            // update the device list when program starts
            // sometimes, device driver is slow to be populated. use the timer
            m_UpdateDeviceListTimer.StartDeviceTimer(new Action<string>(OnUpdateDeviceListTimer), 1, 5);
        }

        public void Dispose()
        {
            // Both watchers are stopped before either is disposed.
            if (watcherAttach != null)
                watcherAttach.Stop();
            if (watcherRemove != null)
                watcherRemove.Stop();
            if (watcherAttach != null)
                watcherAttach.Dispose();
            if (watcherRemove != null)
                watcherRemove.Dispose();
        }

        private void watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // when a new device is attached, trigger the update after 2 seconds
            // sometimes, device driver is slow to be populated. use the timer
            m_UpdateDeviceListTimer.StartDeviceTimer(new Action<string>(OnUpdateDeviceListTimer), 1, 2);
        }

        private void watcher_EventRemoved(object sender, EventArrivedEventArgs e)
        {
            // when a new device is removed, trigger the update after 2 seconds
            // sometimes, device driver is slow to be populated. use the timer
            m_UpdateDeviceListTimer.StartDeviceTimer(new Action<string>(OnUpdateDeviceListTimer), 1, 2);
        }

        ~MgmtEvtWatcher()
        {
            Dispose();
        }

        private void UpdateUI(string message)
        {
        }

        private static void OnUpdateDeviceListTimer(string str)
        {
            Crestron.Net.Utils.DbgTrace.TraceAlways("[DetectDevices] +++OnUpdateDeviceListTimer() is called");
            DeviceList.UpdateDeviceList();
            OnUpdateSlave0();
        }
    }
}
