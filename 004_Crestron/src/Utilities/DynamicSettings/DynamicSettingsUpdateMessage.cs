using System.Collections.Generic;

namespace Crestron.Utilities.DynamicSettings
{
    /// <summary>
    /// Service Bus message body, read with DataContractJsonSerializer in DynamicSettingsListener.
    /// </summary>
    public class DynamicSettingsUpdateMessage
    {
        public string ApplicationName { get; set; }
        public List<DynamicSetting> Settings { get; set; }
    }
}
