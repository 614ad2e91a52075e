/*
 * Plain data holders for a device's send/receive activity and connection status, plus a small
 * record of an outgoing message's status and response time.
 */
using System;
using Newtonsoft.Json;

namespace Hydrogen.Model
{
    public class DeviceStatus
    {

        public Guid? id { get; set; }

        public string Cid { get; set; }

        /// <summary>
        /// Read-only and computed on each read: returns the later of LastDeviceSendTime and
        /// LastDeviceReceivedTime, and the send time on a tie. For example, send 10:00 and received
        /// 10:05 gives 10:05. DateTime.Compare looks only at ticks, so values of different
        /// DateTimeKind are compared as if both were the same kind.
        /// </summary>
        public DateTime LastCommunicated
        {
            get
            {
                int result = DateTime.Compare(LastDeviceSendTime, LastDeviceReceivedTime);

                if (result < 0)
                {
                    return LastDeviceReceivedTime;
                }
                else if (result > 0)
                {
                    return LastDeviceSendTime;
                }
                else
                {
                    return this.LastDeviceSendTime;
                }
            }
        }

        public bool SendingData { get; set; }

        public DateTime LastDeviceSendTime { get; set; }

        public bool ReceivingData { get; set; }

        public DateTime LastDeviceReceivedTime { get; set; }

        public string DeviceConnectedStatus { get; set; }

        public string ParentCid { get; set; }

        public DateTime? SearchIndexLastUpdated { get; set; }

        public DateTime? LastDisconnectedEventTime { get; set; }

        public DateTime? LastConnectedEventTime { get; set; }

    }

    public class OutgoingMessageStatus
    {
        public string Cid { get; set; }

        public bool DeviceOutgoingMessageStatus { get; set; }

        public DateTime DeviceResponseTime { get; set; }
    }

}
