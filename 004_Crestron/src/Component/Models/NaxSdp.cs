/*
 * NAX audio SDP document: the number of detected streams, a key list and a string-keyed dictionary
 * describing each stream.
 */
using Crestron.Utilities;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for all device NAX audio SDP data.
    /// </summary>    
    [DatabaseDocument]
    public class NaxSdp : DevicePropertyDocument
    {
        #region Readonly Properties               

        public int? NumberOfStreamsDetected { get; set; }

        /// <summary>
        /// Held as an array of keys, unlike the single string NaxRx uses.
        /// </summary>
        public string[] SdpStreamsCurrentKeyList { get; set; }

        public Dictionary<string, NaxSdpStreamsOblect> NaxSdpStreams { get; set; }

        #endregion Readonly Properties
    }
    /// <summary>
    /// One detected stream's session, address, port, clock reference, channel count, encoding and
    /// encryption values, all nullable.
    /// </summary>
    public class NaxSdpStreamsOblect
    {
            public string SessionName { get; set; }
            public string SessionID { get; set; }
            public string NetworkAddress { get; set; }
            public int? Port { get; set; }
            public string TsRefClkValue { get; set; }
            public int? ChannelsNum { get; set; }
            public string EncodingFormat { get; set; }
            public int? EncodingSampleRate { get; set; }
            public int? BitRate { get; set; }
            public bool? IsEncryptionEnabled { get; set; }
    }
}
