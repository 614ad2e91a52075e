/*
 * Pairs a device model name with a pre-release flag.
 */
namespace Crestron.Utilities.CustomAuthorization.Models
{
    public class FWVisibility
    {
        public string Model { get; set; }
        public bool IsPreRelease { get; set; }
    }
}
