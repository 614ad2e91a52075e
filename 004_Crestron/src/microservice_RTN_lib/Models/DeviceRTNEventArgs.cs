/*
 * Device event payload. SendRTNNotification casts to this type for the Device, License,
 * DeliveryStatus, DeviceFiles and LogFileUpload object types and sends it to OnDeviceRTNEvent.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace microservice_RTN_lib.Models
{
    public class DeviceRTNEventArgs : IRTNEventArgs
    {       
        public Guid id { get; set; }
        public string cid { get; set; }
        public List<string> UserPrincipalNames { get; set; }         
        public Guid? GroupId { get; set; }      
        public string MACAddress { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// If null or Guid.Empty, SendRTNNotification rejects the event before any hub call.
        /// </summary>
        public Guid? AccountId { get; set; }


        public bool ShowNotification { get; set; }
        public ObjectType objectEnum { get; set; }
        public string ParentCid { get; set; }

    }
}
