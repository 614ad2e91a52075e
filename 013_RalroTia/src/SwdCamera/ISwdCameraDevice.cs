using System;
using RalroTia.SwdCamera.Models;

namespace RalroTia.SwdCamera
{
    /// <summary>
    /// Virtual webcam published by the driver: requests from its clients come in as events, frames
    /// and state go out through the methods.
    /// </summary>
    public interface ISwdCameraDevice : IDisposable
    {
        bool IsOpen { get; }
        string Path { get; }

        event EventHandler Removing;
        event EventHandler<StreamInfo> StreamStateChanged;
        event EventHandler<bool> AutoZoomChanged;
        event EventHandler<SwdPan> PanChanged;
        event EventHandler<SwdTilt> TiltChanged;
        event EventHandler<SwdZoom> ZoomChanged;
        event EventHandler<DriverXu> XuReceive;

        void Open();
        void Rename(string name);
        void SetAutoZoom(bool autoZoom);
        void SetPan(SwdPan pan);
        void SetTilt(SwdTilt tilt);
        void SetZoom(SwdZoom zoom);
        void SendXuReply(XuReply reply);
        void PushFrame(byte[] buffer, uint width, uint height);
    }

    public interface ISwdCameraDriver
    {
        void Install();

        ISwdCameraDevice CreateSwdCamera(string enumerator, string instanceId, string hardwareId, string name,
            bool autoZoom, SwdPan pan, SwdTilt tilt, SwdZoom zoom);
    }
}
