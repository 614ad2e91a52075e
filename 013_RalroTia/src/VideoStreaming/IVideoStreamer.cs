using System;
using System.Net;
using System.Threading.Tasks;
using RalroTia.Models;
using RtspClientSharp;

namespace RalroTia.VideoStreaming
{
    public interface IVideoStreamer : IDisposable
    {
        bool IsStreaming { get; }
        TimeSpan InputDeviceAge { get; }
        event EventHandler<VideoFrame> FrameReceived;
        void StartStream(uint width, uint height);
        void StopStream();
        void ReplaceInputDevice(string inputDeviceId, IPAddress inputIpAddress);
    }

    public interface IRtspClientFactory
    {
        IRtspClient CreateRtspClient(IPAddress ipAddress, uint width, uint height);
    }

    /// <summary>
    /// Kind of placeholder frames shown while no RTSP stream is received. NONE selects the plain
    /// main_{width}x{height}_ files.
    /// </summary>
    public enum JpegFileSourceType
    {
        NONE = 0,
        BaseConnecting = 1,
        Disconnected = 2,
    }

    public interface IJpegVideoFrameLoader
    {
        ArraySegment<byte>[] GetFrames(JpegFileSourceType fileSourceType, uint width, uint height);
        Task Load(string framePath, string filePattern = "main_*.jpg");
    }
}
