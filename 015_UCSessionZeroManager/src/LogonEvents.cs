using System;
using System.Runtime.InteropServices;
using System.Threading;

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
    /// The System Event Notification Service's logon notifications, for every session.
    /// </summary>
    [ComImport, Guid("D597BAB4-5B9F-11D1-8DD2-00AA004ABD5E"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISensLogon2
    {
        [DispId(1)] void Logon(string bstrUserName, uint dwSessionId);
        [DispId(2)] void Logoff(string bstrUserName, uint dwSessionId);
        [DispId(3)] void SessionDisconnect(string bstrUserName, uint dwSessionId);
        [DispId(4)] void SessionReconnect(string bstrUserName, uint dwSessionId);
        [DispId(5)] void PostShell(string bstrUserName, uint dwSessionId);
    }

    /// <summary>
    /// Raises LogonEvent for SENS's logon notifications (logon, logoff, disconnect, reconnect,
    /// post shell) of every session, as the subscriber of a COM+ event system subscription.
    /// </summary>
    public class LogonEvents : ISensLogon2
    {
        const string SensLogon2EventClass = "{D5978650-5B9F-11D1-8DD2-00AA004ABD5E}";

        public event EventHandler<SensLogonEventArgs> LogonEvent;

        /// <summary>
        /// Windows only: without the COM+ event system (Mono) the error is logged and no event comes.
        /// </summary>
        public void Initialize()
        {
            try
            {
                dynamic subscription = Activator.CreateInstance(Type.GetTypeFromProgID("EventSystem.EventSubscription", true));
                subscription.SubscriptionName = "UCManager Logon";
                subscription.SubscriptionID = Guid.NewGuid().ToString("B");
                subscription.EventClassID = SensLogon2EventClass;
                subscription.SubscriberInterface = this;
                dynamic eventSystem = Activator.CreateInstance(Type.GetTypeFromProgID("EventSystem.EventSystem", true));
                eventSystem.Store("EventSystem.EventSubscription", subscription);
            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "LogonEvents", "Exception ex=" + ex.Message);
            }
        }

        public void Logon(string bstrUserName, uint dwSessionId) => Raise(SensLogonEventType.Logon, bstrUserName);
        public void Logoff(string bstrUserName, uint dwSessionId) => Raise(SensLogonEventType.Logoff, bstrUserName);
        public void SessionDisconnect(string bstrUserName, uint dwSessionId) => Raise(SensLogonEventType.SessionDisconnect, bstrUserName);
        public void SessionReconnect(string bstrUserName, uint dwSessionId) => Raise(SensLogonEventType.SessionReconnect, bstrUserName);
        public void PostShell(string bstrUserName, uint dwSessionId) => Raise(SensLogonEventType.PostShell, bstrUserName);

        private void Raise(SensLogonEventType type, string userName)
        {
            LogonEvent?.Invoke(this, new SensLogonEventArgs(type, userName));
        }
    }
}
