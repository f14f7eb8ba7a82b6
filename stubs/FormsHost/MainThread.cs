// Stand-in for a phone's UI (main) thread and its message loop: one plain thread with a queue, timers and a
// SynchronizationContext, so `await` in UI code comes back to it. It draws nothing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace FormsHost
{
    /// <summary>The one main thread: runs posted work and timers in order, and tells when it has gone quiet.</summary>
    public sealed class MainThread : SynchronizationContext
    {
        private sealed class Timer
        {
            public long Due;
            public long Interval;
            public Func<bool> Callback;
        }

        private readonly object gate = new object();
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly List<Timer> timers = new List<Timer>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly Thread thread;
        private bool busy;
        private long lastWork;
        private int pending;

        /// <summary>Runs on the main thread after each piece of work (the life cycle and layout follow-up).</summary>
        internal Action AfterWork;

        /// <summary>Receives what a piece of work threw (a phone would crash there).</summary>
        internal Action<Exception> Error;

        public MainThread()
        {
            this.thread = new Thread(this.Loop) { IsBackground = true, Name = "FormsHost main" };
            this.thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == this.thread;

        public void BeginInvoke(Action action)
        {
            lock (this.gate)
            {
                this.queue.Enqueue(action);
                Monitor.PulseAll(this.gate);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => this.BeginInvoke(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => this.Invoke(() => { d(state); return 0; });
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Async void methods (event handlers, async commands) started on this thread and not finished yet.</summary>
        public int PendingOperations => Volatile.Read(ref this.pending);
        public override void OperationStarted() => Interlocked.Increment(ref this.pending);
        public override void OperationCompleted() => Interlocked.Decrement(ref this.pending);

        /// <summary>Calls the callback on the main thread after each interval for as long as it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (this.gate)
            {
                long ms = Math.Max(1, (long)interval.TotalMilliseconds);
                this.timers.Add(new Timer { Due = this.clock.ElapsedMilliseconds + ms, Interval = ms, Callback = callback });
                Monitor.PulseAll(this.gate);
            }
        }

        /// <summary>Runs the function on the main thread and returns its result (or throws what it threw).</summary>
        public T Invoke<T>(Func<T> function)
        {
            if (this.IsMainThread)
            {
                return function();
            }

            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                this.BeginInvoke(() =>
                {
                    try { result = function(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                if (!done.Wait(TimeSpan.FromSeconds(60)))
                {
                    throw new TimeoutException("The main thread did not answer within 60 s.");
                }
            }

            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }

            return result;
        }

        /// <summary>Waits until nothing is queued and nothing ran for the settle time (asked anew each time); false when the timeout came first.</summary>
        public bool WaitIdle(Func<TimeSpan> settle, TimeSpan timeout)
        {
            if (this.IsMainThread)
            {
                throw new InvalidOperationException("WaitIdle cannot be called on the main thread.");
            }

            long end = this.clock.ElapsedMilliseconds + (long)timeout.TotalMilliseconds;
            while (true)
            {
                lock (this.gate)
                {
                    if (this.queue.Count == 0 && !this.busy && this.clock.ElapsedMilliseconds - this.lastWork >= settle().TotalMilliseconds)
                    {
                        return true;
                    }
                }

                if (this.clock.ElapsedMilliseconds > end)
                {
                    return false;
                }

                Thread.Sleep(10);
            }
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action work = null;
                lock (this.gate)
                {
                    while (work == null)
                    {
                        long now = this.clock.ElapsedMilliseconds;
                        Timer next = null;
                        foreach (Timer t in this.timers)
                        {
                            if (next == null || t.Due < next.Due) next = t;
                        }

                        if (this.queue.Count > 0)
                        {
                            work = this.queue.Dequeue();
                        }
                        else if (next != null && next.Due <= now)
                        {
                            this.timers.Remove(next);
                            work = () => this.RunTimer(next);
                        }
                        else
                        {
                            Monitor.Wait(this.gate, next == null ? Timeout.Infinite : (int)Math.Max(1, next.Due - now));
                        }
                    }

                    this.busy = true;
                }

                try { work(); }
                catch (Exception e) { this.Error?.Invoke(e); }

                try { this.AfterWork?.Invoke(); }
                catch (Exception e) { this.Error?.Invoke(e); }

                lock (this.gate)
                {
                    this.busy = false;
                    this.lastWork = this.clock.ElapsedMilliseconds;
                }
            }
        }

        private void RunTimer(Timer timer)
        {
            if (timer.Callback())
            {
                lock (this.gate)
                {
                    timer.Due = this.clock.ElapsedMilliseconds + timer.Interval;
                    this.timers.Add(timer);
                }
            }
        }
    }
}
