using System.Threading;

namespace RalroTia.Logging
{
    /// <summary>
    /// Name of the current asynchronous flow (a loop or a service), written with each log line.
    /// It flows into awaited and started tasks.
    /// </summary>
    public static class AsyncId
    {
        private static readonly AsyncLocal<string> _id = new();

        public static void Set(string id) => _id.Value = id;

        public static string Get() => _id.Value;
    }
}
