/*
 * Port numbers for device communication services; each is nullable, so an unset port differs from
 * 0.
 */
namespace Crestron.Utilities.Models.ObjectComponents.CommunicationConfigration
{
    public class CommunicationConfigurationPorts
    {
        public int? CipPort { get; set; }

        public int? SecureCipPort { get; set; }

        public int? SshPort { get; set; }
        
        public int? WebPort { get; set; }

        public int? SecureWebPort { get; set; }
    }
}
