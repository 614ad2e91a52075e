/*
 * Telemetry message listing the ancillary devices to register.
 */
namespace Crestron.Component.Models
{
    using System.Collections.Generic;
    using Crestron.CynolorMessage;

    public class DevicesRegistrationRequest : Telemetry
    {
        /// <summary>
        /// List of objects ( Ancillary device information)
        /// </summary>
        public List<AncillaryDevice> Devices { get; set; }

        /// <summary>
        /// Fixes Type to Register and Stype to AncillaryDevices, so every new instance is tagged as
        /// an ancillary-device registration.
        /// </summary>
        public DevicesRegistrationRequest()
        {
            this.Type = Message.PayloadTypeEnum.Register;
            this.Stype = PayloadSubTypeEnum.AncillaryDevices;
        }

    }
}
