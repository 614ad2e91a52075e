/*
 * Three separate settings holders, each carrying only a server URL string.
 */
namespace Crestron.Component.Models
{
    public class CrestronGeneralWeb
    {
        public string ServerUrl { get; set; }
    }

    public class KardhamDigitalBuilding
    {
        public string ServerUrl { get; set; }
    }

    public class DoorTablet
    {
        public string ServerUrl { get; set; }
    }
}
