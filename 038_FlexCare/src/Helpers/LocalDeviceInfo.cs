using FlexCare.SqlHelper;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FlexCare.Helpers
{
    /// <summary>
    /// One device of the room as saved on this machine.
    /// </summary>
    public class FlexCareLocalDevice
    {
        public string Model { get; set; } = string.Empty;
        public string ModelNumber { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        /// <summary>
        /// Subscription state text, e.g. "Active" or "Inactive".
        /// </summary>
        public string FlexCare { get; set; } = string.Empty;
        /// <summary>
        /// A DeviceType member name.
        /// </summary>
        public string DeviceType { get; set; } = string.Empty;
        public string IpAddress { get; set; }
    }

    /// <summary>
    /// The room's devices kept on this machine.
    /// </summary>
    public class FlexCareLocalInfo
    {
        public List<FlexCareLocalDevice> DeviceInfo { get; set; } = new List<FlexCareLocalDevice>();
    }

    /// <summary>
    /// Keeps the room's devices and subscription in the FlexCare registry key and mirrors the
    /// devices in GlobalVars: FlexCareSavedDevices is what the previous run saved, and
    /// FlexCareDiscoveredInfo follows every add, removal and swap of this run.
    /// </summary>
    public static class LocalDeviceInfo
    {
        private const string baseKey = @"SOFTWARE\Crestron\FlexCare";
        private static readonly object sync = new object();
        private static GlobalVars GV = GlobalVars.Instance;

        /// <summary>
        /// Empties the in-memory lists; the registry keeps its devices.
        /// </summary>
        public static void ClearAllDevices()
        {
            lock (sync)
            {
                GV.FlexCareSavedDevices = new List<FlexCareLocalDevice>();
                if (GV.FlexCareDiscoveredInfo == null)
                    GV.FlexCareDiscoveredInfo = new FlexCareLocalInfo();
                GV.FlexCareDiscoveredInfo.DeviceInfo.Clear();
            }
        }

        /// <summary>
        /// Reads the saved devices into FlexCareSavedDevices and into FlexCareDiscoveredInfo.
        /// </summary>
        public static List<FlexCareLocalDevice> GetSavedFlexDevices()
        {
            var saved = FlexCareRegistry.ReadDeviceInfo();

            lock (sync)
            {
                var devices = new List<FlexCareLocalDevice>();
                foreach (var entry in saved)
                {
                    entry.Value.IpAddress = ReadIpAddress(entry.Key);
                    devices.Add(entry.Value);
                }

                GV.FlexCareSavedDevices = devices;
                if (GV.FlexCareDiscoveredInfo == null)
                    GV.FlexCareDiscoveredInfo = new FlexCareLocalInfo();
                foreach (var device in devices)
                    Upsert(GV.FlexCareDiscoveredInfo.DeviceInfo, Copy(device));

                return devices;
            }
        }

        /// <summary>
        /// Saves a device that has a serial number and records it for this run.
        /// </summary>
        public static void AddDevice(BaseModelInfo Device)
        {
            if (Device == null || string.IsNullOrEmpty(Device.SerialNumber))
                return;

            lock (sync)
            {
                if (FlexCareRegistry.AddDeviceInfo(Device))
                    WriteIpAddress(Device.DeviceGuid, Device.IpAddress);

                Upsert(GV.FlexCareDiscoveredInfo.DeviceInfo, ToLocal(Device));
            }
        }

        public static void RemoveDevice(BaseModelInfo Device)
        {
            if (Device == null)
                return;

            lock (sync)
            {
                FlexCareRegistry.RemoveDeviceInfo(Device);
                GV.FlexCareDiscoveredInfo.DeviceInfo.RemoveAll(a => a.SerialNumber == Device.SerialNumber);
            }
        }

        /// <summary>
        /// Replaces a saved device by another one. DeviceToAdd may be null, which only removes.
        /// </summary>
        public static void SwapDevice(FlexCareLocalDevice DeviceToRemove, BaseModelInfo DeviceToAdd)
        {
            if (DeviceToRemove == null)
                return;

            lock (sync)
            {
                FlexCareRegistry.SwapDeviceInfo(DeviceToRemove, DeviceToAdd);
                GV.FlexCareDiscoveredInfo.DeviceInfo.RemoveAll(a => a.SerialNumber == DeviceToRemove.SerialNumber);
                if (!string.IsNullOrEmpty(DeviceToAdd?.SerialNumber))
                    Upsert(GV.FlexCareDiscoveredInfo.DeviceInfo, ToLocal(DeviceToAdd));
            }
        }

        /// <summary>
        /// Writes every device of Info that has a serial number.
        /// </summary>
        public static void SetFlexCareInfo(FlexCareLocalInfo Info)
        {
            if (Info == null)
                return;

            lock (sync)
            {
                foreach (var device in Info.DeviceInfo.Where(a => !string.IsNullOrEmpty(a.SerialNumber)).ToList())
                {
                    if (FlexCareRegistry.AddDeviceInfo(device))
                        WriteIpAddress(device.SerialNumber, device.IpAddress);
                }
            }
        }

        /// <summary>
        /// The room subscription saved by WriteSubscriptionInfo, or null when none is saved.
        /// </summary>
        public static ZTrackShip ReadSubscriptionInfo()
        {
            ZSerialGlobal saved = FlexCareRegistry.ReadSubscriptionId();

            if (string.IsNullOrEmpty(saved?.SubscriptionId))
                return null;

            return new ZTrackShip
            {
                SubscriptionId = saved.SubscriptionId,
                CustomerName = saved.CustomerName,
                CustomerNumber = saved.CustomerNumber,
                SubscriptionStart = saved.SubscriptionStart,
                SubscriptionEnd = saved.SubscriptionEnd
            };
        }

        public static bool WriteSubscriptionInfo(ZTrackShip SubscriptionInfo)
        {
            if (SubscriptionInfo == null)
                return false;

            return FlexCareRegistry.WriteSubscriptionId(new ZSerialGlobal
            {
                SubscriptionId = SubscriptionInfo.SubscriptionId ?? string.Empty,
                CustomerName = SubscriptionInfo.CustomerName ?? string.Empty,
                CustomerNumber = SubscriptionInfo.CustomerNumber,
                SubscriptionStart = SubscriptionInfo.SubscriptionStart ?? string.Empty,
                SubscriptionEnd = SubscriptionInfo.SubscriptionEnd ?? string.Empty
            });
        }

        private static FlexCareLocalDevice ToLocal(BaseModelInfo Device)
        {
            return new FlexCareLocalDevice
            {
                Model = Device.ModelName ?? string.Empty,
                ModelNumber = Device.ModelNumber ?? string.Empty,
                SerialNumber = Device.SerialNumber,
                FlexCare = Device.SubscriptionActive,
                DeviceType = Device.DeviceType.ToString(),
                IpAddress = Device.IpAddress
            };
        }

        private static FlexCareLocalDevice Copy(FlexCareLocalDevice D)
        {
            return new FlexCareLocalDevice
            {
                Model = D.Model,
                ModelNumber = D.ModelNumber,
                SerialNumber = D.SerialNumber,
                FlexCare = D.FlexCare,
                DeviceType = D.DeviceType,
                IpAddress = D.IpAddress
            };
        }

        private static void Upsert(List<FlexCareLocalDevice> List, FlexCareLocalDevice Device)
        {
            int index = List.FindIndex(a => a.SerialNumber == Device.SerialNumber);
            if (index >= 0)
                List[index] = Device;
            else
                List.Add(Device);
        }

        /// <summary>
        /// The registry writer keeps no address, so a display's address is stored beside its
        /// values for the next run's probe.
        /// </summary>
        private static void WriteIpAddress(string KeyName, string IpAddress)
        {
            if (string.IsNullOrEmpty(KeyName) || string.IsNullOrEmpty(IpAddress))
                return;

            try
            {
                using (var rk = Registry.LocalMachine.CreateSubKey(baseKey + @"\" + KeyName))
                {
                    rk.SetValue("IpAddress", IpAddress);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        private static string ReadIpAddress(string KeyName)
        {
            try
            {
                using (var rk = Registry.LocalMachine.OpenSubKey(baseKey + @"\" + KeyName))
                {
                    return rk?.GetValue("IpAddress")?.ToString();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }
    }
}
