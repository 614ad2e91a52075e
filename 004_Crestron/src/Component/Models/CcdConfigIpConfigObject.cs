/*
 * Address and nullable port number held in CcdConfig_2_1_2.IpConfig.
 */
namespace Crestron.Component.Models
{
    public class CcdConfigIpConfigObject
    {
        public string Address { get; set; }
        public int? IpPort { get; set; }
    }
}
