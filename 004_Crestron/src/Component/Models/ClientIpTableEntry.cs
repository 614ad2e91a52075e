using Crestron.Utilities;

namespace Crestron.Component.Models
{
    ///  <summary>
    ///  Entry of the IpTable
    ///  </summary>
    ///  <summary xml:lang="de">
    ///  Model for device property IpTableEntry
    ///  </summary>
    public class ClientIpTableEntry : IpTableEntry
    {
        #region ClientIpTableEntry
        #endregion
    }
}
