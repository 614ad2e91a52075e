/*
 * Models a power controller's document. The root PowerController holds system, temperature, fault,
 * protection and ping-monitoring sections, a string-keyed outlet map, a CycleAllOutlets flag,
 * scheduling and metering. Scheduling maps string keys to ScheduleObject entries, each with a
 * time, recurrence fields and its own outlet map. Metering splits readings into one inlet and
 * per-outlet entries. Only the inlet carries thresholds for voltage, current, power and energy,
 * all four using the same ThresholdObject shape.
 */
using Crestron.Component.Models;
using System.Collections.Generic;

namespace Crestron.Utilities.Models.ObjectComponents.PowerController
{
    /// <summary>
    /// One schedule entry holds a time from Hours and Minutes, a RecurrencePattern with Day, a date
    /// from Year, Month and DayOfMonth, and weekday flags in Days. Nothing here checks that these
    /// agree or stay in range, so Hours 25 or Month 13 can be stored.
    /// </summary>
    public class ScheduleObject
    {
            public string LastRecalled { get; set; }

            public bool? IsEnabled { get; set; }

            public string Name { get; set; }

            public ushort? Hours { get; set; }

            public ushort? Minutes { get; set; }

            public string RecurrencePattern { get; set; }

            public string Day { get; set; }

            public Dictionary<string, ScheduleOutletObject> Outlets { get; set; }

            public ushort? Year { get; set; }

            public ushort? Month { get; set; }

            public ushort? DayOfMonth { get; set; }

            public DaysObject Days { get; set; }


    }

    public class DaysObject
    {
        public bool? IsMondayEnabled { get; set; }

        public bool? IsTuesdayEnabled { get; set; }

        public bool? IsWednesdayEnabled { get; set; }

        public bool? IsThursdayEnabled { get; set; }

        public bool? IsFridayEnabled { get; set; }

        public bool? IsSaturdayEnabled { get; set; }

        public bool? IsSundayEnabled { get; set; }
    }

    public class SchedulingObject
    {

            public Dictionary<string, ScheduleObject> Schedules { get; set; }
    }

    /// <summary>
    /// One threshold set holds Status and four plain limits, then the same four limits repeated per
    /// unit suffix (IndV, IncA, InW, InWh), plus four enable flags. All limits are ushort, so none
    /// can be negative and each tops out at 65535.
    /// </summary>
    public class ThresholdObject
    {
        public string Status { get; set; }

        public ushort? UpperWarning { get; set; }

        public ushort? UpperCritical { get; set; }

        public ushort? LowerWarning { get; set; }

        public ushort? LowerCritical { get; set; }

        public ushort? UpperWarningIndV { get; set; }

        public ushort? UpperCriticalIndV { get; set; }

        public ushort? LowerCrticalIndV { get; set; }

        public ushort? LowerWarningIndV { get; set; }

        public ushort? UpperWarningIncA { get; set; }

        public ushort? UpperCriticalIncA { get; set; }

        public ushort? LowerCrticalIncA { get; set; }

        public ushort? LowerWarningIncA { get; set; }

        public ushort? UpperWarningInW { get; set; }

        public ushort? UpperCriticalInW { get; set; }

        public ushort? LowerCrticalInW { get; set; }

        public ushort? LowerWarningInW { get; set; }

        public ushort? LowerCrticalInWh { get; set; }

        public ushort? LowerWarningInWh { get; set; }

        public ushort? UpperWarningInWh { get; set; }

        public ushort? UpperCriticalInWh { get; set; }

        public bool? IsUpperWarningEnabled { get; set; }

        public bool? IsUpperCriticalEnabled { get; set; }

        public bool? IsLowerCriticalEnabled { get; set; }

        public bool? IsLowerWarningEnabled { get; set; }
    }

    public class ThresholdsObject
    {

            public ThresholdObject Voltage { get; set; }

            public ThresholdObject Current { get; set; }

            public ThresholdObject Power { get; set; }

            public ThresholdObject Energy { get; set; }

    }

    /// <summary>
    /// Inlet readings appear both unsuffixed and unit-suffixed (VoltageIndV, CurrentIncA, PowerInW,
    /// EnegryInWh), along with a text form of energy. Only the inlet carries Thresholds.
    /// </summary>
    public class InletMeteringObject
    {

            public ushort? Voltage { get; set; }

            public ushort? CurrentIndA { get; set; }

            public ushort? Power { get; set; }

            public ushort? EnergyIndkWh { get; set; }

            public string EnergyInWhText { get; set; }

            public ThresholdsObject Thresholds { get; set; }

            public ushort? VoltageIndV { get; set; }

            public ushort? CurrentIncA { get; set; }

            public ushort? PowerInW { get; set; }

            public ushort? EnegryInWh { get; set; }
    }

    /// <summary>
    /// Outlet readings mirror the inlet without thresholds. Here PowerInW and EnergyInWh are
    /// strings, so they cannot be used in place of the inlet's ushort fields.
    /// </summary>
    public class OutletSpecificMeteringObject
    {
            public ushort? Voltage { get; set; }

            public ushort? CurrentIndA { get; set; }

            public ushort? Power { get; set; }

            public ushort? EnergyIndkWh { get; set; }

            public string EnergyInWhText { get; set; }

            public ushort? VoltageIndV { get; set; }

            public ushort? CurrentIncA { get; set; }

            public string PowerInW { get; set; }

            public string EnergyInWh { get; set; }

    }

    public class MeteringObject
    {

            /// <summary>
            /// ResetStats is a single flag for the whole metering section; none of these classes
            /// has a per-outlet reset field.
            /// </summary>
            public ushort? RefreshRateInSecs { get; set; }

            public bool? ResetStats { get; set; }

            public InletMeteringObject Inlet { get; set; }

            public Dictionary<string, OutletSpecificMeteringObject> Outlets { get; set; }

    }

    [DatabaseDocument]
    public class PowerController : DevicePropertyDocument
    {
        public SystemObject System { get; set; }

        public TemperatureSensorObject TemperatureSensor { get; set; }

        public FaultsObject Faults { get; set; }

        public bool? CycleAllOutlets { get; set; }

        public Dictionary<string, OutletPowerObject> Outlets { get; set; }

        public ProtectionObject Protection { get; set; }

        public PingMonitoringObject PingMonitoring { get; set; }

        public SchedulingObject Scheduling { get; set; }

        public MeteringObject Metering { get; set; }

        private string CurrentVersion = "2.0.0";
    }
}
