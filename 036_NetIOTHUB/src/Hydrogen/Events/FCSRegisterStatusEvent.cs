/*
 * Event data pairing a first contact registration status with a text message; the constructor sets
 * both, and they remain settable afterwards.
 */
using System;
using Net.IOTHUB.FCS;


namespace Net.IOTHUB.Hydrogen.Events
{
    public class FCSRegisterStatusEvent:EventArgs 
    {
        public FCS.DeviceRegistrationStatus eStatus { get; set; }

        public string StatusMessage { get; set; }

        public FCSRegisterStatusEvent(DeviceRegistrationStatus s,string m)
        {
            eStatus = s;
            StatusMessage = m;
        }
    }
}
