/*
 * Holds the last known camera facts as strings, each defaulting to "N/A", filled mostly by
 * DeviceInfo through its static devState instance. It can be reset with Init, written out as JSON,
 * and partly refreshed from JSON.
 */
using System;
using Huddly.Sdk;
using Huddly.Sdk.Models;
using Huddly.Sdk.Extensions;
using Newtonsoft.Json;


namespace HuddlyDotNetSrv
{
    public class DeviceState
    {
        public IDevice mDevice;

        public string ConnectionState                 { get; set; } = "N/A";
        public string SerialNumber                    { get; set; } = "N/A";
        public string Manufacturer                    { get; set; } = "N/A";
        public string UUID                            { get; set; } = "N/A";
        public string Model                           { get; set; } = "N/A";
        public string Name                            { get; set; } = "N/A";
        public string SoftwareVersion                 { get; set; } = "N/A";
        public string DeviceFrwVersion                { get; set; } = "N/A";
        public string UsbAdapterFwVersion             { get; set; } = "N/A";
        public string CameraFwVersion                 { get; set; } = "N/A";
        public string SupportedFramingModes           { get; set; } = "N/A";
        public string AutoFramingMode                 { get; set; } = "N/A";
        public string CollectDeviceLogs              { get; set; } = "N/A";
        public string IsFrmUpdateAvailable            { get; set; } = "N/A";
        public string UpdateFirmware                  { get; set; } = "N/A";

        /// <summary>
        /// Puts every string property back to "N/A" so values from a previous device don't carry
        /// over; mDevice is not reset.
        /// </summary>
        public void Init()
        {
            ConnectionState       = "N/A";
            SerialNumber          = "N/A";
            Manufacturer          = "N/A";
            UUID                  = "N/A";
            Model                 = "N/A";
            Name                  = "N/A";
            SoftwareVersion       = "N/A";
            DeviceFrwVersion      = "N/A";
            UsbAdapterFwVersion   = "N/A";
            CameraFwVersion       = "N/A";
            SupportedFramingModes = "N/A";
            AutoFramingMode       = "N/A";
            CollectDeviceLogs     = "N/A";
            IsFrmUpdateAvailable  = "N/A";
            UpdateFirmware        = "N/A";
        }

        /// <summary>
        /// Labels and values are joined with no separators, giving one continuous line.
        /// </summary>
        public string PrintStates()
        {
            return
                $"SerialNumber: {SerialNumber}" +
                $"SerialNumber: {SerialNumber}" +
                $"Manufacturer: {Manufacturer}" +
                $"Model: {Model}" +
                $"Name: {Name}" +
                $"SoftwareVersion: {SoftwareVersion}";
        }
        
        public string Serialize()
        {
            // Uses Json.NET's default settings, which include each public property and the public
            // mDevice field.
            return JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Only CameraFwVersion and Manufacturer are taken from the incoming JSON, and every other
        /// field keeps its current value. Malformed JSON is logged and leaves the object unchanged.
        /// </summary>
        public void DeSerialize(string str)
        {
            try { 
                DeviceState deviceStateNew = JsonConvert.DeserializeObject<DeviceState>(str);

                CameraFwVersion = deviceStateNew.CameraFwVersion;
                Manufacturer    = deviceStateNew.Manufacturer;
            } 
            catch (Exception e)
            {
                CSaveMessages.Log("[DeSerialize] Exception caught, error msg:" + e.Message);
            }
        }
    }
}
