namespace Crestron.Component.Models
{
    /// <summary>
    /// Defines the <see cref="TimeOptions" />
    /// </summary>
    [Crestron.Utilities.DatabaseDocument]
    public class TimeOptions : DevicePropertyDocument
    {
        /// <summary>
        /// Gets or sets the TimeFormat
        /// </summary>
        public string TimeFormat
        {
            // Plain auto-properties with no validation; any string, including null, is stored as
            // given.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets DateFormat
        /// </summary>
        public string DateFormat
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets DateFormatOptionsName
        /// </summary>
        public string DateFormatOptionsName
        {
            // Paired with DateFormatOptionsVersion; nothing here keeps the two consistent.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets DateFormatOptionsVersion
        /// </summary>
        public string DateFormatOptionsVersion
        {
            get;
            set;
        }
    }
}
