using System;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// CnsClient interface
    /// </summary>
    public interface ICnsClient : IDisposable 
    {
        /// <summary>
        /// Initialize CnsClient
        /// </summary>
        /// <param name="strIPAddr"></param>
        /// <param name="iPort"></param>
        void Initialize(string strIPAddr, int iPort);
    }
}
