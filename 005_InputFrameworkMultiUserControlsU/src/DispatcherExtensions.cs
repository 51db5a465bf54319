/*
 * Extension helpers that run a delegate on the thread owned by a WPF Dispatcher and return an
 * awaitable Task. RunOnUiThreadAsync always queues the delegate through InvokeAsync. The
 * IfNecessary variants run it inline when the caller already is that thread and queue it
 * otherwise. BeginRunOnUiThread starts the queued call and does not wait for it.
 */
namespace InputFramework.MultiUserControls.Utilities
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    public static class DispatcherExtensions
    {
        public static async Task RunOnUiThreadAsync(this Dispatcher uiDispatcher, Action action)
        {
            await uiDispatcher.InvokeAsync(action);
        }

        public static async Task RunOnUiThreadAsyncIfNecessary(this Dispatcher uiDispatcher, Action action)
        {
            // In the inline case the delegate runs synchronously, and the returned task is already
            // complete, with any exception from the delegate stored in that task.
            if (uiDispatcher.Thread == Thread.CurrentThread)
            {
                action();
            }
            else
            {
                await uiDispatcher.InvokeAsync(action);
            }
        }

        public static async Task<TResult> RunOnUiThreadAsyncIfNecessary<TResult>(this Dispatcher uiDispatcher, Func<TResult> action)
        {
            TResult result = default(TResult);
            if (uiDispatcher.Thread == Thread.CurrentThread)
            {
                result = action();
            }
            else
            {
                result = await uiDispatcher.InvokeAsync(action);
            }

            return result;
        }

        public static void BeginRunOnUiThread(this Dispatcher uiDispatcher, Action action)
        {
            // Forget has an empty body, so the outcome of the queued call, including any
            // exception, is not observed here.
            uiDispatcher.RunOnUiThreadAsync(action).Forget();
        }
    }
}
