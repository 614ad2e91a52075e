/*
 * Routes a device diff to the comparer registered for its target object, after writing the diff,
 * the device state and the original device as JSON to a trace log entry. The shared static table
 * maps each target-object name to one comparer instance. SendtoDevice looks up that instance and
 * awaits its own SendtoDevice with the same arguments.
 */
using Crestron.Utilities.DictionaryComparer;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    using Crestron.Device.Models;

    public class DictionaryEntryComparer
    {
         /// <summary>
         /// Values are dynamic, so the SendtoDevice call on the looked-up comparer is bound at run
         /// time, and each instance is shared by every call.
         /// </summary>
         public static Dictionary<string, dynamic> dictionaryEntryComprarers = new Dictionary<string, dynamic>
        {
            {"IpTable",new IpTableComparer()},
            {"WiFi",new WiFiComparer()},
            {"RemoteWebConnection",new RemoteDevicesComparer()},
            {"RemoteWebConnectionV2",new RemoteWebConnectionV2Comparer()},
            {"Router",new RouterPortmapComparer()},
            {"SystemClock",new SystemClockComparer()},
            {"EdidMgmnt",new EdidMgmntComparer()},
            {"ImageMgmnt",new ImageMgmntComparer()},
            {"DriverMgmnt",new DriverMgmntComparer()},
            {"SnmpMonitoring",new SnmpMonitoringComparer()},
            {"IpTableV2",new IpTableV2Comparer()},
            {"SnmpConfiguration",new SnmpConfigurationComparer()},
            {"App",new AppDictionaryComparer()},
            { "DeviceLicense",new DictionaryComparer.DeviceLicenseComparer() },
            {"SubDevices",new SubDevicesComparer()}
        };

        public static async Task SendtoDevice(string targetObject, IEventHubClient eventhubClient, Device outputDevice, Device deviceState, Device originalDevice,ILog log)
        {
            log.Write("Received diff for " + targetObject+ " as "+ JsonConvert.SerializeObject(outputDevice)+ " with Device State as "+ JsonConvert.SerializeObject(deviceState)+ " and originial Deviceas "+ JsonConvert.SerializeObject(originalDevice),"","","",deviceState.cid,"","","","","","",null, Log.Severity.Trace, MessageDirection.NA, "SendtoDevice");
            // The indexer throws KeyNotFoundException for a name not in the table, after the trace
            // entry has already been written.
            await dictionaryEntryComprarers[targetObject].SendtoDevice(targetObject, eventhubClient, outputDevice, deviceState, originalDevice, log); 
        }


    }
}
