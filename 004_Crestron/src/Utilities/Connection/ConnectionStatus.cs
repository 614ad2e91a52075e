/*
 * Defines three connection states, each annotated with a ConnectionData attribute holding two
 * strings, which other code reads by reflection.
 */
using Crestron.Utilities.Connection;

namespace Crestron.Utilities.Connection
{ 
    public enum ConnectionStatus
    {
        [ConnectionData("OFFLINE", "Offline")]
        Offline,

        [ConnectionData("ONLINE", "Online")]
        Online,

        [ConnectionData("CloudConnectorOffline", "Cloud Connector Offline")]
        CloudConnectorOffline
    }
}
