/*
 * Camera records read and pruned by CameraDevices. Each CameraX carries connection, shutter and
 * occupancy state, and CameraIntelligentVideo is itself a string-keyed dictionary of features.
 */
using System.Collections.Generic;
using Crestron.Component.Models;
using Crestron.Utilities.Models.ObjectComponents.VideoConference;
using Crestron.CynolorMessage;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Crestron.Utilities.Models.ObjectComponents;

#region Namespace Content: Crestron.Utilities.Models
namespace Crestron.Utilities.Models
{
    public class CameraX
    {
        public string Name { get; set; }
        public bool? IsConnected { get; set; }
        public string SerialNumber { get; set; }
        public string SoftwareVersion { get; set; }
        public Shutter Shutter { get; set; }
        public Occupancy Occupancy { get; set; }
        public bool? IsDeleted { get; set; }
    }

    /// <summary>
    /// Because this type derives from Dictionary, Json.NET reads and writes it as a JSON object of
    /// its entries, and IsDeleted is not part of that JSON.
    /// </summary>
    public class CameraIntelligentVideo : Dictionary<string, FeatureX>
    {
        public bool? IsDeleted { get; set; }
    }


    public class Shutter
    {
        public bool? IsShutterAvailable { get; set; }
        public bool? IsShutterOpen { get; set; }
    }

    public class Occupancy
    {
        public bool? IsEnabled { get; set; }
        /// <summary>
        /// CameraDevices sets Mode to null whenever IsEnabled is not true.
        /// </summary>
        public string Mode { get; set; }
        public int? Count { get; set; }
    }

    public class FeatureX
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
#endregion
