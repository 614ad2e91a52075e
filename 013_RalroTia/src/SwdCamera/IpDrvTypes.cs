using System;
using System.Runtime.InteropServices;
using RalroTia.SwdCamera.Models;

namespace RalroTia.SwdCamera
{
    // Layouts exchanged with the virtual camera driver. Every event starts with its type, so the
    // common header can be read first and the whole event after it.

    internal enum IpDrvEventType : uint
    {
        StateChange = 1,
        Pan = 2,
        Tilt = 3,
        Zoom = 4,
        PowerFrequency = 5,
        XU = 6,
        Msg = 7,
    }

    internal enum IpDrvPropertyType : uint
    {
        PanCfg = 1,
        TiltCfg = 2,
        ZoomCfg = 3,
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct IpDrvEvent
    {
        public IpDrvEventType Type;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct IpDrvStateEvent
    {
        public IpDrvEventType Type;
        public StreamState State;
        public uint Width;
        public uint Height;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct IpDrvPanEvent
    {
        public IpDrvEventType Type;
        public int Pan;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct IpDrvTiltEvent
    {
        public IpDrvEventType Type;
        public int Tilt;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct IpDrvZoomEvent
    {
        public IpDrvEventType Type;
        public uint AutoZoom;
        public int Zoom;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct IpDrvFreqEvent
    {
        public IpDrvEventType Type;
        public uint Frequency;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct IpDrvXuEvent
    {
        public const int XuBufferSize = 1024;

        public IpDrvEventType Type;
        public Guid XuGuid;
        public uint Property;
        public XuOperation Operation;
        public ulong XuId;
        public uint Len;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = XuBufferSize)]
        public byte[] XuBuffer;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct IpDrvMsgEvent
    {
        public IpDrvEventType Type;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Message;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct IpDrvCameraState
    {
        [MarshalAs(UnmanagedType.U1)]
        public bool AutoZoom;
        public int Pan;
        public int Tilt;
        public int Zoom;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct IpDrvProperty
    {
        public IpDrvPropertyType Type;
        public int Pan;
        public int Tilt;
        public int Zoom;
        public uint AutoZoom;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct IpDrvXuReply
    {
        public ulong Id;
        public DriverStatus Status;
        public uint Len;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = IpDrvXuEvent.XuBufferSize)]
        public byte[] Data;

        public static IpDrvXuReply From(XuReply reply)
        {
            var data = new byte[IpDrvXuEvent.XuBufferSize];
            Array.Copy(reply.Data, data, reply.Data.Length);
            return new IpDrvXuReply { Id = reply.Id, Status = reply.Status, Len = (uint)reply.Data.Length, Data = data };
        }
    }

    /// <summary>
    /// Header in front of the pixel bytes of a pushed frame.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IpDrvFrame
    {
        public uint Sequence;
        public uint Width;
        public uint Height;
        public uint Size;
    }
}
