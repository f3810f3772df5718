/*
 * Races a task against a delay, so a caller can bound how long it waits, and throws
 * TimeoutException if the delay finishes first.
 */
using System;
using System.Threading.Tasks;

namespace MIVOTO.Mobile.Comm
{
    public static class TaskExtensions
    {
        public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan timeout)
        {
            using (var timeoutCancellationTokenSource = new System.Threading.CancellationTokenSource())
            {
                var completedTask = await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token));
                if (completedTask == task)
                {
                    // Cancelling stops the pending delay once the task has won.
                    timeoutCancellationTokenSource.Cancel();
                    // Awaiting again returns the result, or rethrows the task's own exception.
                    return await task; 
                }

                throw new TimeoutException("The operation has timed out.");
            }
        }

    }
}
