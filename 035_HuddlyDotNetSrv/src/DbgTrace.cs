namespace Crestron.Net.Utils
{
    /// <summary>
    /// The slave manager's trace call, used by the message class both programs share; here it
    /// writes to this program's log.
    /// </summary>
    internal static class DbgTrace
    {
        public static void TraceAlways(string format, params object[] args)
        {
            HuddlyDotNetSrv.CSaveMessages.Log(string.Format(format, args));
        }
    }
}
