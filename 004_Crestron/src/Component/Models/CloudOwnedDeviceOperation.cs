namespace Crestron.Component.Models
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Operation amd payload for update ancillary device
    /// </summary>
    public class CloudOwnedDeviceOperation
    {
        /// <summary>
        /// Members use default numbering, so Add is 0 and Delete is 1; an OperationType that is
        /// never set reads as Add.
        /// </summary>
        public enum Operation
        {
            Add,
            Delete
        }

        /// <summary>
        /// Gets or sets a value describing operation to be done.
        /// Operation.Add - Add CloudOwned Device
        /// Operation.Delete - Remove CloudOwned Device
        /// </summary>
        public Operation OperationType { get; set; }

        /// <summary>
        /// Gets or sets a value identifying the owner of the  ancillary devices.
        /// Used for leveraging roll-up logic, and for selecting room, media small group, etc that owns the media device
        /// </summary>
        public string ParentCid { get; set; }

        /// <summary>
        /// Gets or sets Data
        /// </summary>
        public JObject Data { get; set; }
    }
}
