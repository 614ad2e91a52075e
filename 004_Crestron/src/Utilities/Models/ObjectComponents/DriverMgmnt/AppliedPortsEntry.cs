/*
 * Per-port entry with an optional flag for whether it is applied.
 */
namespace Crestron.Utilities.Models.ObjectComponents.DriverMgmnt
{
public class AppliedPortsEntry
    {
        public bool? IsApplied { get; set; }
    }
}
