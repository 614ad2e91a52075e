/*
 * Builds RtspClientSharp clients for a device's video stream. The timeouts, transport and codec
 * are fixed at construction, so every client from one factory shares these settings.
 */
using System;
using System.Net;
using RtspClientSharp;
using RtspClientSharp.Rtsp;
using RalroTia.Models;

namespace RalroTia.VideoStreaming;

public class RtspClientFactory : IRtspClientFactory
{
    private const string USER_AGENT = "ObrotecRtspClient";

    private readonly TimeSpan _connectTimeout;
    private readonly TimeSpan _receiveTimeout;
    private readonly TimeSpan _cancelTimeout;
    private readonly RtpTransportProtocol _rtpTransport;
    private readonly VideoCodec _videoCodec;

    public RtspClientFactory(TimeSpan connectTimeout, TimeSpan receiveTimeout, TimeSpan cancelTimeout, RtpTransportProtocol rtpTransport, VideoCodec videoCodec)
    {
        _connectTimeout = connectTimeout;
        _receiveTimeout = receiveTimeout;
        _cancelTimeout = cancelTimeout;
        _rtpTransport = rtpTransport;
        _videoCodec = videoCodec;
    }

    /// <summary>
    /// Create RTSP client.
    /// </summary>
    /// <param name="ipAddress">IP address of target device, with or without port number.</param>
    /// <param name="width">Video stream width (if supported by device).</param>
    /// <param name="height">Video stream height (if supported by device).</param>
    /// <returns>RTSP client.</returns>
    public IRtspClient CreateRtspClient(IPAddress ipAddress, uint width, uint height)
    {
        // An unsupported codec throws NotImplementedException here, before any client is created.
        var rtspUri = GetRtspUri(ipAddress, _videoCodec, width, height);

        var connectionParameters = new ConnectionParameters(rtspUri)
            {
                ConnectTimeout = _connectTimeout,
                ReceiveTimeout = _receiveTimeout,
                CancelTimeout = _cancelTimeout,
                RtpTransport = _rtpTransport,
                UserAgent = USER_AGENT,
            };

        return new RtspClient(connectionParameters);
    }

    private static Uri GetRtspUri(IPAddress ip, VideoCodec codec, uint width, uint height)
    {
        var builder = new UriBuilder()
        {
            Scheme = "rtsp",
            Host = ip.ToString(),
            Port = Config.RtspPort,
            Path = GetCodecUriPath(codec),
            Query = $"width={width}&height={height}",
        };

        return builder.Uri;
    }

    private static string GetCodecUriPath(VideoCodec codec)
    {
        // MJPEG maps to main-video and H264 to main-video-h264; any other codec value is rejected.
        return codec switch
        {
            VideoCodec.H264 => "main-video-h264",
            VideoCodec.MJPEG => "main-video",
            _ => throw new NotImplementedException($"{codec} video codec not supported."),
        };
    }

}
