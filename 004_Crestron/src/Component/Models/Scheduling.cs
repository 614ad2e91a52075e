using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Calendar source settings. Enable gates everything, Source picks the provider, and
    /// IsModernAuthEnabled picks the Exchange sign-in method.
    /// </summary>
    public class Scheduling
    {
        /// <summary>
        /// Gets or sets the Enable.
        /// </summary>
        public bool? Enable { get; set; }

        /// <summary>
        /// Gets or sets the scheduling source.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the EWS Url.
        /// </summary>
        public string ExchangeEwsUrl { get; set; }

        /// <summary>
        /// Gets or sets the Domain.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets the Username.
        /// </summary>
        [CaseSensitive]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the Password.
        /// </summary>
        [Encrypt]
        [Password]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the CalendarEmailAddress.
        /// </summary>
        public string CalendarEmailAddress { get; set; }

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
        /// Gets or sets the CalendarId.
        /// </summary>
        public string CalendarId { get; set; }

        /// <summary>
        /// This method sanitizes the dependencies of the object in question by installing null values
        /// for properties in dependencies according to the 'Source' and 'Enable' values provided.
        /// Sematic boolean false values for instance will poison its correlative dependencies
        /// with null values.
        /// </summary>
        public virtual void SanitizeDependencies()
        {
            // A null or false Enable clears every setting, Source included.
            if (Enable == null || !(bool)Enable)
            {
                Source = null;
                ExchangeEwsUrl = null;
                Domain = null;
                Password = null;
                CalendarEmailAddress = null;
                Username = null;
                IsModernAuthEnabled = null;
                ClientId = null;
                TenantId = null;
                CalendarId = null;
            }
            else if (string.IsNullOrEmpty(Source) || !Source.Equals("Exchange", StringComparison.InvariantCultureIgnoreCase))
            {
                ExchangeEwsUrl = null;
                Domain = null;
                Password = null;
                CalendarEmailAddress = null;
                Username = null;
                IsModernAuthEnabled = null;
                ClientId = null;
                TenantId = null;
            }
            else if (!string.IsNullOrEmpty(Source) && Source.Equals("Exchange", StringComparison.InvariantCultureIgnoreCase))
            {
                // A null IsModernAuthEnabled equals neither true nor false, so neither branch runs
                // and both credential sets are kept.
                if (IsModernAuthEnabled.Equals(true))
                {
                    ExchangeEwsUrl = null;
                    Domain = null;
                    Username = null;
                    Password = null;
                } 
                else if (IsModernAuthEnabled.Equals(false))
                {
                    ClientId = null;
                    TenantId = null;
                }   
            }
        }
    }
}
