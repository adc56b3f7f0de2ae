// Part of the stand-in phone host: the phone's UI thread. One thread runs the app's work in
// order, so continuations after awaits, BeginInvokeOnMainThread and timers run there.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace CaldaNo.Host
{
    public class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int queued;
        int operations;

        /// <summary>Called with what the app let escape (an async void handler that threw).</summary>
        public Action<Exception> OnCrash;

        public UiThread()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "ui" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>No queued work, and no async handler still running (unless it waits on the user).</summary>
        public bool IsIdle(bool waitingOnUser) => queued == 0 && (operations <= 0 || waitingOnUser);

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref queued);
            queue.Add(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) { d(state); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
                done.Wait();
            }
            if (error != null) throw new AggregateException(error);
        }

        public void Invoke(Action action) => Send(_ => action(), null);

        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        public override SynchronizationContext CreateCopy() => this;

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                try { work(); }
                catch (Exception e) { OnCrash?.Invoke(e); }
                finally { Interlocked.Decrement(ref queued); }
            }
        }
    }
}
