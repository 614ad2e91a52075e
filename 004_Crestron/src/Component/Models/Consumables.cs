using Crestron.Utilities;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Represents the document type for all display device Consumables data.
    /// </summary>
    [DatabaseDocument]   
    public class Consumables : DevicePropertyDocument
    {
        #region Readonly Properties

        /// <summary>
        /// Gets the Lamp in Consumables.
        /// </summary>
        public LampObject Lamp { get; set; }

        /// <summary>
        /// Gets the Filter(s) used to reduce quantity of particles circulating in HVAC equipment.
        /// </summary>
        public FilterObject Filter { get; set; }

        #endregion Readonly Properties
    }

    /// <summary>
    /// Lamp section of Consumables. Per-lamp status is kept in Lamps under string keys whose format
    /// this model does not fix.
    /// </summary>
    public class LampObject
    {
        /// <summary>
        /// Gets a flag indicating whether the lamp's hour status is supported or not.
        /// </summary>
        public bool? IsLampHourStatusSupported { get; set; }

        /// <summary>
        /// Gets the Lamps in Lamp.
        /// </summary>
        public Dictionary<string, LampsObject> Lamps { get; set; }
    }

    /// <summary>
    /// Status of one lamp. Every member is nullable, so a value the device does not report stays
    /// null instead of becoming 0 or false.
    /// </summary>
    public class LampsObject
    {
        /// <summary>
        /// Gets the hours the lamp has been used.
        /// </summary>
        public int? Hours { get; set; }

        /// <summary>
        /// Gets a flag indicating whether the lamp has detected an error.
        /// </summary>
        public bool? IsLampErrorDetected { get; set; }

        /// <summary>
        /// Gets a flag indicating whether the lamp has exceeded the maximum recommended hours of usage.
        /// </summary>
        public bool? IsLampMaxHoursExceeded { get; set; }

        /// <summary>
        /// Gets a flag indicating whether the lamp hour status is active.
        /// </summary>
        public bool? IsLampWarningActive { get; set; }
    }

    /// <summary>
    /// Filter section of Consumables. The status of each filter is kept in Filters under a string
    /// key.
    /// </summary>
    public class FilterObject
    {
        /// <summary>
        /// Gets the Filters in Filter.
        /// </summary>
        public Dictionary<string, FiltersObject> Filters { get; set; }
    }

    /// <summary>
    /// Status of one filter. Both flags stay null when not reported rather than defaulting to
    /// false.
    /// </summary>
    public class FiltersObject
    {
        /// <summary>
        /// Gets a flag indicating whether the filter has passed it's hourly usage and is due for replacement.
        /// </summary>
        public bool? IsFilterReplacementNeeded { get; set; }

        /// <summary>
        /// Gets a flag indicating whether the filter has detected airflow issues.
        /// </summary>
        public bool? IsAirFlowErrorDetected { get; set; }
    }
}
