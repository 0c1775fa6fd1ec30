/*
 * Asynchronous counting semaphore. WaitAsync either takes a free slot at once or queues a
 * TaskCompletionSource. Release hands its slot to the oldest queued waiter or returns it to the
 * count. Both paths run under a lock on the waiter queue, which also guards the count, so waiters
 * are served in arrival order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Selritro.Core.Helpers
{
    class SemaphoreLock
    {
        /// <summary>
        /// A single already-completed task is shared by every call that finds a free slot, so no
        /// new task is created for those calls.
        /// </summary>
        private static readonly Task Completed = Task.FromResult(true);
        private int _currentCount;
        private readonly Queue<TaskCompletionSource<bool>> _waiters =
            new Queue<TaskCompletionSource<bool>>();

        public SemaphoreLock(int initialCount)
        {
            if (initialCount < 0)
            {
                throw new ArgumentOutOfRangeException("initialCount");
            }

            _currentCount = initialCount;
        }

        public void Release()
        {
            while (true)
            {
                TaskCompletionSource<bool> toRelease = null;
                lock (_waiters)
                {
                    if (_waiters.Count > 0)
                    {
                        toRelease = _waiters.Dequeue();
                    }
                    else
                    {
                        _currentCount++;
                    }
                }
                // Completed outside the lock, because continuations may run synchronously.
                // A canceled waiter cannot take the slot, so it passes to the next one.
                if (toRelease == null || toRelease.TrySetResult(true))
                {
                    return;
                }
            }
        }

        public Task WaitAsync(CancellationToken token)
        {
            lock (_waiters)
            {
                if (_currentCount > 0)
                {
                    _currentCount--;
                    return Completed;
                }
                else
                {
                    var waiter = new TaskCompletionSource<bool>();
                    _waiters.Enqueue(waiter);
                    // Cancellation only marks the task canceled; the entry stays queued until
                    // Release dequeues it, fails TrySetResult, and moves on to the next waiter.
                    token.Register(() => waiter.TrySetCanceled());
                    return waiter.Task;
                }
            }
        }
    }
}
