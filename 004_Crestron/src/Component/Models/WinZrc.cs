/*
 * Connection settings for the WinZrc PC: address, nullable port, and credentials marked
 * CaseSensitive; ThirdPartyApplications clears these settings unless Mode is WinZrc.
 */
using Crestron.Component.Models.ZoomRoomSettings;
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    public class WinZrc
    {
        #region WinZrc
        public string WinZrcPcAddress { get; set;}
        public int? WinZrcPcPort { get; set;}
        [CaseSensitive]
        public string WinZrcPcUsername { get; set;}
        /// <summary>
        /// The password also carries Encrypt and Password.
        /// </summary>
        [Encrypt]
        [CaseSensitive]
        [Password]
        public string WinZrcPcPassword { get; set;}

        #endregion
    }
}
