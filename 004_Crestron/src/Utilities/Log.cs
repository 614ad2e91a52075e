/*
 * Sends trace, event, exception and metric telemetry to Application Insights through one
 * TelemetryClient, and drops anything less severe than a threshold. The constructor reads the
 * instrumentation key, default level and size limit from the config manager, then logs the
 * configuration with secret-looking values masked. Each public write method first checks
 * ShouldWriteLog, then builds a string dictionary in CreateProperties. It hands that dictionary to
 * WriteLog (traces, split into numbered parts when too long), to WriteEvent or to TrackException.
 * The threshold in _currentLogLevel is shared by all of them and can change at runtime once
 * RegisterWithDynamicSettingsListener has hooked up the settings callback.
 */
using System;
using System.Reflection;
using System.Web.Compilation;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using microservice_configManagerLib;
using Crestron.Utilities.DynamicSettings;
using Newtonsoft.Json;
using Microsoft.ApplicationInsights.WindowsServer.TelemetryChannel;
using Crestron.Utilities.Helpers;
using Crestron.Utilities.EncryptPassword.Helpers;

namespace Crestron.Utilities
{
    public class Log : ILog
    {
        /// <summary>
        /// Threshold used by ShouldWriteLog. It is set from DefaultLogLevel in the constructor and
        /// later from LogLevel dynamic-setting changes.
        /// </summary>
        private Severity _currentLogLevel;

        private TelemetryClient client = null;

        /// <summary>
        /// Per-message size limit in kilobytes, read from MaxLengthinKB; WriteLog turns it into a
        /// character count.
        /// </summary>
        private int maxLengthInKiloBytes = 0;

        /// <summary>
        /// Used only when Write&lt;T&gt; serializes its item; NullValueHandling.Ignore drops null
        /// members from that JSON.
        /// </summary>
        JsonSerializerSettings SerializerSettings = null;

        public Log(IConfigManager configManager)
        {
            SerializerSettings = new JsonSerializerSettings
            {
                MissingMemberHandling = MissingMemberHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore
            };

            // Stored in the static resolver first, because the lines below and SetDefaultLogLevel
            // read settings through LogDIResolver.Config rather than through the parameter.
            LogDIResolver.Config = configManager;

            var configuration = new TelemetryConfiguration();
            configuration.InstrumentationKey = LogDIResolver.Config.AppSettings["ApplicationInsightsInstrumentationKey"];
            configuration.TelemetryChannel = new ServerTelemetryChannel();

            // Must run before the Write call at the end of the constructor, since that call is
            // filtered by this level.
            SetDefaultLogLevel();

            // default is 32 KB
            maxLengthInKiloBytes = LogDIResolver.Config.AppSettings.ContainsKey("MaxLengthinKB") ? Convert.ToInt32(LogDIResolver.Config.AppSettings["MaxLengthinKB"]) : 32;
            // The client must exist before the Write below, which ends in client.TrackTrace.
            client = new TelemetryClient(configuration);

            // The masked copy goes through Write<T>, so it is serialized as JSON after the
            // message. If AppSettings is null, the message is logged alone.
            Dictionary<string, string> configs = MaskSecretSettings(configManager.AppSettings);
            Write("Configuration settings used by this service:", configs);
        }

        /// <summary>
        /// Builds a copy in which any key containing key, secret, password, connectionstring or
        /// token, compared case-insensitively, gets the value "***". For example,
        /// ApplicationInsightsInstrumentationKey contains "key" and is masked, while
        /// DefaultLogLevel keeps its value. Null input returns null.
        /// </summary>
        private static Dictionary<string, string> MaskSecretSettings(Dictionary<string, string> settings)
        {
            if (settings == null)
                return null;

            var secretMarkers = new[] { "key", "secret", "password", "connectionstring", "token" };
            return settings.ToDictionary(s => s.Key,
                s => secretMarkers.Any(m => s.Key.ToLowerInvariant().Contains(m)) ? "***" : s.Value);
        }

        /// <summary>
        /// Falls back to Trace, the most verbose level, when DefaultLogLevel is missing or does not
        /// parse. Enum.TryParse also accepts numbers, so "1" gives Error.
        /// </summary>
        private void SetDefaultLogLevel()
        {
            var level = (LogDIResolver.Config.AppSettings.ContainsKey("DefaultLogLevel") && Enum.TryParse(LogDIResolver.Config.AppSettings["DefaultLogLevel"], out Severity logLevel))
                ? logLevel
                : Log.Severity.Trace;
            _currentLogLevel = level;
        }

