using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Only a calendar name, with no dependency rule.
    /// </summary>
    public class Google
    {
        #region Properties

        /// <summary>
        /// Gets or sets  the GoogleCalendarName
        /// </summary>
        public string GoogleCalendarName { get; set; }
        
        #endregion
    }
}
