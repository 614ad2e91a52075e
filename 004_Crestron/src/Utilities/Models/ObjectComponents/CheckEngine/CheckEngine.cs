/*
 * Stored check-engine snapshot of device health: memory totals, CPU load overall and per core,
 * per-program and per-project usage, and uptime. All of these are strings, plus one nullable
 * request flag.
 */
using System.Collections.Generic;
using Crestron.Component.Models;

namespace Crestron.Utilities.Models.ObjectComponents.CheckEngine
{
    [DatabaseDocument]
    public class CheckEngine : DevicePropertyDocument
    {
        public bool? RequestCheckEngineInformation { get; set; }

        public string PercentTotalMemoryUsed { get; set; }

        public string TotalPhysicalMemory { get; set; }

        public string TotalUsedPhysicalMemory { get; set; }

        public string TotalFreePhysicalMemory { get; set; }

        public string TotalReclaimablePhysicalMemory { get; set; }

        public string CpuLoadTotal { get; set; }

        /// <summary>
        /// Keyed by strings; the values are text, not numbers, so any arithmetic needs parsing
        /// first.
        /// </summary>
        public Dictionary<string, string> CpuLoadPerCore { get; set; }

        public string CpuXX { get; set; }

        public Dictionary<string, ProgramInfoObject> ProgramInfo { get; set; }

        public Dictionary<string, ProjectInfoObject> ProjectInfo { get; set; }

        public string UptimeInDays { get; set; }
    }

    /// <summary>
    /// ProgramInfoObject and ProjectInfoObject share the same three string fields but are separate
    /// types.
    /// </summary>
    public class ProgramInfoObject
    {
        public string CpuLoad { get; set; }

        public string RamSize { get; set; }

        public string NumberOfThreads { get; set; }
    }

    public class ProjectInfoObject
    {
        public string CpuLoad { get; set; }

        public string RamSize { get; set; }

        public string NumberOfThreads { get; set; }
    }
}
