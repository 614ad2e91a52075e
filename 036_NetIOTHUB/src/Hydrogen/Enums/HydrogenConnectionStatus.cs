/*
 * Connection states for the hub link, reported through HydrogenConnectStatusEventArgs.
 */
using Crestron.Net.Messages.Direct;
using Net.IOTHUB.FCS;
 

namespace Net.IOTHUB.Hydrogen.Enums
{
    public enum HydrogenConnectionStatus
    {
        Connected,
        Disconnected_Retrying,
        Disconnect ,
        UnableToConnect ,
        ReRegister
    }

}
