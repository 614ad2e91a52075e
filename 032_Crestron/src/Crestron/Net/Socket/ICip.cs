/*
 * Declares the shared constants for a CIP client and its setup contract. The constants are a
 * broadcast device id of -1 and a default heartbeat interval of 1000 ms.
 */
using System.Text;

namespace Crestron.Net.Socket
{
    public static class CipDef
    {
        public const int BroadcastDeviceId = -1;

        public const int HeartbeatIntervalDef = 1000; //1 Second
    }

    public interface ICipClient
    {
        void Initialize(string strIPAddr, int iPort, int iIpId, Encoding encoder);
    }
}
