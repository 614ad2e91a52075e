/*
 * Moves a device-specific JSON document between versions: each direction returns it untouched when
 * its Version equals this class's version, and otherwise hands the work to the base class.
 */
namespace Crestron.Component.Models {
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	public class DeviceSpecific_2_0_1 : Crestron.Utilities.Models.ObjectComponents.DeviceSpecific.DeviceSpecific_2_0_0 {
		public string CourtesyNetworkPortStatus { get; set; }
		public override JObject Upscale(JObject originalObject) {
			string version = (string)originalObject.SelectToken("Version");

			if(version != null && version.Equals(CurrentVersion)) return originalObject;

			// The base result is passed through this type and serialized again, so the output
			// carries this class's members, CourtesyNetworkPortStatus among them.
			var data = JsonConvert.DeserializeObject<DeviceSpecific_2_0_1>(base.Upscale(originalObject).ToString());

			return JObject.Parse(JsonConvert.SerializeObject(data));
		}

		public override JObject Downscale(JObject originalObject) {
			string version = (string)originalObject.SelectToken("Version");

			if(version != null && version.Equals(CurrentVersion)) return originalObject;

			var data = base.Downscale(originalObject);
			return data;
		}

		private string CurrentVersion = "2.0.1";
	}
}
