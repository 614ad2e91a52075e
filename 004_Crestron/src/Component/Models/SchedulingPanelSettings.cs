/*
 * Models the scheduling panel's access, availability and background settings, each with a
 * SanitizeDependencies step that works on the JSON form rather than on the instance's properties.
 * Each such method edits the JObject it is given by setting dependent fields to JSON null when
 * their controlling field is off, then returns that same object. Backgrounds drives the nested
 * sections: for every section present it deserializes the token into its class, hands a JObject
 * copy to that class's SanitizeDependencies, and writes the result back under the same key.
 * Callers should use the returned object rather than section tokens they held before.
 */
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Panel access settings; Pin carries the password and encrypt markers, while SecurityLevel
    /// decides whether the Pin survives sanitizing.
    /// </summary>
    public class AccessControl
    {
        [Password]
        [Encrypt]
        public string Pin { get; set; }
        public string SecurityLevel { get; set; }

        public JObject SanitizeDependencies(JObject originalObject)
        {
            JToken securityLevel = originalObject.SelectToken("SecurityLevel");

            // Pin is cleared when SecurityLevel is missing, JSON null or "anonymous" in any letter
            // case; e.g. {"SecurityLevel":"Anonymous","Pin":"x"} ends as
            // {"SecurityLevel":"Anonymous","Pin":null}, while any other level keeps the Pin.
            if (securityLevel == null || securityLevel.Type == JTokenType.Null || securityLevel.ToString().ToLower() == "anonymous")
            {
                originalObject["Pin"] = null;
            }
            return originalObject;
        }
    }

    /// <summary>
    /// Two nullable minute counts with no sanitizing step, so both are kept as given even when
    /// null.
    /// </summary>
    public class ActiveScreenMeetingStart
    {
        public int? AfterMinutes { get; set; }
        public int? BeforeMinutes { get; set; }
    }

    public class AvailabilityThreshold
    {
        public bool? Enabled { get; set; }
        public int? TimeInMinutes { get; set; }

        public JObject SanitizeDependencies(JObject originalObject)
        {
            JToken enabled = originalObject.SelectToken("Enabled");

            // A missing, null or false Enabled sets TimeInMinutes to JSON null, adding the key if
            // absent; Enabled true, which prints as "True" and lowers to "true", keeps it.
            if (enabled == null || enabled.Type == JTokenType.Null || enabled.ToString().ToLower() == "false")
            {
                originalObject["TimeInMinutes"] = null;
            }
            return originalObject;
        }
    }

    /// <summary>
    /// Background for the available, active and occupied state; its SanitizeDependencies follows
    /// the same rules as AvailableActive, AvailableIdle, AvailableIdleOccupied and ReservedActive.
    /// </summary>
    public class AvailableActiveOccupied
    {
        public bool? Enabled { get; set; }
        public string MediaSubType { get; set; }
        public string MediaType { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// Two rules: an off Enabled (missing, null or "false") clears MediaSubType, MediaType and
        /// Url; an Enabled of "true" with MediaType "image" in any case clears only MediaSubType.
        /// Example: {"Enabled":true,"MediaType":"Image","MediaSubType":"x"} keeps MediaType and Url
        /// and sets MediaSubType to null.
        /// </summary>
        public JObject SanitizeDependencies(JObject originalObject)
        {
            JToken enabled = originalObject.SelectToken("Enabled");

            if (enabled == null || enabled.Type == JTokenType.Null || enabled.ToString().ToLower() == "false")
            {
                originalObject["MediaSubType"] = null;
                originalObject["MediaType"] = null;
                originalObject["Url"] = null;
            }
            else if (enabled.ToString().ToLower() == "true")
            {
                JToken mediaType = originalObject.SelectToken("MediaType");

                // An Enabled that is neither off nor "true", such as the string "yes", takes
                // neither branch, so nothing is cleared.
                if (mediaType != null && mediaType.Type != JTokenType.Null && mediaType.ToString().ToLower() == "image")
                {
                    originalObject["MediaSubType"] = null;
                }
            }
            return originalObject;
        }
    }

    /// <summary>
    /// Background for the available and active state, sanitized by the same Enabled and image
    /// MediaType rules as AvailableActiveOccupied.
    /// </summary>
    public class AvailableActive
    {
        public bool? Enabled { get; set; }
        public string MediaSubType { get; set; }
        public string MediaType { get; set; }
        public string Url { get; set; }

        public JObject SanitizeDependencies(JObject originalObject)
        {
            JToken enabled = originalObject.SelectToken("Enabled");

            // Enabled is read from the JSON passed in, not from this instance's Enabled property,
            // so the instance may be a bare deserialized copy.
            if (enabled == null || enabled.Type == JTokenType.Null || enabled.ToString().ToLower() == "false")
            {
                originalObject["MediaSubType"] = null;
                originalObject["MediaType"] = null;
                originalObject["Url"] = null;
            }
            else if (enabled.ToString().ToLower() == "true")
            {
                JToken mediaType = originalObject.SelectToken("MediaType");

                if (mediaType != null && mediaType.Type != JTokenType.Null && mediaType.ToString().ToLower() == "image")
                {
                    originalObject["MediaSubType"] = null;
                }
            }
            return originalObject;
        }
    }

    /// <summary>
    /// Background for the available, idle and occupied state; same sanitizing rules as the other
    /// background classes.
    /// </summary>
    public class AvailableIdleOccupied
    {
        public bool? Enabled { get; set; }
        public string MediaSubType { get; set; }
        public string MediaType { get; set; }
        public string Url { get; set; }

        public JObject SanitizeDependencies(JObject originalObject)
        {
            JToken enabled = originalObject.SelectToken("Enabled");

            if (enabled == null || enabled.Type == JTokenType.Null || enabled.ToString().ToLower() == "false")
            {
                originalObject["MediaSubType"] = null;
                originalObject["MediaType"] = null;
                originalObject["Url"] = null;
            }
            else if (enabled.ToString().ToLower() == "true")
            {
                JToken mediaType = originalObject.SelectToken("MediaType");

                if (mediaType != null && mediaType.Type != JTokenType.Null && mediaType.ToString().ToLower() == "image")
                {
                    originalObject["MediaSubType"] = null;
                }
            }
            return originalObject;
        }
    }

    /// <summary>
    /// Background for the available and idle state; same sanitizing rules as the other background
    /// classes.
    /// </summary>
    public class AvailableIdle
    {
        public bool? Enabled { get; set; }
        public string MediaSubType { get; set; }
        public string MediaType { get; set; }
        public string Url { get; set; }

        public JObject SanitizeDependencies(JObject originalObject)
        {
            JToken enabled = originalObject.SelectToken("Enabled");

            if (enabled == null || enabled.Type == JTokenType.Null || enabled.ToString().ToLower() == "false")
            {
                originalObject["MediaSubType"] = null;
                originalObject["MediaType"] = null;
                originalObject["Url"] = null;
            }
            else if (enabled.ToString().ToLower() == "true")
            {
                JToken mediaType = originalObject.SelectToken("MediaType");

                if (mediaType != null && mediaType.Type != JTokenType.Null && mediaType.ToString().ToLower() == "image")
                {
                    originalObject["MediaSubType"] = null;
                }
            }
            return originalObject;
        }
    }

    /// <summary>
    /// Groups the six background states; each is optional, and a missing or null one is left as it
    /// is.
    /// </summary>
    public class Backgrounds
    {
        public AvailableActive AvailableActive { get; set; }
        public AvailableIdle AvailableIdle { get; set; }
        public ReservedActive ReservedActive { get; set; }
        public ReservedIdle ReservedIdle { get; set; }
        public AvailableActiveOccupied AvailableActiveOccupied { get; set; }
        public AvailableIdleOccupied AvailableIdleOccupied { get; set; }

        public JObject SanitizeDependencies(JObject originalObject)
        {
            // SelectToken with a plain name reads a direct child property, so each lookup sees
            // this section's own key only.
            JToken availableActive = originalObject.SelectToken("AvailableActive");

            if (availableActive != null && availableActive.Type != JTokenType.Null)
            {
                // Deserializing into AvailableActive only gives an instance to call on; the method
                // reads nothing from it. A section that is not a JSON object fails here or in
                // JObject.FromObject.
                var documents = JsonConvert.DeserializeObject<AvailableActive>(availableActive.ToString());
                // JObject.FromObject builds a new JObject from the token, so the sanitized copy
                // replaces the old section when written back.
                JObject doc = documents.SanitizeDependencies(JObject.FromObject(availableActive));
                originalObject["AvailableActive"] = doc;
            }

            JToken availableIdle = originalObject.SelectToken("AvailableIdle");

            if (availableIdle != null && availableIdle.Type != JTokenType.Null)
            {
                var documents = JsonConvert.DeserializeObject<AvailableIdle>(availableIdle.ToString());
                JObject doc = documents.SanitizeDependencies(JObject.FromObject(availableIdle));
                originalObject["AvailableIdle"] = doc;
            }

            JToken reservedActive = originalObject.SelectToken("ReservedActive");

            if (reservedActive != null && reservedActive.Type != JTokenType.Null)
            {
                var documents = JsonConvert.DeserializeObject<ReservedActive>(reservedActive.ToString());
                JObject doc = documents.SanitizeDependencies(JObject.FromObject(reservedActive));
                originalObject["ReservedActive"] = doc;
            }

            JToken reservedIdle = originalObject.SelectToken("ReservedIdle");

            if (reservedIdle != null && reservedIdle.Type != JTokenType.Null)
            {
                // ReservedIdle goes through the same deserialize, sanitize and write-back steps as
                // the sections above.
                var documents = JsonConvert.DeserializeObject<ReservedIdle>(reservedIdle.ToString());
                JObject doc = documents.SanitizeDependencies(JObject.FromObject(reservedIdle));
                originalObject["ReservedIdle"] = doc;
            }

            JToken availableActiveOccupied = originalObject.SelectToken("AvailableActiveOccupied");

            if (availableActiveOccupied != null && availableActiveOccupied.Type != JTokenType.Null)
            {
                var documents = JsonConvert.DeserializeObject<AvailableActiveOccupied>(availableActiveOccupied.ToString());
                JObject doc = documents.SanitizeDependencies(JObject.FromObject(availableActiveOccupied));
                originalObject["AvailableActiveOccupied"] = doc;
            }

            JToken availableIdleOccupied = originalObject.SelectToken("AvailableIdleOccupied");

            if (availableIdleOccupied != null && availableIdleOccupied.Type != JTokenType.Null)
            {
                var documents = JsonConvert.DeserializeObject<AvailableIdleOccupied>(availableIdleOccupied.ToString());
                JObject doc = documents.SanitizeDependencies(JObject.FromObject(availableIdleOccupied));
                originalObject["AvailableIdleOccupied"] = doc;
            }
            // Sections whose key is missing stay missing, and sections that are JSON null stay
            // null.
            return originalObject;
        }
    }

    /// <summary>
    /// Background for the reserved and active state; same Enabled and image MediaType rules as the
    /// other background classes.
    /// </summary>
    public class ReservedActive
    {
        public bool? Enabled { get; set; }
        public string MediaSubType { get; set; }
        public string MediaType { get; set; }
        public string Url { get; set; }

        public JObject SanitizeDependencies(JObject originalObject)
        {
            JToken enabled = originalObject.SelectToken("Enabled");

            if (enabled == null || enabled.Type == JTokenType.Null || enabled.ToString().ToLower() == "false")
            {
                originalObject["MediaSubType"] = null;
                originalObject["MediaType"] = null;
                originalObject["Url"] = null;
            }
            else if (enabled.ToString().ToLower() == "true")
            {
                JToken mediaType = originalObject.SelectToken("MediaType");

                // Only an "image" MediaType, compared after lowering case, clears MediaSubType;
                // other types such as "video" keep it.
                if (mediaType != null && mediaType.Type != JTokenType.Null && mediaType.ToString().ToLower() == "image")
                {
                    originalObject["MediaSubType"] = null;
                }
            }
            return originalObject;
        }
    }
}
