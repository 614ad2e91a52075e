/*
 * Host setup extensions. They pick the JSON configuration file, filter Application Insights logs
 * by category and level, and register telemetry services. They bind Kestrel to two HTTP/2 Unix
 * sockets and widen the sockets' permissions once the host has started. They also build a
 * size-rolling log4net file appender and plug it into Microsoft logging. ConfigureForGrpcServer
 * acts on the web builder before start, while ConfigureForUnixSockets takes the built host and
 * defers its work to ApplicationStarted, when Kestrel has created the socket files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obrotec.Resources;
using Obrotec.Sdk.GrpcUnixSocket;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.ApplicationInsights;

namespace RalroTia.Extensions
{
  public static class ServiceConfigExtensions
  {
    public static IHostBuilder ConfigureAppConfiguration(this IHostBuilder hostBuilder)
    {
      return hostBuilder.ConfigureAppConfiguration((hostContext, config) =>
      {
        var devSettingsFile = "appsettings.Development.json";

        // The development file is used only in Development and only when it exists. Otherwise the
        // program data config file is required, and a missing file throws when configuration is
        // built.
        if (hostContext.HostingEnvironment.IsDevelopment() && File.Exists(devSettingsFile))
        {
          config.AddJsonFile(devSettingsFile, optional: false);
        }
        else
        {
          config.AddJsonFile(ProgramDataPaths.GetAppConfigFile(), optional: false);
        }
      });
    }

    public static ILoggingBuilder AddTelemetryFilters(this ILoggingBuilder logging, IHostEnvironment hostEnvironment)
    {
      // Read once, when the filter is registered, not on each log call.
      var defaultTelemertyLogLevel = Config.TelemetryLogLevel;

      return logging.AddFilter<ApplicationInsightsLoggerProvider>((category, level) =>
      {
        // Development always uses Debug. For example, with Information configured, a
        // "Microsoft.Hosting" Information entry has its threshold raised to Warning and is
        // dropped. A null category counts as empty.
        var applicableLogLevel = hostEnvironment.IsDevelopment() ? LogLevel.Debug : defaultTelemertyLogLevel;

        if (applicableLogLevel < LogLevel.Warning)
        { // Microsoft category by default logs horribly.
          if ((category ?? "").StartsWith("Microsoft", StringComparison.InvariantCulture)) { applicableLogLevel = LogLevel.Warning; }
        }

        if (applicableLogLevel < LogLevel.Warning)
        { // Filtering all telemetry apart from warnings.
          if ((category ?? "").StartsWith("Grpc.AspNetCore.Server", StringComparison.InvariantCulture)) { applicableLogLevel = LogLevel.Warning; }
        }

        return level >= applicableLogLevel;
      });
    }

    public static IServiceCollection AddTelemetry(this IServiceCollection services, HostBuilderContext hostContext)
    {
      return services.AddApplicationInsightsTelemetryWorkerService(options =>
        {
          // Live metrics are off, and developer mode follows the Development environment.
          options.DeveloperMode = hostContext.HostingEnvironment.IsDevelopment();
          options.EnableQuickPulseMetricStream = false;
        })
        .AddSingleton<ITelemetryInitializer, Telemetry.TelemetryInitializer>()
        .AddTransient<Telemetry.IEventTelemetryHandler, Telemetry.EventTelemetryHandler>();
    }

    public static void ConfigureForGrpcServer(this IWebHostBuilder webBuilder)
    {
      webBuilder.ConfigureKestrel(options =>
      {
        // Configure for Unix Domain Socket (Linux and macOS)
        if (Directory.Exists(ProgramDataPaths.GetGrpcUnixSocketFolder()))
        {
          // If the socket files already exist, delete so that a new socket gets created when the server starts.
          // If there's already a Unix socket at the specified location Kestrel will throw.
          File.Delete(ProgramDataPaths.GetCameraServicSocketPath());
          File.Delete(ProgramDataPaths.GetDeviceProxySocketPath());
        }
        else
        {
          // A newly created folder holds no stale socket files, so nothing needs deleting.
          Directory.CreateDirectory(ProgramDataPaths.GetGrpcUnixSocketFolder());
        }

        // Both endpoints accept HTTP/2 only, which gRPC needs.
        options.ListenUnixSocket(ProgramDataPaths.GetCameraServicSocketPath(), o => o.Protocols = HttpProtocols.Http2);
        options.ListenUnixSocket(ProgramDataPaths.GetDeviceProxySocketPath(), o => o.Protocols = HttpProtocols.Http2);
      });
    }

    public static IHost ConfigureForUnixSockets(this IHost host)
    {
      var lifetime = host.Services.GetRequiredService<IHostApplicationLifetime>();
      // Permissions are applied at ApplicationStarted because the socket files exist only after
      // Kestrel binds them.
      lifetime.ApplicationStarted.Register(SetSocketPermissionsOnStart);

      return host;
    }

    private static void SetSocketPermissionsOnStart()
    {
      UnixSocketHelper.SetSystemWidePermissionsToSocket(ProgramDataPaths.GetCameraServicSocketPath());
      UnixSocketHelper.SetSystemWidePermissionsToSocket(ProgramDataPaths.GetDeviceProxySocketPath());
    }

    public static void ConfigureLog4Net(this ILoggingBuilder builder, Microsoft.Extensions.Logging.ILogger _logger, HostBuilderContext context)
    {
      // A missing LogFilePath throws KeyNotFoundException. Environment variables in the path are
      // expanded, and Log4NetDebug defaults to false when absent.
      string? log4NetConfigPath = context.Configuration.GetValue<string>("LogFilePath") ?? throw new KeyNotFoundException("LogFilePath not found in configuration");
      log4NetConfigPath = Environment.ExpandEnvironmentVariables(log4NetConfigPath);
      log4net.Util.LogLog.InternalDebugging = context.Configuration.GetValue<bool>("Log4NetDebug");

      _logger.LogInformation("Configuring log4net using path {Path}", log4NetConfigPath);

      // If the repository is not a Hierarchy, no appender is added and the log4net provider is
      // never registered.
      if (LogManager.GetRepository() is not Hierarchy hier)
      {
        _logger.LogError("Failed to get log4net hierarchy");
        return;
      }

      // StaticLogFileName keeps writing to the same file name; size rollover moves older content
      // into numbered backups.
      var roller = new RollingFileAppender
      {
        File = log4NetConfigPath,
        AppendToFile = true,
        RollingStyle = RollingFileAppender.RollingMode.Size,
        MaxSizeRollBackups = 10, // 10*5MB = 50MB
        MaximumFileSize = "5MB",
        StaticLogFileName = true
      };
      // App (our code) logging level filter.
      roller.AddFilter(new LevelRangeFilter
      {
        LevelMin = log4net.Core.Level.Trace,
        LevelMax = log4net.Core.Level.Fatal
      });
      // Fixed-width columns. The processId, threadId and asyncId properties come from the
      // ThreadContext values that Log4NetLogLevelTranslator sets on each call.
      var logConformat = new PatternLayout
      {
        ConversionPattern = "%date [%5.5property{processId}][%4.4property{threadId}] %-5level %-80.80type %30.30property{asyncId}   %message%newline"
      };
      // log4net components must be activated after their properties are set and before use.
      logConformat.ActivateOptions();
      roller.Layout = logConformat;
      roller.ActivateOptions();
      hier.Root.AddAppender(roller);
      // Root level All leaves filtering to the appender's range filter and to Microsoft logging.
      hier.Root.Level = Level.All;
      hier.Configured = true;
      // ExternalConfigurationSetup makes the provider use the hierarchy built above instead of
      // loading its own config file.
      var options = new Log4NetProviderOptions
      {
        ExternalConfigurationSetup = true,
        LogLevelTranslator = new Log4NetLogLevelTranslator()
      };
      builder.AddLog4Net(options);
      _logger.LogDebug("log4net configured successfully");
    }

    public class Log4NetLogLevelTranslator : ILog4NetLogLevelTranslator
    {
      /// <summary>
      /// Called on every log call, on the logging thread. It stamps the thread, process and async
      /// ids into ThreadContext for the layout, with a null async id becoming empty, and then maps
      /// the level, treating any unlisted value as Error.
      /// </summary>
      public Level TranslateLogLevel(LogLevel logLevel, Log4NetProviderOptions options)
      {
        var managedThreadId = Environment.CurrentManagedThreadId;
        var asyncId = Logging.AsyncId.Get() ?? "";

        log4net.ThreadContext.Properties["asyncId"] = asyncId;
        log4net.ThreadContext.Properties["threadId"] = managedThreadId;
        log4net.ThreadContext.Properties["processId"] = Environment.ProcessId;

        return logLevel switch
        {
          LogLevel.Trace => Level.Trace,
          LogLevel.Debug => Level.Debug,
          LogLevel.Information => Level.Info,
          LogLevel.Warning => Level.Warn,
          LogLevel.Error => Level.Error,
          LogLevel.Critical => Level.Critical,
          LogLevel.None => Level.Off,
          _ => Level.Error
        };
      }
    }
  }
}
