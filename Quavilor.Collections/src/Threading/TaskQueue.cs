using System;
using System.Threading;
using System.Threading.Tasks;

namespace Quavilor.Threading
{
    /// <summary>
    /// Runs queued jobs in the order they are enqueued, at most the given number at once.
    /// </summary>
    public class TaskQueue
    {
        private SemaphoreSlim semaphore;

        public TaskQueue(int maxConcurrency)
        {
            semaphore = new SemaphoreSlim(maxConcurrency);
        }

        /// <summary>
        /// Completes when the job completes, with the job's result or exception.
        /// </summary>
        public async Task Enqueue(Func<Task> taskGenerator)
        {
            await semaphore.WaitAsync();
            try
            {
                await taskGenerator();
            }
            finally
            {
                semaphore.Release();
            }
        }
    }
}
