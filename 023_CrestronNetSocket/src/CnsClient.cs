/*
 * Abstract base for client-side socket collections; it adds nothing to CnSocketCollection.
 */
namespace Crestron.Net.Socket
{
    public abstract class CnsClient<T> : CnSocketCollection<T>
    {
        protected CnsClient()
            : base()
        {
        }
    }
}
