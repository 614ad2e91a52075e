/*
 * Holds tracked setting key names; only LogLevel is defined.
 */
namespace Crestron.Utilities.DynamicSettings.Constants
{
    public class TrackedDynamicSettings
    {
        public const string LogLevel = "LogLevel";
    }
}
