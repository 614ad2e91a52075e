namespace Net.IOTHUB.Hydrogen.Enums
{
    /// <summary>
    /// Informational is the only value and the default, numbered 0.
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// Informational
        /// </summary>
        Informational,
    }
}
