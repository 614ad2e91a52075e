using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.Component.Models
{   
    /// <summary>
    /// Touch screen background choice. It only has meaning while the feature switch is on.
    /// </summary>
    public class TouchScreenBackgrounds
    {
        /// <summary>
        /// Enable room button area custom background images
        /// </summary>
        public bool? EnableTouchScreenBackgrounds { get; set; }

        /// <summary>
        /// Background image selected for use on touch screen
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public TouchScreenBackgroundSelection? TouchScreenBackgroundSelection { get; set; }

        /// <summary>
        /// Sanitization of fields depending on other fields values
        /// </summary>
        public void SanitizeDependencies()
        {
            // Null counts as off. The selection is cleared unless EnableTouchScreenBackgrounds is
            // explicitly true.
            if(EnableTouchScreenBackgrounds == null || !EnableTouchScreenBackgrounds.Value)
                TouchScreenBackgroundSelection = null;
        }
    }
}
