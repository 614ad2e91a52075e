using System.Threading;
using RalroTia.Models;
using Obrotec.Sdk;

namespace RalroTia.Cameras
{
  public enum CameraStreamState
  {
    Unknown = 0,
    Stopped = 1,
    Started = 2,
  }

  /// <summary>
  /// Who asked for a soft camera to be removed: the driver removing its webcam, or the service for
  /// a dummy input that stayed too long.
  /// </summary>
  public enum RemovalSource
  {
    Driver = 0,
    Service = 1,
  }

  public interface ICameraManager
  {
    void AddSoftCamera(IIpCameraDevice ipCamera, CancellationToken ownerCt);
    void RemoveSoftCamera(IIpCameraDevice ipCamera);
    void InitSoftCameraEarlyBringUp(AssociatedCameraInfo cameraInfo, CancellationToken ownerCt);
    void AddUsbCamera(IDevice device, CancellationToken ownerCt);
    void RemoveUsbCamera(IDevice device);
    CameraStreamState GetStreamState(string deviceId);
  }
}
