using System;
using System.Linq;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Crestron.Component.Models;

namespace Crestron.Component.Models
{
    /// <summary>
    /// This class is meant to be a database document that would store key based configurations of AirMedia Device
    /// This document is saved in both the device DB and the cloud DB from version 2.6.0 - Wireless Conferencing includes users wireless peripherals
    /// </summary>
    [DatabaseDocument]
    public class AirMedia_2_6_0 : AirMedia_2_4_8
    {
        /// <summary>
        /// Wireless Conferencing
        /// </summary>
        public WirelessConferencing WirelessConferencing { get; set; }

        /// <summary>
        /// Current schema Version
        /// </summary>
        private string CurrentVersion = "2.6.0";


        /// <summary>
        /// Default Constructor
        /// </summary>
        public AirMedia_2_6_0() : base()
        {
        }



        /// <summary>
        /// Upscale the incoming Json for version <= 2.5.0
        /// In 2.6.0 we have added new features
        /// So setting the default property for feature level support based on in put Json
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public override JObject Upscale(JObject originalObject)
        {
            var currentVersion = ((string)originalObject.SelectToken("Version"));

            // A document already at 2.6.0 or later is returned as it is. A missing Version counts
            // as older and goes through the whole upscale chain.
            if ((currentVersion != null) && (currentVersion.Compare(CurrentVersion) >= 0))
            {
                return originalObject;
            }

            // first upscale all values, which will set any missing values to their defaults to make sure everything is correctly
            // upconverted in the latest format
            AirMedia_2_6_0 airMedia = JsonConvert.DeserializeObject<AirMedia_2_6_0>((base.Upscale(originalObject)).ToString());


            // The base chain runs first, then the result is round-tripped through this model. Keys
            // this class does not declare are dropped, and missing ones, such as
            // WirelessConferencing from older documents, come back as null.
            return JObject.Parse(JsonConvert.SerializeObject(airMedia));
        }

        /// <summary>
        /// This method is responsible for converting the device json to backward compatible device json 
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public override JObject Downscale(JObject originalObject)
        {
            var currentVersion = ((string)originalObject.SelectToken("Version"));

            // Only a document at 2.6.0 or later is handled here. A null or empty Version, or an
            // older one, falls to the base Downscale.
            if (!string.IsNullOrEmpty(currentVersion) && (currentVersion.Compare(CurrentVersion) >= 0))
            {
                AirMedia_2_6_0 airMedia = JsonConvert.DeserializeObject<AirMedia_2_6_0>((originalObject).ToString());
                // Round-tripping through this model drops any key it does not declare.
                return JObject.FromObject(airMedia);
            }

            return (base.Downscale(originalObject));
        }

        /// <summary>
        /// Sanitizing Dependencies
        /// This method is used for supporting schema dependency 
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public override JObject SanitizeDependencies(JObject originalObject)
        {
            // 2.6.0 adds no dependency rules of its own, so only the base rules apply.
            originalObject = base.SanitizeDependencies(originalObject);

            return originalObject;
        }

    }



    public class AvailableAdaptersEntry
    {
        public bool? IsEnabled { get; set; }
    }

    public class WirelessAccessPointSettings
    {
        public string Ssid { get; set; }

        [Password]
        [Encrypt]
        public string PskKey { get; set; }

        public string WifiFrequencyBand { get; set; }

        public bool? AutoLaunchAirMediaLandingPageIsEnabled { get; set; }

        public string ActiveSsid { get; set; }
    }

    /// <summary>
    /// Configuration and Status are plain names in this namespace, so another type with either name
    /// there would clash with these.
    /// </summary>
    public class WirelessConferencing
    {
        public Configuration Configuration { get; set; }
        public Status Status { get; set; }
    }

    public class Configuration
    {
        /// <summary>
        /// All flags here are nullable, so a missing key reads as null, not false.
        /// </summary>
        public bool? IsPeripheralStatusHidden { get; set; }

        public bool? IsEnabled { get; set; }
        public string QualityMode { get; set; }

        /// <summary>
        /// Signed int with no range enforced in this model.
        /// </summary>
        public int? PeripheralVolume { get; set; }

        public bool? PeripheralMute { get; set; }

        public bool? IsPeripheralVolumeSupported { get; set; }
    }

    public class Status
    {
        public bool? IsPeripheralBlocked { get; set; }
        public string PeripheralBlockedReason { get; set; }

        public bool? IsMicInUse { get; set; }
        public bool? IsMicDetected { get; set; }
        public string MicManufacturer { get; set; }
        public string MicModel { get; set; }

        public bool? IsSpeakerInUse { get; set; }
        public bool? IsSpeakerDetected { get; set; }
        public string SpeakerManufacturer { get; set; }
        public string SpeakerModel { get; set; }

        public bool? IsCameraInUse { get; set; }
        public bool? IsCameraDetected { get; set; }
        public string CameraManufacturer { get; set; }
        public string CameraModel { get; set; }
        public string CameraResolution { get; set; }

        public string ConferencingStatus { get; set; }
    }

}
