using Crestron.Component.Models.Components.SchedulingPanel.Config.WorkHours;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Defines the <see cref="WorkHours" />.
    /// </summary>
    public class WorkHours
    {
        /// <summary>
        /// Gets or sets the Monday.
        /// </summary>
        public ScheduleTime Monday { get; set; }

        /// <summary>
        /// Gets or sets the Tuesday.
        /// </summary>
        public ScheduleTime Tuesday { get; set; }

        /// <summary>
        /// Gets or sets the Wednesday.
        /// </summary>
        public ScheduleTime Wednesday { get; set; }

        /// <summary>
        /// Gets or sets the Thursday.
        /// </summary>
        public ScheduleTime Thursday { get; set; }

        /// <summary>
        /// Gets or sets the Friday.
        /// </summary>
        public ScheduleTime Friday { get; set; }

        /// <summary>
        /// Gets or sets the Saturday.
        /// </summary>
        public ScheduleTime Saturday { get; set; }

        /// <summary>
        /// Gets or sets the Sunday.
        /// </summary>
        public ScheduleTime Sunday { get; set; }

        /// <summary>
        /// This method sanitizes the schedule times of each day of the work hours.
        /// </summary>
        public void SanitizeDependencies()
        {
            // Each day is optional. A null day is skipped, not created. Each day is sanitized in
            // place, so nothing is returned.
            if (Monday != null)
                Monday.SanitizeDependencies();

            if (Tuesday != null)
                Tuesday.SanitizeDependencies();

            if (Wednesday != null)
                Wednesday.SanitizeDependencies();

            if (Thursday != null)
                Thursday.SanitizeDependencies();

            if (Friday != null)
                Friday.SanitizeDependencies();

            if (Saturday != null)
                Saturday.SanitizeDependencies();

            if (Sunday != null)
                Sunday.SanitizeDependencies();
        }
    }
}
