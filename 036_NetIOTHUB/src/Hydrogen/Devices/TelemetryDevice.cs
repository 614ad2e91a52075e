/*
 * Standard device telemetry: a MergeAction, a Device model and an optional Notification on the
 * Telemetry base, with Stype set to Device at construction.
 */
using Crestron.CynolorMessage;
using Crestron.Component.Models;
using Crestron.Device.Models;

namespace Net.IOTHUB.Hydrogen.Devices
{
    public class TelemetryDevice : Telemetry
    {
        public MergeAction Action { get; set; }
        public Device Device { get; set; }

        public Notification Notification { get; set; }

        public TelemetryDevice()
        {
            Stype = PayloadSubTypeEnum.Device;
        }

    }
}
