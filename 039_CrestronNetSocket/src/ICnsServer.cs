using System;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// ICnsServer interface
    /// </summary>
    public interface ICnsServer : IDisposable
    {
        /// <summary>
        /// Initialize server
        /// </summary>
        /// <param name="iPort"></param>
        void Initialize(int iPort);
    }
}
