/*
 * Extension method that returns a password-masked copy of any object: the masking helper's result
 * is round-tripped through JSON into a new T, and any exception is logged and the input returned.
 */
using System;
using Crestron.Device.Models;
using Crestron.Utilities.EncryptPassword.Helpers;
using Newtonsoft.Json;

namespace Crestron.Utilities.DeviceDBOperations.Helpers
{
    public static class MaskPasswordFields
    {
        public static T MaskPassword<T>(this T device, ILog log)
        {
            try
            {
                T maskedSettings = Crestron.Utilities.EncryptPassword.Helpers.MaskPassword.MaskProperties<T>(device, true);
                return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(maskedSettings));
            }
            catch (Exception ex)
            {
                log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Exception, MessageDirection.NA, "MaskPassword");
                // On failure the caller gets the original, unmasked object rather than null.
                return device;
            }
        }
    }
}
