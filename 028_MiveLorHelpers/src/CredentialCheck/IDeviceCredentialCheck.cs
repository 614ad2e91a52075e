using System;

namespace MiveLor.Helpers.CredentialCheck
{
    public interface IDeviceCredentialCheck
    {
        bool IsConnected { get; }
        event EventHandler<ErrorEventArgs> OnError;
        event EventHandler<ConnectEventArgs> OnConnection;
        void TestCredentials();
    }
}
