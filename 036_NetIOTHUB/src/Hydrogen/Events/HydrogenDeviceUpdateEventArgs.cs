/*
 * Event data pairing a MessageType with the updated device, which is typed as object, so its
 * concrete type is not fixed here.
 */
using System;
using Net.IOTHUB.Hydrogen.Enums;


namespace Net.IOTHUB.Hydrogen.Events
{
    public class HydrogenDeviceUpdateEventArgs:EventArgs 
    {
        public MessageType Type { get; set; }

        public object Device { get; set; }

        public HydrogenDeviceUpdateEventArgs(MessageType t,object v)
        {
            Type = t;
            Device = v;
        }
    }
}
