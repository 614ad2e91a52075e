using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Sign-in details for an R25 calendar source. There is no dependency rule here.
    /// </summary>
    public class R25
    {
        #region Properties

        /// <summary>
        /// Gets or sets the SpaceId.
        /// </summary>
        public string SpaceId { get; set; }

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
