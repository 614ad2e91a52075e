using System.Threading;

namespace UCSessionZeroManager
{
    /// <summary>
    /// Handed to each worker thread: its name for the log and the token Stop cancels.
    /// </summary>
    public class UCManagerMonitorDetails
    {
        public UCManagerMonitorDetails(string title)
        {
            Title = title;
            KeepRunning = new CancellationTokenSource();
        }

        public string Title { get; set; }
        public CancellationTokenSource KeepRunning { get; set; }
    }

    public enum OperationType
    {
        NetworkMonitor,
        USBDeviceMonitor,
        LogOnMonitor,
        CommPort,
        Process
    }

    public enum OperationSubType
    {
        NONE,
        Change,
        Add,
        Remove,
        Logon,
        Logoff,
        SessionDisconnect,
        SessionReconnect,
        PostShell
    }

    /// <summary>
    /// One event passed from an event handler to its worker through a MsgQueue.
    /// </summary>
    public class QueueMessage
    {
        public QueueMessage(OperationType operationType, OperationSubType operationSubType, string msg, object data)
        {
            OperationType = operationType;
            OperationSubType = operationSubType;
            Msg = msg;
            Data = data;
        }

        public OperationType OperationType { get; set; }
        public OperationSubType OperationSubType { get; set; }
        public string Msg { get; set; }
        public object Data { get; set; }
    }
}
