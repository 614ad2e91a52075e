using Crestron.Utilities;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{


    ///  <summary>
    ///  Model for device property volume
    ///  </summary>
    [DatabaseDocument]
    public class Volume : DevicePropertyDocument
    {   
        
        #region Variables

        // Variables
        ///  <summary >
        ///  Gets or sets VolumeLevelPercent
        ///  </summary>
        public int? VolumeLevelPercent {get;set;}
        ///  <summary >
        ///  Gets or sets IsVolumeFeedbackSupported
        ///  </summary>
        public bool? IsVolumeFeedbackSupported { get; set; }
        ///  <summary >
        ///  Gets or sets IsVolumeControlSupported  
        ///  </summary>
        public bool? IsVolumeControlSupported { get; set; }
        ///  <summary >
        ///  Gets or sets IsMuted  
        ///  </summary>
        public bool? IsMuted { get; set; }
        ///  <summary >
        ///  Gets or sets IsMuteFeedbackSupported  
        ///  </summary>
        public bool? IsMuteFeedbackSupported { get; set; }
        ///  <summary >
        ///  Gets or sets IsDiscreteMuteSupported  
        ///  </summary>
        public bool? IsDiscreteMuteSupported { get; set; }

        #endregion

        /// <summary>
        /// Clears VolumeLevelPercent unless IsMuted is present and not true. Changes the given
        /// object in place and returns that same object.
        /// </summary>
        public JObject SanitizeDependencies(JObject originalObject)
        {
            var isMutedToken = originalObject.SelectToken("IsMuted");

            // The JSON boolean true has the text "True", which matches after lowering, as does the
            // string "TRUE". A false value keeps the level.
            if(isMutedToken == null || isMutedToken.Type == JTokenType.Null || isMutedToken.ToString().ToLower() == "true")
            {
                originalObject["VolumeLevelPercent"] = null;
            }

            return originalObject;
        }
    }
}
