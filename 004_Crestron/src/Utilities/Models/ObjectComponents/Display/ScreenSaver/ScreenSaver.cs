using Crestron.Component.Models;

namespace Crestron.Utilities.Models.ObjectComponents.Display.ScreenSaver
{
    /// <summary>
    /// Brightness is an int with no range check here. Null leaves it unset, which is distinct from
    /// 0.
    /// </summary>
    public class ScreenSaver
    {
        /// <summary>
        /// Enable or Disable screen saver
        /// </summary>
        public bool? IsEnabled { get; set; }

        /// <summary>
        /// Enable or Disable 24 hr clock 
        /// </summary>
        public bool? Is24HrClockEnabled { get; set; }

        /// <summary>
        /// Display brightess
        /// </summary>
        public int? Brightness { get; set; }
    }
}
