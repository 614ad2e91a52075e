/*
 * Sends activity log records to an event hub, either one at a time or as a list, through a client
 * created once in the constructor. The constructor reads the hub settings from configuration and
 * stores the config, log and client in static members of ActivityLogDIResolver, so every instance
 * shares them and the last one constructed replaces them. Both Write overloads clear
 * SnapshottedObject before sending and pass the configured region and the record's id to Send. Any
 * exception is logged and returned as false.
 */
namespace Crestron.Utilities
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Net.Http;
    using Crestron.Utilities.Helpers;
    using Crestron.Component.Models;
    using static Crestron.Utilities.Log;

    public class Activity_Log : IActivity_Log
    {
        private string ActivityLogEventHubName = string.Empty;
        private string EventHubConnectionString = string.Empty;
        private string EventHubs = string.Empty;
        private string EventHubRegion = string.Empty;

        public Activity_Log(microservice_configManagerLib.IConfigManager configManager, ILog log)
        {
            ActivityLogDIResolver.Config = configManager;
            ActivityLogDIResolver.Log = log;
            ActivityLogEventHubName = ActivityLogDIResolver.Config["EventHubNameActivityLog"];
            EventHubConnectionString = ActivityLogDIResolver.Config["EventHubConnectionString"];
            EventHubs = ActivityLogDIResolver.Config["EventHubsActivityLog"];
            EventHubRegion = ActivityLogDIResolver.Config["EventHubRegion"];

            // The client receives the EventHubs setting here, while the region is passed
            // separately on each Send call.
            ActivityLogDIResolver.EventHubClient = new EventhubClient(ActivityLogDIResolver.Config, ActivityLogDIResolver.Log, EventHubs);
            ActivityLogDIResolver.Log.Write($"Activitylog EventHubs config values: EventHubs= {EventHubs}, EventHubRegion={EventHubRegion} ActivityLogEventHubName={ActivityLogEventHubName}");
        }

        public async Task<bool> Write(ActivityLog activityLog)
        {
            try
            {
                ActivityLogDIResolver.Log.Write($"Doing a write activitylog", correlationId: activityLog.CorrelationId.ToString());
                // This changes the caller's object, so SnapshottedObject stays null after Write
                // returns.
                if (activityLog != null)
                    activityLog.SnapshottedObject = null;
                // Awaiting the send lets a failure inside it reach the catch and become false.
                await ActivityLogDIResolver.EventHubClient.Send<ActivityLog>(this.EventHubRegion, activityLog.id.ToString(), activityLog);
                ActivityLogDIResolver.Log.Write($"ActivityLog successfully sent to EventHub", correlationId: activityLog.CorrelationId.ToString());
                return true;
            }
            catch (Exception ex)
            {
                ActivityLogDIResolver.Log.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Records are sent one after another. If an exception occurs midway, the method returns
        /// false even though the earlier records were already sent. An empty list sends nothing and
        /// returns true.
        /// </summary>
        public async Task<bool> Write(List<ActivityLog> activityLogs)
        {
            try
            {
                ActivityLogDIResolver.Log.Write($"Doing a write activitylogs");
                foreach (ActivityLog activityLog in activityLogs)
                {
                    ActivityLogDIResolver.Log.Write($"Doing a write activitylog", correlationId: activityLog.CorrelationId.ToString());
                    if (activityLog != null)
                        activityLog.SnapshottedObject = null;
                    await ActivityLogDIResolver.EventHubClient.Send<ActivityLog>(this.EventHubRegion, activityLog.id.ToString(), activityLog);
                    ActivityLogDIResolver.Log.Write($"ActivityLog successfully sent to EventHub", correlationId: activityLog.CorrelationId.ToString());
                }

                ActivityLogDIResolver.Log.Write($"ActivityLogs successfully sent to EventHub");
                return true;
            }
            catch (Exception ex)
            {
                ActivityLogDIResolver.Log.WriteException(ex);
                return false;
            }
        }
    }
}
