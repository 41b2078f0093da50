// Stand-in for the phone's network indicator: counts the app's HTTP requests that are under way
// (HttpClient's diagnostic events), so the device waits for answers before it shows the screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Device
{
    internal sealed class Http_Watch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>, IDisposable
    {
        /// <summary>A request not answered after this long no longer counts as under way.</summary>
        static readonly TimeSpan Give_Up = TimeSpan.FromSeconds(30);

        readonly object gate = new object();
        readonly Dictionary<object, DateTime> running = new Dictionary<object, DateTime>();
        readonly List<IDisposable> subscriptions = new List<IDisposable>();
        IDisposable all_listeners;

        public static Http_Watch Start()
        {
            Http_Watch watch = new Http_Watch();
            watch.all_listeners = DiagnosticListener.AllListeners.Subscribe(watch);
            return watch;
        }

        /// <summary>Requests sent and not yet answered.</summary>
        public int In_Flight
        {
            get
            {
                lock (gate)
                {
                    DateTime now = DateTime.UtcNow;
                    int count = 0;
                    foreach (DateTime started in running.Values)
                    {
                        if (now - started < Give_Up) count++;
                    }
                    return count;
                }
            }
        }

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name != "HttpHandlerDiagnosticListener") return;
            lock (gate)
            {
                subscriptions.Add(listener.Subscribe(this, (name, a, b) => name == "System.Net.Http.Request" || name == "System.Net.Http.Response"));
            }
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> value)
        {
            object id = value.Value?.GetType().GetProperty("LoggingRequestId")?.GetValue(value.Value);
            if (id == null) return;
            lock (gate)
            {
                if (value.Key == "System.Net.Http.Request") running[id] = DateTime.UtcNow;
                else if (value.Key == "System.Net.Http.Response") running.Remove(id);
            }
        }

        void IObserver<DiagnosticListener>.OnCompleted() { }
        void IObserver<DiagnosticListener>.OnError(Exception error) { }
        void IObserver<KeyValuePair<string, object>>.OnCompleted() { }
        void IObserver<KeyValuePair<string, object>>.OnError(Exception error) { }

        public void Dispose()
        {
            all_listeners?.Dispose();
            lock (gate)
            {
                foreach (IDisposable subscription in subscriptions) subscription.Dispose();
                subscriptions.Clear();
                running.Clear();
            }
        }
    }
}
