using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Obrotec.Resources;
using Obrotec.Sdk;
using RalroTia.Extensions;
using RalroTia.Proto.V1;
using RalroTia.Services;
using Xunit;

namespace RalroTia.Tests
{
    /// <summary>
    /// The gRPC host is built from the service's own pieces (ConfigureForGrpcServer,
    /// GrpcServerStartup, ConfigureForUnixSockets), as ServiceMain builds it.
    /// </summary>
    public class GrpcServerTests
    {
        [Fact]
        public async Task ScheduleAndTelemetryStatusAreServedOnTheUnixSocketAndPersisted()
        {
            TestFolders.NewServiceFolder();
            using var host = Host.CreateDefaultBuilder()
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.ConfigureForGrpcServer();
                    webBuilder.UseStartup<GrpcServerStartup>();
                })
                .ConfigureServices((context, services) =>
                {
                    services.AddTelemetry(context);
                    services.AddObrotecSdk(sdk => sdk.UseIpDeviceMonitor(_ => { }));
                    services.AddSingleton<ISoftwareUpdater, SoftwareUpdater>();
                })
                .Build();
            host.ConfigureForUnixSockets();
            await host.StartAsync();
            try
            {
                var socket = ProgramDataPaths.GetCameraServicSocketPath();
                Assert.True(File.GetUnixFileMode(socket).HasFlag(UnixFileMode.OtherWrite));
                using var channel = OpenChannel(socket);
                var invoker = channel.CreateCallInvoker();

                var status = await Call(invoker, "SetFwUpdateSchedule",
                    new FwUpdateSchedule { DaysOfWeek = "Monday|Friday", HourOfDay = 4, StartDelayMaxSeconds = 0 }, FwUpdateScheduleStatus.Parser);
                Assert.Equal(FwUpdateScheduleStatusCodes.Success, status.Code);
                var next = DateTime.ParseExact(status.Message[^19..], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                Assert.Contains(next.DayOfWeek, new[] { DayOfWeek.Monday, DayOfWeek.Friday });
                Assert.Equal(new TimeSpan(4, 0, 0), next.TimeOfDay);
                Assert.InRange(next, DateTime.Now, DateTime.Now.AddDays(7));

                // An hour out of range is refused in the reply, after the days were already stored.
                var refused = await Call(invoker, "SetFwUpdateSchedule",
                    new FwUpdateSchedule { DaysOfWeek = "Sunday", HourOfDay = 24 }, FwUpdateScheduleStatus.Parser);
                Assert.Equal(FwUpdateScheduleStatusCodes.Failure, refused.Code);

                var schedule = await Call(invoker, "GetFwUpdateSchedule", new Empty(), FwUpdateSchedule.Parser);
                Assert.Equal(("Sunday", 4u, 0u, false), (schedule.DaysOfWeek, schedule.HourOfDay, schedule.StartDelayMaxSeconds, schedule.Disabled));

                await Call(invoker, "SetFwUpdateSchedule", new FwUpdateSchedule { DaysOfWeek = "Sunday", Disabled = true }, FwUpdateScheduleStatus.Parser);
                schedule = await Call(invoker, "GetFwUpdateSchedule", new Empty(), FwUpdateSchedule.Parser);
                Assert.True(schedule.Disabled);
                Assert.Equal(0u, schedule.HourOfDay);

                await Call(invoker, "SetTelemetryStatus", new TelemetryStatusWrite { EventsEnabled = true, LogLevel = Proto.V1.LogLevel.Warning }, Empty.Parser);
                var telemetry = await Call(invoker, "GetTelemetryStatus", new Empty(), TelemetryStatus.Parser);
                Assert.True(telemetry.EventsEnabled);
                Assert.Equal(Proto.V1.LogLevel.Warning, telemetry.LogLevel);

                // Unset fields keep their value.
                await Call(invoker, "SetTelemetryStatus", new TelemetryStatusWrite { EventsEnabled = false }, Empty.Parser);
                telemetry = await Call(invoker, "GetTelemetryStatus", new Empty(), TelemetryStatus.Parser);
                Assert.Equal((false, Proto.V1.LogLevel.Warning), (telemetry.EventsEnabled, telemetry.LogLevel));

                var stored = File.ReadAllText(ProgramDataPaths.GetServiceConfigFile());
                Assert.Contains("\"SoftwareUpdateHourOfDay\": \"-1\"", stored);
                Assert.Contains("\"SoftwareUpdateDaysOfWeek\": \"Sunday\"", stored);
                Assert.Contains("\"TelemetryEventsEnabled\": \"false\"", stored);
            }
            finally
            {
                await host.StopAsync();
            }
        }

        private static GrpcChannel OpenChannel(string socketPath)
        {
            var handler = new SocketsHttpHandler
            {
                ConnectCallback = async (_, ct) =>
                {
                    var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                    await socket.ConnectAsync(new UnixDomainSocketEndPoint(socketPath), ct);
                    return new NetworkStream(socket, ownsSocket: true);
                }
            };
            return GrpcChannel.ForAddress("http://localhost", new GrpcChannelOptions { HttpHandler = handler });
        }

        private static Task<TResponse> Call<TRequest, TResponse>(CallInvoker invoker, string name, TRequest request, MessageParser<TResponse> parser)
            where TRequest : class, IMessage<TRequest>, new()
            where TResponse : class, IMessage<TResponse>
        {
            var method = new Method<TRequest, TResponse>(MethodType.Unary, "ralrotia.v1.RalroTia", name,
                Marshallers.Create<TRequest>(r => r.ToByteArray(), b => throw new NotSupportedException()),
                Marshallers.Create(r => r.ToByteArray(), parser.ParseFrom));
            return invoker.AsyncUnaryCall(method, null, new CallOptions(), request).ResponseAsync;
        }
    }
}
