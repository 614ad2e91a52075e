/*
 * Digital input sensor entries with a friendly name and a port id, collected by Sensors in a
 * GenericDictionary keyed by string.
 */
using System.ComponentModel.DataAnnotations;
using Crestron.Component.Models;

namespace Crestron.Utilities.Models.ObjectComponents.DigitInSensor
{
    public class DigitInSensor : GenericDictionaryEntry
    {
        public string FriendlyName { get; set; }

        public string PortId { get; set; }
    }

    public class Sensors
    {
        public GenericDictionary<string, DigitInSensor> DigitInSensor { get; set; }
    }
}
