// Stand-in for the log4net logging provider of Microsoft.Extensions.Logging: options with a level
// translator, the provider and its loggers, which write each entry to the log4net logger named
// after the category.
using System;
using System.Collections.Concurrent;
using System.IO;
using log4net;
using log4net.Config;
using log4net.Core;

namespace Microsoft.Extensions.Logging
{
    public interface ILog4NetLogLevelTranslator
    {
        Level TranslateLogLevel(LogLevel logLevel, Log4NetProviderOptions options);
    }

    public class DefaultLog4NetLogLevelTranslator : ILog4NetLogLevelTranslator
    {
        public Level TranslateLogLevel(LogLevel logLevel, Log4NetProviderOptions options) => logLevel switch
        {
            LogLevel.Trace => Level.Trace,
            LogLevel.Debug => Level.Debug,
            LogLevel.Information => Level.Info,
            LogLevel.Warning => Level.Warn,
            LogLevel.Error => Level.Error,
            LogLevel.Critical => Level.Critical,
            _ => Level.Off,
        };
    }

    public class Log4NetProviderOptions
    {
        /// <summary>log4net is configured by the caller; no config file is loaded.</summary>
        public bool ExternalConfigurationSetup { get; set; }
        public string Log4NetConfigFileName { get; set; } = "log4net.config";
        public ILog4NetLogLevelTranslator LogLevelTranslator { get; set; } = new DefaultLog4NetLogLevelTranslator();
    }

    public sealed class Log4NetProvider : ILoggerProvider
    {
        private readonly Log4NetProviderOptions _options;
        private readonly ConcurrentDictionary<string, Log4NetLogger> _loggers = new();

        public Log4NetProvider(Log4NetProviderOptions options)
        {
            _options = options ?? new Log4NetProviderOptions();
            if (!_options.ExternalConfigurationSetup && File.Exists(_options.Log4NetConfigFileName))
                XmlConfigurator.Configure(LogManager.GetRepository(typeof(Log4NetProvider).Assembly), new FileInfo(_options.Log4NetConfigFileName));
        }

        public ILogger CreateLogger(string categoryName) =>
            _loggers.GetOrAdd(categoryName, name => new Log4NetLogger(LogManager.GetLogger(typeof(Log4NetProvider).Assembly, name), _options));

        public void Dispose() => _loggers.Clear();
    }

    public sealed class Log4NetLogger : ILogger
    {
        private readonly ILog _log;
        private readonly Log4NetProviderOptions _options;

        public Log4NetLogger(ILog log, Log4NetProviderOptions options)
        {
            _log = log;
            _options = options;
        }

        public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) =>
            logLevel != LogLevel.None && _log.Logger.IsEnabledFor(_options.LogLevelTranslator.TranslateLogLevel(logLevel, _options));

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (logLevel == LogLevel.None)
                return;
            var level = _options.LogLevelTranslator.TranslateLogLevel(logLevel, _options);
            if (!_log.Logger.IsEnabledFor(level))
                return;
            _log.Logger.Log(typeof(Log4NetLogger), level, formatter(state, exception), exception);
        }
    }

    public static class Log4NetLoggingBuilderExtensions
    {
        public static ILoggingBuilder AddLog4Net(this ILoggingBuilder builder, Log4NetProviderOptions options)
        {
            builder.AddProvider(new Log4NetProvider(options));
            return builder;
        }
    }
}
