/*
 * Holds the camera properties shown to listeners as display strings, whose defaults mean no camera
 * is connected. Init resets them to disconnected values, and ToString gives a one-line summary for
 * traces.
 */
using System;


namespace Crestron.UtsSlaveMgr.Slaves.JabraSlave
{
    public class JabraCameraInfo
    {
        public string CurCameraName { set; get; } = "Not Connected";
        public string FirmwareVersion { set; get; } = "";
        public string SerialNumber { set; get; } = "";
        public string SdkVersion { set; get; } = "";
        public string DeviceName { set; get; } = "";
        public string AutoZoomMode { set; get; } = "";
        public string PeopleCount { set; get; } = "0";

        public string DeviceConnected { set; get; } = "0";

        /// <summary>
        /// Leaves DeviceConnected unchanged; callers set it separately.
        /// </summary>
        public void Init()
        {
            SdkVersion = "N/A"; SerialNumber = "N/A"; DeviceName = "Not Connected"; CurCameraName = "Not Connected"; FirmwareVersion = "N/A"; AutoZoomMode = "N/A"; PeopleCount = "0";
        }
        /// <summary>
        /// Prints CurCameraName, not DeviceName.
        /// </summary>
        public override string ToString()
        {
            return String.Format("Camera Sdk:{0}, SN:{1}, name:{2}, Fw:{3}, AZ:{4}, Pc:{5}, DC:{6}", SdkVersion, SerialNumber, CurCameraName, FirmwareVersion, AutoZoomMode, PeopleCount, DeviceConnected);
        }
    }
}
