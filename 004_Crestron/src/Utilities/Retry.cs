using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Azure.Documents;

namespace Crestron.Utilities
{
    public static class Retry
    {
        /// <summary>
        /// Only a DocumentClientException with status 412 PreconditionFailed leads to a retry. Any
        /// other exception, including a DocumentClientException with another status, is logged and
        /// rethrown. There are at most RetryCount+1 calls, so RetryCount 3 allows four.
        /// </summary>
        public static async Task<T> Do<T>(
        int RetryCount,
        TimeSpan RetryInterval,
        ILog Log,
        Func<Task<T>> action)
        {
            bool error = false;
            var retry = 0;
            do
            {
                try
                {
                    error = false;
                    return await action();
                }
                catch (DocumentClientException err)
                {
                    if (err.StatusCode == HttpStatusCode.PreconditionFailed)
                        error = true;
                    Log.WriteException(err);
                    if (!error)
                        throw;
                }
                catch(Exception err)
                {
                    Log.WriteException(err);
                    throw;
                }

                Log.Write("Retry operation " + retry + " of " + RetryCount, "", "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Trace);
                // The delay also runs after the last failed attempt, before giving up.
                await Task.Delay(RetryInterval);

            } while (error && retry++ < RetryCount);

            Log.Write("Exceeded operation retry count. Operation failed to complete", "", "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Error);
            // Callers cannot tell this apart from a successful call that returned default(T).
            return default(T);
        }

        /// <summary>
        /// Retry an async operation based on exceptions thrown and retry count and delay specified before each retry.
        /// </summary>
        /// <typeparam name="T">The return type of the async operation that needs to be retried</typeparam>
        /// <param name="funcToRetry">Required. The operation to retry</param>
        /// <param name="log">Required. An object that hosts the log write operation</param>
        /// <param name="retryBasedOnExceptionPredicate">Required. A predicate check to determine if retry is required based on the thrown exception</param>
        /// <param name="retryBasedOnResultPredicate">Optional. A predicate check to determine if retry is required based on the async operation result</param>
        /// <param name="maxRetryCount">Specify the max count to retry. Default value is 3</param>
        /// <param name="delayBeforeRetryInSeconds">Specify the delay in seconds bewtween retry attempts. Default value is 1 second</param>
        public static async Task<T> RetryWhen<T>(Func<Task<T>> funcToRetry, ILog log, System.Predicate<System.Exception> retryBasedOnExceptionPredicate, System.Predicate<T> retryBasedOnResultPredicate = null, int maxRetryCount = 3, int delayBeforeRetryInSeconds = 1)
        {
            // There are at most maxRetryCount+1 calls. The defaults allow up to 4 calls, 1 second
            // apart.
            int retryCount = 0;
            bool maxCountExceeded = false;
            T result = default(T);

            do
            {
                try
                {
                    // ConfigureAwait(false) keeps the continuations off the caller's
                    // synchronization context.
                    result = await funcToRetry().ConfigureAwait(false);

                    if (retryBasedOnResultPredicate != null && retryBasedOnResultPredicate(result))
                    {
                        await WaitAndRetry("retryBasedOnResultPredicate").ConfigureAwait(false);
                    }
                    else
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions thrown by the predicate itself propagate. Exceptions it rejects
                    // are rethrown without being logged.
                    if (retryBasedOnExceptionPredicate(e))
                    {
                        log.WriteException(e);
                        await WaitAndRetry("retryBasedOnExceptionPredicate").ConfigureAwait(false);
                        if (maxCountExceeded)
                            throw;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            while (!maxCountExceeded);

            // After retries run out, this is the last value a call returned, even one the result
            // predicate rejected. If the last call threw, its exception propagates instead.
            return result;

            Task WaitAndRetry(string predicate)
            {
                // Once retries are used up there is no delay, and the flag ends the loop after
                // this attempt.
                if (retryCount < maxRetryCount)
                {
                    retryCount++;
                    return Task.Delay(TimeSpan.FromSeconds(delayBeforeRetryInSeconds));
                }
                else
                {
                    maxCountExceeded = true;
                    return Task.FromResult(false);
                }
            }
        }
    }
}
