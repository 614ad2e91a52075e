/*
 * Abstract client base with no members beyond those of CnSocketCollection.
 */
using Crestron.Net.Socket;

namespace Crestron.Net.Socket
{
	public abstract class CnsClient<T> : CnSocketCollection<T>
	{
    }
}
