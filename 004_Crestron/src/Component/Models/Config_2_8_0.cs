/*
 * Holds the scheduling panel's configuration sections as typed properties and reshapes or
 * sanitizes a JSON copy of them. Downscale round-trips the JSON through this class, so the result
 * carries the members these properties map. SanitizeDependencies walks a fixed list of sections in
 * order. It hands each non-null one to that section type's own SanitizeDependencies and writes the
 * result back into the same JObject. It then clears Broadcast, DeclineNoShow and CheckIn when a
 * Scheduling section exists without a Source, and Config_2_9_0 inherits both methods.
 */
using System;

using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class Config_2_8_0 : DevicePropertyDocument
    {
        public Crestron.Component.Models.Components.SchedulingPanel.Config.Scheduling.Scheduling Scheduling { get; set; }
        public Backgrounds Backgrounds { get; set; }
        public AvailabilityThreshold AvailabilityThreshold { get; set; }
        public Crestron.Component.Models.Components.SchedulingPanel.Config.General.General General { get; set; }
        public AccessControl AccessControl { get; set; }
        public Reservation Reservation { get; set; }
        public Customization Customization { get; set; }
        public ActiveScreenMeetingStart ActiveScreenMeetingStart { get; set; }
        public Broadcast Broadcast { get; set; }
        public DeclineNoShow DeclineNoShow { get; set; }
        public CheckIn CheckIn { get; set; }
        public WorkHours WorkHours { get; set; }
        public LedControl LedControl { get; set; }

        private string CurrentVersion = "2.8.0";

        /// <summary>
        /// Reads no Version: any input is deserialized into Config_2_8_0 and serialized back, which
        /// is where Config_2_9_0 ends up for documents older than 2.9.0.
        /// </summary>
        public virtual JObject Downscale(JObject originalObject)
        {
            var newObj = Newtonsoft.Json.JsonConvert.DeserializeObject<Config_2_8_0>(originalObject.ToString());

            return JObject.FromObject(newObj);
        }

        /// <summary>
        /// Changes originalObject in place. General, Customization, ActiveScreenMeetingStart and
        /// WorkHours pass through untouched. A section that is missing or JSON null is skipped. A
        /// present section is expected to be a JSON object, since it is deserialized into its
        /// section type and JObject.FromObject builds the JObject passed to that type's
        /// SanitizeDependencies.
        /// </summary>
        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            var ledControlToken = originalObject.SelectToken("LedControl");
            if (ledControlToken != null
                && ledControlToken.Type != JTokenType.Null)
            {
                // The typed instance serves only to call its SanitizeDependencies, and the object
                // that call returns replaces the whole LedControl section.
                var ledControl = Newtonsoft.Json.JsonConvert.DeserializeObject<LedControl>(ledControlToken.ToString());
                var ledControlObject = ledControl.SanitizeDependencies(JObject.FromObject(ledControlToken));
                originalObject["LedControl"] = ledControlObject;
            }

            // Scheduling is sanitized before Broadcast, DeclineNoShow and CheckIn, so their Source
            // checks further down read the already sanitized Scheduling section.
            var schedulingToken = originalObject.SelectToken("Scheduling");
            if (schedulingToken != null
                && schedulingToken.Type != JTokenType.Null)
            {
                var scheduling = Newtonsoft.Json.JsonConvert.DeserializeObject<Crestron.Component.Models.Components.SchedulingPanel.Config.Scheduling.Scheduling>(schedulingToken.ToString());
                var schedulingObject = scheduling.SanitizeDependencies(JObject.FromObject(schedulingToken));
                originalObject["Scheduling"] = schedulingObject;
            }

            var backgroundToken = originalObject.SelectToken("Backgrounds");
            if (backgroundToken != null
                && backgroundToken.Type != JTokenType.Null)
            {
                var backgrounds = Newtonsoft.Json.JsonConvert.DeserializeObject<Backgrounds>(backgroundToken.ToString());
                var backgroundsObject = backgrounds.SanitizeDependencies(JObject.FromObject(backgroundToken));
                originalObject["Backgrounds"] = backgroundsObject;
            }

            var broadcastToken = originalObject.SelectToken("Broadcast");
            if (broadcastToken != null
                && broadcastToken.Type != JTokenType.Null)
            {
                var broadcast = Newtonsoft.Json.JsonConvert.DeserializeObject<Broadcast>(broadcastToken.ToString());
                var broadcastObject = broadcast.SanitizeDependencies(JObject.FromObject(broadcastToken));
                originalObject["Broadcast"] = broadcastObject;

                // Drops Broadcast when Scheduling is present but has no usable Source. Example:
                // {"Scheduling":{"Source":null},"Broadcast":{...}} ends with Broadcast set to
                // null, while a document with no Scheduling at all keeps its sanitized Broadcast.
                var schedulingOnlyToken = originalObject.SelectToken("Scheduling");
                if (schedulingOnlyToken != null
                    && schedulingOnlyToken.Type != JTokenType.Null)
                {
                    var sourceToken = schedulingOnlyToken.SelectToken("Source");
                    if (sourceToken == null || sourceToken.Type == JTokenType.Null)
                    {
                        originalObject["Broadcast"] = null;
                    }
                }
            }

            var reservationToken = originalObject.SelectToken("Reservation");
            if (reservationToken != null
                && reservationToken.Type != JTokenType.Null)
            {
                var reservation = Newtonsoft.Json.JsonConvert.DeserializeObject<Reservation>(reservationToken.ToString());
                var reservationObject = reservation.SanitizeDependencies(JObject.FromObject(reservationToken));
                originalObject["Reservation"] = reservationObject;
            }

            var accessControlToken = originalObject.SelectToken("AccessControl");
            if (accessControlToken != null
                && accessControlToken.Type != JTokenType.Null)
            {
                var accessControl = Newtonsoft.Json.JsonConvert.DeserializeObject<AccessControl>(accessControlToken.ToString());
                var accessControlObject = accessControl.SanitizeDependencies(JObject.FromObject(accessControlToken));
                originalObject["AccessControl"] = accessControlObject;
            }

            var availabilityThresholdToken = originalObject.SelectToken("AvailabilityThreshold");
            if (availabilityThresholdToken != null
                && availabilityThresholdToken.Type != JTokenType.Null)
            {
                var availabilityThreshold = Newtonsoft.Json.JsonConvert.DeserializeObject<AvailabilityThreshold>(availabilityThresholdToken.ToString());
                var availabilityThresholdObject = availabilityThreshold.SanitizeDependencies(JObject.FromObject(availabilityThresholdToken));
                originalObject["AvailabilityThreshold"] = availabilityThresholdObject;
            }

            var declineNoShowToken = originalObject.SelectToken("DeclineNoShow");
            if (declineNoShowToken != null
                && declineNoShowToken.Type != JTokenType.Null)
            {
                var declineNoShow = Newtonsoft.Json.JsonConvert.DeserializeObject<DeclineNoShow>(declineNoShowToken.ToString());
                var declineNoShowObject = declineNoShow.SanitizeDependencies(JObject.FromObject(declineNoShowToken));
                originalObject["DeclineNoShow"] = declineNoShowObject;

                // Same rule as for Broadcast: DeclineNoShow is nulled only when Scheduling exists
                // and its Source is missing or JSON null.
                var schedulingOnlyToken = originalObject.SelectToken("Scheduling");
                if (schedulingOnlyToken != null
                    && schedulingOnlyToken.Type != JTokenType.Null)
                {
                    var sourceToken = schedulingOnlyToken.SelectToken("Source");
                    if (sourceToken == null || sourceToken.Type == JTokenType.Null)
                    {
                        originalObject["DeclineNoShow"] = null;
                    }
                }
            }

            var checkInToken = originalObject.SelectToken("CheckIn");
            if (checkInToken != null
                && checkInToken.Type != JTokenType.Null)
            {
                var checkIn = Newtonsoft.Json.JsonConvert.DeserializeObject<CheckIn>(checkInToken.ToString());
                var checkInObject = checkIn.SanitizeDependencies(JObject.FromObject(checkInToken));
                originalObject["CheckIn"] = checkInObject;

                // CheckIn follows the same Source rule; a Source holding any non-null value, even
                // an empty string, keeps the sanitized CheckIn.
                var schedulingOnlyToken = originalObject.SelectToken("Scheduling");
                if (schedulingOnlyToken != null
                    && schedulingOnlyToken.Type != JTokenType.Null)
                {
                    var sourceToken = schedulingOnlyToken.SelectToken("Source");
                    if (sourceToken == null || sourceToken.Type == JTokenType.Null)
                    {
                        originalObject["CheckIn"] = null;
                    }
                }
            }

            // The returned object is originalObject itself, so a caller holding the input sees
            // every change.
            return originalObject;
        }
    }
}
