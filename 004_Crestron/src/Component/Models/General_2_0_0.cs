/*
 * Plain settings holder with language, room name and power control options, all as strings.
 */
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class General_2_0_0
    {
        public string Language { get; set; }

        [CaseSensitive]
        public string RoomName { get; set; }

        public string PowerControlOptions { get; set; }
    }
}
