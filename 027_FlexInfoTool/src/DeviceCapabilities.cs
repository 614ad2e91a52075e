using System;
using MiveLor.Helpers.AutoDiscover;

namespace FlexInfoTool
{
    /// <summary>
    /// What a discovered device offers to InfoTask: console over SSH (otherwise CTP), the PLOGS,
    /// AVF and firmware log folders over SFTP, and the UC-2 HTTP API.
    /// </summary>
    public class DeviceCapabilities
    {
        public bool SupportsSsh { get; set; } = true;
        public bool SupportsPlogs { get; set; }
        public bool SupportsUc2Logs { get; set; }
        public string DefaultUsername { get; set; } = "admin";
        public string DefaultPassword { get; set; } = string.Empty;
    }

    public static class DeviceInfo
    {
        private static readonly string[] PlogModels = { "TS-1070", "TS-1070-GV", "TSW-1060", "TSW-760", "TS-770", "TS-770-GV", "MERCURY", "MERCURY-X", "UC-ENGINE", "UC-ENGINE-SD" };

        public static DeviceCapabilities GetDeviceCapabilities(DiscoveredDevice Device)
        {
            string Model = Device?.ModelName ?? string.Empty;

            if (string.Equals(Model, "UC-2", StringComparison.OrdinalIgnoreCase))
            {
                return new DeviceCapabilities { SupportsSsh = false, SupportsPlogs = false, SupportsUc2Logs = true };
            }

            return new DeviceCapabilities
            {
                SupportsPlogs = Array.Exists(PlogModels, m => string.Equals(m, Model, StringComparison.OrdinalIgnoreCase))
            };
        }
    }

    /// <summary>
    /// Picks the built-in command list (embedded Command_Lists/Commands_*.txt) for a device model.
    /// </summary>
    public static class CommandManager
    {
        public const string ResourcePrefix = "FlexInfoTool.Command_Lists.";

        public static string GetResourceFromDevice(string ModelName)
        {
            string Model = (ModelName ?? string.Empty).ToUpperInvariant();
            string File;

            if (Model == "UC-2")
                File = "Commands_UC2.txt";
            else if (Model.StartsWith("MERCURY"))
                File = "Commands_Mercury.txt";
            else if (Model.StartsWith("TS-") || Model.StartsWith("TSW-"))
                File = "Commands_TouchPanel.txt";
            else
                File = "Commands_!NewTemplate.txt";

            return ResourcePrefix + File;
        }
    }

    /// <summary>
    /// Time stamp shared by every file of one gather run.
    /// </summary>
    public class LogTime
    {
        public string CrestronTime { get; set; } = string.Empty;

        public static LogTime GetLogTime()
        {
            return new LogTime { CrestronTime = DateTime.Now.ToString("yyyyMMdd-HHmmss") };
        }
    }

    /// <summary>
    /// One folder of log files: copied by RoboCopy (Destination and the option sets) or added to a
    /// zip (IncludeFile pattern, stored under IncludeDir).
    /// </summary>
    public class Logs
    {
        public string Source { get; set; }
        public string Destination { get; set; }
        public string IncludeDir { get; set; } = string.Empty;
        public string IncludeFile { get; set; } = "*";
        public CopyOptions CopyOpt { get; set; }
        public SelectOptions SelectOpt { get; set; }
        public RetryOptions RetryOpt { get; set; }
        public LoggingOptions LoggingOpt { get; set; }
    }
}
