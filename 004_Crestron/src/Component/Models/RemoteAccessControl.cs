using Crestron.Utilities;
using Newtonsoft.Json;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Both flags are nullable and independent. Nothing here requires confirmation before IsEnabled
    /// is set.
    /// </summary>
    [DatabaseDocument]
    public class RemoteAccessControl : DevicePropertyDocument
    {
        /// <summary>
        /// Indication if remote access is enabled.
        /// </summary>
        public bool? IsEnabled { get; set; }

        /// <summary>
        /// Is the user confirmed to enable remote access.
        /// </summary>
        public bool? UserConfirmationAccepted { get; set; }
    }
}
