namespace Crestron.UtsSlaveMgr.Slaves.LogitechSyncProduct
{
    /// <summary>
    /// Named by LogitechSyncProduct's static import; the product talks to the service over the
    /// slave's WebSocket, so no member of it is called.
    /// </summary>
    public static class HttpReqResp
    {
    }
}
