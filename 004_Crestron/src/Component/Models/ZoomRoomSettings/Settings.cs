using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Crestron.Component.Models.ZoomRoomSettings
{
    /// <summary>
    /// Represents settings for a Zoom Room device.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Gets or sets the value indicating whether page flip is enabled.
        /// </summary>
        public bool? PageFlip { get; set; }

        /// <summary>
        /// Gets or sets the timeout mode.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public TimeoutModes? TimeoutMode { get; set; }

        /// <summary>
        /// Gets or sets the timeout, in minutes.
        /// </summary>
        public int? TimeoutInMinutes { get; set; }

        /// <summary>
        /// Expects the Settings object itself. The timeout fields are kept only when PageFlip is
        /// true.
        /// </summary>
        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            //Requires PageFlip
            JToken pageFlipToken = originalObject.SelectToken(nameof(PageFlip));
            // The value is compared as lower-case text, so a JSON false and a string "False" both
            // clear the timeouts. A missing or null PageFlip also clears them.
            if (pageFlipToken == null || pageFlipToken.Type == JTokenType.Null || pageFlipToken.ToString().ToLower() == false.ToString().ToLower())
            {
                originalObject[nameof(TimeoutMode)] = null;
                originalObject[nameof(TimeoutInMinutes)] = null;
            }
            // The same instance is changed in place and returned.
            return originalObject;
        }
    }
}
