/*
 * Extends DeviceStatus with two extra strings, QueueMessageId and PopReceipt.
 */
namespace Hydrogen.Model
{
    public class TrackableDeviceStatus : DeviceStatus
    {
        public string QueueMessageId { get; set; }

        public string PopReceipt { get; set; }

    }
}
