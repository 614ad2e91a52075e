/*
 * Compares the image management local images of a device state against an original device and
 * sends the differences to an event hub as up to three separate messages. The differences are
 * added keys, keys whose Name changed, and keys marked deleted, and they are sent in that order.
 * Key lists are built from entries whose IsDeleted is null or false. New and updated keys are sent
 * only when they also appear among the output device's current keys. Each message is a fresh
 * device that carries the output device's cid, Region, ImageMgmnt Version and a copy of its first
 * operation.
 */
using Crestron.Component.Models;
using Crestron.Device.Models;
using Crestron.Utilities.Models.ObjectComponents.ImageMgmnt;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities.DictionaryComparer
{
    internal class ImageMgmntComparer
    {
        /// <summary>
        /// This method compares the original and Device state and sends the added/updated/deleted entries to the output device.
        /// </summary>
        /// <param name="targetObject">Target object.</param>
        /// <param name="eventhubClient">event hub client.</param>
        /// <param name="outputDevice">Output device.</param>
        /// <param name="deviceState">Device state device.</param>
        /// <param name="originalDevice">Original device.</param>
        /// <param name="log">Crestron Utilities logging client</param>
        /// <returns>ImageMgmnt states of deviceState and originalDevice are compared and difference is send to the ourputDevice provided.</returns>
        public async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice, Device.Models.Device deviceState, Device.Models.Device originalDevice, ILog log)
        {
            // If any of the three devices is null, nothing is computed or sent.
            if (outputDevice != null && deviceState != null && originalDevice != null)
            {
                ImageMgmnt deviceStateImage = deviceState.ImageMgmnt;
                List<string> outputLocalImagesList = GetCurrentEntriesKeys(outputDevice.ImageMgmnt);
                List<string> devicestateImageList = GetCurrentEntriesKeys(deviceStateImage);
                List<string> originalImageList = GetCurrentEntriesKeys(originalDevice.ImageMgmnt);

                // The output device must hold at least one local image, deleted or not, before any
                // comparison runs.
                if (outputDevice.ImageMgmnt != null && outputDevice.ImageMgmnt.LocalImages != null && outputDevice.ImageMgmnt.LocalImages.Count > 0)
                {
                    List<string> allCurrentEntries = GetUnionOfCurrentKeys(originalImageList, devicestateImageList);
                    // Deleted keys come only from the device state, from entries whose nullable
                    // IsDeleted is exactly true.
                    List<string> deletedEntriesKeys = deviceStateImage?.LocalImages != null && deviceStateImage.LocalImages.Any()
                        ? deviceStateImage.LocalImages?.Where(x => x.Value.IsDeleted == true)?.Select(x => x.Key)?.ToList()
                        : new List<string>();
                    if (originalImageList != null && originalImageList.Any())
                    {
                        if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
                        {
                            // Keys that the device state marks deleted are dropped from the
                            // original key list, so they no longer count as present in the
                            // original.
                            originalImageList.RemoveAll(x => deletedEntriesKeys.Contains(x));
                        }
                    }

                    List<string> updatedCurrentKeys = null;
                    List<string> addedCurrentKeys;
                    // Splits the device state's current keys by membership in the original list.
                    // For example, an original of ["a","b"] and a device state of ["b","c"] give
                    // added ["c"] and updated ["b"].
                    if (originalImageList != null && originalImageList.Any())
                    {
                        addedCurrentKeys = devicestateImageList.Where(x => !originalImageList.Contains(x)).ToList();
                        updatedCurrentKeys = devicestateImageList.Where(x => originalImageList.Contains(x)).ToList();
                    }
                    else
                    {
                        // With no original keys, every current device state key counts as added,
                        // and updatedCurrentKeys stays null, so the update step sends nothing.
                        addedCurrentKeys = devicestateImageList;
                    }

                    // The three sends are awaited one after another, so new entries go out before
                    // updates, and updates before deletions.
                    await SendNewEntries(targetObject, eventhubClient, outputDevice, deviceState, log, deviceStateImage, outputLocalImagesList, originalImageList, addedCurrentKeys);
                    await SendUpdatedEntries(targetObject, eventhubClient, outputDevice, deviceState, originalDevice, log, outputLocalImagesList, updatedCurrentKeys);
                    await SendDeletedEntries(targetObject, eventhubClient, outputDevice, deviceState, log, allCurrentEntries, deletedEntriesKeys);
                }
            }
        }

        private static async Task SendNewEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice
            , Device.Models.Device deviceState, ILog log, ImageMgmnt deviceStateImageMgmnt, List<string> outputImageKeyList
            , List<string> originalImageKeyList, List<string> addedCurrentKeys)
        {
            if (addedCurrentKeys != null && addedCurrentKeys.Any())
            {
                // Only added keys that the output device also currently holds are sent, in the
                // output device's key order. The log line is written even when this filtered list
                // is empty.
                List<string> newCurrentKeyList = outputImageKeyList.Where(x => addedCurrentKeys.Contains(x)).ToList();
                log.Write("Sending new keys  for " + targetObject + " as " + JsonConvert.SerializeObject(newCurrentKeyList), "", "", "", deviceState.cid, "", "", "", "", "");
                if (newCurrentKeyList != null && newCurrentKeyList.Any())
                {
                    ImageMgmnt newCustomImages = new ImageMgmnt
                    {
                        LocalImages = new Dictionary<string, LocalImageItem>(),
                    };
                    Device.Models.Device updatedDevice = new Device.Models.Device();
                    // BuildDevice reads Operations[0], so the output device needs an Action with
                    // at least one operation here and in the other send methods.
                    updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.ImageMgmnt = new ImageMgmnt { LocalImages = new Dictionary<string, LocalImageItem>(), Version = outputDevice?.ImageMgmnt?.Version };
                    foreach (var newKey in newCurrentKeyList)
                    {
                        // Each sent key is appended to the caller's original key list.
                        originalImageKeyList.Add(newKey);
                        // The value sent for each key is the device state's entry, or null if the
                        // key is absent there.
                        LocalImageItem newImages = deviceStateImageMgmnt.LocalImages?.Where(x => x.Key == newKey)?.Select(y => y.Value)?.ToList()?.FirstOrDefault();
                        newCustomImages.LocalImages.Add(newKey, newImages);
                    }

                    newCustomImages.LocalImages.ToList().ForEach(x => updatedDevice.ImageMgmnt.LocalImages.Add(x.Key, x.Value));
                    log.Write("Added new entries to ImageMgmnt.LocalImages  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", outputDevice.cid, "", "", "", "", "");
                    await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                }
            }
        }

        /// <summary>
        /// Sends device state entries whose keys are current in the output and the original and
        /// whose Name differs from the original's Name. No other field is compared.
        /// </summary>
        private static async Task SendUpdatedEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice
            , Device.Models.Device deviceState, Device.Models.Device originalDevice, ILog log, List<string> outputLocalImagesKeys, List<string> updatedEntriesKeys)
        {
            if (updatedEntriesKeys != null && updatedEntriesKeys.Any())
            {
                List<string> modifiedEntriesKeys = outputLocalImagesKeys.Where(x => updatedEntriesKeys.Contains(x)).ToList();
                log.Write("Sending updated keys for " + targetObject + " as " + JsonConvert.SerializeObject(modifiedEntriesKeys), "", "", "", deviceState.cid, "", "", "", "", "");
                if (modifiedEntriesKeys != null && modifiedEntriesKeys.Any())
                {
                    ImageMgmnt newCustomImages = new ImageMgmnt
                    {
                        LocalImages = new Dictionary<string, LocalImageItem>(),
                    };
                    Device.Models.Device updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                    updatedDevice.ImageMgmnt = new ImageMgmnt { LocalImages = new Dictionary<string, LocalImageItem>(), Version = outputDevice?.ImageMgmnt?.Version };
                    foreach (string modifiedEntryKey in modifiedEntriesKeys)
                    {
                        // Looks up the original entry for the key, or null when the original has
                        // no such entry.
                        LocalImageItem modifiedDevice = originalDevice?.ImageMgmnt?.LocalImages != null && originalDevice.ImageMgmnt.LocalImages.ContainsKey(modifiedEntryKey)
                              ? originalDevice?.ImageMgmnt?.LocalImages[modifiedEntryKey]
                              : null;
                        // The filter yields an entry only when the original exists and the two
                        // Names differ. For example, original Name "X" and state Name "Y" produce
                        // the state's entry, while equal Names produce null and the key is
                        // skipped.
                        LocalImageItem updatedEntry = deviceState.ImageMgmnt.LocalImages?.Where(x => x.Key == modifiedEntryKey && modifiedDevice != null && modifiedDevice.Name != x.Value.Name)
                            ?.Select(y => y.Value)?.ToList()?.FirstOrDefault();
                        if (updatedEntry != null)
                        {
                            newCustomImages.LocalImages.Add(modifiedEntryKey, updatedEntry);
                        }
                    }

                    // No message is sent unless at least one Name actually changed.
                    if (newCustomImages.LocalImages.Count > 0)
                    {
                        newCustomImages.LocalImages.ToList().ForEach(x => updatedDevice.ImageMgmnt.LocalImages.Add(x.Key, x.Value));
                        log.Write("Sending Imagemanagement updated Dictionary entry  " + JsonConvert.SerializeObject(updatedDevice), "", "", "", outputDevice.cid, "", "", "", "", "");
                        await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Deleted keys are not filtered against the output device's keys. Each key is sent with an
        /// empty LocalImageItem value, so the message carries keys only.
        /// </summary>
        private static async Task SendDeletedEntries(string targetObject, IEventHubClient eventhubClient, Device.Models.Device outputDevice
            , Device.Models.Device deviceState, ILog log, List<string> allCurrentEntries, List<string> deletedEntriesKeys)
        {
            if (deletedEntriesKeys != null && deletedEntriesKeys.Any())
            {
                // Removes the deleted keys from the union list passed in by the caller.
                allCurrentEntries.RemoveAll(entry => deletedEntriesKeys.Contains(entry));
                Device.Models.Device updatedDevice = BuildDevice(outputDevice, outputDevice.Action.Operations[0]);
                updatedDevice.ImageMgmnt = new ImageMgmnt { LocalImages = new Dictionary<string, LocalImageItem>(), Version = outputDevice?.ImageMgmnt?.Version };
                deletedEntriesKeys.ForEach(x => updatedDevice.ImageMgmnt.LocalImages.Add(x, new LocalImageItem()));
                log.Write("Sending deleted keys for " + targetObject + " as " + JsonConvert.SerializeObject(updatedDevice.ImageMgmnt.LocalImages.Keys), "", "", "", deviceState.cid, "", "", "", "", "");
                await eventhubClient.Send(updatedDevice.Region, updatedDevice.cid, updatedDevice);
            }
        }

        /// <summary>
        /// Copies only cid, Region and the Operation, TargetObject and DeliveryState of the given
        /// operation into a new device with a single-operation MergeAction. Every other field keeps
        /// its default. Callers pass the output device as the first argument.
        /// </summary>
        private static Device.Models.Device BuildDevice(Device.Models.Device deviceState, DeviceOperation deviceOperation)
        {
            Device.Models.Device updatedDevice = new Device.Models.Device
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

        /// <summary>
        /// Returns the keys of non-deleted entries, where IsDeleted is null or false. A null
        /// ImageMgmnt, null LocalImages or an empty dictionary gives an empty list rather than
        /// null.
        /// </summary>
        private static List<string> GetCurrentEntriesKeys(ImageMgmnt imageMgmnt)
        {
            List<string> outputKeyList = imageMgmnt == null || imageMgmnt.LocalImages == null || !imageMgmnt.LocalImages.Any()
                          ? new List<string>()
                          : imageMgmnt.LocalImages?.Where(x => x.Value.IsDeleted == null || x.Value.IsDeleted == false)?.Select(x => x.Key)?.ToList();

            return outputKeyList;
        }

        /// <summary>
        /// Union removes duplicates and keeps first-seen order, so ["a","b"] and ["b","c"] give
        /// ["a","b","c"]. If one list is null, the other list object itself is returned, not a
        /// copy. If both are null, the result is null.
        /// </summary>
        private static List<string> GetUnionOfCurrentKeys(List<string> deviceImageList, List<string> outstandingImageList)
        {
            List<string> currentKeyList = null;
            if (deviceImageList != null && outstandingImageList != null)
                currentKeyList = deviceImageList.Union(outstandingImageList).ToList();
            else if (deviceImageList != null)
                currentKeyList = deviceImageList;
            else if (outstandingImageList != null)
                currentKeyList = outstandingImageList;

            return currentKeyList;
        }
    }
}
