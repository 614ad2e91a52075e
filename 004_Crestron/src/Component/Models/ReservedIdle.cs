/*
 * Holds idle-screen media settings for a reserved room and prunes their JSON form.
 * SanitizeDependencies clears all three media fields when the feature is off. When the feature is
 * on and the media is an image, it clears only the subtype. It returns the same JObject it
 * changed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Crestron.Component.Models
{
    public class ReservedIdle
    {  
        public bool? Enabled { get; set; }

        public string MediaSubType { get; set; }

        public string MediaType { get; set; }

        public string Url { get; set; }

        public JObject SanitizeDependencies(JObject originalObject)
        {
            var enabled = originalObject.SelectToken("Enabled");
            // A missing, null or textual false value counts as off. A value that is neither false
            // nor true, such as "yes", matches no branch and leaves every field as it is.
            if (enabled == null || enabled.Type == JTokenType.Null || enabled.ToString().ToLower() == "false")
            {
                originalObject["MediaSubType"] = null;
                originalObject["MediaType"] = null;
                originalObject["Url"] = null;
            }
            else if (enabled.ToString().ToLower() == "true")
            {
                var mediaType = originalObject.SelectToken("MediaType");
                if (mediaType != null && mediaType.Type != JTokenType.Null)
                {
                    // The comparison ignores case, so "Image" also clears MediaSubType; any other
                    // MediaType keeps it.
                    if (mediaType.ToString().ToLower() == "image")
                    {
                        originalObject["MediaSubType"] = null;
                    }
                }
            }

            return originalObject;
        }
    }
}
