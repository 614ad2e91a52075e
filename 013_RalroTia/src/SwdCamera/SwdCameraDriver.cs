using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using RalroTia.Exceptions;
using RalroTia.SwdCamera.Models;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;

namespace RalroTia.SwdCamera
{
    /// <summary>
    /// Calls into the virtual camera driver's user-mode library: installs the driver and creates
    /// one software device (webcam) per IP camera.
    /// </summary>
    public sealed class SwdCameraDriver : ISwdCameraDriver
    {
        private const string DriverLibrary = "IpCamDrv";
        private const int MaxDeviceNameLength = 64;
        private const int MaxDevicePathLength = 512;

        private readonly ILogger _logger;

        public SwdCameraDriver(ILogger<SwdCameraDriver> logger = null)
        {
            _logger = logger ?? LogFactory.CreateLogger<SwdCameraDriver>();
        }

        [DllImport(DriverLibrary, SetLastError = true)]
        private static extern DriverStatus IPDRV_Install();

        [DllImport(DriverLibrary, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern DriverStatus IPDRV_Open(string enumerator, string instanceId, string hardwareId, string name, out IntPtr camDev);

        [DllImport(DriverLibrary, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern DriverStatus IPDRV_GetDevicePath(IntPtr camDev, StringBuilder path, uint pathLength);

        [DllImport(DriverLibrary, SetLastError = true)]
        private static extern DriverStatus IPDRV_Close(IntPtr camDev);

        [DllImport(DriverLibrary, SetLastError = true)]
        private static extern DriverStatus IPDRV_SetState(IntPtr camDev, ref IpDrvCameraState state);

        [DllImport(DriverLibrary, SetLastError = true)]
        private static extern DriverStatus IPDRV_SetProperty(IntPtr camDev, ref IpDrvProperty property);

        [DllImport(DriverLibrary, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern DriverStatus IPDRV_SetDeviceName(IntPtr camDev, string name);

        [DllImport(DriverLibrary, SetLastError = true)]
        private static extern DriverStatus IPDRV_SendXuReply(IntPtr camDev, ref IpDrvXuReply reply);

        /// <summary>Waits for the next driver event and writes it to the buffer.</summary>
        [DllImport(DriverLibrary, SetLastError = true)]
        internal static extern DriverStatus IPDRV_WaitForEvent(IntPtr camDev, IntPtr eventBuffer);

        /// <summary>Pushes one IpDrvFrame header followed by its pixel bytes.</summary>
        [DllImport(DriverLibrary, SetLastError = true)]
        internal static extern DriverStatus IPDRV_PushFrame(IntPtr camDev, IntPtr frame);

        public void Install()
        {
            Check(IPDRV_Install(), "IPDRV_Install");
            _logger.LogInformation("{SwdDriverName} installed.", nameof(SwdCameraDriver));
        }

        public ISwdCameraDevice CreateSwdCamera(string enumerator, string instanceId, string hardwareId, string name,
            bool autoZoom, SwdPan pan, SwdTilt tilt, SwdZoom zoom)
        {
            name = SanitizeString(name, MaxDeviceNameLength);
            Check(IPDRV_Open(enumerator, instanceId, hardwareId, name, out var camDev), "IPDRV_Open");

            var path = new StringBuilder(MaxDevicePathLength);
            var status = IPDRV_GetDevicePath(camDev, path, MaxDevicePathLength);
            if (status != DriverStatus.Success)
            {
                var lastError = Marshal.GetLastWin32Error();
                CloseSoftDevice(_logger, camDev);
                throw new SoftCameraException("IPDRV_GetDevicePath failed.", status, lastError);
            }

            _logger.LogDebug("'{DevicePath}' created (InstanceId={InstanceId}, HardwareId={HardwareId}, Name={DeviceName}).", path, instanceId, hardwareId, name);
            return new SwdCameraDevice(camDev, path.ToString(), name, autoZoom, pan, tilt, zoom);
        }

        internal static void SetState(IntPtr camDev, IpDrvCameraState state) =>
            Check(IPDRV_SetState(camDev, ref state), "IPDRV_SetState");

        internal static void SetProperty(IntPtr camDev, IpDrvProperty property) =>
            Check(IPDRV_SetProperty(camDev, ref property), "IPDRV_SetProperty");

        internal static void SetDeviceName(IntPtr camDev, string name) =>
            Check(IPDRV_SetDeviceName(camDev, name), "IPDRV_SetDeviceName");

        internal static void SendXuReply(IntPtr camDev, IpDrvXuReply reply) =>
            Check(IPDRV_SendXuReply(camDev, ref reply), "IPDRV_SendXuReply");

        /// <summary>
        /// Closing makes a pending IPDRV_WaitForEvent return, which ends the device's event loop.
        /// A failure is logged only.
        /// </summary>
        internal static void CloseSoftDevice(ILogger logger, IntPtr camDev)
        {
            var status = IPDRV_Close(camDev);
            if (status != DriverStatus.Success)
                logger.LogWarning("IPDRV_Close returned {DriverStatus}.", status);
        }

        /// <summary>
        /// Drops control characters, trims and cuts the text to maxLength characters.
        /// </summary>
        public static string SanitizeString(string value, int maxLength)
        {
            var text = new string((value ?? string.Empty).Where(c => !char.IsControl(c)).ToArray()).Trim();
            return text.Length > maxLength ? text[..maxLength].TrimEnd() : text;
        }

        private static void Check(DriverStatus status, string call)
        {
            if (status != DriverStatus.Success)
                throw new SoftCameraException($"{call} failed.", status, Marshal.GetLastWin32Error());
        }
    }
}
