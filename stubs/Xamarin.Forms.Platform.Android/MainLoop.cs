// Stand-in for Android's main looper: the UI thread's queue of posted work and timers, also the await target.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly object gate = new object();
        readonly Queue<(SendOrPostCallback callback, object state)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly List<(DateTime due, TimeSpan interval, Func<bool> callback)> timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        readonly AutoResetEvent signal = new AutoResetEvent(false);
        int pendingAsyncVoids;
        DateTime lastWork = DateTime.UtcNow;
        bool dirty;

        MainLoop() => Thread = Thread.CurrentThread;

        public static new MainLoop Current { get; private set; }

        public Thread Thread { get; }

        // The host's pass over the screen (item views, renderers), run when the queue has drained after work, as a frame would be.
        internal Action Frame { get; set; }

        internal static MainLoop Install()
        {
            Current = new MainLoop();
            SetSynchronizationContext(Current);
            return Current;
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate)
                queue.Enqueue((d, state));
            signal.Set();
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { done.Set(); } }, state);
            done.Wait();
        }

        // async void methods started on this thread (event handlers, command lambdas) are counted until they finish.
        public override void OperationStarted() => Interlocked.Increment(ref pendingAsyncVoids);

        public override void OperationCompleted() => Interlocked.Decrement(ref pendingAsyncVoids);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
                timers.Add((DateTime.UtcNow + interval, interval, callback));
            signal.Set();
        }

        public void RunUntil(Func<bool> done, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (!done() && DateTime.UtcNow < deadline)
                if (!RunOne())
                    Wait(deadline);
        }

        public void RunFor(TimeSpan time) => RunUntil(() => false, time);

        // Idle: nothing posted, no timer due within 0.3 s and no work for 0.1 s (1.5 s while an async handler still runs).
        public void RunUntilIdle(TimeSpan max)
        {
            var deadline = DateTime.UtcNow + max;
            while (DateTime.UtcNow < deadline)
            {
                if (RunOne())
                    continue;
                var now = DateTime.UtcNow;
                var quiet = TimeSpan.FromSeconds(Volatile.Read(ref pendingAsyncVoids) > 0 ? 1.5 : 0.1);
                if (NextDue() > now + TimeSpan.FromSeconds(0.3) && now - lastWork >= quiet)
                    return;
                Wait(deadline);
            }
        }

        DateTime NextDue()
        {
            lock (gate)
            {
                var next = DateTime.MaxValue;
                foreach (var timer in timers)
                    if (timer.due < next)
                        next = timer.due;
                return next;
            }
        }

        void Wait(DateTime deadline)
        {
            var until = NextDue();
            if (until > deadline)
                until = deadline;
            var wait = until - DateTime.UtcNow;
            if (wait > TimeSpan.FromMilliseconds(50))
                wait = TimeSpan.FromMilliseconds(50);
            if (wait > TimeSpan.Zero)
                signal.WaitOne(wait);
        }

        // Runs one posted item, else one due timer, else the frame pass if work ran since the last one.
        bool RunOne()
        {
            (SendOrPostCallback callback, object state) work = default;
            Func<bool> timer = null;
            TimeSpan interval = default;
            lock (gate)
            {
                if (queue.Count > 0)
                    work = queue.Dequeue();
                else
                {
                    var now = DateTime.UtcNow;
                    var index = timers.FindIndex(t => t.due <= now);
                    if (index >= 0)
                    {
                        (_, interval, timer) = timers[index];
                        timers.RemoveAt(index);
                    }
                }
            }
            if (work.callback != null)
                work.callback(work.state);
            else if (timer != null)
            {
                if (timer())
                    StartTimer(interval, timer);
            }
            else if (dirty && Frame != null)
            {
                dirty = false;
                Frame();
                return true;
            }
            else
                return false;
            dirty = true;
            lastWork = DateTime.UtcNow;
            return true;
        }
    }
}
