using System;

namespace Crestron.Net.Socket
{
    public enum RetrialCount
    {
        Stage1 = 10,
        Stage2 = 20,
        AfterCipServerRebootStage1 = 1
    }

    /// <summary>
    /// Values are milliseconds. Members with equal values, such as IpaResolveFailed and
    /// TcpConnectFailed, compare equal and can print as each other.
    /// </summary>
    public enum RetrialTimerInterval
    {
        IpaResolveFailed = 5000, //5 Seconds
        SendDataFailed = 1000 + 1001, //2 Seconds, 1ms shift to show the diffs between all this kind retrial timers
        TcpConnectFailed = 5000, //5 Seconds
        CipConnectFailed = 10000, //10 Seconds
        WaitForCipConnectResponse = 15000 + 1, //15 Seconds, 1ms shift to show the diffs between all this kind retrial timers        
        WaitForUpdateRequestResp = 11000, //11 Seconds
        WaitForEOU = 30000, //30 Seconds
        ServerReboot = 20000, //20 Seconds
        WaitForProgramReady = 15000 //15 Seconds
    }

    public enum SocketEventType
    {
        DnsHostNameResolutionFailed = 0,
        Connected,
        Disconnected,
        Closed,
        Data,
        ConnectionFailed,
        SetupListenPortFailed
    }

    public interface ICnSocket : IDisposable
    {
        event Action<object, SocketEventArgs> SocketEvent;

        void Initialize(string strIPAddr, int iPort);
    }
}
