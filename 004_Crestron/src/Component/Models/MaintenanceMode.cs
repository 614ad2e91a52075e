/*
 * Pairs an on/off flag with a whole-minute threshold, both nullable.
 */
namespace Crestron.Component.Models
{
    public class MaintenanceMode
    {
        public bool? IsEnabled { get; set; }
        public int? ThresholdMinutes { get; set; }
    }
}
