/*
 * Base of the MsTeams chain: holds presence, sign-in and PIN/phone-lock settings, downscales by
 * round-tripping through this class, and clears PIN-related values when no locking option is on.
 */
using Crestron.Utilities;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class MsTeams_2_5_0 : DevicePropertyDocument
    {
        private string CurrentVersion = "2.5.0";

        public string TeamsPresence { get; set; }

        public string TeamsSignInAddress { get; set; }

        public string TeamsSignInPassword { get; set; }

        public bool? IsPinRequiredOnWake { get; set; }

        public string PinUnlockCode { get; set; }

        public bool? PhoneLock { get; set; }

        /// <summary>
        /// Last fallback of the chain: there is no Version check, and any input comes back in the
        /// 2.5.0 shape.
        /// </summary>
        public virtual JObject Downscale(JObject originalObject)
        {
            var newObj =
                Newtonsoft.Json.JsonConvert.DeserializeObject<MsTeams_2_5_0>(originalObject.ToString());

            return JObject.FromObject(newObj);
        }

        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            var isPinRequiredOnWakeToken = originalObject.SelectToken("IsPinRequiredOnWake");
            var phoneLockToken = originalObject.SelectToken("PhoneLock");

            // Clears only when at least one of the two flags is present and non-null and neither
            // is on. A flag counts as off when it is missing, null, or reads "false" in any letter
            // case. Example: {"IsPinRequiredOnWake":false,"PhoneLock":null} clears both values,
            // while {"PhoneLock":true}, or a document with neither flag, is left alone.
            if ((isPinRequiredOnWakeToken != null || phoneLockToken != null)
                && ((isPinRequiredOnWakeToken != null && isPinRequiredOnWakeToken.Type != JTokenType.Null) ||
                    (phoneLockToken != null && phoneLockToken.Type != JTokenType.Null))
                && (isPinRequiredOnWakeToken == null ||
                    isPinRequiredOnWakeToken.Type == JTokenType.Null ||
                    isPinRequiredOnWakeToken.ToString().ToLower() == "false")
                && (phoneLockToken == null ||
                    phoneLockToken.Type == JTokenType.Null
                    || phoneLockToken.ToString().ToLower() == "false"))
            {
                originalObject["PinUnlockCode"] = null;
                originalObject["PhoneLockWaitTimeMinutes"] = null;
            }

            return originalObject;
        }
    }
}
