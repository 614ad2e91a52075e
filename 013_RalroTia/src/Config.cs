using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalroTia.Extensions;
using RalroTia.Models;
using Obrotec.Device.Discovery.IP.Models;
using Obrotec.Device.Model;
using Obrotec.Resources;
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Logging;

namespace RalroTia
{
    /// <summary>
    /// Application settings. Values in this class which are not properties will
    /// not be persisted.
    /// For persisting of per camera settings: Use the unique device serial number as prefix.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Settings start in the in-memory provider until SetProvider swaps it. Lazy's default mode
        /// creates the instance only once, even when several threads touch it first.
        /// </summary>
        private static readonly Lazy<ISettings> appSettings = new Lazy<ISettings>(() => Settings.Create(InMemorySettingProvider.Create())); //Holds a singleton instance of the config.

        /// <summary>
        /// Gets the config SettingsInstance.
        /// </summary>
        /// <value>The config.</value>
        public static ISettings SettingsInstance => appSettings.Value;

        /// <summary>
        /// Gets string describing the active provider.
        /// </summary>
        /// <returns>String.</returns>
        public static string GetProviderDescription() => appSettings.Value.GetProviderDescription();

        /// <summary>
        /// Sets the provider.
        /// </summary>
        /// <param name="provider">Provider.</param>
        public static void SetProvider(ISettingProvider provider) => appSettings.Value.SetProvider(provider);

        #region Telemetry

        /// <summary>
        /// Gets or sets the telemetry log level.
        /// </summary>
        /// <value>The telemetry log level.</value>
        public static LogLevel TelemetryLogLevel
        {
            get
            {
                // Parsing ignores case and falls back to LogLevel.None for unknown text. Numeric
                // text also parses, so "2" reads as Information.
                return Enum.TryParse<LogLevel>(TelemetryLogLevelString, true, out LogLevel loglevel)
                    ? loglevel
                    : LogLevel.None;
            }

            set
            {
                // Stored by name, such as "Warning", which the getter parses back.
                TelemetryLogLevelString = value.ToString();
            }
        }

