using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    ///  <summary xml:lang="de">
    ///  Model for device property Localization
    ///  </summary>
    public class Localization : DevicePropertyDocument
    {
       // Variables
        ///  <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }
        ///  <summary>
        ///  Gets or sets language. Expects for example "en-US" for english, us 
        ///  </summary>
        public string Language { get; set; }
        
        /// <summary>
        /// Gets or sets the language options name.
        /// Last configured Language Options name
        /// </summary>
        public string LanguageOptionsName { get; set; }
        /// <summary>
        /// Gets or sets the language options version.
        /// Last configured Language Options version
        /// </summary>
        public string LanguageOptionsVersion { get; set; }
        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        public string Latitude { get; set; }
        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        public string Longitude { get; set; }        

        /// <summary>
        /// There is no version check; the document is only rebuilt as this type. It is virtual, so
        /// a derived level may override it.
        /// </summary>
        public virtual JObject Upscale(JObject originalObject)
        {
            // Properties not declared here or in DevicePropertyDocument are dropped by the
            // round-trip.
            Localization temp = JsonConvert.DeserializeObject<Localization>(originalObject.ToString());
            return JObject.FromObject(temp);
        }

        #region Version Control
        string CurrentVersion = "2.0.4";
        #endregion
    }
}
