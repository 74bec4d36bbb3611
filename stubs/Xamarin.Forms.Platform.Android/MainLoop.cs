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
        // since: when a recurring timer was first started.
        readonly List<(DateTime due, TimeSpan interval, Func<bool> callback, DateTime since)> timers = new List<(DateTime, TimeSpan, Func<bool>, DateTime)>();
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

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate)
                queue.Enqueue((d, state));
            signal.Set();
        }

        // async void methods started on this thread (event handlers, command lambdas) are counted until they finish.
        public override void OperationStarted() => Interlocked.Increment(ref pendingAsyncVoids);

        public override void OperationCompleted() => Interlocked.Decrement(ref pendingAsyncVoids);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => StartTimer(interval, callback, DateTime.UtcNow);

        void StartTimer(TimeSpan interval, Func<bool> callback, DateTime since)
        {
            lock (gate)
                timers.Add((DateTime.UtcNow + interval, interval, callback, since));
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
        // A recurring timer (a status poll) is waited for only in its first second; one faster than the quiet time
        // (an animation's ticker) keeps the loop busy all along, as its runs count as work.
        public void RunUntilIdle(TimeSpan max, Func<bool> waitsOnlyForAnother = null)
        {
            var deadline = DateTime.UtcNow + max;
            while (DateTime.UtcNow < deadline)
            {
                if (RunOne())
                    continue;
                // Another screen on top (the account chooser): the app's polls for its answer are not work to wait out.
                if (waitsOnlyForAnother?.Invoke() == true)
                    return;
                var now = DateTime.UtcNow;
                var quiet = TimeSpan.FromSeconds(Volatile.Read(ref pendingAsyncVoids) > 0 ? 1.5 : 0.1);
                if (NextDue(false) > now + TimeSpan.FromSeconds(0.3) && now - lastWork >= quiet)
                    return;
                Wait(deadline);
            }
        }

        DateTime NextDue(bool withOld = true)
        {
            lock (gate)
            {
                var next = DateTime.MaxValue;
                foreach (var timer in timers)
                    if (timer.due < next && (withOld || DateTime.UtcNow - timer.since < TimeSpan.FromSeconds(1)))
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
            DateTime since = default;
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
                        (_, interval, timer, since) = timers[index];
                        timers.RemoveAt(index);
                    }
                }
            }
            if (work.callback != null)
                work.callback(work.state);
            else if (timer != null)
            {
                if (timer())
                    StartTimer(interval, timer, since);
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
