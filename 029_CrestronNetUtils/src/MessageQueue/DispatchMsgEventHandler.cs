namespace Crestron.Net.Utils.MessageQueue
{
    /// <summary>
    /// Called by MsgQueue for each message it pops, on the queue's worker thread.
    /// </summary>
    public delegate bool DispatchMsgEventHandler(object sender, object msg);
}
