namespace Crestron.Component.Models.Components.Display.Lcd.Presets
{
    /// <summary>
    /// Defines the <see cref="Presets" />
    /// </summary>
    public class Presets
    {
        /// <summary>
        /// Gets or sets the High
        /// </summary>
        public int? HighLevel { get; set; }

        /// <summary>
        /// Gets or sets the Medium
        /// </summary>
        public int? MediumLevel { get; set; }

        /// <summary>
        /// Gets or sets the Low
        /// </summary>
        public int? LowLevel { get; set; }
    }
}
