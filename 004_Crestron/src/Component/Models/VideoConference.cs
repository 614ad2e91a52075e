/*
 * Device property document for video-conferencing state. It holds standby state, SIP, H.323
 * gatekeeper, call settings, microphones and video sections, plus connected calls keyed by string.
 */
using Crestron.Utilities;
using Crestron.Utilities.Models.ObjectComponents.VideoConference;
using Crestron.Utilities.VersionComparison;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class VideoConference : DevicePropertyDocument
    {
        public string StandbyState { get; set; }
        
        public Sip Sip { get; set; }
        
        public Dictionary<string, CallDetails> ConnectedCalls { get; set; }
        
        public CallSettings CallSettings { get; set; }
        
        public Microphones Microphones { get; set; }
        
        public Video Video { get; set; }
        
        public H323Gatekeeper H323Gatekeeper { get; set; }
    }
}
