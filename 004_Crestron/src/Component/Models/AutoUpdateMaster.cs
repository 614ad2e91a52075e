namespace Crestron.Component.Models {
	using System;
	using System.Collections.Generic;
	using Crestron.Utilities;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;

	/// <summary>
	/// Represents the automated firmware update settings.
	/// </summary>
	[DatabaseDocument]
	public class AutoUpdateMaster : DevicePropertyDocument {

		/// <summary>
		/// Enables the automated firmware updates feature.Complies with Boolean.True.
		/// </summary>
		public bool? IsEnabled { get; set; }

		/// <summary>
		/// The path to the file which specifies all firmware updates. By default, this is maintained by a web application and is updated automatically.
		/// </summary>
		public string ManifestPath { get; set; }

		/// <summary>
		/// The path to the plugin catalog to use when checking for updates.
		/// </summary>
		public string PluginCatalogPath { get; set; }

		/// <summary>
		/// Allows automatic firmware updates to be sent over audiovisual connections.
		/// </summary>
		[DeviceReadonly]
		public bool? IsFWUpdateAllowed { get; set; }

		/// <summary>
		/// The version of the puf that was applied during the update.
		/// </summary>
		[DeviceReadonly]
		public string PUFVersion { get; set; }

		/// <summary>
		/// The credentials to use when reaching out to the ManifestUrl.
		/// </summary>
		public Credentials ServerCredentials { get; set; }

		/// <summary>
		/// The credentials to use for FTP connections on the device when PullSourcePath is pulling from a remote location.
		/// </summary>
		public Credentials DeviceCredentials { get; set; }

		/// <summary>
		/// Status information associated with the AutoUpdate process.
		/// </summary>
		[DeviceReadonly]
		public AutoUpdateStatus AutoUpdateStatus { get; set; }

		/// <summary>
		/// Indicates the frequency of checking of the manifest.
		/// </summary>
		public AutoUpdateSchedule AutoUpdateSchedule { get; set; }

		/// <summary>
		/// The device accessible path to the manifest file. Usually http based.
		/// </summary>
		public string InternalManifestPath { get; set; }

		/// <summary>
		/// Checks for updates immediately.
		/// </summary>
		public bool? ForceCheckNow { get; set; }

		/// <summary>
		/// Device-internal property.
		/// </summary>
		public bool? InternalCheckNow { get; set; }

		/// <summary>
		/// The actual result of applying firmware and plugin updates. Each applied update is recorded here so that it may be inspected after updates are complete.
		/// </summary>
		[DeviceReadonly]
		public UpdateResults UpdateResults { get; set; }

		/// <summary>
		/// Indicates if the APK version should be checked.
		/// </summary>
		public bool? CheckAPKUpdates { get; set; }

		/// <summary>
		/// Indicates if the firmware update manifest is sent.
		/// </summary>
		[DeviceReadonly]
		public bool? IsFWUpdateManifestSent { get; set; }

		/// <summary>
		/// Indicates if the update manifest is sent.
		/// </summary>
		[DeviceReadonly]
		public bool? IsUpdateSent { get; set; }

		/// <summary>
		/// Indicates if firmware updated has been done.
		/// </summary>
		[DeviceReadonly]
		public bool? IsDeviceAppliedFirmware { get; set; }
	}

	/// <summary>
	/// Represents the results of updated.
	/// </summary>
	public class UpdateResults {

		/// <summary>
		/// Collection of update events.
		/// </summary>
		public List<ResultList> ResultList { get; set; }
	}

	/// <summary>
	/// Defines result list.
	/// </summary>
	public class ResultList {

		/// <summary>
		/// Gets or sets the DeviceModel.
		/// </summary>
		public string DeviceModel { get; set; }

		/// <summary>
		/// Gets or sets the FileType.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public FileType? FileType { get; set; }

		/// <summary>
		/// Gets or sets the UpdateAction.
		/// </summary>
		public string UpdateAction { get; set; }

		/// <summary>
		/// Gets or sets the FileName.
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// Gets or sets the FileHash.
		/// </summary>
		public string FileHash { get; set; }

		/// <summary>
		/// Gets or sets the EstimatedActionDuration.
		/// </summary>
		public string EstimatedActionDuration { get; set; }

		/// <summary>
		/// Gets or sets the DownloadedTime.
		/// </summary>
		public string DownloadedTime { get; set; }

		/// <summary>
		/// Gets or sets the AppliedTime.
		/// </summary>
		public string AppliedTime { get; set; }

		/// <summary>
		/// Gets or sets the CompletedTime.
		/// </summary>
		public string CompletedTime { get; set; }

		/// <summary>
		/// Gets or sets the Result.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
        public EnumResult? Result { get; set; }

		/// <summary>
		/// Gets or sets the DestinationId.
		/// </summary>
		public string DestinationId { get; set; }

		/// <summary>
		/// Gets or sets the DetailedStatusList.
		/// </summary>
		public List<DetailedStatusList> DetailedStatusList { get; set; }

		/// <summary>
		/// Gets or sets the PreviousVersion.
		/// </summary>
		public string PreviousVersion { get; set; }

		/// <summary>
		/// Gets or sets the CurrentVersion.
		/// </summary>
		public string CurrentVersion { get; set; }
	}

	/// <summary>
	/// Defines detailed status list.
	/// </summary>
	public class DetailedStatusList {

		/// <summary>
		/// Gets or sets the ErrorCode.
		/// </summary>
		public string ErrorCode { get; set; }

		/// <summary>
		/// Gets or sets the ErrorText.
		/// </summary>
		public string ErrorText { get; set; }
	}

	/// <summary>
	/// Credentials for connections.
	/// </summary>
	public class Credentials {

		/// <summary>
		/// The username to use.
		/// </summary>
		public string UserName { get; set; }

		/// <summary>
		/// The password to use.
		/// </summary>
		[Encrypt]
		public string Password { get; set; }
	}

	/// <summary>
	/// Status information.
	/// </summary>
	public class AutoUpdateStatus {

		/// <summary>
		/// Gets or sets the AutoUpdateState.
		/// </summary>
		public string AutoUpdateState { get; set; }

		/// <summary>
		/// Gets or sets the LastManifestDownload.
		/// </summary>
		public DateTime? LastManifestDownload { get; set; }

		/// <summary>
		/// Gets or sets the LastManifestCheck.
		/// </summary>
		public DateTime? LastManifestCheck { get; set; }

		/// <summary>
		/// Gets or sets the ManifestCheckStatus.
		/// </summary>
		public string ManifestCheckStatus { get; set; }

		/// <summary>
		/// Gets or sets the LastError.
		/// </summary>
		public string LastError { get; set; }

		/// <summary>
		/// Gets or sets the CompletedDevices.
		/// </summary>
		public int? CompletedDevices { get; set; }

		/// <summary>
		/// Gets or sets the UpToDateDevices.
		/// </summary>
		public int? UpToDateDevices { get; set; }

		/// <summary>
		/// Gets or sets the DevicesWithFailedTransfers.
		/// </summary>
		public int? DevicesWithFailedTransfers { get; set; }

		/// <summary>
		/// Gets or sets the ManifestUrlReference.
		/// </summary>
		public string ManifestUrlReference { get; set; }

		/// <summary>
		/// Gets or sets the AutoUpdateStateId.
		/// </summary>
		public int? AutoUpdateStateId { get; set; }

		/// <summary>
		/// Gets or sets the NumberOfCompletedDevices.
		/// </summary>
		public int? NumberOfCompletedDevices { get; set; }

		/// <summary>
		/// Gets or sets the NumberOfUpToDateDevices.
		/// </summary>
		public int? NumberOfUpToDateDevices { get; set; }

		/// <summary>
		/// Gets or sets the NumberOfDevicesWithFailedTransfers.
		/// </summary>
		public int? NumberOfDevicesWithFailedTransfers { get; set; }

	}

	/// <summary>
	/// Defines Auto update schedule.
	/// </summary>
	public class AutoUpdateSchedule {

		/// <summary>
		/// Gets or sets the DayOfWeek.
		/// </summary>
		public string DayOfWeek { get; set; }

		/// <summary>
		/// Gets or sets the TimeOfDay.
		/// </summary>
		public string TimeOfDay { get; set; }

		/// <summary>
		/// Gets or sets the CheckInterval.
		/// </summary>
		public int? CheckInterval { get; set; }
	}
}
