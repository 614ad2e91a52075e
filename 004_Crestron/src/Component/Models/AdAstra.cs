using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Sign-in details for an AdAstra calendar source. There is no dependency rule here.
    /// </summary>
    public class AdAstra
    {
        #region Properties

        /// <summary>
        /// Gets or sets the RoomId.
        /// </summary>
        public string RoomId { get; set; }

        /// <summary>
        /// Gets or sets the ServerUrl.
        /// </summary>
        public string ServerUrl { get; set; }

        /// <summary>
        /// Gets or sets the Password.
        /// </summary>
        [Encrypt]
        [Password]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the Username.
        /// </summary>
        public string Username { get; set; }

        #endregion
    }
}
