namespace Crestron.Component.Models
{
    using System;
    using Crestron.Utilities;
    using Crestron.Utilities.VersionComparison;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [DatabaseDocument]
    public class AirMedia_2_4_5 : AirMedia_2_4_1
    {

        /// <summary>
        /// Gets or sets a → Enables or disables Wi-Fi and Ethernet Discovery Mode.
        /// </summary>
        /// <value>
        /// Set enable/disable.
        /// </value>
        /// <remarks>
        /// Default value is determines by the product LineEntry in the DCP file.
        /// If this property appears in the Value response, you can SET this property, regardless of the DefaultDiscoveryState in the LineEntry.
        /// If this property does not appear in the Value response, you cannot set it to a non-default level.
        /// This property is similar to buttonEnable, ie: to set: { "Discovery" : { "IsDiscoveryEnabled" : false} } . To restore the nominal value : { "Discovery" : { "IsDiscoveryEnabled" : null} }
        /// To turn off Discovery, this value must be set to false. Null means do not change the value.
        /// Portal will not have any effect regardless of the setting of IsDiscoveryEnabled.
        /// </remarks>
        public bool? IsDiscoveryEnabled { get; set; }
        private string CurrentVersion = "2.4.5";
        /// <summary>
        /// A document that Compare ranks at 2.4.5 or higher is returned as the same instance, not a
        /// copy.
        /// </summary>
        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (version != null)
            {
                if (version.Compare(CurrentVersion) >= 0)
                    return originalObject;
            }
            // Older documents gain IsDiscoveryEnabled as null through this round trip. Per its
            // remarks, null means the device value is left unchanged, so the upscale does not turn
            // Discovery off.
            AirMedia_2_4_5 lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_4_5>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(lastAppicationJsonModel));
        }

        /// <summary>
        /// From 2.4.5 up, the document is reshaped here and the base is skipped. Lower, missing or
        /// empty versions go to the base.
        /// </summary>
        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version))
            {
                if (version.Compare(CurrentVersion) >= 0)
                {
                    AirMedia_2_4_5 lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_4_5>(originalObject.ToString());
                    return JObject.FromObject(lastAppicationJsonModel);
                }
            }
            return base.Downscale(originalObject);
        }

        /// <summary>
        /// There is no dependency rule for IsDiscoveryEnabled; only inherited rules apply.
        /// </summary>
        public override JObject SanitizeDependencies(JObject originalObject)
        {
            originalObject = base.SanitizeDependencies(originalObject);
            return originalObject;
        }
    }
}
