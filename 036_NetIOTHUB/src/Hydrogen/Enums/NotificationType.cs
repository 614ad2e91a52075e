namespace Net.IOTHUB.Hydrogen.Enums
{
    /// <summary>
    /// Informational is the default, numbered 0.
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// Informational
        /// </summary>
        Informational,
        /// <summary>
        /// Maintenance, such as a reboot the device is about to make
        /// </summary>
        Maintenance,
    }
}
