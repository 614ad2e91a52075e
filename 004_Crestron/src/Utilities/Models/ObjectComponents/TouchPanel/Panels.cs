/*
 * One touch panel entry: descriptive strings, an Ipid and an IsDeleted flag. Ipid is a plain
 * ushort, so it reads as 0 when the JSON omits it.
 */
namespace Crestron.Utilities.Models.ObjectComponents.TouchPanel
{
    public class Panels
    {
        public string Model { get; set; }
        public string Status { get; set; }
        public string Manufacturer { get; set; }
        public string DisplayName { get; set; }
        public ushort Ipid { get; set; }
        public string Type { get; set; }
        public bool? IsDeleted { get; set; }
    }
}
