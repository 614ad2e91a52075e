/*
 * Defines the App document model, which adds ConnectedDevices on top of App_2_6_0 and converts
 * JSON payloads between document versions. Upscale and Downscale read the payload's Version field
 * and return the payload untouched when Compare places it at or above 3.1.0. Otherwise they defer
 * to the base-class conversion; Upscale then round-trips the result through App.
 */
using System;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Azure.Documents;
using Crestron.Utilities.Models.ObjectComponents.App;

namespace Crestron.Component.Models
{
    /// <summary>
    /// App keeps control points relating to active mode and third-party applications. The document model keeps backward compatible with previous versions
    /// </summary>
    public class App : App_2_6_0
    {
        /// <summary>
        /// Private to this class, so base-class methods never see this threshold.
        /// </summary>
        string CurrentVersion = "3.1.0";

        /// <summary>
        /// Active Connected Devices.
        /// </summary>
        public Dictionary<string, AVFConnectedDevices> ConnectedDevices { get; set; }

        /// <summary>
        /// Upscale payload
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public override JObject Upscale(JObject originalObject)
        {
            // SelectToken gives null when there is no Version token, and the string cast then
            // yields null. IsNullOrEmpty sends that case to the conversion branch.
            var orignalVersion = (string)originalObject.SelectToken("Version");

            // Example: a payload with Version "3.1.0" compares equal (0) and is returned as the
            // same JObject instance, unconverted.
            if (!string.IsNullOrEmpty(orignalVersion) && CompareVersionsExtension.Compare(orignalVersion, CurrentVersion) >= 0)
                return originalObject;
            else
            {
                // The base result is turned into text and deserialized as App, which drops JSON
                // members App does not declare. It is then serialized back into a fresh JObject.
                var v1Obj = JsonConvert.DeserializeObject<App>(base.Upscale(originalObject).ToString());
                return JObject.Parse(JsonConvert.SerializeObject(v1Obj));
            }
        }

        /// <summary>
        /// downscale payload
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public override JObject Downscale(JObject originalObject)
        {
            var orignalVersion = (string)originalObject.SelectToken("Version");

            if (!string.IsNullOrEmpty(orignalVersion) && CompareVersionsExtension.Compare(orignalVersion, CurrentVersion) >= 0)
                return originalObject;
            else
            {
                // Below 3.1.0, the result is exactly what base.Downscale returns.
                var lowObject = base.Downscale(originalObject);

                return lowObject;
            }
        }

        /// <summary>
        /// Passes straight through to the base; this class adds no sanitizing rule for
        /// ConnectedDevices.
        /// </summary>
        public override JObject SanitizeDependencies(JObject originalObject)
        {
            originalObject = base.SanitizeDependencies(originalObject);
            return originalObject;
        }
    }
}
