/*
 * Base type carrying the Version string that the Ethernet converters compare against.
 */
namespace Crestron.Component.Models
{
    public class ObjectVersion
    {
        public string Version { get; set; }
    }
}
