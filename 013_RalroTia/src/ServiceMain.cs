/*
 * Entry point of a host that runs as a Windows service. Main attaches process-wide exception
 * handlers, points the static Config at a JSON settings file, and builds a generic host. That host
 * serves gRPC through a web host, registers the device SDK plus the camera, telemetry, update and
 * RTSP services, and runs ServiceManager as its background worker. Logging is set up in two
 * stages: a bootstrap logger from the static field initializer is used until the host exists, and
 * then the field is swapped for one created from the host's logger factory. The unobserved-task
 * handler lowers known RTSP client failures to warnings and logs everything else as an error.
 */
using RalroTia.Cameras;
using RalroTia.Extensions;
using RalroTia.Logging;
using RalroTia.Models;
using RalroTia.Services;
using RalroTia.SwdCamera;
using RalroTia.Telemetry;
using RalroTia.VideoStreaming;
using Obrotec.Device.Discovery.Usb.Wmi;
using Obrotec.Resources;
using Obrotec.Sdk;
using Obrotec.Sdk.Models;
using log4net.Config;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using RtspClientSharp;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace RalroTia
{
    public class ServiceMain
    {
        /// <summary>
        /// Seconds the host waits for hosted services to finish stopping, applied through
        /// HostOptions.ShutdownTimeout below.
        /// </summary>
        private const int ShutdownTimeoutInSeconds = 3;
        /// <summary>
        /// Bootstrap logger writing to the event log and console from Debug level up; it exists
        /// before the host does, so configuration and startup steps can log. Main replaces it once
        /// the host is built.
        /// </summary>
        private static ILogger<ServiceMain> _logger = LoggerFactory.Create(builder =>
        {
            builder.SetMinimumLevel(LogLevel.Debug).AddEventLog().AddConsole();
        }).CreateLogger<ServiceMain>();
        public static void Main(string[] args)
        {
            // Both handlers are attached before any configuration or host construction, so
            // failures in those steps are logged as well.
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
            TaskScheduler.UnobservedTaskException += UnobservedTaskExceptionHandler;

            AsyncId.Set("Main");

            // Must come before the host is built, because the ConfigureServices callbacks read
            // Config values when Build runs them.
            InitConfigSingleton();

            var host = Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    // Content files resolve from the executable's folder rather than from whatever
                    // the current directory happens to be.
                    webBuilder.UseContentRoot(AppContext.BaseDirectory);
                    webBuilder.ConfigureForGrpcServer();
                    webBuilder.UseStartup<Services.GrpcServerStartup>();
                }).UseWindowsService()
             .ConfigureAppConfiguration()
             .ConfigureLogging((hostingContext, loggingBuilder) =>
             {
                 // Default providers are removed, so only the providers added below receive log
                 // output.
                 loggingBuilder.ClearProviders();
                 loggingBuilder.AddHcsConsoleLogger();
                 loggingBuilder.AddDebug();
                 loggingBuilder.ConfigureLog4Net(_logger, hostingContext);
                 loggingBuilder.AddTelemetryFilters(hostingContext.HostingEnvironment);
             })
            .ConfigureServices((hostContext, services) =>
            {
                // Host configuration.
                services.Configure<HostOptions>(options =>
                {
                    options.ShutdownTimeout = TimeSpan.FromSeconds(value: ShutdownTimeoutInSeconds);
                });

                // App telemetry.
                services.AddTelemetry(hostContext);

                // TimeZone configuration.
                services.AddSingleton<TimeZoneInfo>(_ =>
                {
                    // Registered as a singleton, so the local zone is read once, on first
                    // resolution, and shared by all consumers.
                    return TimeZoneInfo.Local;
                });

                // Http client.
                services.AddHttpClient();

                // Obrotec SDK.
                services.AddObrotecSdk(configure =>
                {
                    configure.UseIpDeviceMonitor(option =>
                    {
                        option.DiscoveryOptions = Config.DiscoveryOptions;
                        option.ProbeIntervalSeconds = Config.DiscoveryProbeIntervalInSeconds;
                        option.HeartbeatInterval = Config.CameraHeartbeatInterval;
                        option.GrpcRequestTimeout = Config.CameraGrpcRequestTimeout;
                    });

                    // The USB device monitor exists only when this setting is on; ServiceManager
                    // handles its absence by taking the monitor with FirstOrDefault and calling it
                    // with ?. in its handlers.
                    if (Config.UsbDeviceMonitorEnabled)
                    {
                        configure.UseUsbDeviceMonitor(monitor =>
                        {
                            monitor.UseUsbNativeClient();
                        });
                    }
                });

                services.AddSingleton<IUsbConnectivityMonitor, UsbConnectivityMonitor>();
                services.AddSingleton<IWmiUsbDiscovery, WmiUsbDiscovery>();

                services.AddSingleton<IJpegVideoFrameLoader, JpegVideoFrameLoader>();
                services.AddSingleton<ICameraManager, CameraManager>();
                services.AddSingleton<IAppTelemetryManager, AppTelemetryManager>();
                services.AddSingleton<ISoftwareUpdater, SoftwareUpdater>();
                services.AddSingleton<ISwdCameraDriver, SwdCameraDriver>();
                services.AddHostedService<ServiceManager>();
                // Rtsp client.
                services.AddTransient<IRtspClientFactory>(s => new RtspClientFactory(connectTimeout: Config.RtspConnectTimeout,
                    receiveTimeout: Config.RtspFrameTimeout, cancelTimeout: Config.RtspCancelTimeout,
                    rtpTransport: RtpTransportProtocol.UDP, videoCodec: Models.VideoCodec.MJPEG));

            })
            .Build();

            // After Build, the shared LogFactory is given the host's logger factory, so library
            // and app logs go through the providers configured above. ServiceManager creates its
            // logger from this same LogFactory, so this has to happen before Run starts the hosted
            // services.
            var lf = host.Services.GetRequiredService<Microsoft.Extensions.Logging.ILoggerFactory>();
            Obrotec.Logging.LogFactory.Initialize(lf);
            _logger = Obrotec.Logging.LogFactory.CreateLogger<ServiceMain>();

            _logger.LogDebug("Logging initialized (TelemetryLogLevel={TelemetryLogLevel}).",Config.TelemetryLogLevel);

            LogApplicationStart(_logger);

            _logger.LogInformation("Config provider: {ConfigProvider}.", Config.GetProviderDescription());

            // Logs each configuration provider in the order it was registered; this only works
            // when the injected configuration is a root.
            var config = host.Services.GetRequiredService<IConfiguration>();
            if (config is IConfigurationRoot configRoot)
            {
                foreach (var provider in configRoot.Providers.ToList())
                {
                    _logger.LogInformation("Configuration Source: {ConfigurationSource}", provider.ToString());
                }
            }

            host.ConfigureForUnixSockets();
            try
            {
                // Run blocks until the host has shut down. The forced collection and the wait then
                // let pending finalizers run before Main returns.
                host.Run();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (OperationCanceledException e)
            {
                // Cancellation that escapes Run during shutdown is logged only at Debug level, so
                // it does not count as a failure.
                _logger.LogDebug("{ErrorType} in '{ErrorSource}'.", e.GetType().Name, e.Source);
            }
        }

        static void LogApplicationStart(ILogger logger)
        {
            // The resolver must be initialized before GetHostId is called in the log line below.
            Obrotec.AppHostId.HostIdResolver.Initialize(logger);

            var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
            _logger.LogInformation("Starting {AppName} v{AppVersion} on {MachineHash}.",
                entryAssembly.GetName().Name, entryAssembly.GetName().Version, Obrotec.AppHostId.HostIdResolver.GetHostId());

            _logger.LogInformation("TimeZone is {TimeZone}", TimeZoneInfo.Local);
        }
        static void InitConfigSingleton()
        {
            // When the settings file is missing, an empty JSON object is written, so the provider
            // loads with no settings instead of failing on a missing file.
            var serviceConfigFilePath = ProgramDataPaths.GetServiceConfigFile();
            if (!System.IO.File.Exists(serviceConfigFilePath))
            {
                System.IO.File.WriteAllText(serviceConfigFilePath, "{ }", System.Text.Encoding.UTF8);
            }
            var configProvider = JsonFileSettingProvider.GetInstanceForFile(serviceConfigFilePath);
            Config.SetProvider(configProvider);
        }

        /// <summary>
        /// Logs the exception as critical and then rethrows it. If the logging call itself throws,
        /// the catch rethrows the original exception rather than the logging error.
        /// </summary>
        static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            try
            {
                var type = sender?.GetType().FullName ?? "Unknown";
                _logger.LogCritical((Exception)args.ExceptionObject, "Unhandled exception in {SourceType}.",type);
            }
            catch { throw (Exception)args.ExceptionObject; }
            throw (Exception)args.ExceptionObject;
        }
        static void UnobservedTaskExceptionHandler(object sender, UnobservedTaskExceptionEventArgs args)
        {
            // Marked observed first, before any later step in this handler can throw.
            args.SetObserved();
            if (args.Exception is null)
            {
                return;
            }
            // Any failure during classification or logging is swallowed by the empty catch, so
            // this handler never throws.
            try
            {
                var type = sender?.GetType().FullName ?? "Unknown";
                // Flatten unwraps nested AggregateExceptions, so each leaf exception is classified
                // on its own.
                var innerExceptions = args.Exception.Flatten().InnerExceptions;
                foreach (var inner in innerExceptions)
                {
                    UnobservedTaskInnerExceptionHandler(type, inner);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Checks run in order: RTSP 404 response, RTSP socket aborted, SocketException whose
        /// Source is RtspClientSharp, then disposed or cancelled from RtspClientSharp. Each of
        /// these is logged as a warning without a stack trace. Anything else, for example a
        /// SocketException thrown from another assembly, falls through to LogError with the full
        /// exception.
        /// </summary>
        static void UnobservedTaskInnerExceptionHandler(string source, Exception ex)
        {
            if (ex is RtspClientSharp.Rtsp.RtspBadResponseCodeException rtspBadResponseCodeException &&
                (int)rtspBadResponseCodeException.Code == 404)
            {
                _logger.LogWarning("Unobserved {ErrorType}({StatusCode}) in '{SourceMethod}': {ErrorMessage}", ex.GetType().Name, rtspBadResponseCodeException.Code, ex.Source, ex.Message);
                return;
            }
            if (ex is RtspClientSharp.Rtsp.RtspSocketException rtspSocketException &&
                rtspSocketException.SocketErrorCode == System.Net.Sockets.SocketError.OperationAborted)
            {
                _logger.LogWarning("Unobserved {ErrorType}({ErrorCode}) in '{SourceMethod}': {ErrorMessage}", ex.GetType().Name, rtspSocketException.SocketErrorCode, ex.Source, ex.Message);
                return;

            }
            // Exception.Source names the assembly that threw, so this catches raw socket errors
            // that come out of the RTSP client library.
            if (ex is System.Net.Sockets.SocketException socketException &&
                ex.Source == "RtspClientSharp")
            {
                _logger.LogWarning("Unobserved {ErrorType}({ErrorCode}) in '{SourceMethod}': {ErrorMessage}", ex.GetType().Name, socketException.ErrorCode, ex.Source, ex.Message);
                return;

            }
            var isDisposedException = false;
            // OperationCanceledException also covers its subclass TaskCanceledException.
            if (ex is ObjectDisposedException || ex is OperationCanceledException)
            {
                isDisposedException = true;
            }
            if (isDisposedException && ex.Source == "RtspClientSharp")
            {
                _logger.LogWarning("Unobserved {ErrorType} in '{SourceMethod}': {ErrorMessage}", ex.GetType().Name, ex.Source, ex.Message);
                return;
            }
            _logger.LogError(ex, "Unobserved {ErrorType} in '{SourceMethod}': {SourceType}.", ex.GetType().Name, ex.Source, source);
        }
    }
}
