using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Utilities.VersionComparison;


namespace Crestron.Component.Models
{
    /// <summary>
    /// Each level handles documents at or above its own version and hands older ones to its base.
    /// </summary>
    public class Programs_2_1_6: Programs_2_0_0
    {
        private string CurrentVersion = "2.1.6";

        /// <summary>
        /// List of program instances to be loaded.
        /// </summary>
        public Dictionary<string, ProgramInstanceObject_2_1_6> ProgramInstanceLibrary { get; set; }

        /// <summary>
        /// Upscales the response object + version. Overrides base behavior.
        /// </summary>
        /// <param name="originalObject">Old process version's json format.</param>
        /// <returns>Returns Null if new version is required with specific data.
        /// Else returns default values + new default values/ Old response.</returns>
        public override JObject Upscale(JObject originalObject)
        {
            string initiatedSettingsVersion = (string)originalObject.SelectToken("Version");

            // A null or empty Version goes to the else branch.
            if (!string.IsNullOrEmpty(initiatedSettingsVersion) && initiatedSettingsVersion.Compare(CurrentVersion) >= 0)
            {
                var currentSettingsObject = JsonConvert.DeserializeObject<Programs_2_1_6>(originalObject.ToString());
                if (currentSettingsObject.ProgramInstanceLibrary != null && currentSettingsObject.ProgramInstanceLibrary.Count > 0)
                {
                    // Only a property of each value changes, not the dictionary itself, so
                    // enumeration stays valid.
                    foreach (var instances in currentSettingsObject.ProgramInstanceLibrary)
                    {
                        if (instances.Value != null && instances.Value.ProgramDetails != null && !string.IsNullOrEmpty(instances.Value.ProgramDetails.ProgramFileHash))
                        {
                            // Splits into at most three parts, so "x_y_z_w" gives "x", "y" and
                            // "z_w".
                            string[] parseProgramFileHash = instances.Value.ProgramDetails.ProgramFileHash.Split(new char[] { '_' }, 3);
                            // With three parts the middle one is kept, so "x_y_z" becomes "y".
                            // With fewer parts the stored hash is left unchanged.
                            instances.Value.ProgramDetails.ProgramFileHash = parseProgramFileHash.Length == 3 ? parseProgramFileHash[1] : instances.Value.ProgramDetails.ProgramFileHash;
                        }
                    }
                }
                return JObject.FromObject(currentSettingsObject);
            }
            else
            {
                // The base chain runs first, and the hash is then derived from its result.
                var upscaledString = base.Upscale(originalObject).ToString();
                var upscaledResponse = JsonConvert.DeserializeObject<Programs_2_1_6>(upscaledString);

                if (upscaledResponse.ProgramInstanceLibrary != null && upscaledResponse.ProgramInstanceLibrary.Count > 0)
                {
                    foreach (var instances in upscaledResponse.ProgramInstanceLibrary)
                    {
                        if (instances.Value != null && instances.Value.ProgramDetails != null && !string.IsNullOrEmpty(instances.Value.ProgramDetails.UploadedProgram))
                        {
                            // Here the hash comes from UploadedProgram, not from an existing
                            // ProgramFileHash.
                            string[] parseUploadedProgramHash = instances.Value.ProgramDetails.UploadedProgram.Split(new char[] { '_' }, 3);
                            // With fewer than three parts the hash becomes an empty string, unlike
                            // the current-version branch, which keeps the old value.
                            instances.Value.ProgramDetails.ProgramFileHash = parseUploadedProgramHash.Length == 3 ? parseUploadedProgramHash[1] : string.Empty;
                        }
                    }
                }
                return JObject.FromObject(upscaledResponse);
            }
        }
        /// <summary>
        /// Downscales the response object + version. Overrides base behavior.
        /// </summary>
        /// <param name="originalObject">Latest process version's json format.</param>
        /// <returns>Returns Null if new version is required with specific data.
        /// Else returns original response.</returns>
        public override JObject Downscale(JObject originalObject)
        {
            string initiatedSettingsVersion = (string)originalObject.SelectToken("Version");

            // A null or empty Version goes to the base.
            if (!string.IsNullOrEmpty(initiatedSettingsVersion) && initiatedSettingsVersion.Compare(CurrentVersion) >= 0)
            {
                var currentSettingsObject = JsonConvert.DeserializeObject<Programs_2_1_6>(originalObject.ToString());
                return JObject.FromObject(currentSettingsObject);
            }
            else
            {
                return base.Downscale(originalObject);
            }
        }
    }
}
