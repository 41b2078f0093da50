// Stand-in for the Xamarin.Essentials package: the host's UI loop (the phone's main looper). It is
// not part of the Essentials API; the device host and the Android stand-in drive it, and MainThread
// posts to it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Xamarin.Essentials
{
    /// <summary>
    /// A single-thread queue of actions. The thread that calls Run becomes the main thread until
    /// the token is cancelled; while it runs, awaits on that thread resume on it (it installs a
    /// SynchronizationContext that posts here), as on a phone's UI thread.
    /// </summary>
    public static class Host_Loop
    {
        private static readonly object Gate = new object();
        private static readonly Queue<Action> Pending = new Queue<Action>();
        private static readonly SemaphoreSlim Signal = new SemaphoreSlim(0);
        private static int Loop_Thread_Id;

        /// <summary>True while a thread is inside Run.</summary>
        public static bool Is_Running
        {
            get { return Volatile.Read(ref Loop_Thread_Id) != 0; }
        }

        internal static bool Is_Loop_Thread
        {
            get { return Volatile.Read(ref Loop_Thread_Id) == Environment.CurrentManagedThreadId; }
        }

        /// <summary>Queues an action for the main thread; it never runs inline.</summary>
        public static void Post(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            lock (Gate)
            {
                Pending.Enqueue(action);
            }
            Signal.Release();
        }

        /// <summary>
        /// Runs queued actions on the calling thread, one at a time, until the token is cancelled.
        /// An action that throws is reported on stderr and the loop goes on.
        /// </summary>
        public static void Run(CancellationToken token)
        {
            int me = Environment.CurrentManagedThreadId;
            if (Interlocked.CompareExchange(ref Loop_Thread_Id, me, 0) != 0)
            {
                throw new InvalidOperationException("Host_Loop is already running");
            }
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new Loop_Context());
            try
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        Signal.Wait(token);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    Action action = Take();
                    if (action == null)
                    {
                        continue;
                    }
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("Host_Loop: unhandled exception on the main thread: " + ex);
                    }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
                Volatile.Write(ref Loop_Thread_Id, 0);
            }
        }

        /// <summary>
        /// Runs the actions queued at the time of the call on the calling thread and returns how
        /// many ran (for tests). Exceptions reach the caller. Not allowed from another thread
        /// while Run is active.
        /// </summary>
        public static int Run_Pending()
        {
            if (Is_Running && !Is_Loop_Thread)
            {
                throw new InvalidOperationException("Host_Loop is running on another thread");
            }
            int count;
            lock (Gate)
            {
                count = Pending.Count;
            }
            int done = 0;
            for (int i = 0; i < count; i++)
            {
                Action action = Take();
                if (action == null)
                {
                    break;
                }
                done++;
                action();
            }
            return done;
        }

        private static Action Take()
        {
            lock (Gate)
            {
                return Pending.Count > 0 ? Pending.Dequeue() : null;
            }
        }

        /// <summary>Sends continuations of awaits made on the main thread back to the loop.</summary>
        private sealed class Loop_Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                Host_Loop.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Is_Loop_Thread)
                {
                    d(state);
                    return;
                }
                Exception error = null;
                using (ManualResetEventSlim done = new ManualResetEventSlim(false))
                {
                    Host_Loop.Post(() =>
                    {
                        try { d(state); }
                        catch (Exception ex) { error = ex; }
                        finally { done.Set(); }
                    });
                    done.Wait();
                }
                if (error != null)
                {
                    throw new AggregateException(error);
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
