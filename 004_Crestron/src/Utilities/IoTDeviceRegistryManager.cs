/*
 * Registers and removes devices in a primary and a fail-over IoT Hub, keeping each device's
 * primary symmetric key in matching Redis caches keyed by device id. Lookups read the primary
 * cache first and go to a hub only on a miss, then write the hub's key to the cache that belongs
 * to the hub that answered. Single-device registration falls back to the fail-over hub when the
 * primary lookup yields null, while bulk registration works in batches against the primary hub
 * only. Removal deletes cache entries first and sends only those devices to the hub, restoring
 * entries the hub did not delete. The constructor fills static fields that every static helper
 * reads, so an instance must be built before any call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Devices;
using Microsoft.Azure.Devices.Common.Exceptions;
using Newtonsoft.Json;
using StackExchange.Redis;
using microservice_configManagerLib;

namespace Crestron.Utilities
{
    using Device = Microsoft.Azure.Devices.Device;

    public class IoTDeviceRegistryManager
    {
        #region Private Properties
        /// <summary>
        /// Static state is shared by all instances: each constructor call overwrites these fields,
        /// so the most recently built instance decides which hubs, logger and settings every method
        /// uses.
        /// </summary>
        private static string _primaryRegistryManagerConnectionString = null;
        /// <summary>
        /// Unlike the other fields this is per instance; it is the region label returned when a
        /// device is served by the fail-over hub.
        /// </summary>
        private readonly string _failOverEnvironment;
        private static RegistryManager _primaryRegistryManager = null;
        private static RegistryManager _failOverRegistryManager = null;
        private static string _environment = null;
        private static ILog _log = null;
        private static IConfigManager _config = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Validation runs in order and stops at the first empty value with an
        /// ArgumentNullException, so a later empty setting can leave earlier static fields already
        /// replaced.
        /// </summary>
        public IoTDeviceRegistryManager(IConfigManager config, ILog log, FailOverConfigs failOverConfigs)
        {
            _log = log;
            _config = config;
            _primaryRegistryManagerConnectionString = config.AppSettings["IoThubConnectionString"];
            if (String.IsNullOrEmpty(_primaryRegistryManagerConnectionString)) throw new ArgumentNullException(nameof(_primaryRegistryManagerConnectionString));
            _primaryRegistryManager = RegistryManager.CreateFromConnectionString(_primaryRegistryManagerConnectionString);

            if (String.IsNullOrEmpty(failOverConfigs.IoTHubFailOverConnectionString)) throw new ArgumentNullException(nameof(failOverConfigs.IoTHubFailOverConnectionString));
            _failOverRegistryManager = RegistryManager.CreateFromConnectionString(failOverConfigs.IoTHubFailOverConnectionString);

            if (String.IsNullOrEmpty(failOverConfigs.IoTHubFailOverEnvironmentName)) throw new ArgumentNullException(nameof(failOverConfigs.IoTHubFailOverEnvironmentName));
            _failOverEnvironment = failOverConfigs.IoTHubFailOverEnvironmentName;

            _environment = config.AppSettings["Environment"];
            if (String.IsNullOrEmpty(_environment)) throw new ArgumentNullException(nameof(_environment));
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// Returns only the host name part parsed from the primary connection string, not a full
        /// URI with a scheme.
        /// </summary>
        public string GetIoTHubURI()
        {
            var builder = IotHubConnectionStringBuilder.Create(_primaryRegistryManagerConnectionString);
            return builder.HostName;
        }

        /// <summary>
        /// Returns the device paired with the region label of the hub that served it; when both
        /// hubs yield null the device is null and the label stays the primary environment.
        /// </summary>
        public async Task<Tuple<Device, string>> AddDeviceAsync(string deviceId)
        {
            string deviceConnectedRegion = _environment;

            // First check if device is found in the Cache if not in IoT Hub..
            IDatabase primaryCacheDatabase = CacheHelper.PrimaryCacheConnection.GetDatabase();
            // Only the primary cache is read here, so a device known only to the fail-over cache
            // still goes through the hub lookups below.
            string deviceKey = primaryCacheDatabase.StringGet(deviceId);
            Device device;
            if (!string.IsNullOrEmpty(deviceKey))
            {
                // A cache hit builds a local device holding just the enabled status and the cached
                // primary key; no Id is set on it and the hub is not contacted.
                device = new Device();
                device.Status = DeviceStatus.Enabled;
                device.Authentication = new AuthenticationMechanism();
                device.Authentication.SymmetricKey = new SymmetricKey();
                device.Authentication.SymmetricKey.PrimaryKey = deviceKey;
                _log.Write($"Got the device keys from cache", "", "", "", deviceId);
            }
            else
            {
                // GetDevice reads or creates the device and returns null only for the three hub
                // error codes it tolerates; any other error propagates out of this method.
                device = await GetDevice(deviceId, _primaryRegistryManager);

                if (device != null)
                    primaryCacheDatabase.StringSet(deviceId, device.Authentication.SymmetricKey.PrimaryKey);
                else
                {
                    _log.Write($"Device Cid { deviceId} is trying to register in failOver IoTHub.");
                    // The fail-over hub is tried only after the primary hub returned null, and a
                    // hit there is cached in the fail-over cache rather than the primary one.
                    device = await GetDevice(deviceId, _failOverRegistryManager);

                    if (device != null)
                    {
                        IDatabase failOverCacheDatabase = CacheHelper.FailOverCacheConnection.GetDatabase();
                        failOverCacheDatabase.StringSet(deviceId, device.Authentication.SymmetricKey.PrimaryKey);
                        _log.Write($"Device Cid { deviceId} got registered in failOver IoTHub successfully.");
                        deviceConnectedRegion = _failOverEnvironment;
                    }
                }
            }
            return new Tuple<Device, string>(device, deviceConnectedRegion);
        }

        /// <summary>
        /// Cache hits are answered with the primary environment label; every miss goes to one bulk
        /// registration on the primary hub, and ids that fail are reported through the caller's
        /// registrationFailedDevices dictionary instead of the returned list.
        /// </summary>
        public async Task<List<Tuple<Device, string>>> AddDevicesAsync(List<string> deviceIds, Dictionary<string, string> registrationFailedDevices)
        {
            List<Tuple<Device, string>> iotHubRegistrations = new List<Tuple<Device, string>>();
            Dictionary<string, Device> newRegistrationDevices = new Dictionary<string, Device>();
            string deviceConnectedRegion = _environment;

            //Read from prinary redis cache
            IDatabase cache = CacheHelper.PrimaryCacheConnection.GetDatabase();
            List<string> devicesMissingInCache = new List<string>();

            foreach (var deviceId in deviceIds)
            {
                try
                {
                    // A duplicate id that is missing from the cache makes the dictionary Add below
                    // throw; the catch logs it and the loop continues with the next id.
                    string deviceKey = cache.StringGet(deviceId);
                    Device device;
                    if (!string.IsNullOrEmpty(deviceKey))
                    {
                        device = new Device(deviceId);
                        device.Status = DeviceStatus.Enabled;
                        device.Authentication = new AuthenticationMechanism();
                        device.Authentication.SymmetricKey = new SymmetricKey();
                        device.Authentication.SymmetricKey.PrimaryKey = deviceKey;
                        iotHubRegistrations.Add(new Tuple<Device, string>(device, deviceConnectedRegion));
                        _log.Write($"Got the device keys from cache", "", "", "", deviceId);
                    }
                    else
                    {
                        devicesMissingInCache.Add(deviceId);
                        device = new Device(deviceId);
                        newRegistrationDevices.Add(deviceId, device);
                    }
                }
                catch (Exception iotException)
                {
                    _log.WriteException(iotException);
                    _log.Write($"Error registering device in IoT Hub { iotException.Message}", "", "", "", deviceId, "", "", "", "", "", "", null, Log.Severity.Error);
                }
            }

            //Add new devices to IoT Hub
            if (newRegistrationDevices.Any())
            {
                // Only devices the hub registered come back, so devices recorded as failed are
                // neither cached nor returned.
                var newRegistrations = await BulkRegisterDevices(newRegistrationDevices, registrationFailedDevices);
                if (newRegistrations.Any())
                {
                    AddMissingDevicesToCache(cache, devicesMissingInCache, newRegistrations);
                    iotHubRegistrations.AddRange(newRegistrations);
                }
            }
            return iotHubRegistrations;
        }

        // delete devices from IoT Hub and Redis cache
        public async Task RemoveDevicesAsync(List<string> deviceIds)
        {
            await BulkDeleteDevicesFromPrimaryIoTHubAndCache(deviceIds);
            await BulkDeleteDevicesFromFailOverIoTHubAndCache(deviceIds);
        }

        /// <summary>
        /// Each missing id is matched to its registration by Id; ids with no registration, such as
        /// those that failed, have no key and are logged as errors instead of cached.
        /// </summary>
        private void AddMissingDevicesToCache(IDatabase cache, List<string> devicesMissingInCache, List<Tuple<Device, string>> newRegistrations)
        {
            foreach (var deviceId in devicesMissingInCache)//Restore missing entries in cache
            {
                Device device = newRegistrations.FirstOrDefault(r => r.Item1.Id == deviceId)?.Item1;
                if (device?.Authentication?.SymmetricKey?.PrimaryKey != null)
                    cache.StringSet(deviceId, device.Authentication.SymmetricKey.PrimaryKey);
                else
                    _log.Write($"Error - unable to add device { deviceId} to registration cache. Since PrimaryKey is null", "", "", "", deviceId, "", "", "", "", "", "", null, Log.Severity.Error);
            }
        }

        #endregion

        #region Private Methods

        private static async Task<List<Tuple<Device, string>>> BulkRegisterDevices(Dictionary<string, Device> newRegistrationDevices, Dictionary<string, string> registrationFailedDevices)
        {
            List<Tuple<Device, string>> iotHubRegistrations = new List<Tuple<Device, string>>();
            try
            {
                var deviceIds = new List<string>();
                var iotDevices = new List<Device>();
                int processedDeviceCount = 0;
                int totalDeviceCount = newRegistrationDevices.Keys.Count;
                string deviceConnectedRegion = _environment;
                // Batches advance only by this setting, so it must be positive for the loop to
                // end; with 250 devices and a limit of 100 the batches hold 100, 100 and 50
                // devices and the count stops at 300.
                int maxDeviceRegistrations = Convert.ToInt32(_config.AppSettings["IoTHubMaxRegistrationCount"]);

                while (processedDeviceCount < totalDeviceCount)
                {
                    deviceIds = newRegistrationDevices.Keys.Skip(processedDeviceCount).Take(maxDeviceRegistrations).ToList();
                    iotDevices = newRegistrationDevices.Where(x => deviceIds.Exists(id => id == x.Key)).Select(d => d.Value).ToList();

                    BulkRegistryOperationResult registeredDevicesResult = await _primaryRegistryManager.AddDevices2Async(iotDevices);
                    if (registeredDevicesResult.Errors != null)
                    {
                        // Errors with code 409001 are not recorded, so those devices are read back
                        // below like newly created ones; every other code is added with Add, which
                        // throws if the id is already in the dictionary.
                        foreach (var error in registeredDevicesResult.Errors)
                            if ((int)error.ErrorCode != 409001)
                                registrationFailedDevices.Add(error.DeviceId, error.ErrorCode.ToString());
                    }

                    foreach (Device newDevice in iotDevices)
                    {
                        string errorCode;
                        // Devices listed as failed, including any the caller put in the dictionary
                        // beforehand, are skipped.
                        if (registrationFailedDevices.TryGetValue(newDevice.Id, out errorCode))
                            continue;
                        // The device is read back from the hub so the returned object carries what
                        // the hub holds, including the primary key that is cached afterwards.
                        Device iotDevice = await _primaryRegistryManager.GetDeviceAsync(newDevice.Id);
                        iotHubRegistrations.Add(new Tuple<Device, string>(iotDevice, deviceConnectedRegion));
                    }
                    processedDeviceCount = processedDeviceCount + maxDeviceRegistrations;
                }
            }
            catch (Exception iotException)
            {
                _log.WriteException(iotException);
                _log.Write($"Error bulk registering devices in IoT Hub { iotException.Message}", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error);
                // Devices already read back stay in the result; every other device that is not yet
                // listed is marked failed with the exception message, and the indexer avoids a
                // duplicate-key throw.
                foreach (var id in newRegistrationDevices.Keys)
                    if (!registrationFailedDevices.ContainsKey(id) && !iotHubRegistrations.Exists(r => r.Item1?.Id == id))
                        registrationFailedDevices[id] = iotException.Message;
            }
            return iotHubRegistrations;
        }

        /// <summary>
        /// Returns true only when the key held a non-empty value and KeyDelete reported it removed;
        /// cachedKey returns the value read, so callers can restore it, and any exception yields
        /// false.
        /// </summary>
        private static bool DeleteDeviceFromDeviceRegistrationCache(string deviceId, IDatabase cacheDatabase, string whichCache, out string cachedKey)
        {    
            cachedKey = null;
            try
            {
                RedisValue cachedId = cacheDatabase.StringGet(deviceId);
                cachedKey = cachedId;
                if (String.IsNullOrEmpty(cachedId))
                {
                    _log.Write($"Record not found for device { deviceId } in device registration {whichCache}", "", "", "", deviceId, "", "", "", "", "", "", null, Log.Severity.Warning);
                    return false;
                }

                bool isRecordDeleted = cacheDatabase.KeyDelete(deviceId);
                if (!isRecordDeleted)
                {
                    _log.Write($"Record for { deviceId } exists but was not deleted from device registration cache { cacheDatabase.Multiplexer.Configuration}", "", "", "", deviceId, "", "", "", "", "", "", null, Log.Severity.Warning);
                    return false;
                }

                _log.Write($"Record for { deviceId } successfully deleted from device registration cache { cacheDatabase.Multiplexer.Configuration}", "", "", "", deviceId, "", "", "", "", "", "", null, Log.Severity.Trace);
                return true;
            }
            catch (Exception cacheException)
            {
                _log.WriteException(cacheException);
                _log.Write($"Error deleting device from cache { cacheException.Message}", "", "", "", deviceId, "", "", "", "", "", "", null, Log.Severity.Error);
                return false;
            }
        }

        /// <summary>
        /// The cache is cleared first and the keys read during deletion are kept in
        /// deletedCacheKeys so DeleteFromIoTHub can put back entries for devices the hub did not
        /// remove.
        /// </summary>
        private static async Task BulkDeleteDevicesFromPrimaryIoTHubAndCache(List<string> deviceIds)
        {
            IDatabase primaryCache = CacheHelper.PrimaryCacheConnection.GetDatabase();
            Dictionary<string, Device> devicesToDeleteFromIoTHub = new Dictionary<string, Device>();
            Dictionary<string, string> deletedCacheKeys = new Dictionary<string, string>();
            foreach (var deviceId in deviceIds)
            {
                bool deviceRemovedFromCache = DeleteDeviceFromDeviceRegistrationCache(deviceId, primaryCache, "primaryCache", out string cachedKey);
                if (deviceRemovedFromCache)
                {
                    _log.Write($"Delete from primary cache succeeded for { deviceId}", "", "", "", deviceId, "", "", "", "", "", "", null, Log.Severity.Trace);
                    devicesToDeleteFromIoTHub.Add(deviceId, new Device(deviceId));
                    deletedCacheKeys.Add(deviceId, cachedKey);
                }
                else
                    _log.Write($"Delete from primary cache failed for { deviceId}", "", "", "", deviceId, "", "", "", "", "", "", null, Log.Severity.Error);
            }
            if (devicesToDeleteFromIoTHub.Any())//Delete devices from IoT Hub
                await DeleteFromIoTHub(devicesToDeleteFromIoTHub, _primaryRegistryManager, primaryCache, deletedCacheKeys);
        }

        /// <summary>
        /// Mirrors the primary removal against the fail-over cache and hub, so a device is removed
        /// from the fail-over hub only if the fail-over cache held its entry.
        /// </summary>
        private static async Task BulkDeleteDevicesFromFailOverIoTHubAndCache(List<string> deviceIds)
        {
            IDatabase failOverCache = CacheHelper.FailOverCacheConnection.GetDatabase();
            Dictionary<string, Device> devicesToDeleteFromIoTHub = new Dictionary<string, Device>();
            Dictionary<string, string> deletedCacheKeys = new Dictionary<string, string>();
            foreach (var deviceId in deviceIds)
            {
                bool deviceRemovedFromCache = DeleteDeviceFromDeviceRegistrationCache(deviceId, failOverCache, "failOverCache", out string cachedKey);
                if (deviceRemovedFromCache)
                {
                    _log.Write($"Delete from fail over cache succeeded for { deviceId}", "", "", "", deviceId, "", "", "", "", "", "", null, Log.Severity.Trace);
                    devicesToDeleteFromIoTHub.Add(deviceId, new Device(deviceId));
                    deletedCacheKeys.Add(deviceId, cachedKey);
                }
                else
                    _log.Write($"Delete from fail over cache failed for { deviceId}", "", "", "", deviceId, "", "", "", "", "", "", null, Log.Severity.Error);
            }
            if (devicesToDeleteFromIoTHub.Any())//Delete devices from IoT Hub
                await DeleteFromIoTHub(devicesToDeleteFromIoTHub, _failOverRegistryManager, failOverCache, deletedCacheKeys);
        }
              
        /// <summary>
        /// Gets the device, creating it when the hub returns null; the three listed error codes are
        /// logged as unavailability and turn into a null result, while other hub errors are
        /// rethrown with their stack intact.
        /// </summary>
        private static async Task<Device> GetDevice(string deviceId, RegistryManager registryMgr)
        {
            Device device = null;
            try
            {
                device = await registryMgr.GetDeviceAsync(deviceId);
                if (device == null)
                    device = await registryMgr.AddDeviceAsync(new Device(deviceId));
            }
            catch (IotHubException ex)
            {
                if ((int)ex.Code == 503001 || (int)ex.Code == 403001 || (int)ex.Code == 401001)
                {
                    _log.Write("IoTHub Service is not available for the device to get registered.", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Warning);
                    return device;
                }
                throw;
            }
            _log.Write($"Got the device keys from IoT registry", "", "", "", deviceId);
            return device;
        }

        /// <summary>
        /// Devices the hub did not remove get their deleted cache entries back, so a later remove
        /// finds them again.
        /// </summary>
        private static async Task DeleteFromIoTHub(Dictionary<string, Device> deleteDevices, RegistryManager ioTHubRegistryManager, IDatabase cache, Dictionary<string, string> deletedCacheKeys)
        {
            // Reference comparison with the static primary manager picks the label used in the log
            // lines.
            string whichRegistryManager = (ioTHubRegistryManager == _primaryRegistryManager ? "Primary" : "FailOver");
            _log.Write($"Deleting Devices {JsonConvert.SerializeObject(deleteDevices.Keys)} from { whichRegistryManager} IoT Hub");
            // Declared outside the try so the catch knows where the failed batch began: the count
            // grows only after a batch finishes.
            int processedDeviceCount = 0;
            try
            {
                var deviceIds = new List<string>();
                int totalDeviceCount = deleteDevices.Keys.Count;
                int maxDeleteCount = Convert.ToInt32(_config.AppSettings["IoTHubMaxRegistrationCount"]);               
                while (processedDeviceCount < totalDeviceCount)
                {
                    // Keys are sorted so every batch and the catch block see the same order; with
                    // 250 keys, a limit of 100 and a failure in the second batch, the catch
                    // restores sorted positions 100 to 249.
                    deviceIds = deleteDevices.Keys.OrderBy(x => x).Skip(processedDeviceCount).Take(maxDeleteCount).ToList();
                    var iotDevices = deleteDevices.Where(x => deviceIds.Exists(id => id == x.Key)).Select(d => d.Value).ToList();
                    BulkRegistryOperationResult deletedDevicesResult = await ioTHubRegistryManager.RemoveDevices2Async(iotDevices, true, CancellationToken.None);
                    if (deletedDevicesResult.Errors != null)
                    {
                        foreach (var error in deletedDevicesResult.Errors)
                            if ((int)error.ErrorCode != 404001)
                            {
                                _log.Write(
                                    $"Failed to delete device from { whichRegistryManager } IoT Hub, Error:{error.ErrorCode.ToString()}, Status:{error.ErrorStatus}",
                                    "", "", "", error.DeviceId, "", "", "", "", "", "", null, Log.Severity.Error);
                                cache.StringSet(error.DeviceId, deletedCacheKeys[error.DeviceId]);
                            }
                    }
                    processedDeviceCount = processedDeviceCount + maxDeleteCount;
                }
            }
            catch (Exception ex)
            {
                _log.WriteException(ex);
                _log.Write($"Exception deleting IoT Devices {JsonConvert.SerializeObject(deleteDevices)} from { whichRegistryManager} IoT Hub, error:{ex.Message}", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error);
                // The failed batch and every batch after it were not removed.
                foreach (var id in deleteDevices.Keys.OrderBy(x => x).Skip(processedDeviceCount))
                    cache.StringSet(id, deletedCacheKeys[id]);
            }
        }

        #endregion
    }
} 
