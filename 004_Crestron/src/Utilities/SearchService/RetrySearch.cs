using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Azure.Search.Models;
using Microsoft.Azure.Search;
using Microsoft.Rest.Azure;

namespace Crestron.Utilities.SearchService
{
    /// <summary>
    /// Wraps search calls so that throttling, service-unavailable and network failures are retried.
    /// The attempt count and delay are left to Retry.RetryWhen.
    /// </summary>
    public static class RetrySearch
    {
        private static readonly int[] RetryAfterHttpStatusCodes = {  429, 503, 0 }; // Prioritize HTTP 429 "Too Many Requests" errors, followed by HTTP 503 "Service Unavailable" (system errors). 0 indicates cancelation or network error and retry.
        /// <summary>
        /// The whole batch is retried if any single document result has a listed status. A null
        /// result is never retried.
        /// </summary>
        private static Predicate<DocumentIndexResult> RetryBasedOnDocumentIndexResultPredicate =>
            result => result != null && result.Results.Any(r => RetryAfterHttpStatusCodes.Contains(r.StatusCode));

        /// <summary>
        /// Retry type, if unhandled exception is one of below typs,
        /// it is a good practice to retry against a service when this situation happens
        /// </summary>
        private static Predicate<Exception> RetryBasedOnCloudExceptionPredicate => (exception) =>
        {
            switch (exception)
            {
                // Only CloudException inner exceptions are checked, so a network error wrapped in
                // an AggregateException does not trigger a retry.
                case AggregateException aggregateException:
                    return aggregateException.InnerExceptions.Any(e =>
                        e is CloudException cloudException &&
                        RetryAfterHttpStatusCodes.Contains(Convert.ToInt16(cloudException.Response.StatusCode)));
                // handle multiple exceptions as a single AggregateException.
                case CloudException cloudException:
                    // The HTTP status enum is converted to a number before the lookup in
                    // RetryAfterHttpStatusCodes.
                    return RetryAfterHttpStatusCodes.Contains(Convert.ToInt16(cloudException.Response.StatusCode));
                // HttpClient timeouts and cancellations surface as TaskCanceledException. These
                // are always retried, as are HttpRequestException failures.
                case TaskCanceledException _:
                case HttpRequestException _:
                    return true;
                // Any other exception type is never retried.
                default: return false;
            }
        };

        /// <summary>
        /// <para>One of following exceptions may occur if we DDOS our service: <see cref="AggregateException" />, <see cref="CloudException"/>, <see cref="HttpRequestException"/>. In this case we need to retry document operation </para>
        /// <para><see cref="DocumentIndexResult"/>  - model which represent the Document Operation Result and contains individual status result.</para>
        /// <para><see cref="RetrySearch.RetryBasedOnDocumentIndexResultPredicate" /> - Predicate that allows to check  an object DocumentIndexResult for individual status code HTTP429 or HTTP 503. </para>
        /// <para><see cref="RetrySearch.RetryBasedOnCloudExceptionPredicate" /> - Predicate that allows to inspect Microsoft Cloud Exception for Http status code error </para>
        /// </summary>
        /// <param name="funcToRetryIfNeeded">Operation which needs to be retried</param>
        /// <returns>DocumentIndexResult</returns>
        public static async Task<DocumentIndexResult>
            RetryDocumentOperationIfTemporaryServerDrop(Func<Task<DocumentIndexResult>> funcToRetryIfNeeded, ILog logService)
        {
            return await Retry.RetryWhen(
                funcToRetryIfNeeded,
                logService,
                RetryBasedOnCloudExceptionPredicate,
                RetryBasedOnDocumentIndexResultPredicate);
        }
        /// <summary>
        /// <para>One of following exceptions may occur if we DDOS our service: <see cref="AggregateException" />, <see cref="CloudException"/>, <see cref="HttpRequestException"/>. In this case we need to retry document operation </para>
        /// <para><see cref="RetrySearch.RetryBasedOnCloudExceptionPredicate" /> - Predicate that allows to inspect Microsoft Cloud Exception for Http status code error </para>
        /// </summary>
        /// <param name="funcToRetryIfNeeded">Operation which needs to be retried</param>
        /// <returns>DocumentSearchResult</returns>
        public static async Task<DocumentSearchResult<T>>
            RetryQueryIfTemporaryServerDrop<T>(Func<Task<DocumentSearchResult<T>>> funcToRetryIfNeeded, ILog logService)
        {
            // Queries are retried on exceptions only. Unlike document batches, there is no
            // per-result status check.
            return await Retry.RetryWhen(
                funcToRetryIfNeeded,
                logService,
                RetryBasedOnCloudExceptionPredicate);
        }

    }
}
