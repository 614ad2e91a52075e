// Stand-in for the camera vendor's device SDK (Obrotec.Logging): one shared logger factory.
using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Obrotec.Logging
{
    public static class LogFactory
    {
        private static ILoggerFactory _factory = NullLoggerFactory.Instance;

        public static void Initialize(ILoggerFactory factory) => _factory = factory ?? NullLoggerFactory.Instance;

        public static ILogger<T> CreateLogger<T>() => _factory.CreateLogger<T>();

        public static ILogger CreateLogger(string category) => _factory.CreateLogger(category);
    }
}

namespace Obrotec.Logging.Extensions
{
    public static class LoggerExtensions
    {
        public static void LogEventInvokeError(this ILogger logger, string eventName, Exception ex) =>
            logger.LogError(ex, "{EventName} handler failed. {ErrorType}: {ErrorMessage}", eventName, ex.GetType().Name, ex.Message);
    }
}

namespace Microsoft.Extensions.Logging
{
    public static class HcsConsoleLoggerExtensions
    {
        /// <summary>Console output with one line per entry and UTC time stamps.</summary>
        public static ILoggingBuilder AddHcsConsoleLogger(this ILoggingBuilder builder) =>
            builder.AddSimpleConsole(o => { o.SingleLine = true; o.UseUtcTimestamp = true; o.TimestampFormat = "yyyy-MM-dd HH:mm:ss.fff "; });
    }
}
