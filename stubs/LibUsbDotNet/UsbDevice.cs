// Stands in for LibUsbDotNet's UsbDevice, IUsbDevice and IUsbInterface. No USB stack is used:
// the attached devices are simulated sound bars (see SoundBarSim), so control transfers run.
using System;
using System.Collections.Generic;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public interface IUsbInterface
    {
        bool ControlTransfer(ref UsbSetupPacket setupPacket, byte[] buffer, int bufferLength, out int lengthTransferred);
    }

    public interface IUsbDevice : IUsbInterface
    {
        bool ReleaseInterface(int interfaceID);
        bool ResetDevice();
    }

    public class UsbDevice : IUsbDevice
    {
        private static readonly List<UsbDevice> s_open = new List<UsbDevice>();
        private readonly SoundBarSim _device;

        private UsbDevice(SoundBarSim device)
        {
            _device = device;
            IsOpen = true;
        }

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Opens the first attached device the finder matches; null when none does.
        /// </summary>
        public static UsbDevice OpenUsbDevice(UsbDeviceFinder finder)
        {
            foreach (SoundBarSim sim in SoundBarSim.Attached())
            {
                if (finder.Check(sim.Vid, sim.Pid))
                {
                    UsbDevice dev = new UsbDevice(sim);
                    lock (s_open) s_open.Add(dev);
                    return dev;
                }
            }
            return null;
        }

        /// <summary>
        /// Closes every device still open.
        /// </summary>
        public static void Exit()
        {
            lock (s_open)
            {
                foreach (UsbDevice dev in s_open.ToArray())
                    dev.Close();
                s_open.Clear();
            }
        }

        public bool Close()
        {
            IsOpen = false;
            lock (s_open) s_open.Remove(this);
            return true;
        }

        public bool ControlTransfer(ref UsbSetupPacket setupPacket, byte[] buffer, int bufferLength, out int lengthTransferred)
        {
            lengthTransferred = 0;
            if (!IsOpen)
                return false;
            return _device.Control(setupPacket, buffer, Math.Min(bufferLength, buffer == null ? 0 : buffer.Length), out lengthTransferred);
        }

        public bool ReleaseInterface(int interfaceID)
        {
            return IsOpen;
        }

        public bool ResetDevice()
        {
            if (!IsOpen)
                return false;
            _device.Reset();
            IsOpen = false;
            return true;
        }
    }
}
