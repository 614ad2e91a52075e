using Crestron.Component.Models;
using Crestron.Device.Models;
using Crestron.Utilities.Models.ObjectComponents.RemoteWebConnection;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComparer
{
    internal class RemoteDevicesComparer
    {
        public async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, Device.Models.Device originalDevice, ILog log)
        {
            var remoteWebConnection = deviceState.RemoteWebConnection;
            // This branch runs only when remote device "1" has model name "None", compared
            // case-insensitively, and the original device had at least one current remote key.
            // Otherwise the output is sent unchanged apart from the remote connection.
            if (remoteWebConnection != null &&
                remoteWebConnection.RemoteDevices != null &&
                remoteWebConnection.RemoteDevices.ContainsKey("1") &&
                string.Compare(remoteWebConnection.RemoteDevices["1"].ModelName, "None", true) == 0 &&
                originalDevice.RemoteWebConnection != null &&
                originalDevice.RemoteWebConnection.RemoteDeviceCurrentKeyList != null &&
                originalDevice.RemoteWebConnection.RemoteDeviceCurrentKeyList.Any())
            {
                //Because PS doesn't recognize "None" as a valid enum value so it creates a new remote device
                // "None" is not a valid value, so serializing the data that we had stored in the Emulator
                // and then deserializing will cause an error.  However, in the case where the RxTxMode is set to "None"
                // we need to remove the remote device from the device.  To do that, modify the PS output to set
                // the RemoteDevices to null in the current output and then send.
                Device.Models.Device modfiedOuputDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                // This mutates the caller's deviceState, not a copy. After the call, its
                // RemoteWebConnection has no devices and an empty key list.
                deviceState.RemoteWebConnection.RemoteDevices = null;
                deviceState.RemoteWebConnection.RemoteDeviceCurrentKeyList = new List<string>();
                // The message carries only cid, Region, the first operation and this remote
                // connection.
                modfiedOuputDevice.RemoteWebConnection = deviceState.RemoteWebConnection;
                await eventhubClient.Send<Device.Models.Device>(outputDevice.Region, deviceState.cid, modfiedOuputDevice);
            }
            else
            {
                // This overwrites the caller's outputDevice remote connection before sending the
                // whole output.
                outputDevice.RemoteWebConnection = deviceState.RemoteWebConnection;
                await eventhubClient.Send<Device.Models.Device>(outputDevice.Region, deviceState.cid, outputDevice);
            }
        }

        /// <summary>
        /// Copies only cid, Region and three fields of the given operation; any other operations
        /// are dropped.
        /// </summary>
        private static Device.Models.Device BuildDevice(Device.Models.Device deviceState, DeviceOperation deviceOperation)
        {
            var updatedDevice = new Device.Models.Device
            {
                cid = deviceState.cid,
                Region = deviceState.Region,
                Action = new MergeAction
                {
                    Operations = new List<DeviceOperation>
                    {
                        new DeviceOperation
                        {
                            Operation = deviceOperation.Operation,
                            TargetObject = deviceOperation.TargetObject,
                            DeliveryState = deviceOperation.DeliveryState
                        }
                    }
                }
            };

            return updatedDevice;
        }
    }
}
