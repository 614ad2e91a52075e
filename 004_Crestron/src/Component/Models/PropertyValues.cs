using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Microsoft.Azure.Documents.Spatial;
using Microsoft.Azure.Documents;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// A acceptable values for a particular property.
    /// </summary>
    public class PropertyValues
    {
        /// <summary>
        /// Property Values row Id
        /// </summary>
        public Guid id { get; set; }

        /// <summary>
        /// DeviceModel defined in Device Management (ex:TSM-500-B-S and TS-770)
        /// </summary>
        public string DeviceModel { get; set; }

        /// <summary>
        /// Property Name (ex: battery, isUplinkOnline)
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Value Object which will hold key-value pair
        /// </summary>
        public Dictionary<object, object> Values { get; set; }
    }



    /// <summary>
    /// Used for alert system where statusPath is updated.
    /// </summary>
    public class StatusField
    {
        /// <summary>
        /// StatusFields row Id
        /// </summary>
        public Guid id { get; set; }

        /// <summary>
        /// Actual method name from PropertyConfigurations 
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Actual method path in the json metric
        /// </summary>
        public string PathToProperty { get; set; }
    }
}
