/*
 * Newest Programs document model, at version 2.5.0, whose instances add a Restart flag. Upscale
 * and Downscale each read the JSON's Version: at or above 2.5.0 the document is re-read as
 * Programs directly, otherwise the inherited Programs_2_4_0 conversion runs first. Upscale then
 * assigns slot information before returning JSON.
 */
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class Programs : Programs_2_4_0
    {
        /// <summary>
        /// Compared part by part as numbers with the document's Version. Anything at or above it is
        /// treated as current.
        /// </summary>
        private string CurrentVersion = "2.5.0";

        /// <summary>
        /// List of program instances to be loaded.
        /// </summary>
        public Dictionary<string, ProgramInstanceObject> ProgramInstanceLibrary { get; set; }

        public override JObject Upscale(JObject originalObject)
        {
            string initiatedSettingsVersion = (string)originalObject.SelectToken("Version");

            if (!string.IsNullOrEmpty(initiatedSettingsVersion) && initiatedSettingsVersion.Compare(CurrentVersion) >= 0)
            {
                var currentSettingsObject = JsonConvert.DeserializeObject<Programs>(originalObject.ToString());
                // Wait blocks the calling thread until slot assignment finishes; a failure there
                // surfaces as an AggregateException.
                currentSettingsObject.AssignSlotInformation().Wait();
                return JObject.FromObject(currentSettingsObject);
            }
            else
            {
                // A version such as "2.4.9", or an empty or missing one, takes this path.
                var upscaledResponse = JsonConvert.DeserializeObject<Programs>(base.Upscale(originalObject).ToString());
                upscaledResponse.AssignSlotInformation().Wait();
                return JObject.Parse(JsonConvert.SerializeObject(upscaledResponse));
            }
        }

        public override JObject Downscale(JObject originalObject)
        {
            string initiatedSettingsVersion = (string)originalObject.SelectToken("Version");

            if (!string.IsNullOrEmpty(initiatedSettingsVersion) && initiatedSettingsVersion.Compare(CurrentVersion) >= 0)
            {
                var currentSettingsObject = JsonConvert.DeserializeObject<Programs>(originalObject.ToString());
                return JObject.FromObject(currentSettingsObject);
            }
            // Versions below 2.5.0, or an empty or missing one, go to the inherited downscale with
            // no slot step.
            return base.Downscale(originalObject);
        }
    }


    /// <summary>
    /// Instance shape used by the 2.5.0 library, adding a nullable Restart flag.
    /// </summary>
    public class ProgramInstanceObject : ProgramInstanceObject_2_4_0
    {
        public bool? Restart { get; set; }
    }
}
