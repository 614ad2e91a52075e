namespace Crestron.Component.Models.Components.Display.Lcd.AutoBrightness
{
    /// <summary>
    /// Represents AutoBrightness configuration of LCD.
    /// </summary>
    public class AutoBrightness
    {
        /// <summary>
        /// Gets or sets a value indicating whether auto brightness is on or off.
        /// </summary>
        public bool? IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the lowest lighting level that results in an adjustment- high number means bright (darkness does not qualify for an adjustment).
        /// </summary>
        public int? ThresholdValue { get; set; }
    }
}
