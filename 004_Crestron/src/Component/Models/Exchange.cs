using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Exchange sign-in. It holds basic credentials and modern-auth client details, and the
    /// sanitizer keeps only one set.
    /// </summary>
    public class Exchange
    {
        #region Properties

        /// <summary>
        /// Gets or sets the CalendarEmailAddress.
        /// </summary>
        public string CalendarEmailAddress { get; set; }

        /// <summary>
        /// Gets or sets the Domain.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets the ExchangeEwsUrl.
        /// </summary>
        public string ExchangeEwsUrl { get; set; }

        /// <summary>
        /// Gets or sets the Password.
        /// </summary>
        [Encrypt]
        [Password]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the Username.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the IsModernAuthEnabled.
        /// </summary>
        public bool? IsModernAuthEnabled { get; set; }

        /// <summary>
        /// Gets or sets the ClientId.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Gets or sets the TenantId.
        /// </summary>
        public string TenantId { get; set; }

        /// <summary>
        /// Gets or sets the ClientSecret.
        /// </summary>
        public string ClientSecret { get; set; }
                
        #endregion

        #region Public Methods

        /// <summary>
        /// This method sanitizes the dependencies of the Exchange object in JSON format
        /// installing null values for 'Config.Scheduling.Exchange.x' dependencies
        /// according to the 'IsModernAuthEnabled' value provided. Two values supported as on/off switches
        /// according to the semantic case conditions of the method. Sematic boolean false values
        /// for instance will poison its correlative dependencies with null values.
        /// </summary>
        /// <returns>
        /// Returns a fully sanitized JObject                
        /// </returns>
        public JObject SanitizeDependencies(JObject originalObject, string source)
        {
            // The parameter source only decides when this property is absent.
            var isModernAuthEnabled = originalObject.SelectToken("IsModernAuthEnabled");

            // An explicit false, or an absent flag with source "exchange", keeps basic credentials
            // and clears the modern-auth client details. The source match is case-sensitive.
            if ((isModernAuthEnabled != null && isModernAuthEnabled.ToString().ToLower() == "false") || (isModernAuthEnabled == null && source == "exchange"))
            {
                originalObject["ClientId"] = null;
                originalObject["TenantId"] = null;
                originalObject["ClientSecret"] = null;
            }
            else if ((isModernAuthEnabled != null && isModernAuthEnabled.ToString().ToLower() == "true") || (isModernAuthEnabled == null && source == "o365"))
            {
                originalObject["ExchangeEwsUrl"] = null;
                originalObject["Domain"] = null;
                originalObject["Username"] = null;
                originalObject["Password"] = null;
            }
            return originalObject;
        }

        #endregion
    }
}
