namespace Crestron.Net.Socket
{
    /// <summary>
    /// The constructor is protected, so only derived client collections can be created.
    /// </summary>
    public abstract class CnsClient<T> : CnSocketCollection<T>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        protected CnsClient() { }
    }
}
