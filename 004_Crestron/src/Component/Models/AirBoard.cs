/*
 * Stores AirBoard settings as a database document and clears settings that only apply when another
 * setting allows them. The LoginCode setter reads LoginCodeMode at the moment of assignment, so
 * LoginCodeMode must already be set or the code is lost. SanitizeDependencies applies similar
 * rules to a raw JSON object, editing it in place and returning it.
 */
using Crestron.Component.Models;
using Crestron.Utilities;
using Crestron.Utilities.Models.ObjectComponents.FeatureConfig;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class AirBoard : DevicePropertyDocument
    {

        public bool? IsEnabled { get; set; }

        public string Address { get; set; }

        public string ConnectionStatus { get; set; }

        public string LoginCodeMode { get; set; }

        private string _LoginCode;
        public string LoginCode
        {
            get
            {
                return _LoginCode;
            }
            set
            {
                // Keeps the value when LoginCodeMode is null, empty or "Fixed" in any case; with
                // any other mode the stored code becomes null.
                _LoginCode = string.IsNullOrEmpty(LoginCodeMode) || LoginCodeMode.Equals("Fixed", StringComparison.InvariantCultureIgnoreCase) ? value : null;
            }
        }

        public bool? ShowAsAvailableSource { get; set; }

        public ConnectionDisplayOptions ConnectionDisplayOptions { get; set; }
        public Pairing Pairing { get; set; }

        public JObject SanitizeDependencies(JObject originalObject)
        {
            JToken loginCodeMode = originalObject.SelectToken("LoginCodeMode");
            // Stricter than the setter: here a missing or null LoginCodeMode also clears
            // LoginCode, and only "fixed" in any case keeps it.
            if (loginCodeMode == null || loginCodeMode.Type == JTokenType.Null || loginCodeMode.ToString().ToLower() != "fixed")
            {
                originalObject["LoginCode"] = null;
            }

            JToken isEnabled = originalObject.SelectToken("IsEnabled");
            // Address survives only when IsEnabled is present and not false; a bool token prints
            // as "False", hence the lowercasing.
            if (isEnabled == null || isEnabled.Type == JTokenType.Null || isEnabled.ToString().ToLower() == "false")
            {
                originalObject["Address"] = null;
            }

            return originalObject;
        }
    }
}
