using System;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace RalroTia.Telemetry
{
    /// <summary>
    /// Reads values under HKLM. Each public method catches every exception, logs a warning and
    /// returns null or Unknown, so callers never see a registry failure. This includes the platform
    /// exception thrown where the registry does not exist.
    /// </summary>
    public static class AppInformation
    {
        const string MicrosoftDriverFlightingKeyName = @"SOFTWARE\Microsoft\DriverFlighting\Partner";

        const string CrestronImageSettingsKeyName = @"SOFTWARE\Crestron Electronics Inc.\ImageSettings";
        const string CrestronPacksFirmwareKeyName = @"SOFTWARE\Crestron Electronics Inc.\Packs\Firmware";

        /// <summary>
        /// Get TargetRing value from HKLM\SOFTWARE\Microsoft\DriverFlighting\Partner registry key.
        /// Example value: ED.Windows.NI, or partner.fastRollout.
        /// tagRS5.WP.BVT (Alpha) -> ED.Windows.NI
        /// tagRS5.WP.SVT (Beta) -> partner.fastRollout
        /// tag61623.WP.valid (MSFT staging/production co-flighting) -> partner.fastRollout
        /// </summary>
        /// <param name="logger">ILogger instance</param>
        /// <returns>TargetRing value (or null if not defined)</returns>
        public static string? GetDriverFlightingTargetRing(ILogger? logger)
        {
            try
            {
                // Returns null when the key or the value is absent. The caller sends that as an
                // empty property.
                string? targetRing = GetRegistryLocalMachineKeyValue(MicrosoftDriverFlightingKeyName, "TargetRing");
                return targetRing;
            }
            catch (Exception ex)
            {
                logger?.LogWarning(ex, "GetDriverFlightingTargetRing failed. {ErrorType}: {ErrorMessage}", ex.GetType().Name, ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Get Version value from HKLM\SOFTWARE\Crestron Electronics Inc.\Packs\Firmware registry key.
        /// Example value: 2.4.2.1.
        /// </summary>
        /// <param name="logger">ILogger instance</param>
        /// <returns>Firmware Version value (or null if not defined or not applicable)</returns>
        public static string? GetCrestronUcEngineVersion(ILogger? logger)
        {
            try
            {
                string? deviceType = GetRegistryLocalMachineKeyValue(CrestronImageSettingsKeyName, "devicetype");

                // This is an exact, case-sensitive match, unlike the ImageType check below, which
                // lowercases first.
                if (deviceType == "UC-ENGINE") // Crestron UC-Engine
                {
                    string? firmwareVersion = GetRegistryLocalMachineKeyValue(CrestronPacksFirmwareKeyName, "Version");

                    // A UC-Engine with no firmware Version still reports "0.0.0" instead of null.
                    // Callers therefore treat the vendor as detected, and null means only "not a
                    // UC-Engine" or "read failed".
                    var version = firmwareVersion ?? "0.0.0";

                    logger?.LogDebug("Detected Crestron UC-Engine version: {Version}.", version);
                    return version;
                }
            }
            catch (Exception ex)
            {
                logger?.LogWarning(ex, "GetCrestronUcEngineVersion failed. {ErrorType}: {ErrorMessage}", ex.GetType().Name, ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Get ImageType value from HKLM\SOFTWARE\Crestron Electronics Inc.\ImageSettings registry key.
        /// Example value: teams or zoom or none.
        /// </summary>
        /// <param name="logger">ILogger instance</param>
        /// <returns>RoomMode based on contents ImageType value.</returns>
        public static RoomMode GetCrestronUcEngineRoomMode(ILogger? logger)
        {
            try
            {
                string? imageType = GetRegistryLocalMachineKeyValue(CrestronImageSettingsKeyName, "ImageType");

                // The comparison ignores case. A missing value, "none" or any other text falls
                // through to Unknown.
                if (imageType?.ToLowerInvariant() == "teams") // Crestron UC-Engine Teams mode
                {
                    logger?.LogDebug("Detected Crestron UC-Engine Microsoft Teams Room mode.");
                    return RoomMode.MsTeamsRoom;
                }
                else if (imageType?.ToLowerInvariant() == "zoom") // Crestron UC-Engine Zoom Rooms mode
                {
                    logger?.LogDebug("Detected Crestron UC-Engine Zoom Rooms mode.");
                    return RoomMode.ZoomRooms;
                }
            }
            catch (Exception ex)
            {
                logger?.LogWarning(ex, "GetCrestronUcEngineRoomMode failed. {ErrorType}: {ErrorMessage}", ex.GetType().Name, ex.Message);
            }
            return RoomMode.Unknown;
        }

        /// <summary>
        /// Returns null when the key is missing, the value is missing or the value is not a string,
        /// such as a DWORD. The key handle is disposed after the single read.
        /// </summary>
        static string? GetRegistryLocalMachineKeyValue(string keyPath, string valueName)
        {
            using RegistryKey? key = Registry.LocalMachine.OpenSubKey(keyPath);
            return key?.GetValue(valueName) as string;
        }
    }
}
