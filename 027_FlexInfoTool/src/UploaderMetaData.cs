using System.Collections.Generic;
using System.Net.Http.Headers;
using System;
using System.Text.RegularExpressions;
using System.Net.Http;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace FlexInfoTool {
    public class UploaderMetaData {
        GlobalVars GV;

        private Dictionary<String, String> PanelType =
            new Dictionary<string, string>() {
                {"MERCURY", "MERC"},
                {"MERCURY-X", "MERCX"},
                {"TSW-760", "X760"},
                {"TSW-1060", "X1060"},
                {"TS-1070", "X1070"},
                {"TS-770", "X770"}
            };

        public UploaderMetaData() {
            GV = GlobalVars.Instance;
        }

        public String GetFileName() {
            if (GV.UceRoomName == GV.UceSerialNo) {
                return ("UnknownRoom_" + GV.UceSerialNo + "_" +
                        GV.LogTime.CrestronTime + ".zip");
            }

            return (GV.UceRoomName + "_" + GV.UceSerialNo + "_" +
                    GV.LogTime.CrestronTime + ".zip");
        }

        public MetaDataJson GetMetaData() {
            try {
                MetaDataJson MetaData = new MetaDataJson() {
                    BoxPath =
                        $@"FlexData\{GV.UceClientAppMode}\{GV.UceMetaFolder}",
                    FileName = GetFileName(),
                    Tags = SetTags(),
                };
                return MetaData;
            } catch {
                return null;
            }
        }
        
        private List<String> SetTags() {
            List<string> Tags = new List<string>();
            Tags.Add("MT " + GV.UceModelType.ToString("g"));
            if (GV.UceImageLevel != null) {
                Tags.Add("ML " + GV.UceImageLevel);
            }
            Tags.Add($"FW {GV.UceFirmwareVerion}");
            Tags.Add("CONV " + GV.HdConvVersion.FPGA + "." +
                       GV.HdConvVersion.FW);

            Tags.Add("BIOS " + SetBiosVer());
            Tags.Add("WOS " + GV.UceWindowsBuild);
            Tags.Add("APPV " + GV.UceClientAppVersion);
            if (GV.UceConnectedCamera != null)
                Tags.Add("CAMV " + GV.UceConnectedCamera.Version);
            if (GV.UcSb1Ver != null) Tags.Add("SBV " + GV.UcSb1Ver);
            if (GV.RemoteClientList != null) {
                foreach (JsonClientData Panel in GV.RemoteClientList) {
                    string PanelName = String.Empty;
                    PanelType.TryGetValue(Panel.Name, out PanelName);
                    Tags.Add(PanelName + " " + Panel.Fw);
                }
            }

            return Tags;
        }

        private GlobalVars.UcModel SetProduct() {
            var Cmd = GV.UceInfoCommands.FirstOrDefault(c => c.Name == "ModelType");
            return (GlobalVars.UcModel) Cmd.Result;
        }

        private String SetBiosVer() {
            if (GV.UceBIOS.Length > 4) {
                string RegEx = @"(?<a>\d{4})(?<b>.\d{4})(?<c>.\d{4})(?<d>.\d{4})";
                string Result = String.Empty;
                var Match = Regex.Match(GV.UceBIOS, RegEx);
                for (var i = 1; i < Match.Groups.Count; i++) {
                    Result += Match.Groups[i].Value;
                }

                return Result;
            }

            return GV.UceBIOS;
        }
    }
    
    public class MetaDataJson
    {
        public string BoxPath { get; set; }

        public string FileName { get; set; }
    
        [JsonProperty("Tags", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Tags { get; set; }
    }
    
    public class MetaDataTags {
        [JsonProperty("M", NullValueHandling = NullValueHandling.Ignore)]
        public String Model { get; set; }

        [JsonProperty("SN", NullValueHandling = NullValueHandling.Ignore)]
        public String SerialNumber { get; set; }

        [JsonProperty("FW", NullValueHandling = NullValueHandling.Ignore)]
        public String UceVersion { get; set; }

        [JsonProperty("CONV", NullValueHandling = NullValueHandling.Ignore)]
        public String HdConv { get; set; }

        [JsonProperty("IQV", NullValueHandling = NullValueHandling.Ignore)]
        public String HuddlyIQVer { get; set; }

        [JsonProperty("SBV", NullValueHandling = NullValueHandling.Ignore)]
        public String SoundbarVer { get; set; }

        [JsonProperty("BIOS", NullValueHandling = NullValueHandling.Ignore)]
        public String BiosVer { get; set; }

        [JsonProperty("WOS", NullValueHandling = NullValueHandling.Ignore)]
        public String WindowsOS { get; set; }

        [JsonProperty("APPV", NullValueHandling = NullValueHandling.Ignore)]
        public String AppVer { get; set; }
    }
}
