/*
 * Records a device's message delivery status by folding an incoming Device into its
 * outstanding-updates document. Update reads the device record and any existing outstanding update
 * by cid, merges in the incoming values while keeping the stored Action, converts the result to
 * the device model's shape and upserts it. All of this runs inside a retry loop whose count and
 * interval come from configuration.
 */
using Crestron.Component.Models;
using Crestron.Utilities.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    using Crestron.Device.Models;

    public class DeliveryStatus : IDeliveryStatus
    {
        private readonly IDocDB _docdb;
        private readonly ConvertDataModel _convert;
        private readonly microservice_configManagerLib.IConfigManager _config;
        private readonly ILog _log;

        /// <summary>
        /// Both collection names are read once from configuration in the constructor.
        /// </summary>
        private readonly string _DocumentDBCollectionDevices;
        private readonly string _DocumentDBCollectionOutstandingUpdates;

        public DeliveryStatus(microservice_configManagerLib.IConfigManager config, ILog log, IDocDB docdb, ConvertDataModel convert)
        {
            _config = config;
            _log = log;
            _docdb = docdb;
            _convert = convert;

            _DocumentDBCollectionDevices = _config["DocumentDBCollectionDevices"];
            _DocumentDBCollectionOutstandingUpdates = _config["DocumentDBCollectionOutstandingUpdates"];

        }

        public async Task Update(Device value)
        {
            try
            {
                // Retrieve from DB Design, Outstanding Updates and Device Instance
                string id = value.cid;
                // A missing setting converts to 0; a non-numeric value throws here and is caught
                // and logged below.
                int retryCount = Convert.ToInt32(_config["OperationRetryCount"]);
                int retryInterval = Convert.ToInt32(_config["OperationRetryInterval"]);

                var outDevice = await Retry.Do(retryCount, TimeSpan.FromSeconds(retryInterval), _log, async () =>
                {
                    // Both reads happen inside the retried delegate, so each attempt works from
                    // freshly loaded documents rather than a stale copy.
                    var originalDevice = _docdb.Get<DeviceList>(_DocumentDBCollectionDevices)
                        .Where(x => x.cid == id)
                        .AsEnumerable()
                        .Decrypt()
                        .FirstOrDefault();

                    // Retrieve Outstanding Updates
                    var originalOutstandingUpdate = _docdb.Get<Device>(_DocumentDBCollectionOutstandingUpdates)
                         .Where(x => x.cid == id)
                         .AsEnumerable()
                         .Decrypt()
                         .FirstOrDefault();

                    _log.Write("Retrieving Outstanding Update for Device delivery status is successful",
                        originalOutstandingUpdate, "", "", "", id, "", "", "", "", "", "", null, Log.Severity.Trace);

                    // If Outstanding Updates is null
                    if (originalOutstandingUpdate == null)
                    {
                        // Create new Outstanding Updates
                        originalOutstandingUpdate = value;
                        // When no outstanding update exists yet, the incoming Device object
                        // itself, not a copy, becomes the base and takes the device record's
                        // document id.
                        originalOutstandingUpdate.id = originalDevice.id;
                    }

                    // Get Action only by devicestatuswriter
                    var savedAction = originalOutstandingUpdate.Action.Copy();

                    // Merge Outstanding Updates and Device Instance
                    var mergedDevice = DocumentMerge.Merge(originalOutstandingUpdate, value, "Action", DeviceOperation.OperationEnum.SetPartial, _log);

                    // Restore Action replaced by devicestatuswriter
                    mergedDevice.Action = savedAction;

                    // Update Action only by devicestatuswriter
                    mergedDevice.Action.Union(value.Action);

                    // The document type is stamped with the class name "Device", and the modified
                    // time is set in UTC, on every write.
                    mergedDevice.DocumentType = typeof(Device).Name;
                    mergedDevice.LastModified = DateTime.UtcNow;

                    _log.Write("Updating Outstanding Updates - device message delivery status.", mergedDevice, "", "", "", mergedDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace);


                    // Update the outstanding updates
                    string deviceModel = originalDevice != null && originalDevice.DeviceInfo != null && !string.IsNullOrEmpty(originalDevice.DeviceInfo.Model) ? originalDevice.DeviceInfo.Model : "DEVICE";
                    // The model from the device record selects how the merged document is
                    // converted before saving; "DEVICE" is used when the record, its DeviceInfo or
                    // the model name is missing.
                    var convertModel = _convert.GetConvertedDevice(JObject.FromObject(mergedDevice), deviceModel);
                    var convertedItem = await _docdb.UpsertIfNotModified<dynamic>(_DocumentDBCollectionOutstandingUpdates, convertModel);
                    // The stored result is read back as a Device and returned from the delegate as
                    // the retry result.
                    var device = JsonConvert.DeserializeObject<Device>(convertedItem.ToString());

                    _log.Write("Updating Outstanding Updates - device message delivery status is Successful.", mergedDevice, "", "", "", mergedDevice.cid, "", "", "", "", "", "", null, Log.Severity.Trace);
                    return device;
                });

            }
            catch (Exception err)
            {
                // Failures that escape the retry loop are only logged, so the returned task
                // completes without an error.
                _log.WriteException(err);
            }
        }
    }
}
