/*
 * Gives an event hub handler a Start/Stop lifecycle; the delegate receives the offset, raw message
 * text, application properties and system properties.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    public interface IEventHubMessagehandler
    {
        Task<bool> Start();
        Task Stop();
    }

    public delegate Task UnparsedMessageDelegate(string Offset, string Message, IDictionary<string, object> Properties, IDictionary<string, object> SystemProperties);
}
