/*
 * Defines four connection info modes; IPAddress is 0 and so is the default.
 */
namespace Crestron.Component.Models
{
    public enum ConnectionInfoMode
    {
        IPAddress,
        Host,
        HostAndDomain,
        Custom
    }
}
