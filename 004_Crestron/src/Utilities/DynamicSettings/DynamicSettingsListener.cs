/*
 * Keeps an in-process copy of one application's dynamic settings, fed by Service Bus messages, and
 * notifies registered consumers when it changes. The constructor starts a handler on a
 * subscription named from the application and machine and filtered on the application name. Each
 * message is deserialized and merged into the shared current-settings dictionary. Only when some
 * value differs are the settings raised through the private SettingsChanged event and written to a
 * per-machine feedback document. Any failure while handling a message is logged and swallowed.
 */
using Crestron.Utilities.DynamicSettings.Constants;
using Microsoft.ServiceBus.Messaging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

namespace Crestron.Utilities.DynamicSettings
{
    public class DynamicSettingsListener : IDynamicSettingsListener
    {
        private readonly IDocDB _configurationDocDb;
        private readonly IDocDB _transactionalDocDb;
        private readonly ILog _log;
        /// <summary>
        /// Null when the process has no entry assembly; string concatenation then treats it as
        /// empty in the subscription name.
        /// </summary>
        private readonly string _applicationName = Assembly.GetEntryAssembly()?.GetName().Name;
        private readonly DataContractJsonSerializer _cosmosDynamicSettingDocumentSerializer = new DataContractJsonSerializer(typeof(DynamicSettingsUpdateMessage));
        /// <summary>
        /// Keeps every registered callback so the finalizer can detach each one.
        /// </summary>
        private readonly List<EventHandler<IReadOnlyDictionary<string, string>>> _cachedEventHandlers = new List<EventHandler<IReadOnlyDictionary<string, string>>>();
        private readonly string _machineName = Environment.MachineName;
        /// <summary>
        /// Null until the first message arrives; after that it is a ConcurrentDictionary passed by
        /// reference to subscribers.
        /// </summary>
        private IDictionary<string, string> _currentSettings;
        private const int MaxSubscriptionNameLength = 48;

        /// <summary>
        /// Constructor to create a new DynamicSettingsListener object
        /// </summary>
        /// <param name="transactionalDocDb">Cosmos DB document client for database where dynamic feedback document is expected to live</param>
        /// <param name="log">logger, existing pattern requires passing logger i the contructor</param>
        /// <param name="serviceBusMessageHandlerInitializer">Func with subscription name, rule description, and message handler delegate as params</param>
        /// <exception cref="ApplicationException">thrown when service bus message handler fails to start</exception>
        public DynamicSettingsListener(IDocDB transactionalDocDb,
            ILog log, 
            Func<string, RuleDescription, UnparsedMessageDelegateServiceBus, ServiceBusMessageHandler> serviceBusMessageHandlerInitializer)
        {
            _transactionalDocDb = transactionalDocDb;
            _log = log;

            var subscriptionName = GetSubscriptionName();
            // The CorrelationFilter matches messages whose correlation id equals the application
            // name, so only updates for this application arrive.
            var ruleDescription = new RuleDescription(_applicationName, new CorrelationFilter(_applicationName));
            IServiceBusMessageHandler serviceBusMessageHandler = serviceBusMessageHandlerInitializer.Invoke(
                subscriptionName, ruleDescription, ServiceBusMessageHandler);

            // Blocks on the start task; a false result aborts construction.
            if (!serviceBusMessageHandler.Start().Result)
                throw new ApplicationException("Error - serviceBusMessageHandler failed to start!");

        }

        ~DynamicSettingsListener()
        {
            foreach (var handler in _cachedEventHandlers)
            {
                SettingsChanged -= handler;
            }
        }

        /// <summary>
        /// Used by consumers interested in dynamic infrastructure settings for their service to register for notifications
        /// </summary>
        /// <param name="settingChangedCallback">function to be called on the internal DynamicSettingsChanged event</param>
        /// <exception cref="ArgumentNullException">thrown when a null event handler is passed in</exception>
        public void RegisterConsumer(EventHandler<IReadOnlyDictionary<string, string>> settingChangedCallback)
        {
            if (settingChangedCallback == null)
                throw new ArgumentNullException(nameof(settingChangedCallback));

            // Duplicates are not filtered, so the same callback registered twice runs twice per
            // change.
            _cachedEventHandlers.Add(settingChangedCallback);
            SettingsChanged += settingChangedCallback;
        }

        private event EventHandler<IReadOnlyDictionary<string, string>> SettingsChanged;

        private string GetSubscriptionName()
        {
            // Example: a 30-character application name plus a 25-character machine name gives 55
            // characters; only the last 48 are kept, dropping the first 7.
            string subscriptionName = _applicationName + _machineName;
            // Don't make subscription name too long
            subscriptionName = subscriptionName.Length >= MaxSubscriptionNameLength
                ? subscriptionName.Substring(subscriptionName.Length - MaxSubscriptionNameLength)
                : subscriptionName;
            return subscriptionName;
        }

        private async Task ServiceBusMessageHandler(BrokeredMessage brokeredMessage)
        {
            try
            {
                // Exceptions thrown here or further down, including the empty-settings check, end
                // in the catch and are only logged.
                DynamicSettingsUpdateMessage dynamicSettingsUpdateMessage =
                brokeredMessage.GetBody<DynamicSettingsUpdateMessage>(_cosmosDynamicSettingDocumentSerializer);
                if (dynamicSettingsUpdateMessage == null)
                    throw new ArgumentException($"Invalid or empty {nameof(dynamicSettingsUpdateMessage)}: {brokeredMessage}");

                await ProcessSettingsChanged(dynamicSettingsUpdateMessage.Settings);
                
            }
            catch (Exception exception)
            {
                _log.WriteException(exception);
            }
        }

