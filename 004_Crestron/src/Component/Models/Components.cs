namespace Crestron.Component.Models {
	using System;
	using Crestron.Utilities;
	using Newtonsoft.Json;

	/// <summary>
	/// Describes the identity and firmware of a device.
	/// </summary>
	public class DeviceInfo {

		/// <summary>
		/// The model of the device.
		/// </summary>
		public string Model { get; set; }

		/// <summary>
		/// The category of the device.
		/// </summary>
		public string Category { get; set; }

		/// <summary>
		/// The manufacturer of the device.
		/// </summary>
		public string Manufacturer { get; set; }

		/// <summary>
		/// The unique identifier.
		/// </summary>
		public string DeviceId { get; set; }

		/// <summary>
		/// The serial number for the device.
		/// </summary>
		public string SerialNumber { get; set; }

		/// <summary>
		/// Contains the name of the device.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The version of the firmware installed.
		/// </summary>
		public string DeviceVersion { get; set; }

		/// <summary>
		/// Indicates when the firmware was built.
		/// </summary>
		public string BuildDate { get; set; }

		/// <summary>
		/// A unique identifier for the device.
		/// </summary>
		public string DeviceKey { get; set; }

		/// <summary>
		/// Indicates why the device reset.
		/// </summary>
		public string RebootReason { get; set; }

		/// <summary>
		/// Contains information about the puf installed.
		/// </summary>
		public string PufVersion { get; set; }

		/// <summary>
		/// Indicates the MAC address of the device.
		/// </summary>
		public string MacAddress { get; set; }

		/// <summary>
		/// Modulates the overall model for specific variations.
		/// </summary>
		public string ModelSubType { get; set; }

		/// <summary>
		/// Version of the properties.
		/// </summary>
		public string Version { get; set; }
	}

	/// <summary>
	/// Provides common base for various components we are going to maintain.
	/// </summary>
	public class DevicePropertyDocument : ObjectVersion {

		/// <summary>
		/// The unique identifier of the object representing the device.
		/// </summary>
		public Guid? id { get; set; }

		/// <summary>
		/// The group of devices.
		/// </summary>
		public string cid { get; set; }

		/// <summary>
		/// The root component of the document.
		/// </summary>
		/// <example>distributedgateway, device, tsw760, tpmc10, tpmc10in, 1245lc, dm860n, 1352whatever, dgweatervisionconfig</example>
		public string PropertyType { get; set; }

		/// <summary>
		/// Allows for resource comparisons.
		/// </summary>
		[JsonProperty(PropertyName = "_etag")]
		public string ETag { get; set; }
	}
}