        public void Write(string Message, string AccountId = "", string GroupId = "",
            string UserId = "", string DeviceId = "", string PolicyId = "", string LicenseId = "", string TagIds = "",
            string DocumentDBDatabaseName = "", string DocumentDBCollectionName = "", string CorrelationId = "",
            NameValueCollection CustamParams = null, Severity Severity = Severity.Trace, MessageDirection messageDirection = MessageDirection.NA,
            [CallerMemberName]string memberName = "", [CallerFilePath]string sourceFilePath = "", [CallerLineNumber]int sourceLineNumber = 0)
        {
            // Filtered before any properties are built, so a suppressed message costs only the
            // comparison.
            if (!ShouldWriteLog(Severity))
                return;

            var properties = CreateProperties<Object>(null, AccountId, GroupId, UserId, DeviceId, PolicyId, LicenseId,
                TagIds, DocumentDBDatabaseName, DocumentDBCollectionName, CorrelationId, CustamParams, Severity, messageDirection, memberName, sourceFilePath, sourceLineNumber);

            WriteLog(Message, properties);
        }

        public void Write(string Message, Severity severity, [CallerMemberName]string memberName = "", [CallerFilePath]string sourceFilePath = "", [CallerLineNumber]int sourceLineNumber = 0)
        {
            // CreateProperties skips empty strings, so this overload adds only Application,
            // Severity, Method, Path and Line.
            Write(Message, "", "", "", "", "", "", "", "", "", "", null, severity, MessageDirection.NA, memberName, sourceFilePath, sourceLineNumber);
        }

        public void Write<T>(string Message, T item, string AccountId = "", string GroupId = "",
            string UserId = "", string DeviceId = "", string PolicyId = "", string LicenseId = "", string TagIds = "",
            string DocumentDBDatabaseName = "", string DocumentDBCollectionName = "", string CorrelationId = "",
            NameValueCollection CustamParams = null, Severity Severity = Severity.Trace, MessageDirection messageDirection = MessageDirection.NA,
            [CallerMemberName]string memberName = "", [CallerFilePath]string sourceFilePath = "", [CallerLineNumber]int sourceLineNumber = 0)
        {
            if (!ShouldWriteLog(Severity))
                return;

            string stringtoLog;

            // Properties are built from item as passed in, before EncryptProperties is applied for
            // the message text.
            var properties = CreateProperties<T>(item, AccountId, GroupId, UserId, DeviceId, PolicyId, LicenseId,
                TagIds, DocumentDBDatabaseName, DocumentDBCollectionName, CorrelationId, CustamParams, Severity, messageDirection, memberName, sourceFilePath, sourceLineNumber);

            // With a non-null item the message becomes "<Message>, Object of Type <type name> :
            // <json>", built from what Encrypt.EncryptProperties returns. A null item leaves the
            // message unchanged.
            if (item != null)
            {
                T personObj = Encrypt.EncryptProperties(item);
                stringtoLog = string.Format(" Object of Type {0} : ", typeof(T))
                    + JsonConvert.SerializeObject(personObj, SerializerSettings);

                Message = Message + "," + stringtoLog;
            }

            WriteLog(Message, properties);
        }

        // TrackMetric
        public void TrackMetric(string Name, double Value)
        {
            // Metrics are gated at Trace (3), so they are sent only when the current level is at
            // least 3.
            if (!ShouldWriteLog(Severity.Trace))
                return;

            client.TrackMetric(Name, Value);
        }

