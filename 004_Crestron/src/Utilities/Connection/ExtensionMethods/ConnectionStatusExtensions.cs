namespace Crestron.Utilities.Connection.ExtensionMethods
{
    /// <summary>
    /// Extension methods class for the ConnectionStatus enum.
    /// </summary>
    public static class ConnectionStatusExtensions
    {

        /// <summary>
        /// Get the user-facing string value of an Enum. This will return the same string for ConnectionStatus.AtcOnline and ConnectionStatus.Online.
        /// </summary>
        /// <param name="value">The ConnectionStatus to return the user-facing value of.</param>
        /// <returns>The user-facing ConnectionStatus value of the enum passed in.</returns>
        public static string GetUserFacingValue(this ConnectionStatus value)
        {
            // The value must be a declared member that carries ConnectionDataAttribute. Otherwise
            // the attribute or field is null and a NullReferenceException is thrown.
            ConnectionDataAttribute attribute = value.GetAttributeFromEnum<ConnectionDataAttribute, ConnectionStatus>();
            return attribute.UserFacingValue;
        }

        /// <summary>
        /// Get the internal string key of the ConnectionStatus. This will return different string keys for ConnectionStatus.AtcOnline and ConnectionStatus.Online.
        /// </summary>
        /// <param name="value">The ConnectionStatus to return the internal value of.</param>
        /// <returns>The internal value of the ConnectionStatus passed in.  </returns>
        public static string GetStatusKey(this ConnectionStatus value)
        {
            // The same precondition applies as for GetUserFacingValue, and Online and AtcOnline
            // are expected to carry distinct keys here.
            ConnectionDataAttribute attribute = value.GetAttributeFromEnum<ConnectionDataAttribute, ConnectionStatus>();
            return attribute.StatusKey;
        }
    }
}
