/*
 * The base of the UcPresentationBox chain, declaring the firmware version and the connection
 * flags. Upscale returns its input unchanged, so the upward base calls stop here. Downscale does
 * not look at Version. It rebuilds the document as UcPresentationBox_2_0_0, so keys declared only
 * by later levels, such as SerialNumber and DeviceHardware, are dropped from the result.
 */
using System;
using Crestron.Component.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Utilities.Models.ObjectComponents.UcPresentationBox
{
    public class UcPresentationBox_2_0_0 : DevicePropertyDocument
    {
        
        private string CurrentVersion { get; } = "2.0.0";

        #region Device Operational Properties
        public string FirmwareVersion { get; set; }
        public bool? IsConnected { get; set; }
        public bool? UsbAConnected { get; set; }
        public bool? UsbCConnected { get; set; }
        public bool? HdmiConnected { get; set; }
        public bool? ByodActive { get; set; }
        #endregion

        #region Schema Version Upgrade & Downgrade
        public virtual JObject Upscale(JObject originalObject) {return originalObject;}

        public virtual JObject Downscale(JObject originalObject)
        {
            var updatedObject = JsonConvert.DeserializeObject<UcPresentationBox_2_0_0>(originalObject.ToString());
            return JObject.Parse(JsonConvert.SerializeObject(updatedObject));
        }
        #endregion
    }
}