        // WriteException in application insights
        public void WriteException(Exception exception, string Message = "", string AccountId = "", string GroupId = "",
            string UserId = "", string DeviceId = "", string PolicyId = "", string LicenseId = "", string TagIds = "",
            string DocumentDBDatabaseName = "", string DocumentDBCollectionName = "", string CorrelationId = "",
            NameValueCollection CustamParams = null, Severity Severity = Severity.Exception, MessageDirection messageDirection = MessageDirection.NA,
            [CallerMemberName]string memberName = "", [CallerFilePath]string sourceFilePath = "", [CallerLineNumber]int sourceLineNumber = 0)
        {
            if (!ShouldWriteLog(Severity))
                return;

            var properties = CreateProperties<Object>(null, AccountId, GroupId, UserId, DeviceId, PolicyId, LicenseId,
                TagIds, DocumentDBDatabaseName, DocumentDBCollectionName, CorrelationId, CustamParams, Severity, messageDirection, memberName, sourceFilePath, sourceLineNumber);

            // Exceptions go straight to TrackException with the properties, without WriteLog's
            // empty-message check or length splitting. The default severity Exception (0) passes
            // every threshold of 0 or more.
            client.TrackException(exception, properties);
        }

        // WriteEvent in application insights
        public void WriteEvent(string Message, string AccountId = "", string GroupId = "",
            string UserId = "", string DeviceId = "", string PolicyId = "", string LicenseId = "", string TagIds = "",
            string DocumentDBDatabaseName = "", string DocumentDBCollectionName = "", string CorrelationId = "",
            NameValueCollection CustamParams = null, Severity Severity = Severity.Trace, MessageDirection messageDirection = MessageDirection.NA,
            [CallerMemberName]string memberName = "", [CallerFilePath]string sourceFilePath = "", [CallerLineNumber]int sourceLineNumber = 0)
        {
            if (!ShouldWriteLog(Severity))
                return;

            var properties = CreateProperties<Object>(null, AccountId, GroupId, UserId, DeviceId, PolicyId, LicenseId,
                TagIds, DocumentDBDatabaseName, DocumentDBCollectionName, CorrelationId, CustamParams, Severity, messageDirection, memberName, sourceFilePath, sourceLineNumber);

            // Calls the private overload, which sends the whole message as one event with no
            // length splitting.
            WriteEvent(Message, properties);
        }



        public void Flush()
        {
            // Pushes out telemetry still buffered by the ServerTelemetryChannel.
            client.Flush();
        }

        public void RegisterWithDynamicSettingsListener(IDynamicSettingsListener dynamicSettingsListener)
        {
            // Until this is called, the level comes only from DefaultLogLevel at construction.
            dynamicSettingsListener.RegisterConsumer(DynamicSettingsChangedCallback);
        }

        private void DynamicSettingsChangedCallback(object sender, IReadOnlyDictionary<string, string> changedDynamicSettings)
        {
            OnDynamicSettingsChanged(changedDynamicSettings);
        }

        private void OnDynamicSettingsChanged(IReadOnlyDictionary<string, string> changedDynamicSettings)
        {
            // Change sets with no LogLevel key, or with a value that does not parse, leave the
            // level as it was.
            if (!changedDynamicSettings.Keys.Contains("LogLevel") || !Enum.TryParse(changedDynamicSettings["LogLevel"], out Severity newLogLevel))
                return;

            // Logged at Trace severity and checked against the old level, so this note appears
            // only when the previous threshold let Trace through.
            Write($"Changing LogLevel from {_currentLogLevel} to {newLogLevel}");

            _currentLogLevel = newLogLevel;
        }

        private bool ShouldWriteLog(Severity logMessageSeverity)
        {
            // Lower enum values are more severe. With the threshold at Warning (2), Exception,
            // Error and Warning pass and Trace (3) is dropped.
            return logMessageSeverity <= _currentLogLevel;
        }

        /// <summary>
        /// Starts from PropertiesFromObject.Get for the item and then overwrites keys in this
        /// order: Application and Severity, each non-empty id, MessageDirection unless NA, every
        /// custom parameter, and finally Method, Path and Line. Later writes win, so a custom
        /// parameter named Severity replaces the real one, but nothing can override the caller
        /// information.
        /// </summary>
        private Dictionary<string, string> CreateProperties<T>(T item, string AccountId, string GroupId,
            string UserId, string DeviceId, string PolicyId, string LicenseId, string TagIds,
            string DocumentDBDatabaseName, string DocumentDBCollectionName, string CorrelationId,
            NameValueCollection CustamParams, Severity severity,
            MessageDirection messageDirection, string memberName, string sourceFilePath, int sourceLineNumber)

