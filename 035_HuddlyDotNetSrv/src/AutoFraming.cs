/*
 * Wraps framing-mode changes for one device. A mode name given as text is checked against the
 * FramingMode enum and handed to DeviceInfo.SetFramingMode. The mode is then read back from the
 * shared DeviceInfo.devState, which that call updates on success. Progress lines go out through
 * the static AutoFramingEvent, so every instance shares the same subscribers.
 */
using System;
using System.Threading.Tasks;
using Huddly.Sdk;
using Huddly.Sdk.Models;


namespace HuddlyDotNetSrv
{
    public class AutoFraming
    {
        public delegate void AutoFramingHandler(string message);
        public static event AutoFramingHandler AutoFramingEvent;
        private static void SendMsg(string str)
        {
            AutoFramingEvent?.Invoke(str);
        }

        private string mMode = "";
        private IDevice mDevice;
        public AutoFraming()
        {

        }
        public AutoFraming(IDevice device, string mode)
        {
            mMode = mode;
            mDevice = device;
        }
        public void Init(IDevice device, string newMode)
        {
            mDevice = device;
            mMode   = newMode;
        }
        public string GetSupportedModes()
        {
            return DeviceInfo.devState.SupportedFramingModes;
        }
        public string GetCurrentMode()
        {
            return DeviceInfo.devState.AutoFramingMode;
        }
        /// <summary>
        /// Enum.IsDefined matches member names case-sensitively, so an unknown or wrongly cased
        /// name changes nothing and the old mode is returned. Any SDK exception is logged, and the
        /// returned text is still read from devState.
        /// </summary>
        public async Task<string> SetNewModeAsync(string newMode)
        {
            SendMsg($"Supported AutoFraming modes: " + GetSupportedModes());
            SendMsg($"Before AutoFraming mode: " + GetCurrentMode());
            // Set the new AutoFraming mode
            try
            {
                if (Enum.IsDefined(typeof(FramingMode), newMode))
                {
                    FramingMode newEnumValue = Enum.Parse<FramingMode>(newMode);
                    await DeviceInfo.SetFramingMode(mDevice, newEnumValue);
                }
            }
            catch (Exception e)
            {
                CSaveMessages.Log("SetNewModeAsync Exception: " + e.Message);
            }

            return GetCurrentMode();
        }
    }

}
