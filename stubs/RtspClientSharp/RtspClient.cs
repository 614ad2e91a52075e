// Stand-in for the RtspClientSharp library: a plain client that sends one RTSP request to the
// server, reads its status line and then receives JPEG frames, each preceded by its 4-byte
// big-endian length, until the server closes the connection or the caller cancels.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RtspClientSharp.RawFrames;
using RtspClientSharp.RawFrames.Video;
using RtspClientSharp.Rtsp;

namespace RtspClientSharp
{
    public enum RtpTransportProtocol
    {
        TCP = 0,
        UDP = 1,
    }

    public class ConnectionParameters
    {
        public ConnectionParameters(Uri connectionUri) => ConnectionUri = connectionUri ?? throw new ArgumentNullException(nameof(connectionUri));

        public Uri ConnectionUri { get; }
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(30);
        public TimeSpan ReceiveTimeout { get; set; } = TimeSpan.FromSeconds(10);
        public TimeSpan CancelTimeout { get; set; } = TimeSpan.FromSeconds(5);
        public RtpTransportProtocol RtpTransport { get; set; } = RtpTransportProtocol.TCP;
        public string UserAgent { get; set; } = "RtspClientSharp";
    }

    public interface IRtspClient : IDisposable
    {
        ConnectionParameters ConnectionParameters { get; }
        event EventHandler<RawFrame> FrameReceived;
        Task ConnectAsync(CancellationToken token);
        Task ReceiveAsync(CancellationToken token);
    }

    public sealed class RtspClient : IRtspClient
    {
        private const int MaxFrameSize = 16 * 1024 * 1024;
        private TcpClient _tcpClient;
        private Stream _stream;

        public RtspClient(ConnectionParameters connectionParameters) =>
            ConnectionParameters = connectionParameters ?? throw new ArgumentNullException(nameof(connectionParameters));

        public ConnectionParameters ConnectionParameters { get; }

        public event EventHandler<RawFrame> FrameReceived;

        public async Task ConnectAsync(CancellationToken token)
        {
            var uri = ConnectionParameters.ConnectionUri;
            _tcpClient = new TcpClient();
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(ConnectionParameters.ConnectTimeout);
            try
            {
                await _tcpClient.ConnectAsync(uri.Host, uri.Port < 0 ? 554 : uri.Port, timeout.Token);
            }
            catch (SocketException e)
            {
                throw new RtspSocketException(e.Message, e.SocketErrorCode);
            }
            catch (OperationCanceledException) when (!token.IsCancellationRequested)
            {
                throw new RtspClientException($"Connect to {uri} timed out.");
            }
            _stream = _tcpClient.GetStream();

            var request = $"DESCRIBE {uri} RTSP/1.0\r\nCSeq: 1\r\nUser-Agent: {ConnectionParameters.UserAgent}\r\n" +
                          $"Transport: {(ConnectionParameters.RtpTransport == RtpTransportProtocol.TCP ? "RTP/AVP/TCP" : "RTP/AVP")}\r\n\r\n";
            await _stream.WriteAsync(Encoding.ASCII.GetBytes(request), token);

            var statusLine = await ReadLineAsync(timeout.Token);
            var parts = statusLine.Split(' ', 3);
            if (parts.Length < 2 || !parts[0].StartsWith("RTSP/", StringComparison.Ordinal) || !int.TryParse(parts[1], out var code))
                throw new RtspClientException($"Invalid RTSP response '{statusLine}'.");
            // Headers end at an empty line.
            while ((await ReadLineAsync(timeout.Token)).Length > 0) { }
            if (code != 200)
                throw new RtspBadResponseCodeException((RtspStatusCode)code);
        }

        public async Task ReceiveAsync(CancellationToken token)
        {
            if (_stream is null)
                throw new InvalidOperationException("Client is not connected.");
            var header = new byte[4];
            while (!token.IsCancellationRequested)
            {
                using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
                timeout.CancelAfter(ConnectionParameters.ReceiveTimeout);
                try
                {
                    if (!await ReadExactAsync(header, timeout.Token))
                        return;
                    var length = BinaryPrimitives.ReadInt32BigEndian(header);
                    if (length < 0 || length > MaxFrameSize)
                        throw new RtspClientException($"Invalid frame length {length}.");
                    var frame = new byte[length];
                    if (!await ReadExactAsync(frame, timeout.Token))
                        return;
                    FrameReceived?.Invoke(this, new RawJpegFrame(DateTime.UtcNow, new ArraySegment<byte>(frame)));
                }
                catch (OperationCanceledException) when (!token.IsCancellationRequested)
                {
                    throw new RtspClientException("Receive timed out.");
                }
            }
        }

        private async Task<bool> ReadExactAsync(byte[] buffer, CancellationToken token)
        {
            var read = 0;
            while (read < buffer.Length)
            {
                var n = await _stream.ReadAsync(buffer.AsMemory(read), token);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }

        private async Task<string> ReadLineAsync(CancellationToken token)
        {
            var line = new StringBuilder();
            var one = new byte[1];
            while (true)
            {
                if (!await ReadExactAsync(one, token))
                    throw new RtspClientException("Connection closed by server.");
                if (one[0] == '\n')
                    return line.ToString().TrimEnd('\r');
                line.Append((char)one[0]);
            }
        }

        public void Dispose()
        {
            _stream?.Dispose();
            _tcpClient?.Dispose();
        }
    }
}

namespace RtspClientSharp.Rtsp
{
    public enum RtspStatusCode
    {
        Ok = 200,
        Unauthorized = 401,
        NotFound = 404,
    }

    public class RtspClientException : Exception
    {
        public RtspClientException(string message) : base(message) => Source = "RtspClientSharp";
    }

    public class RtspBadResponseCodeException : RtspClientException
    {
        public RtspBadResponseCodeException(RtspStatusCode code) : base($"Bad response code: {code}") => Code = code;
        public RtspStatusCode Code { get; }
    }

    public class RtspSocketException : RtspClientException
    {
        public RtspSocketException(string message, SocketError socketErrorCode) : base(message) => SocketErrorCode = socketErrorCode;
        public SocketError SocketErrorCode { get; }
    }
}

namespace RtspClientSharp.RawFrames
{
    public abstract class RawFrame
    {
        protected RawFrame(DateTime timestamp, ArraySegment<byte> frameSegment)
        {
            Timestamp = timestamp;
            FrameSegment = frameSegment;
        }

        public DateTime Timestamp { get; }
        public ArraySegment<byte> FrameSegment { get; }
    }
}

namespace RtspClientSharp.RawFrames.Video
{
    public abstract class RawVideoFrame : RawFrame
    {
        protected RawVideoFrame(DateTime timestamp, ArraySegment<byte> frameSegment) : base(timestamp, frameSegment) { }
    }

    public class RawJpegFrame : RawVideoFrame
    {
        public RawJpegFrame(DateTime timestamp, ArraySegment<byte> frameSegment) : base(timestamp, frameSegment) { }
    }
}
