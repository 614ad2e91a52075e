using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace MiveLor.Helpers.AutoDiscover
{
    public static class StaticUtils
    {
        /// <summary>
        /// Number of device tasks allowed to run at the same time.
        /// </summary>
        public static int ConcurrentTasksLimit { get; set; } = Math.Max(2, Environment.ProcessorCount);

        // RFC 1123 host name: dot-separated labels of letters, digits and inner hyphens, 253 characters at most.
        private static readonly Regex HostnameRegex = new Regex(
            @"^(?=.{1,253}$)([A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?)(\.[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?)*\.?$");

        public static bool ValidateHostname(string Hostname)
        {
            return !string.IsNullOrWhiteSpace(Hostname) && HostnameRegex.IsMatch(Hostname);
        }
    }

    [Flags]
    public enum EXECUTION_STATE : uint
    {
        ES_AWAYMODE_REQUIRED = 0x00000040,
        ES_CONTINUOUS = 0x80000000,
        ES_DISPLAY_REQUIRED = 0x00000002,
        ES_SYSTEM_REQUIRED = 0x00000001
    }

    public static class NativeMethods
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);
    }
}