        private async Task ProcessSettingsChanged(List<DynamicSetting> incomingDynamicSettings)
        {
            // The thrown exception reaches the message handler's catch and is logged, so the
            // message changes nothing.
            if (incomingDynamicSettings == null || !incomingDynamicSettings.Any())
                throw new ArgumentNullException(nameof(incomingDynamicSettings));

            bool anySettingChanged = ProcessCurrentSettingsUpdates(incomingDynamicSettings);

            if (anySettingChanged)
            {
                // Subscribers get the live dictionary, not a copy, and run before the feedback
                // write; an exception from a subscriber skips that write.
                SettingsChanged?.Invoke(this, (IReadOnlyDictionary<string, string>)_currentSettings);
                // The whole incoming list is written, including entries whose values did not
                // change.
                await UpdateFeedbackDocument(incomingDynamicSettings);
            }
        }

        private bool ProcessCurrentSettingsUpdates(List<DynamicSetting> changedSettings)
        {
            // The first message seeds the dictionary and always counts as a change; ToDictionary
            // throws on duplicate or null keys, which drops the message.
            if (_currentSettings == null)
            {
                var dictionary = changedSettings.ToDictionary(s => s.Key, s => s.Value);
                _currentSettings = new ConcurrentDictionary<string, string>(dictionary);
                return true;
            }

            bool anySettingChanged = false;
            foreach (var changedSetting in changedSettings)
            {
                // Keys compare with the dictionary's default case-sensitive comparer. Example:
                // current {LogLevel=Info} and incoming [LogLevel=Info, Timeout=30] skips LogLevel,
                // adds Timeout and returns true.
                if (_currentSettings.ContainsKey(changedSetting.Key) &&
                    _currentSettings[changedSetting.Key] == changedSetting.Value)
                    continue;

                _currentSettings[changedSetting.Key] = changedSetting.Value;
                anySettingChanged = true;
            }

            return anySettingChanged;
        }

        private async Task UpdateFeedbackDocument(IEnumerable<DynamicSetting> propertyUpdates)
        {
            // If no document exists for this machine and application, a new one is built with a
            // fresh GUID id.
            var documentToUpdate = GetDynamicSettingsFeedbackDocument();

            if (documentToUpdate != null)
            {
                UpdateDocumentChangedSettings(propertyUpdates, documentToUpdate.Settings);
            }
            else
            {
                var cosmosDynamicSettings =
                    propertyUpdates.Select(p => new DynamicSetting {Key = p.Key, Value = p.Value}).ToList();
                documentToUpdate = new CosmosDynamicSettingsFeedbackDocument
                {
                    MachineName = _machineName,
                    ApplicationName = _applicationName,
                    Id = Guid.NewGuid().ToString(),
                    Settings = cosmosDynamicSettings
                };
            }

            documentToUpdate.LastModified = DateTime.UtcNow;

            await UpsertDynamicSettingsFeedbackDocument(documentToUpdate);
        }

        private static void UpdateDocumentChangedSettings(IEnumerable<DynamicSetting> propertyUpdates, List<DynamicSetting> documentSettings)
        {
            foreach (var changedSetting in propertyUpdates)
            {
                // Keys match case-insensitively here, unlike the current-settings dictionary, so
                // "loglevel" overwrites the value of a stored "LogLevel" entry and keeps its
                // original key spelling.
                var existingSetting = documentSettings.FindIndex(s =>
                    s.Key.Equals(changedSetting.Key, StringComparison.OrdinalIgnoreCase));

                if (existingSetting == -1)
                {
                    documentSettings.Add(new DynamicSetting { Key = changedSetting.Key, Value = changedSetting.Value });
                    continue;
                }

                documentSettings[existingSetting].Value = changedSetting.Value;
            }
        }

        private Task<CosmosDynamicSettingsFeedbackDocument> UpsertDynamicSettingsFeedbackDocument(
            CosmosDynamicSettingsFeedbackDocument document)
        {
            return _transactionalDocDb.UpsertIfNotModified<CosmosDynamicSettingsFeedbackDocument>(
                DatabaseConstants.DynamicSettingsFeedbackCollection,
                document);
        }

        private CosmosDynamicSettingsFeedbackDocument GetDynamicSettingsFeedbackDocument()
        {
            // Both values are escaped before they go inside single-quoted literals; if several
            // documents match, only the first one returned is used.
            var documents = _transactionalDocDb
                .Get<CosmosDynamicSettingsFeedbackDocument>(DatabaseConstants.DynamicSettingsFeedbackCollection,
                    $"select * from c where c.MachineName = '{EscapeQueryValue(_machineName)}' and c.ApplicationName = '{EscapeQueryValue(_applicationName)}'")
                .ToList();

            return documents?.FirstOrDefault();
        }

        private static string EscapeQueryValue(string value)
        {
            // Doubles each backslash, then puts a backslash before each single quote: a'b\c
            // becomes a\'b\\c. Backslashes go first so the ones added for quotes are not doubled
            // again.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
