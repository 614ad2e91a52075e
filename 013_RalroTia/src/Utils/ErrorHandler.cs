/*
 * Chooses a log level for a failed background task's exception based on its type.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using Grpc.Core;
using RtspClientSharp.Rtsp;

namespace RalroTia.Utils
{
    public static class ErrorHandler
    {
        public static void LogException(ILogger logger, Exception ex, string taskName = null)
        {
            if (ex is AggregateException aex)
            {
                // Aggregates are flattened, and each inner exception is logged on its own under
                // the same task name.
                foreach (var innerEx in aex.Flatten().InnerExceptions.Where(e => e is not null))
                {
                    LogException(logger, innerEx, taskName);
                }
            }
            else if (ex is RpcException rpcEx && (rpcEx.StatusCode is StatusCode.Cancelled or StatusCode.DeadlineExceeded or StatusCode.Unavailable))
            {
                // Cancelled, deadline-exceeded and unavailable RPC statuses are logged at debug
                // level without the exception; this branch must stay ahead of the general
                // RpcException branch below.
                logger.LogDebug("{TaskName} failed. RpcException: {StatusCode}", taskName ?? "Task", rpcEx.StatusCode);
            }
            else if (ex is RtspClientException or RpcException)
            {
                logger.LogWarning("{TaskName} failed. {ErrorType}: {ErrorMessage}", taskName ?? "Task", ex.GetType().Name, ex.Message);
            }
            else if (ex is not OperationCanceledException)
            {
                // Only non-cancellation exceptions reach this point, and only these are logged
                // with the full exception.
                logger.LogError(ex, "{TaskName} failed. {ErrorType}: {ErrorMessage}", taskName ?? "Task", ex.GetType().Name, ex.Message);
            }
        }
    }
}
