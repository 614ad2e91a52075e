namespace Crestron.Component.Models.Components.SchedulingPanel.Config.WorkHours
{
    /// <summary>
    /// Represents time settings for scheduling panel's  deision makings (e.g. what is considered business hours?).
    /// </summary>
    public class ScheduleTime
    {
        /// <summary>
        /// Gets or sets the value that determines if date range will be evaluated. If false, evaluation should be skipped and evaluation on second filter should start immediately.
        /// </summary>
        public bool? Enabled { get; set; }
        /// <summary>
        /// Gets or sets the value that specifies onTime
        /// </summary>
        public string OnTime { get; set; }
        /// <summary>
        /// Gets or sets the value that specifies offTime
        /// </summary>
        public string OffTime { get; set; }
        
        /// <summary>
        /// Works on this instance, unlike the JObject-based sanitizers elsewhere.
        /// </summary>
        public void SanitizeDependencies()
        {
            // A null Enabled counts as disabled. OnTime and OffTime are kept only when Enabled is
            // true.
            if (Enabled.HasValue == false || Enabled.Value == false)
            {
               OnTime = null;
               OffTime = null;
            }
        }
    }
}
