/*
 * Defines the base version of the screen-saver document: brightness, clock and date options, and
 * the four setting groups. Upscale returns its input unchanged. Downscale normalizes the input by
 * deserializing it into this type and serializing it again.
 */
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class ScreenSaver_2_0_0 : DevicePropertyDocument
    {
        public int? Brightness { get; set; }
        public bool? Is24HrClockEnabled { get; set; }
        public bool? IsEnabled { get; set; }
        public bool? IsDateEnabled { get; set; }
        public string DateFormat { get; set; }
        public string DateFormatOptionsName { get; set; }
        public string DateFormatOptionsVersion { get; set; }
        public ColorSettings ColorSettings { get; set; }
        public TextSettings TextSettings { get; set; }
        public TemperatureSettings TemperatureSettings { get; set; }
        public GeneralSettings GeneralSettings { get; set; }

        private const string CurrentVersion = "2.0.0";

        public virtual JObject Upscale(JObject originalObject)
        {
            // Returns the same instance it receives, so a caller that changes the result also
            // changes the input.
            return originalObject;
        }

        public virtual JObject Downscale(JObject originalObject)
        {
            var screenSaver = JsonConvert.DeserializeObject<ScreenSaver_2_0_0>(originalObject.ToString());
            // The result is a new JObject built from the typed object, not the input tree. Its
            // property values come from what Json.NET bound to this type.
            return JObject.Parse(JsonConvert.SerializeObject(screenSaver));
        }
    }
}
