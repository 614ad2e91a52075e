using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{
    /// <summary>
    /// This class is meant to be a database document that would store all data about the Apps.
    /// It will inherit from DatabaseIdentifier, which will include an id and a device ID, which should get filled in by the setter classes.  All other fields will be able to be specified
    /// by the caller.  It will store Apps settings and runtime configuration.
    /// </summary>
    [DatabaseDocument]
    public class App_2_6_0 : DevicePropertyDocument
    {

        public Settings Config { get; set; }

        /// <summary>
        /// This property contains the objet for Run Time Members of App class.
        /// </summary>
        public RunTime RunTime { get; set; }

        /// <summary>
        /// Current schema Version
        /// </summary>
        private string CurrentVersion = "2.6.0";

        /// <summary>
        /// Upscale the incoming Json for version <= 2.5.0
        /// In 2.6.0 we have added new features
        /// So setting the default property for feature level support based on incoming Json
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public virtual JObject Upscale(JObject originalObject)
        {
            // first upscale all values, which will set any missing values to their defaults to make sure everything is correctly
            // upconverted in the latest format
            App originalObj = JsonConvert.DeserializeObject<App>((originalObject).ToString());


            // No version check here: any input is round-tripped through the App model, so the
            // result carries App's keys rather than this class's.
            return JObject.FromObject(originalObj);
        }

        /// <summary>
        /// This method is responsible for converting the device json to backward compatible device json.
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public virtual JObject Downscale(JObject originalObject)
        {
            var currentVersion = ((string)originalObject.SelectToken("Version"));

            // A document at 2.6.0 or later is returned unchanged. A null or empty Version goes on
            // to be downscaled.
            if (!string.IsNullOrEmpty(currentVersion) && (currentVersion.Compare(CurrentVersion) >= 0))
            {
                return originalObject;
            }

            // A document without Config is returned unchanged.
            var tmpConfig = originalObject.SelectToken("Config");

            if (tmpConfig != null)
            {
                Settings tmpConfObj = JsonConvert.DeserializeObject<Settings>((tmpConfig).ToString());

                // An explicit null Config gives a null object here and is left as it is.
                if (tmpConfObj != null)
                {
                    // The raw Config and the document's own Version go to Settings, which decides
                    // what to remove.
                    JObject tmpNestedObj = tmpConfObj.Downscale((JObject)tmpConfig, currentVersion);

                    // A null result keeps the original Config.
                    if (tmpNestedObj != null)
                        originalObject["Config"] = JObject.FromObject(tmpNestedObj);
                }

            }

            return originalObject;
        }

        /// <summary>
        /// Sanitizing Dependencies
        /// This method is used for supporting schema dependency 
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            var tmpConfig = originalObject.SelectToken("Config");

            if (tmpConfig != null)
            {
                Settings tmpConfObj = JsonConvert.DeserializeObject<Settings>((tmpConfig).ToString());

                if (tmpConfObj != null)
                {
                    tmpConfObj.SanitizeDependencies();
                    // Config is replaced by the typed object's JSON, so keys Settings does not
                    // declare are dropped.
                    originalObject["Config"] = JObject.FromObject(tmpConfObj);
                }
            }

            return originalObject;
        }
    }
}
