// Stands in for the camera SDK's entry point (ISdk) and its service registration.
using System;
using System.Threading.Tasks;
using Huddly.Sdk.Devices;
using Huddly.Sdk.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Huddly.Sdk
{
    public interface ISdk : IDisposable
    {
        event EventHandler<DeviceConnectionChangeEventArgs> DeviceConnected;
        event EventHandler<DeviceConnectionChangeEventArgs> DeviceDisconnected;
        Task StartMonitoring();
    }

    public class SdkConfiguration
    {
        internal bool Usb { get; private set; }
        internal bool Ip { get; private set; }

        public SdkConfiguration UseUsbDeviceMonitor()
        {
            Usb = true;
            return this;
        }

        public SdkConfiguration UseIpDeviceMonitor()
        {
            Ip = true;
            return this;
        }
    }

    /// <summary>Reports the attached camera once monitoring starts, and its loss on dispose.</summary>
    internal class Sdk : ISdk
    {
        private readonly SdkConfiguration mConfig;
        private Camera mCamera;

        public Sdk(SdkConfiguration config)
        {
            mConfig = config;
        }

        public event EventHandler<DeviceConnectionChangeEventArgs> DeviceConnected;
        public event EventHandler<DeviceConnectionChangeEventArgs> DeviceDisconnected;

        public Task StartMonitoring()
        {
            mCamera = mConfig.Usb ? Camera.FromEnvironment() : null;
            if (mCamera != null)
            {
                DeviceConnected?.Invoke(this, new DeviceConnectionChangeEventArgs(mCamera));
            }
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            if (mCamera != null)
            {
                mCamera.ConnectionState = ConnectionState.Disconnected;
                DeviceDisconnected?.Invoke(this, new DeviceConnectionChangeEventArgs(mCamera));
                mCamera = null;
            }
        }
    }

    public static class HuddlySdkServiceCollectionExtensions
    {
        public static IServiceCollection AddHuddlySdk(this IServiceCollection services, Action<SdkConfiguration> configure)
        {
            var config = new SdkConfiguration();
            configure?.Invoke(config);
            return services.AddSingleton<ISdk>(_ => new Sdk(config));
        }
    }
}
