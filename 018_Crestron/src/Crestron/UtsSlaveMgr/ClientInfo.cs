/*
 * Holds a client's name, MAC, IP and Fw as strings, each starting empty.
 */
namespace Crestron.UtsSlaveMgr
{
    public class ClientInfo
    {
        public string Name = string.Empty;
        public string MAC = string.Empty;
        public string IP = string.Empty;
        public string Fw = string.Empty;
    }
}
