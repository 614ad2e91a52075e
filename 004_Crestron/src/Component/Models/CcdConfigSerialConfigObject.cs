/*
 * Serial-port settings for CcdConfig_2_1_2.SerialConfig; baud rate and parity are strings, while
 * the bit counts are nullable ints.
 */
namespace Crestron.Component.Models
{
    public class CcdConfigSerialConfigObject
    {
        public string BaudRate;
        public string Parity;
        public int? DataBits;
        public int? StopBits;
        public string HardwareHandshaking;
        public string SoftwareHandshaking;
    }
}
