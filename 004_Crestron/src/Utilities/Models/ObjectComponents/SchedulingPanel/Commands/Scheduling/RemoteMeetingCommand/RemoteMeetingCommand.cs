/*
 * A meeting command that names a meeting, its series master and a nonce. StringEnumConverter reads
 * and writes MeetingCommandType as its enum name rather than its number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.Utilities.Models.ObjectComponents.SchedulingPanel.Commands.Scheduling.RemoteMeetingCommand
{
    public class RemoteMeetingCommand
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public MeetingCommandType MeetingCommandType { get; set; }
        public string MeetingId { get; set; }
        public string MeetingSeriesMasterId { get; set; }
        public string Nonce { get; set; }
    }
}
