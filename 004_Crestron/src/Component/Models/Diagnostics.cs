using Crestron.Utilities.Models.ObjectComponents.Diagnostics;
using System.ComponentModel;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for all display device Diagnostics data.
    /// </summary>    
    [DatabaseDocument]
    public class Diagnostics : DevicePropertyDocument
    {
        /// <summary>
        /// Private field, so Json.NET does not write it by default and derived types cannot read
        /// it.
        /// </summary>
        private string CurrentVersion = "2.1.0";

        #region Readonly Properties

        /// <summary>
        /// Gets the diagnostic information about device network.
        /// </summary>
        public Network Network { get; set; }

        /// <summary>
        /// Gets the diagnostic information about device region.
        /// </summary>
        public string Region { get; set; }

        /// <summary>
        /// Gets the diagnostic information of WhoResult.
        /// </summary>
        public string WhoResult { get; set; }

        /// <summary>
        /// Gets the diagnostic information of ping tool.
        /// </summary>
        public Ping Ping { get; set; }

        #endregion Readonly Properties
    }
}
