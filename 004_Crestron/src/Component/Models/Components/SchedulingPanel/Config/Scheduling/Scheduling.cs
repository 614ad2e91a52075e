using System;
using Crestron.Component.Models.Components.SchedulingPanel.Config.Scheduling.Fusion;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace Crestron.Component.Models.Components.SchedulingPanel.Config.Scheduling
{
    /// <summary>
    /// Settings for scheduling
    /// </summary>
    public class Scheduling
    {
        /// <summary>
        /// Gets or sets the value that specifies scheduling source. 
        /// e.g. Fusion, Exchange, Google, R25
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the rate, in minutes, that monitoring services should use to connect to scheduling for scheduling information.
        /// </summary>
        public int? PollIntervalMinutes { get; set; }

        /// <summary>
        /// Gets or sets the value that determines if custom reservation time is enabled.
        /// </summary>
        public bool? CustomReservationTimeEnabled { get; set; }

        /// <summary>
        /// Gets or sets the settings for Fusion as scheduling source.
        /// </summary>
        public Crestron.Component.Models.Components.SchedulingPanel.Config.Scheduling.Fusion.Fusion Fusion { get; set; }

        /// <summary>
        /// Gets or sets the settings for Exchange as scheduling source.
        /// </summary>
        public Exchange Exchange { get; set; }

        /// <summary>
        /// Gets or sets the settings for Google as scheduling source.
        /// </summary>
        public Google Google { get; set; }

        /// <summary>
        /// Gets or sets the settings for R25 as scheduling source.
        /// </summary>
        public R25 R25 { get; set; }

        /// <summary>
        /// Gets or sets the settings for AdAstra as scheduling source.
        /// </summary>
        public AdAstra AdAstra { get; set; }

        /// <summary>
        /// Sanitize superfluous properties. Required by DeviceConfigService. 
        /// Clears the settings of every scheduling source other than the selected one.
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public JObject SanitizeDependencies(JObject originalObject)
        {
            // A missing or null Source leaves every source block untouched.
            JToken sourceToken = originalObject.SelectToken("Source");
            if (sourceToken != null && sourceToken.Type != JTokenType.Null)
            {
                // Lower-cased, so source names match regardless of case.
                switch (sourceToken.ToString().ToLower())
                {
                    // Only the selected source's block is kept; the other four are set to explicit
                    // JSON nulls.
                    case "fusion":
                        originalObject["Exchange"] = null;
                        originalObject["Google"] = null;
                        originalObject["R25"] = null;
                        originalObject["AdAstra"] = null;
                        // Fusion is the only source that gets a default block. SelectToken returns
                        // null only when the property is absent, so an explicit null Fusion is not
                        // replaced.
                        if (originalObject.SelectToken(nameof(Fusion)) == null)
                        {
                            // The default block has both flags off, e.g.
                            // {"FindButtonEnabled":false,"PushRegistrationEnabled":false}.
                            originalObject[nameof(Fusion)] = JObject.FromObject(new Crestron.Component.Models.Components.SchedulingPanel.Config.Scheduling.Fusion.Fusion()
                            { FindButtonEnabled = false, PushRegistrationEnabled = false });
                        }
                        break;
                    case "exchange":
                    // "o365" is treated as Exchange. The lower-cased source name is passed on so
                    // the Exchange rules can tell the two apart.
                    case "o365":    // Legacy is office 365 previously
                        originalObject["Fusion"] = null;
                        originalObject["Google"] = null;
                        originalObject["R25"] = null;
                        originalObject["AdAstra"] = null;
                        JToken exchangeToken = originalObject.SelectToken("Exchange");
                        // A missing or null Exchange block is left as it is; no default is added.
                        if (exchangeToken != null && exchangeToken.Type != JTokenType.Null)
                        {
                            JObject objectToken = Exchange.SanitizeDependencies(JObject.FromObject(exchangeToken), sourceToken.ToString().ToLower());
                            // The sanitized result replaces the Exchange property.
                            originalObject["Exchange"] = objectToken;
                        }
                        break;
                    // Google, R25 and AdAstra keep their own block unchanged and get no default
                    // when absent.
                    case "google":
                        originalObject["Exchange"] = null;
                        originalObject["Fusion"] = null;
                        originalObject["R25"] = null;
                        originalObject["AdAstra"] = null;
                        break;
                    case "r25":
                        originalObject["Exchange"] = null;
                        originalObject["Google"] = null;
                        originalObject["Fusion"] = null;
                        originalObject["AdAstra"] = null;
                        break;
                    case "adastra":
                        originalObject["Exchange"] = null;
                        originalObject["Google"] = null;
                        originalObject["R25"] = null;
                        originalObject["Fusion"] = null;
                        break;
                    // "none" clears all five source blocks.
                    case "none":
                        originalObject["Exchange"] = null;
                        originalObject["Google"] = null;
                        originalObject["R25"] = null;
                        originalObject["AdAstra"] = null;
                        originalObject["Fusion"] = null;
                        break;
                    // An unrecognised source is handled like "none", so a misspelled name drops
                    // every block.
                    default:
                        originalObject["Exchange"] = null;
                        originalObject["Google"] = null;
                        originalObject["R25"] = null;
                        originalObject["AdAstra"] = null;
                        originalObject["Fusion"] = null;
                        break;
                }
            }
            // The same instance is changed in place and returned.
            return originalObject;
        }
    }
}
