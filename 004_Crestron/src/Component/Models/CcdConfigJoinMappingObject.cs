/*
 * Transmit and receive serial-data strings for CcdConfig_2_1_2.JoinMapping.
 */
namespace Crestron.Component.Models
{
    public class CcdConfigJoinMappingObject
    {
        public string TxSerialData;
        public string RxSerialData;
    }
}