        {
            Dictionary<string, string> keyValuePairs = PropertiesFromObject.Get<T>(item);

            keyValuePairs["Application"] = GetEntryAssembly();
            keyValuePairs["Severity"] = severity.ToString();

            if (!string.IsNullOrEmpty(AccountId)) keyValuePairs["AccountId"] = AccountId;
            if (!string.IsNullOrEmpty(GroupId)) keyValuePairs["GroupId"] = GroupId;
            if (!string.IsNullOrEmpty(LicenseId)) keyValuePairs["LicenseId"] = LicenseId;
            if (!string.IsNullOrEmpty(UserId)) keyValuePairs["UserId"] = UserId;
            if (!string.IsNullOrEmpty(DeviceId)) keyValuePairs["DeviceId"] = DeviceId;
            if (!string.IsNullOrEmpty(PolicyId)) keyValuePairs["PolicyId"] = PolicyId;
            if (!string.IsNullOrEmpty(TagIds)) keyValuePairs["TagIds"] = TagIds;
            if (!string.IsNullOrEmpty(DocumentDBDatabaseName)) keyValuePairs["DocumentDBDatabaseName"] = DocumentDBDatabaseName;
            if (!string.IsNullOrEmpty(DocumentDBCollectionName)) keyValuePairs["DocumentDBCollectionName"] = DocumentDBCollectionName;
            if (!string.IsNullOrEmpty(CorrelationId)) keyValuePairs["CorrelationId"] = CorrelationId;
            if (messageDirection != MessageDirection.NA) keyValuePairs["MessageDirection"] = messageDirection.ToString();


            if (CustamParams != null)
            {
                foreach (var key in CustamParams.Keys)
                {
                    // A NameValueCollection key with several values yields them joined with
                    // commas.
                    keyValuePairs[(string)key] = CustamParams[(string)key];
                }
            }

            keyValuePairs["Method"] = memberName;
            keyValuePairs["Path"] = sourceFilePath;
            keyValuePairs["Line"] = sourceLineNumber.ToString();

            return keyValuePairs;
        }

        /// <summary>
        /// Assembly.GetEntryAssembly can return null, for example under ASP.NET hosting, so the
        /// fallback takes the assembly of the Global.asax base type. Any exception there leaves the
        /// placeholder name. This runs on every log call.
        /// </summary>
        private string GetEntryAssembly()
        {
            string ApplicationName = "Unknown at this time";

            try
            {
                var entryAssembly = Assembly.GetEntryAssembly();
                if (entryAssembly != null)
                    ApplicationName = entryAssembly.FullName;
                else
                {
                    ApplicationName = BuildManager.GetGlobalAsaxType().BaseType.Assembly.FullName;
                }
            }
            catch (Exception)
            {
                ApplicationName = "Unknown at this time";
            }

            return ApplicationName;
        }

        private void WriteLog(string message, IDictionary<string, string> properties)
        {
            if (string.IsNullOrEmpty(message))
                return;

            // The limit is in characters, not bytes, and sits one kilobyte below the setting. The
            // default 32 gives (32 - 1) * 1000 = 31000, so a 31000-character message goes out as
            // one trace and a 31001-character one is split.
            int messageLength = (maxLengthInKiloBytes - 1) * 1000;

            if (message.Length > messageLength)
            {
                var parts = StringExtensions.SplitByLength(message, messageLength).ToArray();
                int partCount = parts.Count();
                for (int i = 0; i < partCount; i++)
                {
                    // Each part is sent as its own trace with the same properties and a "Part i of
                    // n: " prefix numbered from 1.
                    client.TrackTrace(string.Format("Part {0} of {1}: {2}", i + 1, partCount, parts[i]), properties);
                }
            }
            else
            {
                client.TrackTrace(message, properties);
            }
        }

        private void WriteEvent(string message, IDictionary<string, string> properties, IDictionary<string, double> metrics = null)
        {
            // Empty or null messages are dropped silently, as in WriteLog.
            if (string.IsNullOrEmpty(message))
                return;

            client.TrackEvent(message, properties, metrics);
        }

        /// <summary>
        /// Ordered from most to least severe. ShouldWriteLog relies on this numeric order, so any
        /// new member must keep it.
        /// </summary>
        public enum Severity
        {
            Exception = 0,
            Error = 1,
            Warning = 2,
            Trace = 3
        }
    }    
}
