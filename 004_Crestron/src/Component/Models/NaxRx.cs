/*
 * NAX audio receive document: stream limits, the count of subscribed streams and a string-keyed
 * dictionary of receive stream entries. Every value is nullable, so fields absent from the JSON
 * stay null.
 */
using Crestron.Utilities;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for all device NAX audio receive data.
    /// </summary>    
    [DatabaseDocument]
    public class NaxRx : DevicePropertyDocument
    {
        #region Readonly Properties               

        public int? MaxStreams { get; set; }

        public int? SubscribedStreams { get; set; }

        /// <summary>
        /// A single string, unlike the string arrays used as key lists in NaxSdp and NaxTx.
        /// </summary>
        public string RxStreamsCurrrentKeyList { get; set; }

        /// <summary>
        /// Keyed by string; each value holds one receive stream's settings and state.
        /// </summary>
        public Dictionary<string, RxStreamObject> NaxRxStreams{ get; set; }

        #endregion Readonly Properties
    }
    /// <summary>
    /// Session name, network address and port each appear twice, as a Requested and a Status field,
    /// next to encoding, encryption, start/stop and error fields.
    /// </summary>
    public class RxStreamObject
    {
        public bool? IsDisabled { get; set; }
        public string SessionNameRequested { get; set; }
        public string SessionNameStatus { get; set; }
        public string SessionId { get; set; }
        public string NetworkAddressRequested { get; set; }
        public string NetworkAddressStatus { get; set; }
        public int? PortRequested { get; set; }
        public int? PortStatus { get; set; }
        public bool? PtpClockMismatch { get; set; }
        public string EncodingFormat { get; set; }
        public int? EncodingSampleRate { get; set; }
        public int? BitRate { get; set; }
        public int? Channels { get; set; }
        public bool? IsEncryptionEnabled { get; set; }
        public bool? IsAutomaticInitiationEnabled { get; set; }
        /// <summary>
        /// StartRequested and StopRequested are separate nullable flags, so either, both or neither
        /// may be set.
        /// </summary>
        public bool? StartRequested { get; set; }
        public bool? StopRequested { get; set; }
        public string Status { get; set; }
        public string ErrorCode { get; set; }
        public string DiagnosticMessage { get; set; }
        public bool? ErrorMuteStatus { get; set; }
        public string StreamStatus { get; set; }
    }
}
