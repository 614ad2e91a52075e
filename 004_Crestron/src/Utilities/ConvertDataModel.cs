/*
 * Converts device JSON between a base device shape and the components a given model defines,
 * handing most of the work to ComponentsUtility, OptionGroupOperations and
 * ReModelledObjectOperations. The constructor stores the config, a new Log and the document
 * database in static resolver fields, then loads components. Several methods start from a copy of
 * the input reduced to the Device base type and let a helper fill that copy from the original
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using microservice_configManagerLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Crestron.Device.Models;
using Crestron.Utilities.Models;
using Crestron.Utilities.Helpers;

namespace Crestron.Utilities
{
    public class ConvertDataModel
    {
        public ConvertDataModel(IConfigManager config, IDocDB docDb)
        {
            ConvertDataModelDIResolver.Config = config;
            ConvertDataModelDIResolver.Log = new Log(config);
            ConvertDataModelDIResolver.DocDB = docDb;

            // This runs after the resolver assignments above, so the component load runs with them
            // already set.
            ComponentsUtility.LoadComponentsFromDB();
        }

        public JObject GetConvertedDevice(JObject deviceObject, string deviceModel)
        {
            // A null or empty model falls back to the DEVICE component set.
            string effectiveModel = !string.IsNullOrEmpty(deviceModel) ? deviceModel : "DEVICE";

            // The input is round-tripped through the base type of Device. Json.NET keeps only the
            // members that type defines, so the result is a new object holding the base fields,
            // and deviceObject itself is not changed by this step.
            JObject json = JObject.Parse(JsonConvert.SerializeObject(JsonConvert.DeserializeObject(deviceObject.ToString(), typeof(Crestron.Device.Models.Device).BaseType)));

            DeviceModelComponents deviceModelComponents = ComponentsUtility.GetDeviceModelComponents(effectiveModel);
            // The base type's own name is removed from the component list because the copy above
            // already holds its fields.
            List<string> modelComponentsList = ModelManager.GetComponentsForModel(effectiveModel, deviceModelComponents).Where(x => x != typeof(Crestron.Device.Models.Device).BaseType.Name).ToList();
            JObject jsonObject = json;

            // Fills jsonObject in place, and that same object is what the method returns.
            ComponentsUtility.GetDeviceByModel(deviceObject, modelComponentsList, jsonObject);

            ConvertDataModelDIResolver.Log.Write("Dynamically built object: " + JsonConvert.SerializeObject(jsonObject));

            return jsonObject;
        }

        public JObject GetUpscaledDevice(JObject deviceObject, JObject originalDevice, string deviceModel, ILog log)
        {
            string effectiveModel = !string.IsNullOrEmpty(deviceModel) ? deviceModel : "DEVICE";

            JObject json = JObject.Parse(JsonConvert.SerializeObject(JsonConvert.DeserializeObject(deviceObject.ToString(), typeof(Crestron.Device.Models.Device).BaseType)));

            DeviceModelComponents deviceModelComponents = ComponentsUtility.GetDeviceModelComponents(effectiveModel);
            List<string> modelComponentsList = ModelManager.GetComponentsForModel(effectiveModel, deviceModelComponents).Where(x => x != typeof(Crestron.Device.Models.Device).BaseType.Name).ToList();
            JObject jsonObject = json;

            ComponentsUtility.UpscaleDevice(deviceObject, modelComponentsList, jsonObject, originalDevice, log);

            return jsonObject;
        }

        public JObject GetDownscaledDevice(JObject deviceObject, ILog log)
        {
            JObject json = JObject.Parse(JsonConvert.SerializeObject(JsonConvert.DeserializeObject(deviceObject.ToString(), typeof(Crestron.Device.Models.Device).BaseType)));
            JObject jsonObject = json;

            // A false result from DownscaleDevice becomes null, so callers must check the result
            // before using it.
            return ComponentsUtility.DownscaleDevice(deviceObject, jsonObject, log) ? jsonObject : null;
        }

        public JObject SanitizeDependencies(JObject deviceObject, ILog log)
        {
            JObject json = JObject.Parse(JsonConvert.SerializeObject(JsonConvert.DeserializeObject(deviceObject.ToString(), typeof(Crestron.Device.Models.Device).BaseType)));
            JObject jsonObject = json;

            ComponentsUtility.SanitizeDependencies(deviceObject, jsonObject, log);

            return jsonObject;
        }

        public JObject DownscaleDeviceOptionValues(JObject updatedDevice, JObject originalDevice, string deviceModel)
        {
            List<string> unsupportedOptionPaths = OptionGroupOperations.GetUnsupportedOptionPaths(deviceModel, updatedDevice, originalDevice);

            foreach (string unsupportedOption in unsupportedOptionPaths)
            {
                // Each dotted path is split at its last dot; for example, options.audio.volume
                // gives the path options.audio and the key volume.
                string unsupportedOptionPath = unsupportedOption.Substring(0, unsupportedOption.LastIndexOf('.'));
                string unsupportedOptionKey = unsupportedOption.Substring(unsupportedOption.LastIndexOf('.') + 1, unsupportedOption.Length - unsupportedOption.LastIndexOf('.') - 1);

                // The option is set to JSON null rather than removed. updatedDevice is edited in
                // place and is the same object the method returns.
                updatedDevice.SelectToken(unsupportedOptionPath)[unsupportedOptionKey] = null;
            }

            return updatedDevice;
        }

        public JObject DownscaleReModelledObjects(JObject updatedDevice, JObject originalDevice)
        {
            return ReModelledObjectOperations.DownscaleReModelledObjects(updatedDevice, originalDevice);
        }

        public JObject UpscaleReModelledObjects(JObject updatedDevice, JObject originalDevice)
        {
            return ReModelledObjectOperations.UpscaleReModelledObjects(updatedDevice, originalDevice);
        }

        public JObject GetReModelledUpscaledDevice(JObject deviceObject)
        {
            return ReModelledObjectOperations.GetReModelledUpscaledDevice(deviceObject);
        }
    }
}
