/*
 * Settings holder for Ems that carries only a server URL string.
 */
namespace Crestron.Component.Models
{
    public class Ems
    {
        public string ServerUrl { get; set; }
    }
}
