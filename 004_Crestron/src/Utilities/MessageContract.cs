/*
 * Carries a message object with header and partition-key strings.
 */
namespace Crestron.Utilities
{
    public class MessageContract
    {
        public string Header { get; set; }
        public string PartitionKey { get; set; }
        public object Message { get; set; }
    }
}
