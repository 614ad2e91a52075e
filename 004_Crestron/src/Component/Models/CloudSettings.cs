namespace Crestron.Component.Models {
	using System;
	using Crestron.Utilities;
	using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Contains settings for connected cloud based services.
    /// </summary>
    [DatabaseDocument]
	public class CloudSettings : DevicePropertyDocument {

		/// <summary>
		/// Gets or sets the Contains settings for SaaS service.
		/// </summary>
		public FusionCloud FusionCloud { get; set; }

		/// <summary>
		/// Gets or sets the Xio Director.
		/// </summary>
		public XioDirector XioDirector { get; set; }

        /// <summary>
        /// Sanitizes the FusionCloud and XioDirector objects when they are present.
        /// </summary>
        /// <param name="originalObject">The original deserialized component object.</param>
        public JObject SanitizeDependencies(JObject originalObject)
        {
            // Each section is sanitized independently. A section that is missing or JSON null is
            // left as sent.
            var fusionToken = originalObject.SelectToken("FusionCloud");
            if (fusionToken != null && fusionToken.Type != JTokenType.Null)
            {
               // The typed copy supplies the section's own SanitizeDependencies. That method works
               // on a JObject made from the request token and returns what replaces the section.
               var data = JsonConvert.DeserializeObject<FusionCloud>(fusionToken.ToString());
               var originalFusionObject = data.SanitizeDependencies(JObject.FromObject(fusionToken));
               originalObject["FusionCloud"] = originalFusionObject;
            }

            var XioToken = originalObject.SelectToken("XioDirector");
            if (XioToken != null && XioToken.Type != JTokenType.Null)
            {
                var data = JsonConvert.DeserializeObject<XioDirector>(XioToken.ToString());
                var originalXioObject = data.SanitizeDependencies(JObject.FromObject(XioToken));
                // Replaces the section in the same object that is returned to the caller.
                originalObject["XioDirector"] = originalXioObject;
            }
            return originalObject;
        }
    }
}
