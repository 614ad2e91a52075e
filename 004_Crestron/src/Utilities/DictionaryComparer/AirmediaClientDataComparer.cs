/*
 * Compares the AirMedia connected-client dictionaries of three Device snapshots and sends the
 * differences through an event hub client. SendtoDevice reduces each snapshot to the keys of
 * entries not flagged as deleted and collects the keys the device state flags as deleted. It then
 * finds the device-state keys missing from the original snapshot. SendNewEntries sends one message
 * with the new entries, then SendDeletedEntries sends one with an empty entry per deleted key.
 * Both messages take their header from the output device's first action operation, so that list
 * must not be empty.
 */
using Crestron.Component.Models;
using Crestron.Device.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComparer
{
    class AirmediaClientDataComparer
    {
        /// <summary>
        /// Does nothing unless all three devices are non-null and the output device has a connected
        /// client. Example: original keys [a, b], with device-state entries b and c live and d
        /// flagged deleted, give device-state keys [b, c] and deleted keys [d]. Key c counts as
        /// added and is sent only if the output device also lists it; d is then sent as deleted.
        /// </summary>
        public async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice,
            Device.Models.Device deviceState, Device.Models.Device originalDevice, ILog log)
        {
            if (outputDevice != null && deviceState != null && originalDevice != null)
            {
                var deviceStateClientData = deviceState.AirMedia;


                // Each list is empty rather than null when the dictionary is missing or empty.
                var outputClientDataEntryList = GetCurrentEntriesKeys(outputDevice.AirMedia);
                var devicestateClientDataList = GetCurrentEntriesKeys(deviceStateClientData);
                var originalClientDataList = GetCurrentEntriesKeys(originalDevice.AirMedia);

                if (outputDevice.AirMedia?.ClientData?.ConnectedClients?.Count > 0)
                {
                    // Built before the deleted keys leave the original list, so it can still
                    // contain them.
                    var allCurrentEntries = GetUnionOfCurrentKeys(originalClientDataList, devicestateClientDataList);

                    //1. delete
                    var deletedEntriesKeys = deviceStateClientData?.ClientData?.ConnectedClients != null && deviceStateClientData.ClientData.ConnectedClients.Any()
                           ? deviceStateClientData.ClientData.ConnectedClients
                            .Where(x => x.Value.IsDeleted == true).Select(x => x.Key).ToList()
                           : new List<string>();

                    // This list is later passed on and grows as new keys are sent.
                    if (originalClientDataList != null && originalClientDataList.Any() &&
                        deletedEntriesKeys != null && deletedEntriesKeys.Any()) originalClientDataList.RemoveAll(x => deletedEntriesKeys.Contains(x));

                    List<string> updatedCurrentKeys = null;

                    List<string> addedCurrentKeys;
                    // If the list is empty, even after that removal, every live device-state key
                    // counts as added.
                    if (originalClientDataList != null && originalClientDataList.Any())
                    {
                        addedCurrentKeys = devicestateClientDataList.Where(x => !originalClientDataList.Contains(x)).ToList();

                        updatedCurrentKeys = devicestateClientDataList.Where(x => originalClientDataList.Contains(x)).ToList();
                    }
                    else addedCurrentKeys = devicestateClientDataList;

                    // Both sends are awaited in turn, so the new-entry message always goes out
                    // before the deleted-key one.
                    await SendNewEntries(targetObject, eventhubClient, outputDevice, deviceState, log, deviceStateClientData, outputClientDataEntryList, originalClientDataList, addedCurrentKeys);

                    await SendDeletedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, allCurrentEntries, deletedEntriesKeys);
                }
            }
        }

        private static async Task SendNewEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice,
            Device.Models.Device deviceState, ILog log, AirMedia deviceStateAirmediaClientData,
            List<string> outputKeyList, List<string> originalKeyList, List<string> addedCurrentKeys)
        {
            if (addedCurrentKeys != null && addedCurrentKeys.Any())
            {
                // Keeps the output list's order and skips added keys that the output device lacks
                // or flags deleted. The list is logged even when empty.
                var newKeysList = outputKeyList.Where(x => addedCurrentKeys.Contains(x)).ToList();
                log.Write("Sending new keys  for " + targetObject + " as " + JsonConvert.SerializeObject(newKeysList), "", "", "", deviceState.cid,
                                   "", "", "", "", "", "");
                if (newKeysList != null && newKeysList.Any())
                {
                    var ClientDataModel = new AirMedia() { ClientData = new ClientData() { ConnectedClients = new Dictionary<string, ConnectedClientEntry>() } };
                    Device.Models.Device updatedDevice = new Device.Models.Device();

                    // Throws if the output device has no action or no operations. The message
                    // carries only the new entries and the output device's AirMedia version.
                    updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.AirMedia = new AirMedia()
                    { ClientData = new ClientData() { ConnectedClients = new Dictionary<string, ConnectedClientEntry>() }, Version = outputDevice?.AirMedia?.Version };

                    foreach (var newKey in newKeysList)
                    {
                        // Appends to the caller's original key list.
                        originalKeyList.Add(newKey);
                        // Values come from the device-state snapshot, not the output device; the
                        // lookup yields null rather than throwing if the key is absent.
                        ConnectedClientEntry newEntry = deviceStateAirmediaClientData?.ClientData?.ConnectedClients?.Where(y => y.Key == newKey).Select(y => y.Value).ToList().FirstOrDefault();
                        updatedDevice.AirMedia.ClientData?.ConnectedClients.Add(newKey, newEntry);
                        newEntry = null;
                    }


                    log.Write("Added new entries to Airmedia ClientData ConnectedClients Etry   " + JsonConvert.SerializeObject(updatedDevice),
                                    "", "", "", outputDevice.cid, "", "", "", "", "", "");

                    await eventhubClient.Send<Device.Models.Device>(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                    ClientDataModel = null;
                    updatedDevice = null;
                }
            }
        }

        /// <summary>
        /// With no deleted keys, nothing is logged or sent.
        /// </summary>
        private static async Task SendDeletedEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice,
            Device.Models.Device deviceState, ILog log, List<string> allCurrentEntries, List<string> deletedEntriesKeys)
        {
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                allCurrentEntries.RemoveAll(entry => deletedEntriesKeys.Contains(entry));
                Device.Models.Device updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                updatedDevice.AirMedia = new AirMedia()
                { ClientData = new ClientData() { ConnectedClients = new Dictionary<string, ConnectedClientEntry>() }, Version = outputDevice?.AirMedia?.Version };
                // Each deleted key goes out with a fresh, empty entry under the same header as the
                // new-entry message.
                deletedEntriesKeys.ForEach(x => updatedDevice.AirMedia.ClientData.ConnectedClients.Add(x, new ConnectedClientEntry()));

                log.Write("Sending deleted keys for " + targetObject + " as " + JsonConvert.SerializeObject(updatedDevice.AirMedia.ClientData.ConnectedClients.Keys), "", "", "", deviceState.cid,
                                 "", "", "", "", "", "");
                await eventhubClient.Send<Device.Models.Device>(updatedDevice.Region, updatedDevice.cid, updatedDevice);
            }
        }

        /// <summary>
        /// Copies only cid, Region and three fields of the operation, so no other device data
        /// reaches an outgoing message.
        /// </summary>
        private static Device.Models.Device BuildDevice(
          Device.Models.Device deviceState, DeviceOperation deviceOperation)
        {
            Device.Models.Device updatedDevice = new Device.Models.Device()
            {
                cid = deviceState.cid,
                Region = deviceState.Region,
                Action = new MergeAction()
                {
                    Operations = new List<DeviceOperation>() {
                                    new DeviceOperation() { Operation= deviceOperation.Operation,
                                        TargetObject = deviceOperation.TargetObject,
                                      DeliveryState = deviceOperation.DeliveryState
                                    } }
                }
            };
            return updatedDevice;
        }

        /// <summary>
        /// Example: entries a (IsDeleted null), b (false) and c (true) yield [a, b].
        /// </summary>
        private static List<string> GetCurrentEntriesKeys(AirMedia airMediaClientData)
        {
            return airMediaClientData?.ClientData?.ConnectedClients != null && airMediaClientData.ClientData.ConnectedClients.Any() ?
                                   airMediaClientData.ClientData?.ConnectedClients.Where(x => x.Value.IsDeleted == null || x.Value.IsDeleted == false).Select(x => x.Key).ToList() : new List<string>();
        }

        /// <summary>
        /// Returns the distinct union in first-seen order, so [a, b] and [b, c] give [a, b, c]. If
        /// only one list is non-null, that list itself is returned; if both are null, null is
        /// returned.
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceList, List<string> outstandingList)
        {
            List<string> allCurrentEntries = null;
            if (deviceList != null && outstandingList != null) allCurrentEntries = deviceList.Union(outstandingList).ToList();
            else if (deviceList != null) allCurrentEntries = deviceList;
            else if (outstandingList != null) allCurrentEntries = outstandingList;

            return allCurrentEntries;
        }
    }
}
