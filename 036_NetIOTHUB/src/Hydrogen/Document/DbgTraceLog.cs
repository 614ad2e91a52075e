using System;
using System.Collections.Specialized;
using Crestron.Net.Utils;
using Crestron.Utilities;
using Crestron.Utilities.DynamicSettings;

namespace Net.IOTHUB.Hydrogen.Document
{
    /// <summary>
    /// The ILog that DocumentMerge hands to the shared merge: writes to the device trace.
    /// </summary>
    internal class DbgTraceLog : ILog
    {
        public void Write(string Message, string AccountId = "", string GroupId = "", string UserId = "", string DeviceId = "", string PolicyId = "", string LicenseId = "", string TagIds = "", string DocumentDBDatabaseName = "", string DocumentDBCollectionName = "", string CorrelationId = "", NameValueCollection CustamParams = null, Log.Severity Severity = Log.Severity.Trace, MessageDirection messageDirection = MessageDirection.NA, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
        {
            DbgTrace.TraceVerbose("DocumentMerge: " + Message);
        }

        public void Write(string Message, Log.Severity Severity, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
        {
            DbgTrace.TraceVerbose("DocumentMerge: " + Message);
        }

        public void WriteException(Exception exception, string Message = "", string AccountId = "", string GroupId = "", string UserId = "", string DeviceId = "", string PolicyId = "", string LicenseId = "", string TagIds = "", string DocumentDBDatabaseName = "", string DocumentDBCollectionName = "", string CorrelationId = "", NameValueCollection CustamParams = null, Log.Severity Severity = Log.Severity.Exception, MessageDirection messageDirection = MessageDirection.NA, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
        {
            DbgTrace.TraceAlways("DocumentMerge exception: " + Message + " " + exception.Message);
        }

        public void TrackMetric(string Name, double Value) { }

        public void Write<T>(string Message, T item, string AccountId = "", string GroupId = "", string UserId = "", string DeviceId = "", string PolicyId = "", string LicenseId = "", string TagIds = "", string DocumentDBDatabaseName = "", string DocumentDBCollectionName = "", string CorrelationId = "", NameValueCollection CustamParams = null, Log.Severity Severity = Log.Severity.Trace, MessageDirection messageDirection = MessageDirection.NA, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
        {
            DbgTrace.TraceVerbose("DocumentMerge: " + Message);
        }

        public void WriteEvent(string Message, string AccountId = "", string GroupId = "", string UserId = "", string DeviceId = "", string PolicyId = "", string LicenseId = "", string TagIds = "", string DocumentDBDatabaseName = "", string DocumentDBCollectionName = "", string CorrelationId = "", NameValueCollection CustamParams = null, Log.Severity Severity = Log.Severity.Trace, MessageDirection messageDirection = MessageDirection.NA, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
        {
            DbgTrace.TraceVerbose("DocumentMerge: " + Message);
        }

        public void Flush() { }

        public void RegisterWithDynamicSettingsListener(IDynamicSettingsListener dynamicSettingsListener) { }
    }
}
