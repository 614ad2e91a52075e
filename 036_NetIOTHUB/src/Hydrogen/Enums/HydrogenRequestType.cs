/*
 * Request kinds stored in HydrogenRequestMsg.Type, with fixed integer values 0 to 4.
 */
namespace Net.IOTHUB.Hydrogen.Enums
{
    public enum HydrogenRequestType
    {
        GetState = 0,
        Telemetry = 1,
        HeartBeat = 2,
        Notification = 3,
        TelemetryCustom = 4
    }
}
