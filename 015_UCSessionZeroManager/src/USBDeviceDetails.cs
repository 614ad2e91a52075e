using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace UCSessionZeroManager
{
    /// <summary>
    /// Tells whether a USB device ID belongs to a device listed in
    /// %CRESTRON_ROOT%\Packages\Devices.json (the catalogue the USB manager uses), by VID and PID.
    /// </summary>
    public class USBDeviceDetails
    {
        private readonly List<string> m_Supported = new List<string>();

        public void init()
        {
            try
            {
                string file = Environment.GetEnvironmentVariable("CRESTRON_ROOT") + @"\Packages\Devices.json";
                foreach (JToken dev in JObject.Parse(File.ReadAllText(file))["USBDevices"])
                {
                    m_Supported.Add(("VID_" + dev["VID"] + "&PID_" + dev["PID"]).ToUpperInvariant());
                }
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "USBDeviceDetails", "Supported devices = " + m_Supported.Count);
            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "USBDeviceDetails", "Exception ex=" + ex.Message);
            }
        }

        public bool IsSupportedDevice(string deviceID)
        {
            Match m = Regex.Match(deviceID ?? "", @"VID_[0-9A-Fa-f]{4}&PID_[0-9A-Fa-f]{4}");
            return m.Success && m_Supported.Contains(m.Value.ToUpperInvariant());
        }
    }
}
