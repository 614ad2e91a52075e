/*
 * Runs a synchronous or asynchronous operation over every item of a sequence, with a cap on how
 * many run at once, and waits for them. Both ForEachAsync overloads feed ForEachAsyncInternal; a
 * synchronous Action is first wrapped in Task.Run by SetInternalTask. A SemaphoreSlim limits
 * concurrency and a shared ConcurrentBag gathers failures. After the first failure, items that
 * have not started skip their work, and the method ends by throwing an AggregateException of the
 * gathered failures.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    /// <summary>
    /// Extension class for asynchronous multithreading
    /// </summary>
    public static class EnumerableAsyncTasks
    {

        /// <summary>
        /// Extension that iterates an enumerable object and dispatches async
        /// individual tasks.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <param name="task"></param>
        /// <param name="maxDegreeOfParallelism"></param>
        /// <returns></returns>
        public static async Task ForEachAsync<T>(this IEnumerable<T> items, Action<T> task, int? maxDegreeOfParallelism = null)
        {
            await ForEachAsyncInternal(items, SetInternalTask(task), maxDegreeOfParallelism);
        }

        /// <summary>
        /// Extension that iterates an enumerable object and dispatches async
        /// individual tasks.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <param name="task"></param>
        /// <param name="maxDegreeOfParallelism"></param>
        /// <returns></returns>
        public static async Task ForEachAsync<T>(this IEnumerable<T> items, Func<T, Task> task, int? maxDegreeOfParallelism = null)
        {
            await ForEachAsyncInternal(items, task, maxDegreeOfParallelism);
        }

        private static Func<T, Task> SetInternalTask<T>(Action<T> task)
        {
            Func<T, Task> internalTask = (arg) =>
            {
                // The task faults if the action throws, and ForEachAsyncInternal records that
                // failure like any other.
                return Task.Run(() => task.Invoke(arg));
            };

            return internalTask;
        }

        private static async Task ForEachAsyncInternal<T>(IEnumerable<T> items, Func<T, Task> task, int? maxDegreeOfParallelism)
        {
            // A null cap uses ProcessorCount, so on 8 processors at most 8 items run at once. A
            // cap of 0 leaves every item waiting forever, and a negative cap makes the
            // SemaphoreSlim constructor throw.
            int semaphoreSlimInitialCount = maxDegreeOfParallelism.HasValue ? maxDegreeOfParallelism.GetValueOrDefault() : Environment.ProcessorCount;

            var semaphoreSlim = new SemaphoreSlim(semaphoreSlimInitialCount);
            var tcs = new TaskCompletionSource<object>();
            var exceptions = new ConcurrentBag<Exception>();
            
            // ToList starts every item's lambda at once; each then waits for a semaphore slot.
            var subTasks = items.Select(async item =>
            {
                await semaphoreSlim.WaitAsync().ConfigureAwait(false);

                // Once any item has failed, the remaining items give their slot back without
                // running.
                if (exceptions.Any())
                {
                    semaphoreSlim.Release();
                    // A count equal to the initial count means no item holds a slot, so this item
                    // is the last one out and can report the failures.
                    if (semaphoreSlim.CurrentCount == semaphoreSlimInitialCount)
                    {
                        // TrySetException lets only the first reporter complete tcs; later calls
                        // do nothing.
                        tcs.TrySetException(new AggregateException(exceptions));
                    }
                    return;
                }

                try
                {
                     await task.Invoke(item).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // Failures are stored instead of rethrown, so every sub-task finishes normally
                    // and WhenAll never faults.
                    exceptions.Add(e);
                }
                finally
                {
                    semaphoreSlim.Release();

                    if (semaphoreSlim.CurrentCount == semaphoreSlimInitialCount)
                    {
                        if (exceptions.Any())
                        {
                            tcs.TrySetException(new AggregateException(exceptions));
                        }
                    }
                }
            }).ToList();

            var subTasksDone = Task.WhenAll(subTasks);
            
            // tcs can fault before every sub-task has finished, because items still waiting for a
            // slot have not yet run; whichever task finishes first ends the wait.
            var finalTask = await Task.WhenAny(tcs.Task, subTasksDone).ConfigureAwait(false);

            // Rethrows the AggregateException built when tcs faulted, or completes quietly when
            // all sub-tasks finished first.
            await finalTask;

            // Covers the case where the sub-tasks finished before tcs was faulted but failures
            // were recorded.
            if (exceptions.Any())
            {
                throw new AggregateException(exceptions);
            }
        }
    }
}
