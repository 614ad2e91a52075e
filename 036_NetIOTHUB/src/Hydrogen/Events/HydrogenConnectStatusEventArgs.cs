/*
 * Event data carrying one HydrogenConnectionStatus, set by the constructor and still settable
 * afterwards.
 */
using System;
using Net.IOTHUB.Hydrogen.Enums;


namespace Net.IOTHUB.Hydrogen.Events
{
    public class HydrogenConnectStatusEventArgs:EventArgs 
    {
        public HydrogenConnectionStatus Status { get; set; }

        public HydrogenConnectStatusEventArgs(HydrogenConnectionStatus s)
        {
            Status = s;
        }
    }
}
