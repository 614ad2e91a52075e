using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Connection details for the room PC. The port is nullable, so an unset port stays distinct
    /// from 0. The password carries the same Encrypt and Password markers as the SIP and calling
    /// passwords.
    /// </summary>
    public class SkypeRoom
    {
        /// <summary>
        /// Skype Room PC IP address.
        /// </summary>
        public string SkypeRoomPcAddress { get; set; }
        /// <summary>
        /// Skype Room PC port number.
        /// </summary>
        public int? SkypeRoomPcPort { get; set; }
        /// <summary>
        /// Skype Room PC username.
        /// </summary>
        [CaseSensitive]
        public string SkypeRoomPcUsername { get; set; }
        /// <summary>
        /// Skype Room PC password.
        /// </summary>
        [Encrypt, CaseSensitive, Password]
        public string SkypeRoomPcPassword { get; set; }
    }
}
