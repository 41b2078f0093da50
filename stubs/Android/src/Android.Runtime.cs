// Stand-in for Mono.Android's Android.Runtime namespace: the attribute and event-args types the project's
// Android files name.
using System;
using System.Threading.Tasks;

namespace Android.Runtime
{
    /// <summary>Marks a parameter whose int value the binding generator turned into an enum.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>Arguments of AndroidEnvironment.UnhandledExceptionRaiser: the exception and whether it was handled.</summary>
    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// How the host delivers a framework callback "later on the main thread" (a permission answer, an ad
    /// result): from another thread through Xamarin.Essentials.MainThread, so it runs on the host's UI loop
    /// after the calling code has returned.
    /// </summary>
    static class Host_Callback
    {
        internal static void Post_Later(Action callback)
        {
            Task.Run(() => Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(callback));
        }
    }
}
