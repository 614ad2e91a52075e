using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    public class ParentInfo : DevicePropertyDocument
    {
        /// <summary>
        /// Compared with the document's Version part by part as numbers, so it must keep the same
        /// dotted form.
        /// </summary>
        private readonly string CurrentVersion = "2.0.0";

        /// <summary>
        /// Location where program is to be loaded / updated.
        /// </summary>
        public string ProgramLocation { get; set; }

        /// <summary>
        /// Unique CID across the site/land/program.
        /// e.g. R1-I2POOEC097D7E: First 10 digits are formed by ProgramTypeName+"-"+IPID of the Parent Program.
        ///                    Next 6 digits are the last 6 chars of the ControlSystemUDID.
        ///                    Last 6 digits are registeration code given by Parent Touchscreen.
        /// </summary>
        [DeviceReadonly]
        public string ParentCid { get; set; }

        /// <summary>
        /// Downscales the response object + version.
        /// </summary>
        /// <param name="originalObject">Latest process version's json format.</param>
        /// <returns>Returns Null if new version is required with specific data.
        /// Else returns original response.</returns>
        public virtual JObject Downscale(JObject originalObject)
        {
            // Throws if originalObject is null. A missing Version token yields null.
            string initiatedSettingsVersion = (string)originalObject.SelectToken("Version");

            // A missing or empty Version, or one below "2.0.0", makes the method return
            // null.
            if (!string.IsNullOrEmpty(initiatedSettingsVersion) && initiatedSettingsVersion.Compare(CurrentVersion) >= 0)
            {
                return originalObject;
            }
            else
            {
                originalObject = null;
            }

            return originalObject;
        }

    }

}
