using System;
using Microsoft.Win32;

namespace UCSessionZeroManager
{
    public enum SensLogonEventType
    {
        Logon,
        Logoff,
        SessionDisconnect,
        SessionReconnect,
        PostShell
    }

    public class SensLogonEventArgs : EventArgs
    {
        public SensLogonEventArgs(SensLogonEventType type, string userName)
        {
            Type = type;
            UserName = userName;
        }

        public SensLogonEventType Type { get; private set; }
        public string UserName { get; private set; }
    }

    /// <summary>
    /// Raises LogonEvent for the session notifications (logon, logoff, disconnect, reconnect),
    /// taken from the system's session-switch events.
    /// </summary>
    public class LogonEvents
    {
        public event EventHandler<SensLogonEventArgs> LogonEvent;

        public void Initialize()
        {
            SystemEvents.SessionSwitch += OnSessionSwitch;
        }

        private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLogon:
                    Raise(SensLogonEventType.Logon);
                    break;
                case SessionSwitchReason.SessionLogoff:
                    Raise(SensLogonEventType.Logoff);
                    break;
                case SessionSwitchReason.ConsoleDisconnect:
                case SessionSwitchReason.RemoteDisconnect:
                    Raise(SensLogonEventType.SessionDisconnect);
                    break;
                case SessionSwitchReason.ConsoleConnect:
                case SessionSwitchReason.RemoteConnect:
                    Raise(SensLogonEventType.SessionReconnect);
                    break;
            }
        }

        private void Raise(SensLogonEventType type)
        {
            LogonEvent?.Invoke(this, new SensLogonEventArgs(type, Environment.UserDomainName + "\\" + Environment.UserName));
        }
    }
}
