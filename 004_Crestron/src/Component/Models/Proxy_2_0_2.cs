using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class Proxy_2_0_2 : DevicePropertyDocument
    {
        /// <summary>
        /// Used only by Downscale. It is compared component by component with the document's Version.
        /// </summary>
        private string CurrentVersion = "2.0.2";

        /// <summary>
        /// Is proxy enabled or disabled.
        /// Indication if proxy server is enabled.
        /// </summary>
        public bool? IsEnabled { get; set; }

        public HttpSettings HttpSettings { get; set; }

        public HttpsSettings HttpsSettings { get; set; }


        /// <summary>
        /// Upscales the response object + version.
        /// </summary>
        /// <param name="originalObject">Old process version's json format.</param>
        /// <returns>Returns Null if new version is required with specific data.
        /// Else returns default values + new default values/ Old response.</returns>
        public virtual JObject Upscale(JObject originalObject)
        {
            // Converts through Proxy whatever the Version is. The round trip drops properties that
            // Proxy does not declare.
            var upgradedSettingsObject = JsonConvert.DeserializeObject<Proxy>(originalObject.ToString());
            return JObject.FromObject(upgradedSettingsObject);
        }

        /// <summary>
        /// Downscales the response object + version.
        /// </summary>
        /// <param name="originalObject">Latest process version's json format.</param>
        /// <returns>Returns Null if new version is required with specific data.
        /// Else returns original response.</returns>
        public virtual JObject Downscale(JObject originalObject)
        {
            string initiatedSettingsVersion = (string)originalObject.SelectToken("Version");

            // A missing or empty Version, or one below "2.0.2", yields null.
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

        public JObject SanitizeDependencies(JObject originalObject)
        {
            JToken isEnabled = originalObject.SelectToken("IsEnabled");

            // When the proxy is off, both nested settings are nulled outright, so their own
            // clearing rules never run.
            if (isEnabled == null || isEnabled.Type == JTokenType.Null || isEnabled.ToString().ToLower() == "false")
            {
                originalObject["HttpSettings"] = null;
                originalObject["HttpsSettings"] = null;
            }
            else
            {
                // Any other IsEnabled value, not only true, counts as enabled.
                JToken httpSettings = originalObject.SelectToken("HttpSettings");

                if (httpSettings != null && httpSettings.Type != JTokenType.Null)
                {
                    // The instance only supplies the method, and clearing works on a copy of the
                    // token. HttpSettings must be a JSON object.
                    var documents = JsonConvert.DeserializeObject<HttpSettings>(httpSettings.ToString());
                    // FromObject builds a new JObject, so the change takes effect only through the
                    // assignment below.
                    JObject doc = documents.SanitizeDependencies(JObject.FromObject(httpSettings));
                    originalObject["HttpSettings"] = doc;
                }

                // Checked independently of HttpSettings, so either one may be absent.
                JToken httpsSettings = originalObject.SelectToken("HttpsSettings");

                if (httpsSettings != null && httpsSettings.Type != JTokenType.Null)
                {
                    var documents = JsonConvert.DeserializeObject<HttpsSettings>(httpsSettings.ToString());
                    JObject doc = documents.SanitizeDependencies(JObject.FromObject(httpsSettings));
                    originalObject["HttpsSettings"] = doc;
                }
            }
            return originalObject;
        }
    }
}
