/*
 * Marked DatabaseDocument, it wraps one CcdDevices object on top of the shared
 * DevicePropertyDocument base.
 */
using System.Web.Http;

using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR;

using Newtonsoft.Json;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class ConnectedDevices : DevicePropertyDocument
    {
        public CcdDevices CcdDevices { get; set; }
    }
}