        private static string TelemetryLogLevelString
        {
            get
            {
                return appSettings.Value.GetString(nameof(TelemetryLogLevel), LogLevel.None.ToString());
            }

            set
            {
                appSettings.Value.SetString(nameof(TelemetryLogLevel), value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the telemetry basic property should be enables.
        /// At edge there are probably not that much information to gain from this.
        /// </summary>
        /// <value><c>true</c> if telemetry basic property is enabled; otherwise, <c>false</c>.</value>
        public static bool TelemetryBasicEnabled
        {
            get
            {
                return appSettings.Value.GetBool(nameof(TelemetryBasicEnabled), true);
            }

            set
            {
                appSettings.Value.SetBool(nameof(TelemetryBasicEnabled), value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the telemetry events are enabled.
        /// This is disabled by default since it might produce a massive amount of data. Priority then must is to ensure
        /// that the camera is properly connected so that the 'connect event is not missed.
        /// </summary>
        /// <value><c>true</c> if telemetry events enabled; otherwise, <c>false</c>.</value>
        public static bool TelemetryEventsEnabled
        {
            get
            {
                return appSettings.Value.GetBool(nameof(TelemetryEventsEnabled), false);
            }

            set
            {
                appSettings.Value.SetBool(nameof(TelemetryEventsEnabled), value);
            }
        }
        #endregion

        #region USB Monitoring

        /// <summary>
        /// Gets or sets a value indicating whether the USB monitor is enabled.
        /// </summary>
        /// <value><c>true</c> (default) if USB monitor is enabled; otherwise, <c>false</c>.</value>
        /// <remarks>USB monitoring is anticipated disabled when running in virtual machine.</remarks>
        public static bool UsbDeviceMonitorEnabled
        {
            get
            {
                // The environment variable can only turn the monitor off. A stored true is
                // overridden when DISABLE_USB_MONITOR parses as true, while an absent or
                // unparsable variable leaves the stored value in force. The setter does not touch
                // the variable, so setting true can still read back false.
                return appSettings.Value.GetBool(nameof(UsbDeviceMonitorEnabled), true) && !(GetBoolEnvironmentVariable("DISABLE_USB_MONITOR") ?? false);
            }

            set
            {
                appSettings.Value.SetBool(nameof(UsbDeviceMonitorEnabled), value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether USB device proxy is enabled.
        /// </summary>
        /// <value><c>true</c> (default) if USB device proxy is enabled; otherwise, <c>false</c>.</value>
        /// <remarks>USB proxying is anticipated disabled when running in virtual machine.</remarks>
        public static bool UsbDeviceProxyEnabled
        {
            get
            {
                // Same rule as the USB monitor: DISABLE_USB_PROXY set to true forces false
                // whatever is stored, and the setter cannot undo that.
                return appSettings.Value.GetBool(nameof(UsbDeviceProxyEnabled), true) && !(GetBoolEnvironmentVariable("DISABLE_USB_PROXY") ?? false);
            }

            set
            {
                appSettings.Value.SetBool(nameof(UsbDeviceProxyEnabled), value);
            }
        }
        #endregion

        #region Discovery

        /// <summary>
        /// Gets or sets a value indicating whether probing for camera is on link local address only.
        /// </summary>
        /// <value><c>true</c> if discover link local only; otherwise, <c>false</c>.</value>
        public static bool DiscoverLinkLocalOnly
        {
            get
            {
                return appSettings.Value.GetBool(nameof(DiscoverLinkLocalOnly), true);
            }

            set
            {
                appSettings.Value.SetBool(nameof(DiscoverLinkLocalOnly), value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to discover on USB to PoE network only.
        /// </summary>
        /// <value><c>true</c> if discover on USB to PoE network only; otherwise, <c>false</c>.</value>
        public static bool DiscoverOnUsbToPoeNetworkOnly
        {
            get
            {
                return appSettings.Value.GetBool(nameof(DiscoverOnUsbToPoeNetworkOnly), true);
            }

            set
            {
                appSettings.Value.SetBool(nameof(DiscoverOnUsbToPoeNetworkOnly), value);
            }
        }

        /// <summary>
        /// Camera probing interval.
        /// </summary>
        /// <value>The discovery probe interval in seconds.</value>
        public static int DiscoveryProbeIntervalInSeconds
        {
            get
            {
                return appSettings.Value.GetInt(nameof(DiscoveryProbeIntervalInSeconds), 5);
            }

            set
            {
                appSettings.Value.SetInt(nameof(DiscoveryProbeIntervalInSeconds), value);
            }
        }

        /// <summary>
        /// Gets or sets the discovery PoE association timeout in milliseconds.
        /// </summary>
        /// <value>The discovery poe association timeout.</value>
        public static int DiscoveryPoeAssociationTimeout
        {
            get
            {
                // 120 * 1000 ms is two minutes.
                return appSettings.Value.GetInt(nameof(DiscoveryPoeAssociationTimeout), 120 * 1000);
            }

            set
            {
                appSettings.Value.SetInt(nameof(DiscoveryPoeAssociationTimeout), value);
            }
        }

        /// <summary>
        /// Adds a dummy camera on USB to PoE connect. 
        /// Removes the dummy camera when first real camera device is detected.
        /// Only effective if UsbDeviceProxyEnabled or UsbDeviceMonitorEnabled are enabled.
        /// </summary>
        /// <value><c>true</c> if add dummy camera on USB to PoE connect; otherwise, <c>false</c>.</value>
        public static bool AddDummyCameraOnUsbToPoeConnect
        {
            get
            {
                return appSettings.Value.GetBool(nameof(AddDummyCameraOnUsbToPoeConnect), true);
            }

            set
            {
                appSettings.Value.SetBool(nameof(AddDummyCameraOnUsbToPoeConnect), value);
            }
        }

        /// <summary>
        /// Gets list of Discovery IP options.
        /// </summary>
        /// <value>The discovery options.</value>
        public static DiscoveryOptions DiscoveryOptions
        {
            get
            {
                // Either "only" flag restricts probing to ProbeLinkLocal; otherwise ProbePublic is used.
                // With both defaults true the result is ProbeLinkLocal.
                var probeLink = DiscoverLinkLocalOnly || DiscoverOnUsbToPoeNetworkOnly ? DiscoveryOptions.ProbeLinkLocal : default;
                return probeLink != default(DiscoveryOptions) ? probeLink : DiscoveryOptions.ProbePublic;
            }
        }

        /// <summary>
        /// Gets or sets the time in milliseconds before a soft device is removed when the camera is unavailable.
        /// </summary>
        /// <value>The soft device removal delay in milliseconds.</value>
        public static int RemoveSoftDeviceOnCamUnavailable
        {
            get
            {
                // 60 * 1000 ms is one minute.
                return appSettings.Value.GetInt(nameof(RemoveSoftDeviceOnCamUnavailable), 60 * 1000);
            }

            set
            {
                appSettings.Value.SetInt(nameof(RemoveSoftDeviceOnCamUnavailable), value);
            }
        }

        #endregion

        #region Software update

        /// <summary>
        /// Gets or sets software update days of week.
        /// </summary>
        /// <value>The software update days of week.</value>
        public static ISet<DayOfWeek> SoftwareUpdateDaysOfWeek
        {
            get
            {
                // The setter writes names joined by ",", such as "Monday,Friday", which this reads
                // back. An empty setting gives an empty set, and unknown day names are ignored.
                return ConfigStringToEnumSet<DayOfWeek>(SoftwareUpdateDayOfWeekStrings ?? "");
            }

            set
            {
                SoftwareUpdateDayOfWeekStrings = string.Join(",", value);
            }
        }

        private static string SoftwareUpdateDayOfWeekStrings
        {
            get
            {
                return appSettings.Value.GetString(nameof(SoftwareUpdateDaysOfWeek), "");
            }

            set
            {
                appSettings.Value.SetString(nameof(SoftwareUpdateDaysOfWeek), value);
            }
        }

        /// <summary>
        /// Gets or sets the software update hour of day.
        /// </summary>
        /// <value>The software update hour of day.</value>
        public static int SoftwareUpdateHourOfDay
        {
            get
            {
                return appSettings.Value.GetInt(nameof(SoftwareUpdateHourOfDay), 3);
            }

            set
            {
                appSettings.Value.SetInt(nameof(SoftwareUpdateHourOfDay), value);
            }
        }

        /// <summary>
        /// Gets or sets the software update random start in seconds.
        /// </summary>
        /// <value>The software update random start seconds.</value>
        public static int SoftwareUpdateRandomStartSeconds
        {
            get
            {
                // 5 * 60 * 10 is 3000 seconds, or 50 minutes.
                return appSettings.Value.GetInt(nameof(SoftwareUpdateRandomStartSeconds), 5 * 60 * 10);
            }

            set
            {
                appSettings.Value.SetInt(nameof(SoftwareUpdateRandomStartSeconds), value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the software should check for update when service initializes.
        /// </summary>
        /// <value><c>true</c> if software update on startup; otherwise, <c>false</c>.</value>
        public static bool SoftwareUpdateOnStartup
        {
            get
            {
                return appSettings.Value.GetBool(nameof(SoftwareUpdateOnStartup), false);
            }

            set
            {
                appSettings.Value.SetBool(nameof(SoftwareUpdateOnStartup), value);
            }
        }

        /// <summary>
        /// Gets or sets software update channel. From setting value.
        /// </summary>
        /// <value>The software update channel.</value>
        public static SoftwareUpdateChannel SoftwareUpdateChannel
        {
            get
            {
                // Case-insensitive. Empty or unknown text falls back to GA.
                return Enum.TryParse<SoftwareUpdateChannel>(SoftwareUpdateChannelStrings, true, out SoftwareUpdateChannel channel)
                    ? channel
                    : SoftwareUpdateChannel.GA;
            }

            set
            {
                SoftwareUpdateChannelStrings = value.ToString();
            }
        }

        private static string SoftwareUpdateChannelStrings
        {
            get
            {
                return appSettings.Value.GetString(nameof(SoftwareUpdateChannel), "");
            }

            set
            {
                appSettings.Value.SetString(nameof(SoftwareUpdateChannel), value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Windows update should be used to check for software update.
        /// </summary>
        /// <value><c>true</c> if Windows update; otherwise, <c>false</c>. (default: true)</value>
        public static bool SoftwareUpdateWuSource
        {
            get
            {
                return appSettings.Value.GetBool(nameof(SoftwareUpdateWuSource), true);
            }

            set
            {
                appSettings.Value.SetBool(nameof(SoftwareUpdateWuSource), value);
            }
        }

        /// <summary>
        /// Gets the firmware update channel. By mapping the configured software update channel.
        /// </summary>
        /// <value>The firmware update channel.</value>
        public static FirmwareChannel FirmwareUpdateChannel
        {
            get
            {
                // SoftwareUpdateChannel already falls back to GA for missing or unknown text, so
                // an unset channel maps to FirmwareChannel.Release.
                switch (SoftwareUpdateChannel)
                {
                    case Models.SoftwareUpdateChannel.Beta:
                        return FirmwareChannel.Beta;
                    case Models.SoftwareUpdateChannel.RC:
                        return FirmwareChannel.ReleaseCandidate;
                    case Models.SoftwareUpdateChannel.Stable:
                        return FirmwareChannel.Stable;
                    case Models.SoftwareUpdateChannel.GA:
                        return FirmwareChannel.Release;
                    case Models.SoftwareUpdateChannel.Partner:
                        return FirmwareChannel.Partner;
                    default:
                        // A channel not matched above yields the raw value -1 instead of any
                        // firmware channel returned by the cases. A new SoftwareUpdateChannel
                        // member needs a case here to map to a firmware channel.
                        return unchecked((FirmwareChannel)(-1));
                }
            }
        }

        #endregion

        #region Camera features

        /// <summary>
        /// Gets or sets a value indicating whether the feature update is enabled (default: <c>true</c>).
        /// </summary>
        /// <value><c>true</c> if feature update enabled; otherwise, <c>false</c>.</value>
        public static bool FeatureUpdateEnabled
        {
            get
            {
                return appSettings.Value.GetBool(nameof(FeatureUpdateEnabled), true);
            }

            set
            {
                appSettings.Value.SetBool(nameof(FeatureUpdateEnabled), value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to toggle configured camera features on camera connect.
        /// Requires <seealso cref="FeatureToggleStrings"/> to be not empty.
        /// </summary>
        /// <value><c>true</c> if feature toggle on camera connect; otherwise, <c>false</c>.</value>
        public static bool FeatureToggleOnCameraConnect
        {
            get
            {
                return appSettings.Value.GetBool(nameof(FeatureToggleOnCameraConnect), false);
            }

            set
            {
                appSettings.Value.SetBool(nameof(FeatureToggleOnCameraConnect), value);
            }
        }

        /// <summary>
        /// Gets or sets the features to toggle on camera connect.
        /// <seealso cref="FeatureToggleOnCameraConnect"/>.
        /// </summary>
        /// <value>The feature toggle.</value>
        public static CameraFeatureToggle FeatureToggles
        {
            get
            {
                return ConfigStringToFlagsEnum<CameraFeatureToggle>(FeatureToggleStrings ?? "");
            }

            // The enum value goes to the params object overload of string.Join, so it is stored as
            // its own ToString(). Flags A and B valued 1 and 4 become "A, B", which the getter
            // splits on the comma and trims back.
            set
            {
                FeatureToggleStrings = string.Join(",", value);
            }
        }

        private static string FeatureToggleStrings
        {
            get
            {
                return appSettings.Value.GetString(nameof(FeatureToggles), "");
            }

            set
            {
                appSettings.Value.SetString(nameof(FeatureToggles), value);
            }
        }

        #endregion

        #region Timeouts and delays

        /// <summary>
        /// Gets or sets the camera gRPC request timeout.
        /// </summary>
        /// <value>The camera gRPC request timeout.</value>
        public static int CameraGrpcRequestTimeout
        {
            get
            {
                return appSettings.Value.GetInt(nameof(CameraGrpcRequestTimeout), 3000);
            }

            set
            {
                appSettings.Value.SetInt(nameof(CameraGrpcRequestTimeout), value);
            }
        }

        /// <summary>
        /// Gets or sets the camera heartbeat interval.
        /// Default is: 10000 milliseconds.
        /// </summary>
        /// <value>The camera heartbeat interval.</value>
        public static int CameraHeartbeatInterval
        {
            get
            {
                return appSettings.Value.GetInt(nameof(CameraHeartbeatInterval), 10000);
            }

            set
            {
                appSettings.Value.SetInt(nameof(CameraHeartbeatInterval), value);
            }
        }

        /// <summary>
        /// Gets or sets the time to wait before stream is re-connected.
        /// </summary>
        /// <value>The stream reconnect delay in milliseconds.</value>
        public static TimeSpan StreamReconnectDelay
        {
            get
            {
                return appSettings.Value.GetTimeSpan(nameof(StreamReconnectDelay), 3000L);
            }

            set
            {
                appSettings.Value.SetTimeSpan(nameof(StreamReconnectDelay), value);
            }
        }

        #endregion

        #region Ports

        /// <summary>
        /// Gets or sets the service gRPC port.
        /// </summary>
        /// <value>The service gRPC port.</value>
        public static int ServiceGrpcPort
        {
            get
            {
                return appSettings.Value.GetInt(nameof(ServiceGrpcPort), 30051);
            }

            set
            {
                appSettings.Value.SetInt(nameof(ServiceGrpcPort), value);
            }
        }

        /// <summary>
        /// Gets or sets the RTSP port.
        /// </summary>
        /// <value>The RTSP port.</value>
        public static int RtspPort
        {
            get
            {
                return appSettings.Value.GetInt(nameof(RtspPort), 554);
            }

            set
            {
                appSettings.Value.SetInt(nameof(RtspPort), value);
            }
        }

        /// <summary>
        /// Gets of sets the RTSP connect timeout.
        /// </summary>
        /// <value>The RTSP connect timeout.</value>
        public static TimeSpan RtspConnectTimeout
        {
            get
            {
                return appSettings.Value.GetTimeSpan(nameof(RtspConnectTimeout), 7000L);
            }

            set
            {
                appSettings.Value.SetTimeSpan(nameof(RtspConnectTimeout), value);
            }
        }

        /// <summary>
        /// Gets or sets the RTSP frame timeout.
        /// </summary>
        /// <value>The RTSP frame timeout.</value>
        public static TimeSpan RtspFrameTimeout
        {
            get
            {
                return appSettings.Value.GetTimeSpan(nameof(RtspFrameTimeout), 2000L);
            }

            set
            {
                appSettings.Value.SetTimeSpan(nameof(RtspFrameTimeout), value);
            }
        }

        /// <summary>
        /// Gets or sets the RTSP cancel timeout.
        /// </summary>
        /// <value>The RTSP cancel timeout.</value>
        public static TimeSpan RtspCancelTimeout
        {
            get
            {
                return appSettings.Value.GetTimeSpan(nameof(RtspCancelTimeout), 1000L);
            }

            set
            {
                appSettings.Value.SetTimeSpan(nameof(RtspCancelTimeout), value);
            }
        }
        #endregion

        #region Speaker setting

        /// <summary>
        /// Specify the rate, in samples per second, that speaker volume detection will be sampled with.
        /// Sample rate must be faster that the target frame rate of media player.
        /// Default is 12 (1000 divided by 12 = 83 ms per sample) as this is a suitable rate for BT audio.
        /// </summary>
        /// <value>The speaker volume sample rate.</value>
        public static int SpeakerVolumeSampleRate
        {
            get
            {
                // At 12 samples per second each sample spans about 83 ms. With the default sample
                // size of 4, the buffer covers about 333 ms.
                return appSettings.Value.GetInt(nameof(SpeakerVolumeSampleRate), 12);
            }

            set
            {
                appSettings.Value.SetInt(nameof(SpeakerVolumeSampleRate), value);
            }
        }

        /// <summary>
        /// Specify the sample size that the speaker volume detection sample buffer should be capped at.
        /// Set value large enough to capture speaker volume level and set it low enough to be responsive. Default to 4.
        /// </summary>
        /// <value>The size of the speaker volume sample.</value>
        public static int SpeakerVolumeSampleSize
        {
            get
            {
                return appSettings.Value.GetInt(nameof(SpeakerVolumeSampleSize), 4);
            }

            set
            {
                appSettings.Value.SetInt(nameof(SpeakerVolumeSampleSize), value);
            }
        }

        #endregion

        #region OTP Settings

        /// <summary>
        /// Gets the last known camera model associated with this USB-to-PoE serial number
        /// </summary>
        /// <param name="usbToPoeSerial">USB-to-PoE serial number</param>
        /// <returns><seealso cref="DeviceModel"/> representing the type of camera.</returns> 
        public static DeviceModel GetLastCameraModel(string usbToPoeSerial)
        {
            if (string.IsNullOrWhiteSpace(usbToPoeSerial))
            {
                // Empty and whitespace-only serials are rejected as well as null, all with
                // ArgumentNullException.
                throw new ArgumentNullException(nameof(usbToPoeSerial));
            }

            // Whitespace is removed from the serial before it forms the key, so "AB 12" and "AB12"
            // read and write the same entry. This parse is case-sensitive, unlike the other enum
            // settings. Text that fails to parse gives default(DeviceModel).
            var value = appSettings.Value.GetString($"LastCameraModel@PoE_{usbToPoeSerial.ReplaceWhitespace(string.Empty)}", "");
            return !Enum.TryParse<DeviceModel>(value, out DeviceModel model) ? default(DeviceModel) : model;
        }

        /// <summary>
        /// Sets the last known camera model associated with this USB-to-PoE serial number
        /// </summary>
        /// <param name="usbToPoeSerial">USB-to-PoE serial number</param>
        /// <param name="value"><seealso cref="DeviceModel"/> representing the type of camera.</param>
        public static void SetLastCameraModel(string usbToPoeSerial, DeviceModel value)
        {
            if (string.IsNullOrWhiteSpace(usbToPoeSerial))
            {
                throw new ArgumentNullException(nameof(usbToPoeSerial));
            }
            // A write happens only when the value differs from what is read back, so repeated
            // calls with the same model leave the store untouched.
            if (value != GetLastCameraModel(usbToPoeSerial))
            {
                // The default model is stored as an empty string. That fails to parse and so reads
                // back as the default again.
                var name = value == default(DeviceModel) ? String.Empty : value.ToString();
                appSettings.Value.SetString($"LastCameraModel@PoE_{usbToPoeSerial.ReplaceWhitespace(string.Empty)}", name);
            }
        }

        /// <summary>
        /// Gets the last known camera serial associated with this USB-to-PoE serial number
        /// </summary>
        /// <param name="usbToPoeSerial">USB-to-PoE serial number</param>
        /// <returns><seealso cref="string"/> representing the camera</returns> 
        public static string GetLastCameraSerial(string usbToPoeSerial)
        {
            if (string.IsNullOrWhiteSpace(usbToPoeSerial))
            {
                throw new ArgumentNullException(nameof(usbToPoeSerial));
            }

            // A serial never stored reads as an empty string.
            return appSettings.Value.GetString($"LastCameraSerial@PoE_{usbToPoeSerial.ReplaceWhitespace(string.Empty)}", "");
        }

        /// <summary>
        /// Sets the last known camera serial number associated with this USB-to-PoE serial number
        /// </summary>
        /// <param name="usbToPoeSerial">USB-to-PoE serial number</param>
        /// <param name="value">Serial number of the camera.</param>
        public static void SetLastCameraSerial(string usbToPoeSerial, string value)
        {
            if (string.IsNullOrWhiteSpace(usbToPoeSerial))
            {
                throw new ArgumentNullException(nameof(usbToPoeSerial));
            }
            // Ordinal string comparison. A serial equal to the stored one causes no write.
            if (value != GetLastCameraSerial(usbToPoeSerial))
            {
                appSettings.Value.SetString($"LastCameraSerial@PoE_{usbToPoeSerial.ReplaceWhitespace(string.Empty)}", value);
            }
        }
        #endregion 

        #region PTZ
        public static bool UserPTZEnabled
        {
            get
            {
                return appSettings.Value.GetBool(nameof(UserPTZEnabled), true);
            }

            set
            {
                appSettings.Value.SetBool(nameof(UserPTZEnabled), value);
            }
        }
        #endregion

        public static T ConfigStringToFlagsEnum<T>(string value, params char[] separator) where T : Enum, IConvertible
        {
            // The Flags check runs before any parsing, so a non-Flags T throws ArgumentException
            // even for an empty string.
            if (!Attribute.IsDefined(typeof(T), typeof(FlagsAttribute)))
            {
                throw new ArgumentException($"{typeof(T).Name} is not a Flags enumeration.");
            }
            // DefaultIfEmpty(0) keeps Aggregate from throwing on an empty set, so an empty string
            // or one with only unknown names gives 0. Members 1 and 4 combine to 5. Each member
            // goes through ToInt32, so the OR is done on int values.
            return (T)Enum.ToObject(typeof(T), ConfigStringToEnumSet<T>(value, separator).Select(v => v.ToInt32(CultureInfo.InvariantCulture)).DefaultIfEmpty(0).Aggregate((x, y) => x | y));
        }

        public static ISet<T> ConfigStringToEnumSet<T>(string value, params char[] separator) where T : Enum, IConvertible
        {
            if (value == null)
            {
                return new HashSet<T>();
            }
            // With no separators given, both ',' and '|' split, so "Monday|Friday" and "Monday,
            // Friday" give the same set.
            if (separator.Length == 0)
            {
                separator = new[] { ',', '|' };
            }
            // Each token is trimmed and parsed case-insensitively. Unknown tokens are dropped, and
            // duplicates collapse in the set. An empty string splits into one empty token that
            // fails to parse, so the result is an empty set. Enum.TryParse also accepts numeric
            // text, so "1" yields the value 1 even when no member is named for it.
            return value.Split(separator).Select((string d) =>
            {
                var ok = Enum.TryParse(typeof(T), d.Trim(), true, out var result);
                // The boxed result is already of type T, so Cast<T> succeeds for every token that
                // is kept.
                return (ok) ? result : null;
            }).Where(d => d != null).Cast<T>().ToHashSet();
        }

        public static IList<T> OrderedListOfFlags<T>(T value) where T : Enum, IConvertible
        {
            // Sorted ascending by numeric value, so set members 4, 1 and 2 give the list 1, 2, 4.
            return GetSetEnumFlags(value).OrderBy(v => v.ToInt32(CultureInfo.InvariantCulture)).ToList();
        }

        private static IEnumerable<T> GetSetEnumFlags<T>(T value) where T : Enum, IConvertible
        {
            if (!Attribute.IsDefined(typeof(T), typeof(FlagsAttribute)))
            {
                throw new ArgumentException($"{typeof(T).Name} is not a Flags enumeration.");
            }
            // Every defined member is tested. A composite member valued 3 is returned too when
            // bits 1 and 2 are set. Zero-valued members are skipped because HasFlag of zero is
            // always true.
            return from Enum v in Enum.GetValues(value.GetType())
                   where ((IConvertible)v).ToInt32(CultureInfo.InvariantCulture) != 0 && value.HasFlag(v)
                   select (T)v;
        }

        private static bool? GetBoolEnvironmentVariable(string name)
        {
            // The first variable found wins, in the order User, Process, Machine, even if its text
            // is not a boolean. "yes" at User level hides "true" at Machine level and yields null.
            // Outside Windows only the Process lookup can return a value.
            var value = Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.User) ??
                              Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Process) ??
                              Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Machine);
            // Only "true" or "false", in any case, parse. Anything else, including a missing
            // variable, gives null.
            if (!bool.TryParse(value, out bool val))
            {
                return null;
            }
            return val;
        }
    }
}
