using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    /// <summary>
    /// A metric class.
    /// </summary>
    public class Metric
    {
        /// <summary>
        /// Metric row id
        /// </summary>
        public Guid id { get; set; }

        /// <summary>
        /// AccountId
        /// </summary>
        public string AccountId { get; set; }

        /// <summary>
        /// Metric Type define which property has changed
        /// </summary>
        public string MetricType { get; set; }

        /// <summary>
        /// ParentMetricType, avoid duplicate calcualtion between same alert rules
        /// </summary>
        public string ParentMetricType { get; set; }

        /// <summary>
        /// Generic Alert Key
        /// </summary>
        public string GenericAlertKey { get; set; }

        /// <summary>
        /// PreviousMetricType
        /// </summary>
        public string PreviousMetricType { get; set; }

        /// <summary>
        /// Which object is generating the alert, Device or Group
        /// </summary>
        public string ObjectType;

        /// <summary>
        /// Metric value
        /// </summary>
        public object MetricValue { get; set; }

        /// <summary>
        /// Metric type when is generated
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Metric object
        /// </summary>
        public readonly string MetricObjectType;

        /// <summary>
        /// Region when alert is generated to pick up the correct alert grid.
        /// </summary>
        public string Region;

        /// <summary>
        /// ObjectType and Region are public fields, not properties; Json.NET still serializes them.
        /// </summary>
        public Metric()
        {
            // Runtime type name, so a CustomDeviceMetric reports "CustomDeviceMetric". The field
            // is readonly, so Json.NET does not set it from input; the constructed type decides
            // it.
            MetricObjectType = GetType().Name;
        }
    }





    /// <summary>
    /// Device metric   
    /// </summary>
    public class DeviceMetric : Metric
    {
        /// <summary>
        /// Device Id
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Device Name
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Device Group Id
        /// </summary>
        public string GroupId { get; set; }

        /// <summary>
        /// DeviceModelType of the device
        /// </summary>
        public string DeviceModelType { get; set; }
    }

    /// <summary>
    /// MetricObjectType for this type is "CustomDeviceMetric", which tells it apart from a plain
    /// DeviceMetric.
    /// </summary>
    public class CustomDeviceMetric : DeviceMetric
    {
        public CustomMetricProperties CustomMetricProperties { get; set; }
    }

    public class CustomMetricProperties
    {
        public string CustomPropertyName { get; set; }
        /// <summary>
        /// Nullable, so null stays distinct from false.
        /// </summary>
        public bool? CustomPropertyValue { get; set; }
    }
}
