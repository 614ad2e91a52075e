/*
 * Holds only a pairing status string, used by AirBoard.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.Component.Models
{
    public class Pairing
    {
        public string Status { get; set; }
    }
}
