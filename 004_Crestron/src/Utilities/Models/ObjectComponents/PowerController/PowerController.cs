/*
 * Data shapes for a power controller's state and settings, with no logic of their own.
 * ProtectionObject groups the current and voltage settings. PingMonitoringObject nests its rules
 * by string key, and each rule holds its own string-keyed addresses and outlets, so one address is
 * reached as Rules[key].Addresses[key]. Every scalar member is nullable, so a member that is never
 * set stays null instead of becoming false or 0. Nested objects and dictionaries also stay null
 * until they are assigned.
 */
using System;
using System.Collections.Generic;

namespace Crestron.Utilities.Models.ObjectComponents.PowerController
{
    public class SystemObject
    {
        /// <summary>
        /// This is a ushort?, so the model can carry only whole, non-negative readings from 0 to
        /// 65535.
        /// </summary>
        public ushort? TempInC { get; set; }
    }

    /// <summary>
    /// A sensor reading together with its warning settings. Its TempInC is a separate member from
    /// the one on SystemObject.
    /// </summary>
    public class TemperatureSensorObject
    {
        public ushort? TempInC { get; set; }

        public bool? IsSensorConnected { get; set; }

        public bool? IsWarningEnabled { get; set; }

        /// <summary>
        /// Like TempInC, this is a non-negative whole number. This type never compares the two
        /// values.
        /// </summary>
        public ushort? WarningThreshold { get; set; }

        public ushort? WarningIntervalInMins { get; set; }

        public bool? IsWarningActive { get; set; }
    }

    /// <summary>
    /// Independent fault flags. Nothing here stops several of them from being true at once, and a
    /// null flag is distinct from an explicit false.
    /// </summary>
    public class FaultsObject
    {
        public bool? IsWiringFaultDetected { get; set; }

        public bool? IsSurgeCompromised { get; set; }

        public bool? IsOverVoltageFaultDetected { get; set; }

        public bool? IsUnderVoltageFaultDetected { get; set; }

        public bool? IsOverCurrentFaultDetected { get; set; }

        public bool? IsNetworkDeviceNotDetected { get; set; }

        public bool? IsI2CBusStuck { get; set; }

        public bool? IsSlaveControllerNotReachable { get; set; }

        public bool? IsSlaveControllerMalfunction { get; set; }

        public bool? IsOutletPowerStateInconsistent { get; set; }
    }

    /// <summary>
    /// Both cut-off values are ushort?, so neither one can hold a fractional or negative amount.
    /// </summary>
    public class ProtectionCurrentObject
    {
        public bool? IsLastOutletDisabled { get; set; }

        public ushort? OverCurrentCutOffAmps { get; set; }

        public ushort? OverCurrentCutOffIncA { get; set; }
    }

    public class ProtectionVoltageObject
    {
        public ushort? UnderVoltageCutoff { get; set; }

        public ushort? OverVoltageCutoff { get; set; }

        public bool? IsVoltageInRange { get; set; }

        public bool? ResetVoltageProtection { get; set; }

        public ushort? UnderVoltageCutoffIndV { get; set; }

        public ushort? OverVoltageCutoffIndV { get; set; }
    }

    public class ProtectionObject
    {
        public ProtectionCurrentObject Current { get; set; }

        public ProtectionVoltageObject Voltage { get; set; }
    }

    /// <summary>
    /// IsOn and IsOnStatus are separate nullable flags, and the model keeps no rule that they
    /// agree.
    /// </summary>
    public class OutletPowerObject
    {
        public string Name { get; set; }

        public bool? IsFullControlEnabled { get; set; }

        public bool? IsOn { get; set; }

        public bool? IsDisabledByFault { get; set; }

        public bool? CycleOutlet { get; set; }

        public ushort? PowerOnDelaySecs { get; set; }

        public ushort? PowerCycleDelaySecs { get; set; }

        public bool? IsOnStatus { get; set; }

        public string UpdateCause { get; set; }
    }

    public class PingMonitoringAddressObject
    {
        public string Address { get; set; }

        public bool? IsOnline { get; set; }

        public bool? Test { get; set; }
    }

    /// <summary>
    /// The timeouts, retries, intervals and attempt counts are all ushort?, so each is capped at
    /// 65535 and cannot be negative.
    /// </summary>
    public class PingMonitoringRulesObject
    {
        public bool? IsEnabled { get; set; }

        public ushort? TimeoutInSecs { get; set; }

        public ushort? PingRetries { get; set; }

        public ushort? PingIntervalInMins { get; set; }

        public ushort? PowerUpWaitTimeMins { get; set; }

        public ushort? RebootAttempts { get; set; }

        public ushort? FailedPingAttempts { get; set; }

        /// <summary>
        /// The keys are free strings that are checked against nothing. Dictionary.Add throws on a
        /// duplicate key, while assigning through the indexer overwrites the existing entry.
        /// </summary>
        public Dictionary<string, PingMonitoringAddressObject> Addresses { get; set; }

        public Dictionary<string, PingMonitoringOutletsObject> Outlets { get; set; }
    }

    public class PingMonitoringOutletsObject
    {
        public bool? IsEnabled { get; set; }
    }

    public class PingMonitoringObject
    {
        public Dictionary<string, PingMonitoringRulesObject> Rules { get; set; }
    }

    /// <summary>
    /// Action is free text, and this type enforces no set of allowed values.
    /// </summary>
    public class ScheduleOutletObject
    {
        public bool? IsEnabled { get; set; }

        public string Action { get; set; }
    }
}
