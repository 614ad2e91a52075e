namespace Crestron.Component.Models
{
    using System;
    using Crestron.Utilities;
    using Crestron.Utilities.VersionComparison;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [DatabaseDocument]
    public class AirMedia_2_6_1 : AirMedia_2_6_0
    {
        /// <summary>
        /// Gets or sets the canvas limits and number of devices/end points able to connect to AirMedia
        /// </summary>
        public CanvasLimits CanvasLimits { get; set; }

        private string CurrentVersion = "2.6.1";
        /// <summary>
        /// A document that Compare ranks at 2.6.1 or higher is returned as the same instance, not a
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
            // Older steps run first. CanvasLimits is then added as null under default serializer
            // settings, and keys this model lacks are dropped.
            AirMedia_2_6_1 lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_6_1>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(lastAppicationJsonModel));
        }

        /// <summary>
        /// A matching version is reshaped to this model without calling the base. Missing or empty
        /// versions defer to the base.
        /// </summary>
        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            if (!string.IsNullOrEmpty(version))
            {
                if (version.Compare(CurrentVersion) >= 0)
                {
                    AirMedia_2_6_1 lastAppicationJsonModel = JsonConvert.DeserializeObject<AirMedia_2_6_1>(originalObject.ToString());
                    return JObject.FromObject(lastAppicationJsonModel);
                }
            }
            return base.Downscale(originalObject);
        }

        /// <summary>
        /// There is no dependency rule for CanvasLimits; only inherited rules apply.
        /// </summary>
        public override JObject SanitizeDependencies(JObject originalObject)
        {
            originalObject = base.SanitizeDependencies(originalObject);
            return originalObject;

        }
    }

    /// <summary>
    /// All limits are nullable ints with no range check here, so zero or negative values pass
    /// through as given. MaxNumberOfWindowsSupported is documented to override MaxNumberOfWindows,
    /// but this class does not apply that override.
    /// </summary>
    public class CanvasLimits
    {
        /// <summary>
        /// Gets or sets the maximum users that can be connected into a windowed view.
        /// </summary>
        public int? MaxUsersInConnectedView { get; set; }

        /// <summary>
        /// Gets or sets the maximum users that can be docked to window.
        /// </summary>
        public int? MaxUsersInDockedView { get; set; }

        /// <summary>
        /// Gets or sets the max number of windows currently permitted.
        /// </summary>
        public int? MaxNumberOfWindows { get; set; }

        /// <summary>
        /// Gets or sets the maximum simultaneous source connections.
        /// </summary>
        public int? MaxSourceConnections { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of windows supported by the hardware, firmware, or other limitations.
        /// </summary>
        /// <remarks>
        /// This property will override MaxNumberOfWindows 
        /// </remarks>
        public int? MaxNumberOfWindowsSupported { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of windows available when using Miracast.
        /// </summary>
        public int? MaxNumberOfWindowsWithMiracast { get; set; }
    }
}
