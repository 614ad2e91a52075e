/*
 * Declares a disposable server contract that is set up with nothing but a listening port.
 */
using System;

namespace Crestron.Net.Socket
{
    public interface ICnsServer : IDisposable
    {
        void Initialize(int iPort);
    }
}
