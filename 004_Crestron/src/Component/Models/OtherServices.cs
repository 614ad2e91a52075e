/*
 * Two independent settings holders, each with a single server URL string.
 */
namespace Crestron.Component.Models
{
    public class Korbyt
    {
        public string ServerUrl { get; set; }
    }

    public class PepperDashConnect
    {
        public string ServerUrl { get; set; }
    }
}
