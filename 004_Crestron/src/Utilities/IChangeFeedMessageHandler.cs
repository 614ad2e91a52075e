/*
 * Gives a change-feed handler a Start/Stop lifecycle; the delegate receives a read-only list of
 * Document objects.
 */
using Microsoft.Azure.Documents;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    public interface IChangeFeedMessageHandler
    {
        Task<bool> Start();
        Task Stop();
    }

    public delegate Task ChangeFeedDelegate(IReadOnlyList<Document> docs);
}
