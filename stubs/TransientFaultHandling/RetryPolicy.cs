// Stands in for the Enterprise Library transient fault handling block: a retry policy that runs an
// action again, after the strategy's delay, while its detection strategy calls the failure transient.
using System;
using System.Threading.Tasks;

namespace Microsoft.Practices.TransientFaultHandling
{
    public interface ITransientErrorDetectionStrategy
    {
        bool IsTransient(Exception ex);
    }

    public abstract class RetryStrategy
    {
        public bool FastFirstRetry { get; set; }

        /// <summary>Delay before retry number <paramref name="retryCount"/> (1-based), or null when no retry is left.</summary>
        internal abstract TimeSpan? Delay(int retryCount);
    }

    /// <summary>Waits initialInterval, then initialInterval + increment, and so on.</summary>
    public class Incremental : RetryStrategy
    {
        private readonly int retryCount;
        private readonly TimeSpan initialInterval;
        private readonly TimeSpan increment;

        public Incremental(int retryCount, TimeSpan initialInterval, TimeSpan increment)
        {
            this.retryCount = retryCount;
            this.initialInterval = initialInterval;
            this.increment = increment;
        }

        internal override TimeSpan? Delay(int retry)
        {
            if (retry > retryCount) return null;
            if (FastFirstRetry && retry == 1) return TimeSpan.Zero;
            var steps = FastFirstRetry ? retry - 2 : retry - 1;
            return initialInterval + TimeSpan.FromTicks(increment.Ticks * steps);
        }
    }

    public class RetryPolicy<T> where T : ITransientErrorDetectionStrategy, new()
    {
        private readonly RetryStrategy strategy;
        private readonly T detection = new T();

        public RetryPolicy(RetryStrategy retryStrategy)
        {
            strategy = retryStrategy;
        }

        public async Task ExecuteAsync(Func<Task> taskAction)
        {
            await ExecuteAsync(async () => { await taskAction(); return true; });
        }

        public async Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> taskFunc)
        {
            for (int retry = 1; ; retry++)
            {
                try
                {
                    return await taskFunc();
                }
                catch (Exception ex) when (detection.IsTransient(ex) && strategy.Delay(retry).HasValue)
                {
                    await Task.Delay(strategy.Delay(retry).Value);
                }
            }
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.WindowsAzure.TransientFaultHandling.ServiceBus
{
    using Microsoft.Practices.TransientFaultHandling;

    /// <summary>Timeouts count as transient.</summary>
    public class ServiceBusTransientErrorDetectionStrategy : ITransientErrorDetectionStrategy
    {
        public bool IsTransient(Exception ex) => ex is TimeoutException;
    }
}
