#nullable enable

using System;
using System.Threading;
using System.Threading.Tasks;

namespace PeldaRia.Utils.Threading
{
    /// <summary>
    /// Class used to create task that will be executed only once and will be shared for all simultaneous calls.
    /// </summary>
    public class OnlyOneTask<T>
    {
        /// <summary>
        /// Both constructors are normalised to this token-taking form so GetOrInvokeAsync has one
        /// call path.
        /// </summary>
        private readonly Func<CancellationToken, Task<T>> taskFunc;
        private Task<T>? task;
        private readonly object taskLock = new object();

        public OnlyOneTask(Func<Task<T>> taskFunc)
        {
            if (taskFunc is null)
                throw new ArgumentNullException(nameof(taskFunc));

            // The token is dropped here, so tasks built from this overload cannot observe
            // cancellation.
            this.taskFunc = _ => taskFunc.Invoke();
        }

        public OnlyOneTask(Func<CancellationToken, Task<T>> taskFunc) =>
            this.taskFunc = taskFunc ?? throw new ArgumentNullException(nameof(taskFunc));


        /// <summary>
        /// Gets existing task or createns new task if there is no task performed using this <see cref="OnlyOneTask{T}"/>.
        /// </summary>
        public Task<T> GetOrInvokeAsync()
        {
            return GetOrInvokeAsync(CancellationToken.None);
        }

        public async Task AwaitIfRunningAsync()
        {
            var localTask = Get();
            if (localTask is not null)
                await localTask;
        }

        /// <summary>
        /// Waits for existing task to complete or executes new task with specified <paramref name="iterationWaitingInterval"/> time
        /// and continues until specified <paramref name="predicate"/> will be satisfied.
        /// </summary>
        public async Task WaitFor(Func<bool> predicate, TimeSpan iterationWaitingInterval, TimeSpan timeout,
            Func<CancellationToken>? cancellationTokenFactory = null)
        {
            // Only the call that actually starts a task passes its token; callers joining a
            // running task get that task's original token behaviour.
            Task<T> innerTask = GetOrInvokeAsync(cancellationTokenFactory?.Invoke() ?? CancellationToken.None);
            var maxWait = timeout;
            while (!predicate.Invoke())
            {
                // A finished run is restarted (or joined if another caller already restarted it)
                // until the predicate holds, so the work repeats once per interval at most.
                if (innerTask.IsCompleted)
                    innerTask = GetOrInvokeAsync(cancellationTokenFactory?.Invoke() ?? CancellationToken.None);

                await Task.Delay(iterationWaitingInterval).ConfigureAwait(false);
                // Timeout is counted in whole intervals, not wall time; e.g. a 10 s timeout with a
                // 3 s interval throws after the fourth delay (12 s), plus time spent in the
                // predicate.
                maxWait -= iterationWaitingInterval;
                if (maxWait <= TimeSpan.Zero)
                    throw new TimeoutException();
            }
        }

        /// <summary>
        /// Gets existing task or creates new task if there is no task performed using this <see cref="OnlyOneTask{T}"/>.
        /// </summary>
        public Task<T> GetOrInvokeAsync(CancellationToken ct)
        {
            lock (taskLock)
            {
                if (task is not null)
                    return task;
                // The task is created inside the lock, so concurrent callers always see either
                // null or this same instance, never two runs at once.
                task = taskFunc.Invoke(ct);
                // Clearing runs on completion in any state (success, fault, cancel), so a failed
                // run never blocks the next call; CancellationToken.None keeps the continuation
                // from being skipped.
                task.ContinueWith(TaskFinished, CancellationToken.None);
                return task;
            }
        }

        /// <summary>
        /// Returns null when nothing is running, which AwaitIfRunningAsync treats as already
        /// finished.
        /// </summary>
        public Task<T>? Get()
        {
            lock (taskLock)
                return task;
        }

        private void TaskFinished(Task<T> t)
        {
            lock (taskLock)
                task = null;
        }
    }
}
