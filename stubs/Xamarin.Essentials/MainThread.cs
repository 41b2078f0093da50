// Stand-in for the Xamarin.Essentials package: MainThread over the host's UI loop (Host_Loop).
// When no loop runs (tests), the calling thread counts as the main thread and work runs inline.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread
        {
            get { return !Host_Loop.Is_Running || Host_Loop.Is_Loop_Thread; }
        }

        /// <summary>Runs the action now when on the main thread, else queues it on the loop.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
            }
            else
            {
                Host_Loop.Post(action);
            }
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            if (IsMainThread)
            {
                action();
                return Task.CompletedTask;
            }
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Host_Loop.Post(() =>
            {
                try
                {
                    action();
                    tcs.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });
            return tcs.Task;
        }
    }
}
