using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Obrotec.Sdk.Models;
using RalroTia.AudioStreaming;
using RalroTia.Cameras;
using RalroTia.SwdCamera;
using RalroTia.SwdCamera.Models;
using RalroTia.VideoStreaming;
using RtspClientSharp;
using Xunit;

namespace RalroTia.Tests
{
    /// <summary>
    /// A soft camera between the SDK stand-in's IP camera (stream read from a local RTSP stand-in
    /// server) and a webcam whose driver side is played by the test.
    /// </summary>
    public class SoftCameraTests
    {
        private sealed class TestWebcam : ISwdCameraDevice
        {
            public ConcurrentQueue<byte[]> Frames { get; } = new();
            public ConcurrentQueue<XuReply> XuReplies { get; } = new();
            public bool IsOpen { get; private set; }
            public string Path => "test-webcam";
            public event EventHandler Removing;
            public event EventHandler<StreamInfo> StreamStateChanged;
            public event EventHandler<bool> AutoZoomChanged;
            public event EventHandler<SwdPan> PanChanged;
            public event EventHandler<SwdTilt> TiltChanged;
            public event EventHandler<SwdZoom> ZoomChanged;
            public event EventHandler<DriverXu> XuReceive;
            public bool? AutoZoom;
            public void Open() => IsOpen = true;
            public void Rename(string name) { }
            public void SetAutoZoom(bool autoZoom) => AutoZoom = autoZoom;
            public void SetPan(SwdPan pan) { }
            public void SetTilt(SwdTilt tilt) { }
            public void SetZoom(SwdZoom zoom) { }
            public void SendXuReply(XuReply reply) => XuReplies.Enqueue(reply);
            public void PushFrame(byte[] buffer, uint width, uint height) => Frames.Enqueue(buffer);
            public void Dispose() => IsOpen = false;
            public void Start(uint width, uint height) => StreamStateChanged?.Invoke(this, new StreamInfo(StreamState.Started, width, height));
            public void Pan(int value) => PanChanged?.Invoke(this, new SwdPan(value));
            public void Xu(DriverXu xu) => XuReceive?.Invoke(this, xu);
        }

        [Fact]
        public async Task WebcamShowsPlaceholderThenRtspFramesAndPassesPtzAndXuToCamera()
        {
            var dir = TestFolders.NewServiceFolder();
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
            var streamer = new IpCameraVideoStreamer(factory, frames, camera.Id, camera.IpAddress, cts.Token);
            var webcam = new TestWebcam();
            using var softCamera = new SoftCamera(new RecordingTelemetryHandler(), camera, webcam, streamer, new AudioStreamer(camera.Id, cts.Token), cts.Token);
            softCamera.Open();

            // No RTSP server yet: the connecting placeholder is shown.
            webcam.Start(640, 360);
            await WaitFor(() => webcam.Frames.Any(f => f.SequenceEqual(placeholder)));

            var live = Encoding.ASCII.GetBytes("live-frame");
            rtsp = new TcpListener(IPAddress.Loopback, Config.RtspPort);
            rtsp.Start();
            _ = ServeOneClient(rtsp, live, cts.Token);
            await WaitFor(() => webcam.Frames.Any(f => f.SequenceEqual(live)));

            // Framing is off and PTZ supported, so the webcam's pan moves the camera.
            await WaitFor(() => webcam.AutoZoom == false);
            webcam.Pan(90);
            await WaitFor(() => camera.GetPan().Result.Value == 0.5);

            webcam.Xu(new DriverXu(SoftCamera.SUPPORTED_XU_GUID, 3, XuOperation.Set, 7, new byte[] { 1, 2 }));
            await WaitFor(() => webcam.XuReplies.Any(r => r.Id == 7));
            webcam.Xu(new DriverXu(SoftCamera.SUPPORTED_XU_GUID, 3, XuOperation.Get, 8, Array.Empty<byte>()));
            await WaitFor(() => webcam.XuReplies.Any(r => r.Id == 8));
            var reply = webcam.XuReplies.Single(r => r.Id == 8);
            Assert.Equal(DriverStatus.OK, reply.Status);
            Assert.Equal(new byte[] { 1, 2 }, reply.Data);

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
