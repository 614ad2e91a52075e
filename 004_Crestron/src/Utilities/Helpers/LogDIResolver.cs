
namespace Crestron.Utilities.Helpers
{
    /// <summary>
    /// Set by the Log constructor; holds the settings the logger reads its level and limits from.
    /// </summary>
    internal static class LogDIResolver
    {
        public static microservice_configManagerLib.IConfigManager Config { get; set; }
    }
}
