using System;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;

namespace Crestron.Utilities
{
    /// <summary>
    /// The forms of <see cref="ILog.Write"/> and <see cref="ILog.WriteException"/> that callers use
    /// with other argument names: the device id as cid, clientId, deviceId or logOrigin, the
    /// message as zMessage, the level as severity or LogCategory and the
    /// database and collection as databaseName and collectionName.
    /// </summary>
    public static class LogExtensions
    {
        public static void Write(this ILog log, string zMessage,
                string AccountId = "",
                string GroupId = "",
                string UserId = "",
                string DeviceId = "",
                string cid = "",
                string clientId = "",
                string deviceId = "",
                string logOrigin = "",
                string databaseName = "",
                string collectionName = "",
                string correlationId = "",
                Log.Severity severity = Log.Severity.Trace,
                Log.Severity? LogCategory = null,
                [CallerMemberName] string memberName = "",
                [CallerFilePath] string sourceFilePath = "",
                [CallerLineNumber] int sourceLineNumber = 0)
        {
            log.Write(zMessage, AccountId, GroupId, UserId, FirstSet(DeviceId, cid, clientId, deviceId, logOrigin),
                DocumentDBDatabaseName: databaseName, DocumentDBCollectionName: collectionName, CorrelationId: correlationId, Severity: LogCategory ?? severity, memberName: memberName, sourceFilePath: sourceFilePath, sourceLineNumber: sourceLineNumber);
        }

        public static void WriteException(this ILog log, Exception exception,
                string Message = "",
                string cid = "",
                string clientId = "",
                [CallerMemberName] string memberName = "",
                [CallerFilePath] string sourceFilePath = "",
                [CallerLineNumber] int sourceLineNumber = 0)
        {
            log.WriteException(exception, Message, DeviceId: FirstSet(cid, clientId),
                memberName: memberName, sourceFilePath: sourceFilePath, sourceLineNumber: sourceLineNumber);
        }

        private static string FirstSet(params string[] values)
        {
            foreach (var value in values)
            {
                if (!string.IsNullOrEmpty(value)) return value;
            }
            return "";
        }
    }
}
