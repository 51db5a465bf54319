namespace InputFramework.MultiUserControls.Utilities
{
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    public static class TaskExtensions
    {
        /// <summary>
        /// Empty body on purpose: calling this only marks the task as intentionally not awaited;
        /// its outcome is never observed here.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Forget(this Task task)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Forget(this DispatcherOperation dispatcherOperation)
        {
            // Null-conditional on both the operation and its task, so a null operation is a no-op.
            dispatcherOperation?.Task?.Forget();
        }

        public static async Task AwaitInUiThreadAsync(this Task task, Dispatcher uiDispatcher)
        {
            // The lambda runs on the dispatcher thread, so the continuation after awaiting the
            // task resumes there; exceptions from the task surface to the caller.
            await uiDispatcher.Invoke(async () =>
            {
                await task;
            });
        }

        public static async Task<T> AwaitInUiThreadAsync<T>(this Task<T> task, Dispatcher uiDispatcher)
        {
            var tcs = new TaskCompletionSource<T>();

            // Invoke returns the lambda's Task, which is awaited so failures propagate; the result
            // travels through the completion source.
            await uiDispatcher.Invoke(async () =>
            {
                var result = await task;

                tcs.SetResult(result);
            });

            return await tcs.Task;
        }

        public static void BeginAwaitInUiThread(this Task task, Dispatcher uiDispatcher)
        {
            AwaitInUiThreadAsync(task, uiDispatcher).Forget();
        }

        /// <summary>
        /// Blocks until the task has finished; its exception is rethrown.
        /// </summary>
        public static void WaitInSeparateThread(this Task task)
        {
            Task.Run(() => task).Wait();
        }

        /// <summary>
        /// Awaits the task on a pool thread, so its completion is not queued on the caller's
        /// (UI) thread first; exceptions from the task surface to the caller.
        /// </summary>
        public static Task AwaitInSeparateThreadAsync(this Task task)
        {
            return Task.Run(async () => await task.ConfigureAwait(false));
        }

        /// <summary>
        /// Lets the task run on without blocking the caller; its outcome is not observed.
        /// </summary>
        public static void BeginAwaitInSeparateThread(this Task task)
        {
            task.Forget();
        }
    }
}
