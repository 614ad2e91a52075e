using System;
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Obrotec.Sdk.Models;
using RalroTia.Cameras;
using RalroTia.Extensions;
using RalroTia.SwdCamera;
using RalroTia.VideoStreaming;
using RtspClientSharp;
using Xunit;

namespace RalroTia.Tests
{
    /// <summary>
    /// A soft camera between the SDK stand-in's IP camera (stream read from a local RTSP stand-in
    /// server) and its webcam, made by the driver stand-in; the test plays the webcam's client
    /// through the device's folder under IPDRV_DIR.
    /// </summary>
    public class SoftCameraTests
    {
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        [Fact]
        public async Task WebcamShowsPlaceholderThenRtspFramesAndPassesPtzAndXuToCamera()
        {
            var dir = TestFolders.NewServiceFolder();
            // The driver library reads the process environment, which Environment.SetEnvironmentVariable leaves alone.
            setenv("IPDRV_DIR", dir, 1);
            var placeholder = new byte[] { 0xFF, 0xD8, 1, 0xFF, 0xD9 };
            File.WriteAllBytes(Path.Combine(dir, "CameraFrames", "main_baseconnecting_640x360_001.jpg"), placeholder);
            var frames = new JpegVideoFrameLoader();
            await frames.Load(Path.Combine(dir, "CameraFrames"));

            var rtsp = new TcpListener(IPAddress.Loopback, 0);
            rtsp.Start();
            Config.RtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            rtsp.Stop();
            Config.StreamReconnectDelay = TimeSpan.FromMilliseconds(200);

            var camera = new Obrotec.Sdk.Devices.IpCameraDevice("IPCAM2", IPAddress.Loopback, new FirmwareVersion { MainDevice = SemanticVersion.Parse("1.0.0") });
            using var cts = new CancellationTokenSource();
            var factory = new RtspClientFactory(TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(1), RtpTransportProtocol.TCP, Models.VideoCodec.MJPEG);
            using var cameras = new CameraManager(new RecordingTelemetryHandler(), factory, frames, new SwdCameraDriver());
            cameras.AddSoftCamera(camera.ToIpCameraDevice(), cts.Token);
            var webcam = Path.Combine(dir, camera.SoftDeviceInstanceId());
            Assert.Equal("0 0 0 0\nObrotec IP Camera\n", File.ReadAllText(Path.Combine(webcam, "state")));
            var frame = Path.Combine(webcam, "frame");
            void Request(string line) => File.AppendAllText(Path.Combine(webcam, "requests"), line + "\n");

            // No RTSP server yet: the connecting placeholder is shown.
            Request("start 640 360");
            await WaitFor(() => File.Exists(frame) && File.ReadAllBytes(frame).SequenceEqual(placeholder));

            var live = Encoding.ASCII.GetBytes("live-frame");
            rtsp = new TcpListener(IPAddress.Loopback, Config.RtspPort);
            rtsp.Start();
            _ = ServeOneClient(rtsp, live, cts.Token);
            await WaitFor(() => File.ReadAllBytes(frame).SequenceEqual(live));
            Assert.EndsWith(" 640x360\n", File.ReadAllText(Path.Combine(webcam, "frames")));

            // Framing is off and PTZ supported, so the webcam's pan moves the camera.
            Request("pan 90");
            await WaitFor(() => camera.GetPan().Result.Value == 0.5);

            var replies = Path.Combine(webcam, "xu_replies");
            Request($"xu {SoftCamera.SUPPORTED_XU_GUID} 3 set 7 0102");
            await WaitFor(() => File.Exists(replies) && File.ReadAllLines(replies).Length == 1);
            Request($"xu {SoftCamera.SUPPORTED_XU_GUID} 3 get 8");
            await WaitFor(() => File.ReadAllLines(replies).Length == 2);
            Assert.Equal(new[] { "7 0 ", "8 0 0102" }, File.ReadAllLines(replies));

            cts.Cancel();
            rtsp.Stop();
        }

        /// <summary>Answers the DESCRIBE request, then sends the frame, length first, until closed.</summary>
        private static async Task ServeOneClient(TcpListener listener, byte[] frame, CancellationToken ct)
        {
            using var client = await listener.AcceptTcpClientAsync(ct);
            var stream = client.GetStream();
            var request = new StringBuilder();
            var one = new byte[1];
            while (!request.ToString().EndsWith("\r\n\r\n") && await stream.ReadAsync(one, ct) == 1)
                request.Append((char)one[0]);
            await stream.WriteAsync(Encoding.ASCII.GetBytes("RTSP/1.0 200 OK\r\nCSeq: 1\r\n\r\n"), ct);
            var length = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(length, frame.Length);
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    await stream.WriteAsync(length, ct);
                    await stream.WriteAsync(frame, ct);
                    await Task.Delay(30, ct);
                }
            }
            catch (Exception) { }
        }

        private static async Task WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "Condition not met in time.");
                await Task.Delay(50);
            }
        }
    }
}
