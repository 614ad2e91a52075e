/*
 * Holds a received RTSP raw frame with its width and height, and hands out the frame bytes as a
 * standalone array.
 */
using RtspClientSharp.RawFrames;
using System;
using System.Linq;

namespace RalroTia.Models;

public class VideoFrame
{
    private readonly RawFrame _rawFrame;
    public uint Width { get; private set; }
    public uint Height { get; private set; }

    public VideoFrame(RawFrame rawFrame, uint width, uint height)
    {
        _rawFrame = rawFrame ?? throw new ArgumentNullException(nameof(rawFrame));
        Width = width;
        Height = height;
    }

    public byte[] CurrentSegment()
    {
        ArraySegment<byte> segment = _rawFrame.FrameSegment;
        if (segment.Array == null)
            return Array.Empty<byte>();
        // When the segment spans the whole backing array, that same array is returned without a
        // copy; otherwise, for example, Offset 4 and Count 10 give a new 10-byte array.
        if (segment.Offset == 0 && segment.Count == segment.Array.Length)
            return segment.Array;
        var buffer = new byte[segment.Count];
        Array.Copy(segment.Array, segment.Offset, buffer, 0, segment.Count);
        return buffer;
    }
}
