using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Reservation settings. Only EndEarly and Extend have dependency rules, so the top-level
    /// values here always pass through unchanged.
    /// </summary>
    public class Reservation
    {
        public bool? LocalReservationsEnabled { get; set; }

        public int? MaxLocalReservationTimeMinutes { get; set; }

        public int? MinLocalReservationTimeMinutes { get; set; }

        public bool? ReserveNowEvenEndTime { get; set; }

        public EndEarly EndEarly { get; set; }

        public Extend Extend { get; set; }

        /// <summary>
        /// This method sanitizes the dependencies of the nested EndEarly and Extend
        /// components of the Reservation object in JSON format installing null values for 
        /// 'Config.Reservation.EndEarly.x' and 'Config.Reservation.Extend.x'
        /// dependencies according to the 'Mode' value provided.
        /// </summary>
        /// <returns>
        /// returns a fully sanitized JObject
        /// </returns>
        public JObject SanitizeDependencies(JObject originalObject)
        {
            var endEarlyJsonObject = originalObject.SelectToken("EndEarly");

            // A missing or explicit-null EndEarly is left as it is. Only a present value is
            // sanitized and written back under the same key.
            if (endEarlyJsonObject != null && endEarlyJsonObject.Type != JTokenType.Null)
            {
                // The instance only supplies the method. The rules read the JSON copy and do not
                // read the deserialized fields.
                var endEarly = JsonConvert.DeserializeObject<EndEarly>(endEarlyJsonObject.ToString());

                var endEarlyWithSanitizedDependencies = endEarly.SanitizeDependencies(JObject.FromObject(endEarlyJsonObject));
                originalObject["EndEarly"] = endEarlyWithSanitizedDependencies;
            }

            var extendJsonObject = originalObject.SelectToken("Extend");

            // Same rule as EndEarly: an absent or null Extend stays untouched.
            if (extendJsonObject != null && extendJsonObject.Type != JTokenType.Null)
            {
                var extend = JsonConvert.DeserializeObject<Extend>(extendJsonObject.ToString());
                var extendWithSanitizedDependencies = extend.SanitizeDependencies(JObject.FromObject(extendJsonObject));
                originalObject["Extend"] = extendWithSanitizedDependencies;
            }

            return originalObject;
        }
    }
}
