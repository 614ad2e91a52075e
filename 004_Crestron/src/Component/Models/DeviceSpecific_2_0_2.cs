/*
 * Adds two nullable flags to DeviceSpecific_2_0_1 and chains version conversion through it, with
 * the same shape as the parent: a matching Version returns the input as it is.
 */
namespace Crestron.Component.Models {
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	public class DeviceSpecific_2_0_2 : DeviceSpecific_2_0_1 {
		public bool? IsOemBoardHostLinkDetected { get; set; }
		public bool? IsTxOutConnected { get; set; }

		public override JObject Upscale(JObject originalObject) {
			string version = (string)originalObject.SelectToken("Version");

			// Only an exact match with "2.0.2" stops here; a missing Version or any other string,
			// higher ones included, runs through the parent chain.
			if(version != null && version.Equals(CurrentVersion)) return originalObject;

			var data = JsonConvert.DeserializeObject<DeviceSpecific_2_0_2>(base.Upscale(originalObject).ToString());

			return JObject.Parse(JsonConvert.SerializeObject(data));
		}

		public override JObject Downscale(JObject originalObject) {
			string version = (string)originalObject.SelectToken("Version");

			if(version != null && version.Equals(CurrentVersion)) return originalObject;

			var data = base.Downscale(originalObject);
			return data;
		}

		private string CurrentVersion = "2.0.2";
	}
}
