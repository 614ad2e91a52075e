/*
 * Marked DatabaseDocument, it keeps custom and system drivers in two string-keyed dictionaries,
 * plus the name and path of a file to upload.
 */
using System.Collections.Generic;

using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Utilities;
using Crestron.Utilities.Models;
using Crestron.Utilities.Models.ObjectComponents.DriverMgmnt;

namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class DriverMgmnt : DevicePropertyDocument
    {
        /// <summary>
        /// Public and writable, so Json.NET serializes it with the document by default, unlike the
        /// private CurrentVersion fields of the versioned models.
        /// </summary>
        public string CurrentVersion = "2.6.0";

        public Dictionary<string, DriversEntry> CustomDrivers { get; set; }

        public Dictionary<string, DriversEntry> SystemDrivers { get; set; }

        public string UploadFile { get; set; }

        public string UploadFilePath { get; set; }
    }
}
