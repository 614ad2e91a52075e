/*
 * Sends activity log records to Event Hub through an EventhubClient kept, with the config and log,
 * on the static ActivityLogDIResolver. Because those are static, constructing any instance
 * replaces the client, config and log used by every instance. Each Write overload logs before and
 * after sending and clears SnapshottedObject before the send. It returns true on success; on any
 * exception it logs it and returns false instead of throwing. A non-empty region selects the
 * region-specific Send, and an empty one the default Send.
 */
using Crestron.Component;
using Crestron.Component.Models;
using Crestron.Utilities.Helpers;
using microservice_configManagerLib;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    public class ActivityLogClient : IActivityLogClient
    {
        private string ActivityLogEventHubName = string.Empty;
        private string EventHubs = string.Empty;
        /// <summary>
        /// Read from config in the constructor, and overwritten by the three-argument Write
        /// whenever it gets a non-empty region.
        /// </summary>
        private string EventHubRegion = string.Empty;
        public ActivityLogClient(IConfigManager configManager, ILog log)
        {
            ActivityLogDIResolver.Config = configManager;
            ActivityLogDIResolver.Log = log;
            EventHubRegion = ActivityLogDIResolver.Config["EventHubRegion"];
            ActivityLogDIResolver.EventHubClient = new EventhubClient(ActivityLogDIResolver.Config, ActivityLogDIResolver.Log, "EventHubsActivityLog");
        }

        /// <summary>
        /// The partition key is the record's AccountId. A null activityLog fails at the first log
        /// call, before the null check, so it ends in the catch and returns false.
        /// </summary>
        public async Task<bool> Write(Crestron.Component.Models.ActivityLog activityLog)
        {
            try
            {
                // Sending the ActivityLog to the Event hub topics for processing
                ActivityLogDIResolver.Log.Write("Doing a write activitylog", activityLog.AccountId, "", "", "", "", "", "", "", "", activityLog.CorrelationId.ToString());
                // Clearing SnapshottedObject changes the caller's object, not a copy.
                if (activityLog != null)
                    activityLog.SnapshottedObject = null;

                if (!string.IsNullOrEmpty(EventHubRegion))
                {
                    await ActivityLogDIResolver.EventHubClient.Send<Crestron.Component.Models.ActivityLog>(EventHubRegion, activityLog.AccountId, activityLog);
                }
                else
                {
                    await ActivityLogDIResolver.EventHubClient.Send<Crestron.Component.Models.ActivityLog>(activityLog.AccountId, activityLog);
                }

                ActivityLogDIResolver.Log.Write("ActivityLog successfully sent to EventHub", activityLog.AccountId, "", "", "", "", "", "", "", "", activityLog.CorrelationId.ToString());
                return true;
            }       
            catch (Exception err)
            {
                ActivityLogDIResolver.Log.WriteException(err);
                return false;
             }
       }

        /// <summary>
        /// A non-empty region replaces the stored EventHubRegion for all later calls on this
        /// instance, not just this one. An empty partition key falls back to AccountId.
        /// </summary>
        public async Task<bool> Write(Crestron.Component.Models.ActivityLog activityLog, string partationKey, string region)
        {
            try
            {
                // Sending the ActivityLog to the Event hub topics for processing
                ActivityLogDIResolver.Log.Write("Doing a write activitylog", activityLog.AccountId, "", "", "", "", "", "", "", "", activityLog.CorrelationId.ToString());
                if (activityLog != null)
                    activityLog.SnapshottedObject = null;

                EventHubRegion = !string.IsNullOrEmpty(region) ? region : EventHubRegion;
                partationKey = !string.IsNullOrEmpty(partationKey) ? partationKey : activityLog.AccountId;

                if (!string.IsNullOrEmpty(EventHubRegion))
                {
                    await ActivityLogDIResolver.EventHubClient.Send<Crestron.Component.Models.ActivityLog>(EventHubRegion, partationKey, activityLog);
                }
                else
                {
                    await ActivityLogDIResolver.EventHubClient.Send<Crestron.Component.Models.ActivityLog>(partationKey, activityLog);
                }

                ActivityLogDIResolver.Log.Write("ActivityLog successfully sent to EventHub", activityLog.AccountId, "", "", "", "", "", "", "", "", activityLog.CorrelationId.ToString());
                return true;
            }
            catch (Exception err)
            {
                ActivityLogDIResolver.Log.WriteException(err);
                return false;
            }
        }

        /// <summary>
        /// Sends the records one at a time, each partitioned by its own id, always through the
        /// region-specific Send with the stored EventHubRegion. If one send fails the loop stops:
        /// records already sent stay sent, the rest are skipped, and the result is false. A null
        /// list also yields false.
        /// </summary>
        public async Task<bool> Write(List<Crestron.Component.Models.ActivityLog> activityLogs)
        {
            try
            {
                // Sending the ActivityLogs to the Event hub topics for processing
                ActivityLogDIResolver.Log.Write("Doing a write activitylogs");
                foreach (var activityLog in activityLogs)
                {
                    // SnapshottedObject is kept only when TargetObject is
                    // "CloudOwnedDeviceSnmpOidEntry" or Property is "CloudOwnedDeviceAction".
                    if (activityLog.TargetObject != "CloudOwnedDeviceSnmpOidEntry" && activityLog.Property != "CloudOwnedDeviceAction")
                        activityLog.SnapshottedObject = null;

                    ActivityLogDIResolver.Log.Write("Doing a write activitylog", "", "", "", "", "", "", "", "", "", activityLog.CorrelationId.ToString());
                    await ActivityLogDIResolver.EventHubClient.Send<Crestron.Component.Models.ActivityLog>(EventHubRegion, activityLog.id.ToString(), activityLog);
                    ActivityLogDIResolver.Log.Write("ActivityLog successfully sent to EventHub", "", "", "", "", "", "", "", "", "", activityLog.CorrelationId.ToString());
                }
                
                ActivityLogDIResolver.Log.Write("ActivityLogs successfully sent to EventHub");
                return true;
            }
            catch (Exception err)
            {
                ActivityLogDIResolver.Log.WriteException(err);
                return false;
            }
        }
    }
}
