using System;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// Cn Socket interface
    /// </summary>
    public interface ICnSocket : IDisposable
    {
        /// <summary>
        /// Socket event event handler
        /// </summary>
        event Action<object, SocketEventArgs> SocketEvent;

        /// <summary>
        /// Initialize Cn-Socket object
        /// </summary>
        /// <param name="strIPAddr"></param>
        /// <param name="iPort"></param>
        void Initialize(string strIPAddr, int iPort);
    }
}
