/*
 * NAX audio transmit document: PTP and SAP flags, stream counts, a key list and a string-keyed
 * dictionary of transmit streams.
 */
using Crestron.Utilities;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for all device NAX audio transmit data.
    /// </summary>    
    [DatabaseDocument]
    public class NaxTx : DevicePropertyDocument
    {
        #region Readonly Properties               

        public bool? IsSapDisbaled { get; set; }

        public bool? IsPtpMasterActive { get; set; }

        public int? PtpPriority { get; set; }

        /// <summary>
        /// Newtonsoft matches names case-insensitively when reading, but serializes this property
        /// as "maxStreams".
        /// </summary>
        public int? maxStreams { get; set; }

        public int? ActiveStreams { get; set; }

        public string TsRefClkValue { get; set; }

        public string[] TxStreamsCurrentKeyList { get; set; }

        public Dictionary<string,TxStreamObject> NaxTxStreams { get; set; }

        #endregion Readonly Properties
    }
}
