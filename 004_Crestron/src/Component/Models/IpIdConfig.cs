/*
 * Holds a nullable 16-bit IP ID, used by CcdConfig.IpIdConfig.
 */
namespace Crestron.Component.Models
{
    public class IpIdConfig
    {
        public ushort? IpId { get; set; }
    }
}
