/*
 * Checks whether a device model appears in a comma-separated list of model names.
 */
using System;
using System.Linq;
using Crestron.Device.Models;
using Newtonsoft.Json;

namespace Crestron.Utilities.DeviceDBUpdates.Helpers
{
    /// <summary>
    /// Provides the helper methods for PutPatchDevice
    /// </summary>
    public static class ConvertDeviceHelper
    {
        public static bool IsDisbleFWUpdatedAllowedModel(string model,string fWupdateAllowedDisabledModels)
        {
            bool status = false;
            string[] modelsList = fWupdateAllowedDisabledModels.Split(',');
            if (modelsList != null && modelsList.Length > 0)
            {
                // Only the model is upper-cased, so list entries must already be upper case with
                // no spaces: "CP4,TSW" matches "tsw", but "CP4, TSW" does not.
                status = modelsList.Contains(model.ToUpper());
            }

            return status;
        }
    }
}
