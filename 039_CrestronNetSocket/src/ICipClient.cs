using System;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// ICipClient Interface
    /// </summary>
    public interface ICipClient
    {
        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="strIPAddr"></param>
        /// <param name="iPort"></param>
        /// <param name="iIpId"></param>
        /// <param name="encoder"></param>
        void Initialize(String strIPAddr, int iPort, int iIpId, System.Text.Encoding encoder);
    }
}
