using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using static FlexInfoTool.UceDeviceInfo;

namespace FlexInfoTool
{
    /// <summary>
    /// Turns the results of GlobalVars.GetUceDeviceInfo into the version report (JsonStub), copies
    /// the main values onto GlobalVars for the uploader and the zip name, and writes the report as
    /// VersionInfo.json in the results folder or as text for the version window.
    /// </summary>
    public class VersionInfo
    {
        public const string FileName = "VersionInfo.json";

        private readonly ErrorLogger ErrorLog;
        private readonly GlobalVars GV = GlobalVars.Instance;

        public string VersionInfoString { get; private set; } = string.Empty;

        public VersionInfo() : this(null) { }

        public VersionInfo(ErrorLogger ErrorLog)
        {
            this.ErrorLog = ErrorLog;
        }

        public JsonStub GetVersionInfo()
        {
            var Account = Result<RoomAcctInfo>("RoomInformation");
            var AppInfo = Result<AppInfo>("ClientAppVer");
            var Windows = Result<WindowsVersion>("WindowsOsInfo");

            GV.UceSerialNo = Result<string>("SerialNumber");
            GV.UceImageLevel = Result<string>("ImageLevel");
            GV.UceSoftwareVersion = Result<Version>("CrestronAppVer")?.ToString();
            GV.UceBIOS = Result<string>("BIOS");
            GV.UceBaseBoardProduct = Result<string>("BaseBoardProduct");
            GV.UceIntelVideo = Result<string>("IntelVideo");
            GV.UceIntelLan = Result<string>("IntelLan");
            GV.UceHostname = Result<string>("Hostname");
            GV.UceCultureInfo = Result<string>("CultureInfo");
            GV.UceRoomName = string.IsNullOrEmpty(Account?.RoomName) ? GV.UceSerialNo : Account.RoomName;
            GV.UceTenantName = Account?.TenantName;
            GV.UceNetworkAdapterInfo = Result<List<JsonNetworkAdapterInfo>>("NetworkAdapterInfo");
            GV.UceAudioDevices = Result<JsonAudioDevices>("AudioDevices");
            GV.UceConnectedCamera = Result<JsonCameraInfo>("CameraInfo");
            GV.UceContentCamera = Result<JsonContentCameraInfo>("ContentCameraInfo");
            GV.UceMetaFolder = Result<string>("MetaDataFolder");
            GV.UcePanelFirmware = Result<List<string>>("InetpubFiles");
            GV.UceDriveInfo = Result<List<JsonDrivePartitionInfo>>("DrivePartitions");
            GV.UcPrVersion = Result<JsonUcPrVer>("UcPrInfo");
            GV.HdConvVersion = Result<JsonHdConvVer>("HdConvVer");
            GV.UceNetworkInfo = new JsonNetworkInfo { Hostname = GV.UceHostname, NetworkAdapterInfo = GV.UceNetworkAdapterInfo };

            return new JsonStub
            {
                Version = GV.InfoToolVersion ?? "default",
                infoGeneral = new JsonGeneral
                {
                    Model = GV.UceModelInfo?.ModelName,
                    SerialNum = GV.UceSerialNo,
                    Mode = AppInfo?.AppMode.ToString(),
                    CCS400Ver = GV.UceSoftwareVersion,
                    ImageLvl = GV.UceImageLevel,
                    RoomName = GV.UceRoomName,
                    TenantName = GV.UceTenantName,
                    CultureInfo = GV.UceCultureInfo
                },
                infoNetwork = GV.UceNetworkInfo,
                infoDevices = new JsonConnectedDevices
                {
                    cameraInfo = GV.UceConnectedCamera,
                    contentCameraInfo = GV.UceContentCamera,
                    audioDevices = GV.UceAudioDevices,
                    hdConv = GV.HdConvVersion,
                    UcPr = GV.UcPrVersion,
                    RemDisplays = GV.RemoteClientList
                },
                infoVersion = new JsonVersionInfo
                {
                    BIOS = GV.UceBIOS,
                    BaseBoardProduct = GV.UceBaseBoardProduct,
                    WindowsOS = Windows?.OS,
                    WindowsBuild = Windows?.Build,
                    AppVer = AppInfo?.AppVersion,
                    IntelVideo = GV.UceIntelVideo,
                    IntelLan = GV.UceIntelLan,
                    Packs = Result<Dictionary<string, string>>("CrestronPacks"),
                    InetPubFirmware = GV.UcePanelFirmware
                },
                infoDisplays = Result<List<string>>("ConnectedDisplays"),
                infoPower = Result<Dictionary<string, string>>("PowerSettings"),
                infoDrivePartition = GV.UceDriveInfo
            };
        }

        public void BuildJsonFile(JsonStub Stub)
        {
            try
            {
                File.WriteAllText(Path.Combine(GV.ResultsLocation, FileName), JsonConvert.SerializeObject(Stub, Formatting.Indented));
            }
            catch (Exception ex)
            {
                ErrorLog?.Add(ex, "Error writing " + FileName);
            }
        }

        public void BuildJsonString(JsonStub Stub)
        {
            VersionInfoString = JsonConvert.SerializeObject(Stub, Formatting.Indented);
        }
    }
}
