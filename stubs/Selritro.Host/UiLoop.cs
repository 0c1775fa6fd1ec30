// Part of the phone's stand-in (stubs/Selritro.Host): the app's main thread. A single-thread
// SynchronizationContext that the App runs on, so async void command handlers finish on it and a
// caller can wait for them.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Selritro.Host
{
    /// <summary>
    /// Posted callbacks run on the thread that pumps Run. Async void operations are counted, so
    /// WhenAsyncVoidDone tells when every command handler that was started has finished.
    /// </summary>
    public sealed class UiLoop : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private int pendingOperations;

        public Thread Thread { get; private set; }

        /// <summary>
        /// Exceptions that escaped a posted callback; on a phone they would end the app.
        /// </summary>
        public ConcurrentQueue<Exception> Unhandled { get; } = new ConcurrentQueue<Exception>();

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }

            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref pendingOperations);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref pendingOperations);
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>
        /// Pumps the loop on the calling thread until the task that start returns has completed.
        /// </summary>
        public T Run<T>(Func<Task<T>> start)
        {
            var previous = Current;
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            try
            {
                var task = start();
                task.ContinueWith(_ => queue.Add((s => { }, null)), TaskScheduler.Default);
                while (!task.IsCompleted)
                {
                    if (queue.TryTake(out var item, 100))
                    {
                        Execute(item);
                    }
                }

                while (queue.TryTake(out var item))
                {
                    Execute(item);
                }

                return task.GetAwaiter().GetResult();
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }

        public void Run(Func<Task> start)
        {
            Run(async () =>
            {
                await start();
                return true;
            });
        }

        /// <summary>
        /// Completes when no async void operation is running any more; false after the timeout.
        /// Await it inside Run, so the loop keeps pumping meanwhile.
        /// </summary>
        public async Task<bool> WhenAsyncVoidDone(TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            while (Volatile.Read(ref pendingOperations) > 0)
            {
                if (DateTime.UtcNow > until)
                {
                    return false;
                }

                await Task.Delay(10);
            }

            return true;
        }

        private void Execute((SendOrPostCallback, object) item)
        {
            try
            {
                item.Item1(item.Item2);
            }
            catch (Exception ex)
            {
                Unhandled.Enqueue(ex);
            }
        }
    }
}
