/*
 * Extends the DeviceSpecific chain to 2.0.3 with one flag: an exact Version match returns the
 * input, and otherwise the parent converts it first.
 */
namespace Crestron.Component.Models {
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	public class DeviceSpecific_2_0_3 : DeviceSpecific_2_0_2 {
		public bool? IsAm100JoinCompatibilityModeEnabled { get; set; }

		public override JObject Upscale(JObject originalObject) {
			string version = (string)originalObject.SelectToken("Version");

			if(version != null && version.Equals(CurrentVersion)) return originalObject;

			var data = JsonConvert.DeserializeObject<DeviceSpecific_2_0_3>(base.Upscale(originalObject).ToString());

			return JObject.Parse(JsonConvert.SerializeObject(data));
		}

		public override JObject Downscale(JObject originalObject) {
			string version = (string)originalObject.SelectToken("Version");

			if(version != null && version.Equals(CurrentVersion)) return originalObject;

			var data = base.Downscale(originalObject);
			return data;
		}

		/// <summary>
		/// Each class keeps its own private CurrentVersion, so this class's checks compare against
		/// "2.0.3" while the base calls use the parent's value.
		/// </summary>
		private string CurrentVersion = "2.0.3";
	}
}
