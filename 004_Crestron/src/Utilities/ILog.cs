/*
 * Declares the logging contract for text messages, exceptions, typed items, events and metrics.
 * Each write takes ten optional context ids plus caller information filled in by the compiler. The
 * ten id parameters have the same names as the output keys of PropertiesFromObject.Get. Flush and
 * RegisterWithDynamicSettingsListener complete the contract; the latter accepts an
 * IDynamicSettingsListener.
 */
using Crestron.Utilities.Helpers;
using System;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using Crestron.Utilities.DynamicSettings;

namespace Crestron.Utilities
{
    public interface ILog
    {
       /// <summary>
       /// OverloadResolutionPriority(1) ranks both Write overloads ahead of Write&lt;T&gt;, so
       /// Write("x", "a") binds here and treats "a" as AccountId, not as the item of
       /// Write&lt;T&gt;.
       /// </summary>
       [OverloadResolutionPriority(1)]
       void Write(string Message,
                string AccountId = "",
                string GroupId = "",
                string UserId = "",
                string DeviceId = "",
                string PolicyId = "",
                string LicenseId = "",
                string TagIds = "",
                string DocumentDBDatabaseName = "",
                string DocumentDBCollectionName = "",
                string CorrelationId = "",                
                NameValueCollection CustamParams = null,
                Log.Severity Severity = Log.Severity.Trace,
                MessageDirection messageDirection = MessageDirection.NA,
                [CallerMemberName] string memberName = "",
                [CallerFilePath] string sourceFilePath = "",
                [CallerLineNumber] int sourceLineNumber = 0
                );

        /// <summary>
        /// Message and severity alone, as most callers write it.
        /// </summary>
        [OverloadResolutionPriority(1)]
        void Write(string Message, Log.Severity severity,
                [CallerMemberName] string memberName = "",
                [CallerFilePath] string sourceFilePath = "",
                [CallerLineNumber] int sourceLineNumber = 0);

        /// <summary>
        /// Severity defaults to Exception here rather than Trace, and Message is optional because
        /// the exception comes first.
        /// </summary>
        void WriteException(Exception exception,
                string Message = "",
                string AccountId = "",
                string GroupId = "",
                string UserId = "",
                string DeviceId = "",
                string PolicyId = "",
                string LicenseId = "",
                string TagIds = "",
                string DocumentDBDatabaseName = "",
                string DocumentDBCollectionName = "",
                string CorrelationId = "",                
                NameValueCollection CustamParams = null,
                Log.Severity Severity = Log.Severity.Exception,
                MessageDirection messageDirection = MessageDirection.NA,
                [CallerMemberName] string memberName = "",
                [CallerFilePath] string sourceFilePath = "",
                [CallerLineNumber] int sourceLineNumber = 0
                );

        /// <summary>
        /// Records a named numeric metric without any of the context fields the other methods take.
        /// </summary>
        void TrackMetric(string Name, double Value);

        /// <summary>
        /// Takes an item of any type after the message; at default priority it loses ties to the
        /// two prioritized Write overloads.
        /// </summary>
        void Write<T>(string Message, T item,
                string AccountId = "",
                string GroupId = "",
                string UserId = "",
                string DeviceId = "",
                string PolicyId = "",
                string LicenseId = "",
                string TagIds = "",
                string DocumentDBDatabaseName = "",
                string DocumentDBCollectionName = "",
                string CorrelationId = "",                
                NameValueCollection CustamParams = null,
                Log.Severity Severity = Log.Severity.Trace,
                MessageDirection messageDirection = MessageDirection.NA,
                [CallerMemberName] string memberName = "",
                [CallerFilePath] string sourceFilePath = "",
                [CallerLineNumber] int sourceLineNumber = 0
                );

        /// <summary>
        /// Takes the same parameters as the first Write, under a separate name.
        /// </summary>
        void WriteEvent(string Message,
                string AccountId = "",
                string GroupId = "",
                string UserId = "",
                string DeviceId = "",
                string PolicyId = "",
                string LicenseId = "",
                string TagIds = "",
                string DocumentDBDatabaseName = "",
                string DocumentDBCollectionName = "",
                string CorrelationId = "",                
                NameValueCollection CustamParams = null,
                Log.Severity Severity = Log.Severity.Trace,
                MessageDirection messageDirection = MessageDirection.NA,
                [CallerMemberName] string memberName = "",
                [CallerFilePath] string sourceFilePath = "",
                [CallerLineNumber] int sourceLineNumber = 0);

        void Flush();

        void RegisterWithDynamicSettingsListener(IDynamicSettingsListener dynamicSettingsListener);

    }
}
