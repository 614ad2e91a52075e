using System;
using Crestron.Utilities.Models.ObjectComponents;
using System.ComponentModel;
using Crestron.Utilities;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models {
    /// <summary>
    /// Represents the display settings of a device.
    /// </summary>
    public class Display : Display_2_4_0 {

		/// <summary>
		/// Gets or sets the touch screen dock settings.
		/// </summary>
		public DockSettings DockSettings { get; set; }

		public override JObject Upscale(JObject originalObject) {
			string version = (string)originalObject.SelectToken("Version");

			// Versions are compared part by part as numbers. "2.5.0" is below "2.6.0" and
			// is upscaled, while "2.6.0", "2.6.1" or "2.7.0" come back unchanged. A missing
			// Version is always upscaled.
			if(!string.IsNullOrEmpty(version) && version.Compare(this.CurrentVersion) >= 0) return originalObject;

			var data = JsonConvert.DeserializeObject<Display>(base.Upscale(originalObject).ToString());
			return JObject.Parse(JsonConvert.SerializeObject(data));
		}

		public override JObject Downscale(JObject originalObject) {
			string version = (string)originalObject.SelectToken("Version");

			// At or above 2.6.0 the document is still re-read as Display, so it returns in this
			// type's shape rather than as sent. Older documents go to the base.
			if(!string.IsNullOrEmpty(version) && version.Compare(this.CurrentVersion) >= 0) {
				var data = JsonConvert.DeserializeObject<Display>(originalObject.ToString());
				return JObject.Parse(JsonConvert.SerializeObject(data));
			}
			return base.Downscale(originalObject);
		}

		/// <summary>
		/// Private, so checks made in Display_2_4_0 never see this value.
		/// </summary>
		private string CurrentVersion = "2.6.0";

		public override JObject SanitizeDependencies(JObject originalObject)
		{
			var dockSettingsToken = originalObject.SelectToken("DockSettings");
			if (dockSettingsToken != null && dockSettingsToken.Type != JTokenType.Null)
			{
				// DockSettings has no dependent fields and is only round-tripped through its
				// model. A timeout outside 0 to 65535 does not fit ushort and makes
				// deserialization throw.
				var dockSettingsData = JsonConvert.DeserializeObject<DockSettings>(dockSettingsToken.ToString());
				
				
				originalObject["DockSettings"] = JObject.FromObject(dockSettingsData);
			}
				// Base sanitizing runs afterwards, on the object that already holds the rewritten
				// DockSettings.
				originalObject = base.SanitizeDependencies(originalObject);
			return originalObject;
		}
	}

	/// <summary>
	/// Dock settings.
	/// </summary>
	public class DockSettings
	{
		/// <summary>
		/// Specifies whether the touch screen is in a docked state.
		/// </summary>
		public bool? IsDocked { get; set; }
		/// <summary>
		/// Standby timeouts.
		/// </summary>
		public StandbyTimeouts StandbyTimeouts { get; set; }
	}

	/// <summary>
	/// Standby timeouts settings.
	/// </summary>
	public class StandbyTimeouts
	{
		/// <summary>
		/// Controls the standby timeout duration in seconds for touch screens in Bridge-control mode.
		/// </summary>
		public ushort? DockedStandbyTimeSeconds { get; set; }

		/// <summary>
		/// Controls the standby timeout duration in seconds for touch screens in Touch-control mode.
		/// </summary>
		public ushort? UnDockedStandbyTimeSeconds { get; set; }

		/// <summary>
		/// Controls the suspend timeout duration in seconds for touch screens.
		/// </summary>
		public ushort? UnDockedSuspendTimeSeconds { get; set; }
	}
}
