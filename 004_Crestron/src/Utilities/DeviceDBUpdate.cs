/*
 * Creates and updates device records that are kept as two documents per cid, one in the "Devices"
 * collection and one in "OutstandingUpdates". Each write first passes the device as a JObject
 * through ConvertDataModel.GetConvertedDevice for a model name taken from the device, defaulting
 * to "Device" or "DEVICE". Create paths reject a cid that already exists in Devices. Update paths
 * load the stored device by cid, require the request id to match it, and then choose a write path
 * from the shape of the request's Action. Recreate paths rebuild the outstanding document as a
 * skeleton inside Retry.Do, using retry settings read from IConfigManager.
 */
using Crestron.Component.Models;
using Crestron.Utilities.DeviceDBUpdates.Helpers;
using microservice_configManagerLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Utilities.Models;
using Crestron.Utilities.DeviceDBUpdatesHelpers;
using Crestron.Utilities.Helpers;
using static Crestron.Component.Models.DeviceOperation;
using Crestron.Utilities.Models.EnforcableSettings;

namespace Crestron.Utilities
{
    using Device = Crestron.Device.Models.Device;

    /// <summary>
    /// Stateless helpers: every dependency (log, document store, converter, config) is passed in
    /// per call, and nothing is cached between calls.
    /// </summary>
    public static class DeviceDBUpdate
    {
        /// <summary>
        /// Writes the full request to OutstandingUpdates and a reduced copy to Devices, which is
        /// the reverse of CreateDevice, and returns the reduced in-memory copy rather than the
        /// store's response.
        /// </summary>
        public static async Task<Device> CreateCloudOwnedDevice(Device newDevice, ILog log, IDocDB docDB, ConvertDataModel convertDataModel)
        {
            log.Write("Doing a create", "", "", "", newDevice.cid, "", "",
                "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

            // ToList runs the cid query, and FirstOrDefault yields null when no Devices document
            // has that cid, which is the only case allowed to continue.
            Device existingDevice =
               docDB.Get<Device>("Devices", "select * from Devices a where a.cid = @id", "@id", newDevice.cid).ToList().FirstOrDefault();

            if (existingDevice != null)
            {
                log.Write("Device with specified cid already exists", "", "", "", newDevice.cid, "", "",
                    "", "", "", "", null, Log.Severity.Warning, MessageDirection.NA);
                // Duplicate cids surface as InvalidOperationException here, while CreateDevice
                // throws a plain Exception for the same case, so callers that catch by type must
                // handle both.
                throw new InvalidOperationException($"Device with specified cid: {newDevice.cid} already exists");
            }

            // A missing id and an explicit Guid.Empty are both replaced, so the two documents
            // written below share one generated id.
            if (!newDevice.id.HasValue || newDevice.id.Equals(Guid.Empty))
                newDevice.id = Guid.NewGuid();

            // A caller-supplied Created timestamp is kept for the outstanding document.
            if (!newDevice.Created.HasValue)
                newDevice.Created = DateTime.UtcNow;

            // When DeviceInfo exists its Model is used as is, so a null or empty Model is passed
            // on to the converter rather than falling back to "Device".
            string deviceModel = newDevice.DeviceInfo != null ? newDevice.DeviceInfo.Model : "Device";

            newDevice.DocumentType = "Device";

            // Any operations in the request are dropped, so the outstanding document starts with
            // an empty operation list.
            newDevice.Action = new MergeAction
            {
                Operations = new List<DeviceOperation>()
            };

            log.Write("Creating document in Outstanding collection", "", "", "", newDevice.cid, "", "",
                "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
            // The outstanding document is written first. If the Devices create below throws, the
            // outstanding document has already been stored.
            object convertedItem = await docDB.Create<object>("OutstandingUpdates",
                convertDataModel.GetConvertedDevice(JObject.FromObject(newDevice), deviceModel));
            // Only identity, ownership, info, name, account and group fields are carried into
            // Devices. Created is reset to the current time, so it can differ from a
            // caller-supplied Created kept in the outstanding copy.
            var devicesCollectionDocument = new Device
            {
                id = newDevice.id,
                cid = newDevice.cid,
                Created = DateTime.UtcNow,
                ParentInfo = newDevice.ParentInfo,
                CloudOwnedDevice = newDevice.CloudOwnedDevice,
                DeviceInfo = newDevice.DeviceInfo,
                UserDeviceName = newDevice.UserDeviceName,
                AccountId = newDevice.AccountId,
                GroupId = newDevice.GroupId
            };

            // Uses the same deviceModel as the outstanding write, so both documents are converted
            // for the same model.
            object convertedOutstandingUpdatesItem = await docDB.Create<object>("Devices",
                convertDataModel.GetConvertedDevice(JObject.FromObject(devicesCollectionDocument), deviceModel));

            log.Write("Successfully created documents for CloudOwnedDevice", "", "", "", newDevice.cid.ToString(),
                "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

            log.WriteEvent("CloudOwnedDevice Created", "", "", "", newDevice.cid.ToString(),
                "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
            // The returned object is the locally built document, not the stored, converted one.
            return devicesCollectionDocument;
        }

        /// <summary>
        /// Writes the full request to Devices, deserializes what the store returned, then writes an
        /// outstanding skeleton that carries only id, cid, Created, an empty action and, when
        /// present, the firmware-update flag.
        /// </summary>
        public static async Task<Device> CreateDevice(Device newDevice, ILog log, IDocDB docDB, ConvertDataModel convertDataModel)
        {
            log.Write("Doing a create", "", "", "", newDevice.cid.ToString(), "", "",
                "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

            // A matching cid makes the method log a warning and throw before anything is written.
            Device existingDevice =
                docDB.Get<Device>("Devices", "select * from Devices a where a.cid = @id", "@id", newDevice.cid).ToList().
                    FirstOrDefault();
            log.Write("Get Device from Database is Successfull in CreateDevice", "", "", "",
                newDevice.cid.ToString(), "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

            if (existingDevice != null)
            {
                log.Write("Device with cid already exists", "", "", "", newDevice.cid, "", "",
                    "", "", "", "", null, Log.Severity.Warning, MessageDirection.NA);
                throw new Exception($"Device with cid: {newDevice.cid} already exists");
            }

            // Only an explicit Guid.Empty is replaced here; the cloud-owned path also replaces a
            // missing id.
            if (newDevice.id.Equals(Guid.Empty))
                newDevice.id = Guid.NewGuid();

            // typeof(Device).Name resolves through the alias to "Device", the same DocumentType
            // the cloud-owned path sets literally.
            newDevice.DocumentType = typeof(Device).Name;

            if (!newDevice.Created.HasValue)
                newDevice.Created = DateTime.UtcNow;

            log.Write("Creating Device in Database", "", "", "", newDevice.cid.ToString(), "", "",
                "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

            string deviceModel = newDevice.DeviceInfo != null ? newDevice.DeviceInfo.Model : "Device";
            // The store result is handled as dynamic and round-tripped through its JSON text, so
            // the returned Device reflects what the converter and store produced.
            dynamic convertedItem = await docDB.Create<dynamic>("Devices",
                convertDataModel.GetConvertedDevice(JObject.FromObject(newDevice), deviceModel));
            Device device = JsonConvert.DeserializeObject<Device>(convertedItem.ToString());

            // The skeleton takes id and cid from the stored result, not from the request, so it
            // points at the document actually persisted.
            Device OustandingUpdatesItem = new Device
            {
                id = device.id,
                cid = device.cid,
                Created = DateTime.UtcNow,
                Action = new MergeAction
                {
                    Operations = new List<DeviceOperation>()
                }
            };

            // Only the IsFWUpdateAllowed value is copied, and only when the stored device has an
            // AutoUpdateMaster whose flag is set; otherwise the skeleton has no AutoUpdateMaster.
            if (device != null && device.AutoUpdateMaster != null && device.AutoUpdateMaster.IsFWUpdateAllowed.HasValue)
            {
                log.Write($"Assigning autoupdate master FWupdate flag value as {device.AutoUpdateMaster.IsFWUpdateAllowed}" +
                                        $" Outstanding Device in Database", "", "", "", newDevice.cid.ToString(), "", "",
                                        "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                OustandingUpdatesItem.AutoUpdateMaster = new AutoUpdateMaster
                {
                    IsFWUpdateAllowed = device.AutoUpdateMaster.IsFWUpdateAllowed
                };
            }

            // The outstanding skeleton is written after the Devices document, and the method
            // returns the deserialized Devices document from the first write.
            object convertedOutstandingUpdatesItem = await docDB.Create<object>("OutstandingUpdates",
                convertDataModel.GetConvertedDevice(JObject.FromObject(OustandingUpdatesItem), deviceModel));
            log.Write("Successfully Created Device in Database", "", "", "", newDevice.cid.ToString(), "", "",
                "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

            log.WriteEvent("Device Created", "", "", "", newDevice.cid.ToString(), "", "",
                "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

            return device;
        }

        /// <summary>
        /// Validates against the stored device, then branches on the request's Action. Non-empty
        /// operations update the outstanding document inside a retry and then the Devices document.
        /// A null Action overwrites Devices while keeping the stored Action. A non-null Action with
        /// no operations writes nothing and returns the stored device. The id argument is compared
        /// with the cid of outstanding documents.
        /// </summary>
        public static async Task<Device> UpdateDevice(string id, Device value, IDocDB docDB, ILog log, IConfigManager config,
             ConvertDataModel convertModel, DeviceOperations deviceOperations, EnforceableSetting[] enforceableSettings = null, IDocDB configurationDocDB = null)
        {
            // Assigned both inside the retry delegate and after it; the delegate is awaited before
            // the outer assignment, so the later value wins.
            dynamic convertedItem;

            log.Write("Updating Device", "", "", "", value.cid.ToString(), "", "", "",
                "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

            // Stored state is looked up by the request's cid, not by the id argument.
            Device originalDevice = deviceOperations.GetFromDeviceDB(value.cid);

            log.Write("Get Device from Database is Successfull in UpdateDevice", "", "", "", value.cid.ToString(), "", "", "",
                "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

            string originalLastModified = originalDevice != null && originalDevice.LastModified.HasValue ? originalDevice.LastModified.Value.ToString("yyyy-MM-dd hh:mm:ss") : "null";
            string updatedLastModified = value.LastModified.HasValue ? value.LastModified.Value.ToString("yyyy-MM-dd hh:mm:ss") : "null";
            // The timestamp strings above guard against a null originalDevice themselves, which is
            // why they can be computed before this check.
            if (originalDevice == null)
            {
                log.Write("Device with cid does not exist", "", "", "", value.cid, "", "",
                    "", "", "", "", null, Log.Severity.Warning, MessageDirection.NA);
                throw new KeyNotFoundException($"Device with cid: {value.cid} does not exist");
            }

            // Compares nullable Guids, so the request is rejected unless its id matches the stored
            // document id exactly; two null ids count as equal.
            if (!originalDevice.id.Equals(value.id))
            {
                log.Write($"Device has incorrect document id: {value.id}", "", "", "", value.cid, "", "", "",
                       "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                throw new InvalidOperationException($"Device has incorrect document id: {value.id}");
            }

            // The model is chosen in this order: a non-empty request model, then a non-empty
            // stored model, then "DEVICE". For example, a request with an empty Model and a stored
            // Model "M1" converts as "M1".
            string deviceModel = value != null && value.DeviceInfo != null && !string.IsNullOrEmpty(value.DeviceInfo.Model) ? value.DeviceInfo.Model :
                                    (originalDevice != null && originalDevice.DeviceInfo != null && !string.IsNullOrEmpty(originalDevice.DeviceInfo.Model) ? originalDevice.DeviceInfo.Model : "DEVICE");

            value.DocumentType = typeof(Device).Name;    // always over-write the type in the request body to prevent abusive updates
            // Server time replaces any LastModified sent by the caller, before the branch is
            // chosen.
            value.LastModified = DateTime.UtcNow;

            Device device = new Device();

            // Only a present Action with at least one operation takes the outstanding-updates
            // path. An empty operation list falls through to the final else.
            if (value.Action != null && value.Action.Operations != null && value.Action.Operations.Any())
            {
                // We have an action so merge but also apply to outstanding updates collection
                // When we apply the merge action to the original device document are we ensuring that any other fields in the original
                // device that arent in the merge action dont get deleted

                Device originalDeviceWithActions = DocumentMerge.Merge(originalDevice, value, "Action", OperationEnum.SetFull, log);

                // Both retry settings are read with Convert.ToInt32, so non-numeric text throws
                // here before any document is touched.
                var retryCount = Convert.ToInt32(config["OperationRetryCount"]);
                var retryInterval = Convert.ToInt32(config["OperationRetryInterval"]);
                // All reads and writes of the outstanding document sit inside the delegate, so
                // each invocation starts from a fresh read of the collection.
                var outDevice = await Retry.Do(retryCount, TimeSpan.FromSeconds(retryInterval), log, async () =>
                {
                    // The outstanding document is matched on cid equal to the id argument and
                    // decrypted before use; only the first match is taken.
                    var settingsDevice = docDB.Get<Device>("OutstandingUpdates")
                        .Where(c => c.cid == id).ToList().Decrypt().FirstOrDefault();

                    // With no outstanding document, the request itself becomes the outstanding
                    // document.
                    if (settingsDevice == null)
                    {
                        settingsDevice = value;
                        // settingsDevice is the same object as value here. Since the id check
                        // above already forced value.id to equal the stored id, this assignment
                        // leaves the id unchanged.
                        settingsDevice.id = originalDevice.id;
                    }
                    else
                    {

                        // If settings is being used and has been upscaled, at least upscale it in memory here so we can create the correct merge with the POST value.
                        bool UpscaleReModelledObjects = false;

                        // A missing or unparsable setting leaves the flag false, so no upscaling
                        // happens.
                        bool.TryParse(config.AppSettings["UpscaleReModelledObjects"], out UpscaleReModelledObjects);
                        if (UpscaleReModelledObjects)
                        {
                            // The stored outstanding document is round-tripped through JSON into
                            // the upscaled shape in memory only, so the merge below compares like
                            // with like.
                            settingsDevice = convertModel.GetReModelledUpscaledDevice(JObject.Parse(JsonConvert.SerializeObject(settingsDevice))).ToObject<Device>();
                        }

                        // Save a copy of the original id and action in order to complete the merge correctly.
                        Guid? settingsDeviceIdCopy = settingsDevice.id;
                        // The action is copied before ApplyActions so the merge cannot alter the
                        // saved operation history.
                        MergeAction savedAction = settingsDevice.Action.Copy();

                        // Folds the request into the existing outstanding document, including id
                        // and Action, which are restored right after.
                        settingsDevice = DeviceMergeAction.ApplyActions(settingsDevice, value, log);

                        //restore the ID and Action to original values.  We did not want to exclude them from the Device merge so the document identifier in the database could be overwritten.
                        settingsDevice.id = settingsDeviceIdCopy;
                        // Restoring the saved Action and then adding the request's Action keeps
                        // earlier pending operations alongside the new ones.
                        settingsDevice.Action = savedAction;
                        settingsDevice.Action.Union(value.Action);
                    }

                    // These special-case adjustments run on the merged document, each given the
                    // raw request, and all of them run before nullable sanitization, enforced
                    // settings and dependency sanitization.
                    HandleSpecialCases.UpdateInputEdidOnGlobalEdidChange(settingsDevice, value);
                    HandleSpecialCases.SetVideoDisplay(settingsDevice, value);
                    HandleSpecialCases.UpdateProgramSlots(settingsDevice, value, log);
                    HandleSpecialCases.UpdateAirMediaForSystemMode(settingsDevice, value, log);
                    HandleSpecialCases.UpdateRemoteWebConnection(settingsDevice, value);
                    HandleSpecialCases.UpdateDiagnosticsNetwork(settingsDevice, value);


                    // Missing enforceable settings skip only the transmitter/receiver mode step
                    // and log an error; the update continues, and the same null array still
                    // reaches MergeEnforcedSettings below.
                    if (enforceableSettings == null)
                        log.Write("Error - enforceableSettings is null.  Unable to call method: UpdateModeTransmitterReceiver",
                            "", "", "", value.cid, "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA);
                    else
                        HandleSpecialCases.UpdateModeTransmitterReceiver(settingsDevice, value, enforceableSettings);

                    List<NullableTargetObjects> nullableTargetObjects = null;

                    NullableSettings nullableSettings = null;

                    // Without a configuration store, nullableSettings stays null, so the nullable
                    // sanitization block below is skipped.
                    if (configurationDocDB == null)
                        log.Write("Error - configurationDocDB is null.  Unable to call method: GetModelTypeByName",
                            "", "", "", value.cid, "", "", "", "", "", "", null, Log.Severity.Error, MessageDirection.NA);
                    else
                        nullableSettings = CacheManager.GetModelTypeByName(configurationDocDB, deviceModel);

                    if (nullableSettings != null)
                        nullableTargetObjects = nullableSettings.NullableTargetObjects;

                    // Sanitization applies only when the model's configuration lists nullable
                    // target objects. A null sanitization result keeps the merged document
                    // unchanged.
                    if (nullableTargetObjects != null)
                    {
                        JObject nullableSettingsSanitization = NullableSettingsSanitization.SanitizeNullableSettings(nullableTargetObjects, settingsDevice, log);
                        if (nullableSettingsSanitization != null)
                            settingsDevice = JsonConvert.DeserializeObject<Device>(nullableSettingsSanitization.ToString());
                    }

                    // Enforced settings are merged over the document as JSON. A null result means
                    // the unenforced document is used instead.
                    JObject enforcedDevice = await EnforcedSettingsMerge.MergeEnforcedSettings(settingsDevice.cid, JObject.FromObject(settingsDevice), enforceableSettings, deviceOperations, log);

                    if (enforcedDevice != null)
                    {
                        // Dependency sanitization runs on whichever document survived the
                        // enforcement step, so both branches produce a sanitized Device.
                        settingsDevice = convertModel.SanitizeDependencies(JObject.FromObject(enforcedDevice), log).ToObject<Device>();
                    }
                    else
                    {
                        settingsDevice = convertModel.SanitizeDependencies(JObject.FromObject(settingsDevice), log).ToObject<Device>();
                    }

                    log.Write("Santized Outstanding Updates value: " + JsonConvert.SerializeObject(settingsDevice) +
                                ", DeviceModel: " + deviceModel, settingsDevice, "", "", "", settingsDevice.cid, "", "",
                                "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                    // Conversion happens last, after all merging and sanitizing, using the model
                    // chosen before the retry.
                    var convertedDevice = convertModel.GetConvertedDevice(JObject.FromObject(settingsDevice), deviceModel);

                    log.Write("Converted Device: " + JsonConvert.SerializeObject(convertedDevice) + ", operations: " + JsonConvert.SerializeObject(value), "", "", "", "", "",
                       "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                    // The request's operations are passed alongside the converted document so the
                    // outstanding update can record them.
                    convertedItem = await deviceOperations.UpdateOutstandingUpdatesDBFromPortal(convertedDevice, value.Action.Operations, false);

                    log.Write($"Successfully Updated Outstanding Updates - device values", "", "", "", settingsDevice.cid, "", "", "",
                          "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                    // The delegate's result is the stored outstanding document, deserialized
                    // through its JSON text.
                    return JsonConvert.DeserializeObject<Device>(convertedItem.ToString());
                });

                // The Devices write happens only after the outstanding write has completed. It
                // uses originalDeviceWithActions, built before the retry from the stored device
                // with the request's Action merged in by SetFull.
                log.Write("Updating Device document with Actions: " + JsonConvert.SerializeObject(originalDeviceWithActions) +
                          ", DeviceModel: " + deviceModel, "", "", "", originalDeviceWithActions.id.ToString(), "", "", "",
                    "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                // The Devices document is addressed by the stored id, so the write targets the
                // same document that was validated above.
                convertedItem = await docDB.Update<dynamic>(originalDeviceWithActions.id.ToString(), "Devices", convertModel.GetConvertedDevice(JObject.FromObject(originalDeviceWithActions), deviceModel));
                log.Write($"Successfully Updated Device document with Actions. Device: {JsonConvert.SerializeObject(convertedItem)}", "", "", "", originalDeviceWithActions.id.ToString(), "", "", "",
                     "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                device = JsonConvert.DeserializeObject<Device>(convertedItem.ToString());
                // The returned device carries the timestamp assigned at the start of this method
                // rather than whatever the stored response contains.
                device.LastModified = value.LastModified;
            }

            // DevicePatch is loaded from the Json directly by ASP.NET MVC. If DevicePatch.Action is empty the formatter would
            // automatically set it to the default values for the class. We need to validate for this and load the current 
            // action for the device
            else if (value.Action == null)
            {
                // if DevicePatch.Action is blank then merge in the current Action in the stored Device document
                log.Write("Updating Device document directly", value, "", "", "", value.id.ToString(), "", "",
                   "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                // Putting the stored Action back means a request without an Action cannot clear
                // pending operations when the document is written.
                value.Action = originalDevice.Action;
                // In this branch the request, not a merge, is what gets converted and written to
                // Devices, and OutstandingUpdates is not touched.
                convertedItem = await docDB.Update<dynamic>(value.id.ToString(), "Devices", convertModel.GetConvertedDevice(JObject.FromObject(value), deviceModel));
                device = JsonConvert.DeserializeObject<Device>(convertedItem.ToString());

                log.Write("Successfully Updated Device document directly, Device: " + JsonConvert.SerializeObject(device), "", "", "", value.id.ToString(), "", "", "",
                          "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
            }
            else
            {
                log.Write("Didnt Update Device document as its invalid", value, "", "", "", value.id.ToString(), "", "",
                      "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                // A present but empty action list writes nothing, and the caller receives the
                // stored device unchanged.
                device = originalDevice;
            }

            log.Write("Done Updating device", "", "", "", value.cid, "", "", "",
                "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

            return device;
        }

        /// <summary>
        /// Updates only the Devices document, and only when the request has no Action. It merges
        /// the request over the stored device with SetPartial across the whole document (an empty
        /// target name). Any request with an Action is not written, and the stored device is
        /// returned instead.
        /// </summary>
        public static async Task<Device> UpdateCloudOwnedSettings(Device value, IDocDB docDB, ILog log, IConfigManager config,
            ConvertDataModel convertModel, DeviceOperations deviceOperations)
        {
            log.Write("Updating Cloud Device settings", "", "", "", value.cid.ToString(), "", "",
                "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

            // Lookup and validation match UpdateDevice: an unknown cid throws
            // KeyNotFoundException, and an id mismatch throws InvalidOperationException.
            Device originalDevice = deviceOperations.GetFromDeviceDB(value.cid);

            log.Write("Get Device from Database is Successfull in UpdateDevice", "", "", "", value.cid.ToString(), "",
                "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

            if (originalDevice == null)
            {
                log.Write("Device with cid does not exist", "", "", "", value.cid, "", "",
                    "", "", "", "", null, Log.Severity.Warning, MessageDirection.NA);
                throw new KeyNotFoundException($"Device with cid: {value.cid} does not exist");
            }

            if (!originalDevice.id.Equals(value.id))
            {
                log.Write($"Device has incorrect document id: {value.id}", "", "", "", value.cid, "", "", "",
                       "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                throw new InvalidOperationException($"Device has incorrect document id: {value.id}");
            }

            // The model falls back from the request to the stored device to "DEVICE", the same
            // rule UpdateDevice uses.
            string deviceModel = value != null && value.DeviceInfo != null && !string.IsNullOrEmpty(value.DeviceInfo.Model) ? value.DeviceInfo.Model :
                        (originalDevice != null && originalDevice.DeviceInfo != null && !string.IsNullOrEmpty(originalDevice.DeviceInfo.Model) ? originalDevice.DeviceInfo.Model : "DEVICE");


            Device device = new Device();

            // DevicePatch is loaded from the Json directly by ASP.NET MVC. If DevicePatch.Action is empty the formatter would
            // automatically set it to the default values for the class. We need to validate for this and load the current 
            // action for the device
            if (value.Action == null)
            {
                // DocumentType and LastModified are set only on this writing branch; the rejected
                // branch leaves the request untouched.
                value.DocumentType = typeof(Device).Name;    // always over-write the type in the request body to prevent abusive updates
                value.LastModified = DateTime.UtcNow;

                // Note do not pass OperationEnum.SetFull here as when we do settings updates, we want to overwrite everything so the updated cloud owned properties
                // are output to the devices collection (where previously all the cloudowned updates would do were output to OutstandingUpdates so when the
                // device came onine it would affect and update all the cloudowned properties in the outstanding updates and the ddos collection. now we
                // only do the outstanding updates thru our approve not approve flow so overwrite the whole document in devices collection or else the
                // device returns stale settings values
                // Merge in these updates immediately without verification against the outstanding collection similar to PostmanJSONDeviceData.PostmanJsonDevices
                Device updatedDevice = DocumentMerge.Merge(originalDevice, value, string.Empty, OperationEnum.SetPartial, log);

                log.Write("Updating Cloud owned settings directly", updatedDevice, "", "", "", value.id.ToString(), "",
                          "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                // Use the updated device here because it is constructed from merging the original device and the incoming value.  This preserves the operations on the original device as
                // an example but also applies the value updates (aka object creation) without application of operations
                dynamic convertedItem = await docDB.Update<dynamic>(value.id.ToString(), "Devices", convertModel.GetConvertedDevice(JObject.FromObject(updatedDevice), deviceModel));
                // The result is the Devices document as stored after conversion, read back through
                // its JSON text.
                device = JsonConvert.DeserializeObject<Device>(convertedItem.ToString());

                log.Write("Successfully Updated Cloud owned settings directly", "", "", "", value.id.ToString(), "", "", "",
                                  "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
            }
            else
            {
                log.Write("Didnt Update Cloud owned settings as its invalid", value, "", "", "", value.id.ToString(), "", "",
                      "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                // The stored device is returned unchanged, so the caller cannot tell from the
                // return value alone that nothing was written.
                device = originalDevice;
            }

            return device;
        }

        /// <summary>
        /// Rebuilds the outstanding document for a cid, but only if one already exists. The model
        /// comes from the Devices document, and the rebuilt document keeps only id, cid, Created,
        /// an action and, for configured models, a disabled firmware-update flag. It returns true
        /// once the retry call completes, whether or not anything was written.
        /// </summary>
        public static async Task<bool> ReCreateOutstandingUpdate(string cid, IConfigManager config, ILog log, IDocDB docDB,
           ConvertDataModel convertDataModel)
        {
            var retryCount = Convert.ToInt32(config["OperationRetryCount"]);
            var retryInterval = Convert.ToInt32(config["OperationRetryInterval"]);

            var outDevice = await Retry.Do(retryCount, TimeSpan.FromSeconds(retryInterval), log, async () =>
            {
                Device currentDevice = docDB.Get<Device>("Devices")
                                           .Where(x => x.cid == cid).ToList().FirstOrDefault();

                // The model is uppercased, with "DEVICE" when the device or its info is missing;
                // for example, "m1" becomes "M1". This value is used for both the model check and
                // the conversion.
                string currentDeviceModel = (currentDevice?.DeviceInfo?.Model ?? "DEVICE").ToUpper();
                Device existingDevice = docDB.Get<Device>("OutstandingUpdates")
                                    .Where(x => x.cid == cid).ToList().FirstOrDefault();

                // When no outstanding document exists, nothing is written and the delegate returns
                // the null lookup result.
                if (existingDevice != null)
                {
                    log.Write("Updating OutstandingUpdate from Database", "", "", "", existingDevice.cid.ToString(),
                        "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                    // The operation is already marked Delivered, so it records the firmware-update
                    // change as applied rather than pending; it is attached only when the model
                    // check below passes.
                    DeviceOperation deviceOperation = new DeviceOperation();
                    deviceOperation.TargetObject = "AutoUpdateMaster";
                    deviceOperation.Operation = OperationEnum.SetFull;
                    deviceOperation.DeliveryState = DeliveryStateEnum.Delivered;
                    // Reusing the existing document id makes the upsert replace that document,
                    // dropping its previous operations and settings.
                    Device OustandingUpdatesItem = new Device
                    {
                        id = existingDevice.id,
                        cid = existingDevice.cid,
                        Created = DateTime.UtcNow,
                        Action = new MergeAction
                        {
                            Operations = new List<DeviceOperation>()
                        }
                    };

                    // The configured list of models is passed as raw text, and the check decides
                    // whether firmware updates are forced off.
                    if (ConvertDeviceHelper.IsDisbleFWUpdatedAllowedModel(currentDeviceModel, config.AppSettings["FWupdateAllowedDisabledModels"]))
                    {
                        log.Write("AutoUpdateMaster added to OutstandingUpdate", "", "", "", existingDevice.cid.ToString(),
                                              "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);
                        OustandingUpdatesItem.Action.Operations.Add(deviceOperation);
                        OustandingUpdatesItem.Action.DeliveryState = DeliveryStateEnum.Delivered;
                        OustandingUpdatesItem.AutoUpdateMaster = new AutoUpdateMaster { IsFWUpdateAllowed = false };
                    }

                    // The upsert is conditional, as its method name indicates, and its result
                    // becomes the delegate's return value.
                    object convertedOutstandingUpdatesItem = await docDB.UpsertIfNotModified<object>("OutstandingUpdates",
                        convertDataModel.GetConvertedDevice(JObject.FromObject(OustandingUpdatesItem), currentDeviceModel));

                    log.Write("Recreated OutstandingUpdate in Database", "", "", "", existingDevice.cid.ToString(),
                        "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                    return convertedOutstandingUpdatesItem;
                }
                return existingDevice;
            });

            // The delegate's result is discarded, so success here only means Retry.Do returned
            // without throwing.
            return true;
        }

        /// <summary>
        /// Like ReCreateOutstandingUpdate, but the model comes from the passed device. It always
        /// upserts a skeleton, even when no outstanding document exists for the cid.
        /// </summary>
        public static async Task<bool> ReCreateDeviceOutstandingUpdate(Device device, IConfigManager config, ILog log, IDocDB docDB,
           ConvertDataModel convertDataModel)
        {
            var retryCount = Convert.ToInt32(config["OperationRetryCount"]);
            var retryInterval = Convert.ToInt32(config["OperationRetryInterval"]);

            var outDevice = await Retry.Do(retryCount, TimeSpan.FromSeconds(retryInterval), log, async () =>
            {
                // The query selects only the id. With no match, FirstOrDefault on Guid yields
                // Guid.Empty, and that value is then used as the document id.
                var deviceId = docDB.Get<Guid>("OutstandingUpdates", "select value c.id from c where c.cid = @cid", "@cid", device.cid).ToList().FirstOrDefault();
                bool isDeviceUpdated = true;

                log.Write("Updating OutstandingUpdate from Database", "", "", "", device.cid.ToString(),
                    "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                DeviceOperation deviceOperation = new DeviceOperation();
                deviceOperation.TargetObject = "AutoUpdateMaster";
                deviceOperation.Operation = OperationEnum.SetFull;
                deviceOperation.DeliveryState = DeliveryStateEnum.Delivered;
                Device OustandingUpdatesItem = new Device
                {
                    id = deviceId,
                    cid = device.cid,
                    Created = DateTime.UtcNow,
                    Action = new MergeAction
                    {
                        Operations = new List<DeviceOperation>()
                    }
                };

                // Model is checked for null before ToUpper, so a device without model info never
                // gets the firmware operation.
                if (device.DeviceInfo != null && device.DeviceInfo.Model != null &&
                    ConvertDeviceHelper.IsDisbleFWUpdatedAllowedModel(device.DeviceInfo.Model.ToUpper(),
                    config.AppSettings["FWupdateAllowedDisabledModels"]))
                {
                    OustandingUpdatesItem.Action.Operations.Add(deviceOperation);
                    OustandingUpdatesItem.Action.DeliveryState = DeliveryStateEnum.Delivered;
                    OustandingUpdatesItem.AutoUpdateMaster = new AutoUpdateMaster { IsFWUpdateAllowed = false };
                }

                // The conversion model falls back to "DEVICE" when DeviceInfo or Model is missing,
                // and it is uppercased the same way as in the check above.
                object convertedOutstandingUpdatesItem = await docDB.UpsertIfNotModified<object>("OutstandingUpdates",
                      convertDataModel.GetConvertedDevice(JObject.FromObject(OustandingUpdatesItem), (device.DeviceInfo?.Model ?? "DEVICE").ToUpper()));
                log.Write("Recreated OutstandingUpdate in Database", "", "", "", device.cid.ToString(),
                    "", "", "", "", "", "", null, Log.Severity.Trace, MessageDirection.NA);

                return convertedOutstandingUpdatesItem;
            });

            return true;
        }

        /// <returns name="isDuplicate">A <see cref="bool"/> containing True if we successfully found a device that matches the
        /// request for a duplicate name on an account.  False if not found and no errors</returns>
        private static bool IsDuplicateName(Device device, IDocDB docDB, ILog log)
        {
            // Any failure while querying is logged with the cid and rethrown, so the caller sees
            // the original exception instead of a false result.
            try
            {
                // The check runs only when both AccountId and DeviceInfo are set. A match must
                // share the account, have a different cid and have the same non-null
                // UserDeviceName. For example, two devices on one account both named "Lobby" count
                // as duplicates, while a device compared with its own cid does not.
                if (device.AccountId != null && device.DeviceInfo != null)
                {
                    var device_match = docDB.Get<Crestron.Device.Models.DeviceList>("Devices")
                    .Where(x => x.AccountId == device.AccountId && x.cid != device.cid && x.UserDeviceName != null && x.UserDeviceName == device.UserDeviceName).ToList();

                    if (device_match != null && device_match.Count > 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                log.WriteException(ex, "", "", "", "", device.cid, "", "",
                    "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA);

                // The bare throw rethrows the caught exception with its original stack trace.
                throw;
            }

            // False is returned both when no match exists and when AccountId or DeviceInfo is
            // missing.
            return false;
        }
    }
}
