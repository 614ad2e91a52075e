/*
 * Serves gRPC calls that read and change the firmware-update schedule and the telemetry settings,
 * keeping all values in static Config properties rather than in this instance. SetFwUpdateSchedule
 * validates the request, writes days, hour and start delay to Config, then has the software
 * updater recompute and apply its next update time. GetFwUpdateSchedule reads the same properties
 * back. The telemetry calls convert between the protobuf LogLevel and the
 * Microsoft.Extensions.Logging LogLevel by enum name.
 */
using Google.Protobuf.WellKnownTypes;
using RalroTia.Logging;
using RalroTia.Proto.V1;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;
using Grpc.Core;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace RalroTia.Services;

using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using Enum = System.Enum;

/// <summary>
/// grpc interface for configuring the ralrotia features
/// </summary>
public sealed class GrpcServer : Proto.V1.RalroTia.RalroTiaBase
{
   private const uint SecondsInDay = 86400;

   private readonly ILogger _logger;
   private readonly ISoftwareUpdater _softwareUpdater;

   /// <summary>
   /// Assigns only when the level differs, so a request for the current level leaves Config
   /// untouched.
   /// </summary>
   private static void SetLogLevel(LogLevel logLevel)
   {
      if (Config.TelemetryLogLevel != logLevel)
         Config.TelemetryLogLevel = logLevel;
   }

   public GrpcServer(ISoftwareUpdater softwareUpdater)
   {
      AsyncId.Set(nameof(GrpcServer));

      _logger = LogFactory.CreateLogger<GrpcServer>();
      _softwareUpdater = softwareUpdater ?? throw new ArgumentNullException(nameof(softwareUpdater));
   }

   public override Task<FwUpdateScheduleStatus> SetFwUpdateSchedule(FwUpdateSchedule request, ServerCallContext context)
   {
      var res = new FwUpdateScheduleStatus();
      _logger.LogInformation("gRPC: SetFwUpdateSchedule(Days: {Days}, Hour: {Hour}, Delay: {Delay})", request.DaysOfWeek, request.HourOfDay, request.StartDelayMaxSeconds);
      try
      {
         // The Config writes happen in order, so if a later step throws, the earlier values stay
         // stored while the reply reports Failure.
         Config.SoftwareUpdateDaysOfWeek = Config.ConfigStringToEnumSet<DayOfWeek>(request.DaysOfWeek);
         // -1 marks the schedule as disabled and skips the hour check, but the start delay is
         // still checked, so an out-of-range delay fails even a disabling request.
         Config.SoftwareUpdateHourOfDay = request.Disabled ? -1 : GetHourOfDay(request);
         Config.SoftwareUpdateRandomStartSeconds = GetRandomStartSeconds(request);

         if (request.Disabled)
            res.Message = "FW update schedule has been disabled.";
         else
         {
            // The time is computed only after the Config writes, so it reflects the new days, hour
            // and delay; it is then handed back to the updater to apply.
            var nextUpdateTime = _softwareUpdater.GetNextUpdateTime(force: true);
            _softwareUpdater.SetNextUpdateTime(nextUpdateTime);
            res.Message = $"FW update schedule has been updated. Next update: {nextUpdateTime:yyyy-MM-dd HH:mm:ss}";
         }
         res.Code = FwUpdateScheduleStatusCodes.Success;
      }
      catch (Exception ex)
      {
         _logger.LogError(ex, "gRPC: SetFwUpdateSchedule failed.");
         res.Code = FwUpdateScheduleStatusCodes.Failure;
         res.Message = ex.Message;
      }
      return Task.FromResult(res);
   }

   private static int GetHourOfDay(FwUpdateSchedule request)
   {
      // Accepts 0 to 23: 23 returns 23, while 24 throws.
      if ((int)request.HourOfDay <= 23)
         return (int)request.HourOfDay;

      throw new ArgumentOutOfRangeException($"HourOfDay argument value {request.HourOfDay} is out of range!");
   }

   private static int GetRandomStartSeconds(FwUpdateSchedule request)
   {
      // The upper bound is inclusive: 86400 passes and 86401 throws.
      if ((int)request.StartDelayMaxSeconds >= 0 && request.StartDelayMaxSeconds <= SecondsInDay)
         return (int)request.StartDelayMaxSeconds;

      throw new ArgumentOutOfRangeException($"StartDelayMaxSeconds argument value {request.StartDelayMaxSeconds} is out of range!");
   }

   public override Task<FwUpdateSchedule> GetFwUpdateSchedule(Empty request, ServerCallContext context)
   {
      // A stored hour of -1 is reported as 0 with Disabled true, so clients must check Disabled
      // before using HourOfDay.
      var res = new FwUpdateSchedule
      {
         DaysOfWeek = string.Join(",", Config.SoftwareUpdateDaysOfWeek),
         HourOfDay = (uint)(Config.SoftwareUpdateHourOfDay == -1 ? 0 : Config.SoftwareUpdateHourOfDay),
         StartDelayMaxSeconds = (uint)Config.SoftwareUpdateRandomStartSeconds,
         Disabled = Config.SoftwareUpdateHourOfDay == -1
      };
      _logger.LogDebug("gRPC: GetFwUpdateSchedule() => (DaysOfWeek={DaysOfWeek}, HourOfDay={HourOfDay}, StartDelayMaxSeconds={StartDelayMaxSeconds})",
         Config.SoftwareUpdateDaysOfWeek, Config.SoftwareUpdateHourOfDay, Config.SoftwareUpdateRandomStartSeconds);
      return Task.FromResult(res);
   }

   public override Task<TelemetryStatus> GetTelemetryStatus(Empty request, ServerCallContext context)
   {
      // The name match ignores case. A Config level that has no protobuf value of the same name
      // throws here, and this method has no catch.
      var res = new TelemetryStatus
      {
         EventsEnabled = Config.TelemetryEventsEnabled,
         LogLevel = Enum.Parse<Proto.V1.LogLevel>(Config.TelemetryLogLevel.ToString(), ignoreCase: true),
      };
      _logger.LogDebug("gRPC: GetTelemetryStatus({EventsEnabled}, '{LogLevel}')", res.EventsEnabled, Config.TelemetryLogLevel);
      return Task.FromResult(res);
   }

   public override Task<Empty> SetTelemetryStatus(TelemetryStatusWrite request, ServerCallContext context)
   {
      _logger.LogInformation("gRPC: SetTelemetryStatus({EventsEnabled}, '{LogLevel}')", request.EventsEnabled, request.HasLogLevel ? request.LogLevel.ToString() : "[Unchanged]");
      try
      {
         // Setting events also raises a None log level to Information. An explicit LogLevel in the
         // same request is applied after this and wins.
         if (request.EventsEnabled.HasValue)
         {
            Config.TelemetryEventsEnabled = request.EventsEnabled.Value;
            if (Config.TelemetryLogLevel == LogLevel.None)
               SetLogLevel(LogLevel.Information);
         }
         if (request.HasLogLevel)
            SetLogLevel(Enum.Parse<LogLevel>(request.LogLevel.ToString(), ignoreCase: true));
      }
      catch (Exception ex)
      {
         _logger.LogError(ex, "gRPC: SetTelemetryStatus.");
      }
      return Task.FromResult(new Empty { });
   }
}
