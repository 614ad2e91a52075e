using System;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// ICnsListener interface
    /// </summary>
    public interface ICnsListener : IDisposable
    {
        /// <summary>
        /// Initialize listener
        /// </summary>
        /// <param name="iPort"></param>
        void StartListen(int iPort);
    }
}
