/*
 * Defines two enums for a sync device's connection state and update state. Each OriginalName
 * attribute records the proto value name, which Google.Protobuf uses in place of the C# member
 * name when it formats or parses these enums by name.
 */
using Google.Protobuf.Reflection;

namespace Garlanix.Proto
{
    /// <summary>
    /// Zero is Unknown, which is what an unset proto3 enum field reads as. The other values start
    /// at 10.
    /// </summary>
    public enum SyncConnectionState
    {
        [OriginalName("SYNC_CONNECTION_STATE_UNKNOWN")]
        Unknown = 0,
        [OriginalName("SYNC_CONNECTION_STATE_OFFLINE")]
        Offline = 10,
        [OriginalName("SYNC_CONNECTION_STATE_ONLINE")]
        Online = 11,
        [OriginalName("SYNC_CONNECTION_STATE_FORGOTTEN")]
        Forgotten = 12,
        [OriginalName("SYNC_CONNECTION_STATE_IN_USE")]
        InUse = 13,
        [OriginalName("SYNC_CONNECTION_STATE_ENUMERATING")]
        Enumerating = 20,
    }

    /// <summary>
    /// No member has the value 12, so a parsed 12 stays an undeclared integer value.
    /// </summary>
    public enum SyncUpdateState
    {
        [OriginalName("SYNC_UPDATE_STATE_UNKNOWN")]
        Unknown = 0,
        [OriginalName("SYNC_UPDATE_STATE_CURRENT")]
        Current = 10,
        [OriginalName("SYNC_UPDATE_STATE_AVAILABLE")]
        Available = 11,
        [OriginalName("SYNC_UPDATE_STATE_STARTING")]
        Starting = 13,
        [OriginalName("SYNC_UPDATE_STATE_DOWNLOADING")]
        Downloading = 14,
        [OriginalName("SYNC_UPDATE_STATE_READY")]
        Ready = 15,
        [OriginalName("SYNC_UPDATE_STATE_UPDATING")]
        Updating = 16,
        [OriginalName("SYNC_UPDATE_STATE_SCHEDULED")]
        Scheduled = 17,
        [OriginalName("SYNC_UPDATE_STATE_ERROR")]
        Error = 18,
    }
}
