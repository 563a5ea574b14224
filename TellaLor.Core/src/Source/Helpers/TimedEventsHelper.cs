using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TellaLor.Core.Source.Helpers
{
    /// <summary>
    /// Registry of repeating timers keyed by name; at most one timer per name.
    /// </summary>
    public class TimedEventsHelper
    {
        private readonly static ReaderWriterLockSlim timerSync = new ReaderWriterLockSlim();
        private static Dictionary<string, Timer> timers = new Dictionary<string, Timer>();

        /// <summary> If added successfully, returns true; Otherwise returns false. </summary>
        /// <param name='name'> Name of the timer. </param>
        /// <param name='onTick'> Delegate to be called when the timer is triggered. </param>
        /// <param name='tickDurationMilliseconds'> Duration of time for each loop. </param>
        /// <returns>
        /// If added successfully, returns true; Otherwise returns false.
        /// </returns>
        public static bool AddTimer(string name, Action<object> onTick, int tickDurationMilliseconds)
        {
            try
            {
                // Only AddTimer takes the lock; the other methods read and change the dictionary
                // without it.
                timerSync.EnterWriteLock();

                //Name is already in use
                if (TimerExists(name))
                {
                    return false;
                }

                // The first tick comes after one full interval, not immediately.
                Timer t = new Timer(onTick, null, tickDurationMilliseconds, tickDurationMilliseconds);
                timers.Add(name, t);
                return true;
            }
            finally
            {
                timerSync.ExitWriteLock();
            }
        }

        /// <summary> Determines if a timer exists with a specific name. </summary>
        /// <param name='name'> Name of the timer. </param>
        /// <returns>
        /// Returns true if a timer exists with the given name; Otherwise returns false.
        /// </returns>
        public static bool TimerExists(string name)
        {
            return timers.ContainsKey(name);
        }

        /// <summary> Removes a timer by the name. </summary>
        /// <param name='name'> Name of the timer to remove. </param>
        /// <returns>
        /// If the timer is removed by the name, returns true; Otherwise returns false.
        /// </returns>
        public static bool RemoveTimer(string name)
        {
            if (TimerExists(name))
            {
                timers[name].Cancel();
                return timers.Remove(name);
            }

            return false;
        }

        /// <summary> Replaces a timer with a new timer. </summary>
        /// <param name='name'> Name. </param>
        /// <param name='onTick'> On tick. </param>
        /// <param name='tickDurationMilliseconds'> How often the ontick method is called. </param>
        /// <returns>
        /// True if successful; Otherwise false.
        /// </returns>
        public static bool ReplaceTimer(string name, Action<object> onTick, int tickDurationMilliseconds)
        {
            // Fails, and adds nothing, when no timer with that name exists yet.
            return RemoveTimer(name) && AddTimer(name, onTick, tickDurationMilliseconds);
        }

        /// <summary> Resets the timer (basically removes then re-adds the timer with the same name, ontick and duration. </summary>
        /// <param name='name'> Name. </param>
        public static bool ResetTimer(string name)
        {
            // Reuses the stored callback and interval, restarting the countdown from zero.
            if (TimerExists(name))
            {
                var timer = timers[name];
                RemoveTimer(name);
                return AddTimer(name, timer.Callback, timer.TimerIntervalMilliseconds);
            }

            return false;
        }

        /// <summary> Cancels and removes all timers. Not thread safe. </summary>
        public static void RemoveAllTimers()
        {
            foreach (var timer in timers)
            {
                timer.Value.Cancel();
            }

            // The dictionary is swapped for a new one rather than cleared, so code still holding
            // the old instance sees the cancelled timers.
            timers = new Dictionary<string, Timer>();
        }
    }

    /// <summary>
    /// Repeating timer built on a cancellation source; cancelling or disposing stops the loop.
    /// </summary>
    internal sealed class Timer : CancellationTokenSource
    {
        public Action<object> Callback;
        public int TimerIntervalMilliseconds;

        // callback - This delegate will be called by the timer on every interval.
        // state - Object that is passed to the timer, can be used to access methods on that object.
        // tickDurationMilliseconds - Defines the delay before the first call.
        // timerIntervalMilliseconds - Defines timer period, 0 means loops back immediately and -1 means no looping.
        // waitForCallbackBeforeNextPeriod - Whether to run the callback synchronously instead of on a separate task.
        internal Timer(Action<object> callback, object state, int tickDurationMilliseconds, int timerIntervalMilliseconds, bool waitForCallbackBeforeNextPeriod = false)
        {
            Callback = callback;
            TimerIntervalMilliseconds = timerIntervalMilliseconds;
            // The loop starts only when the first delay finishes without cancellation, because of
            // OnlyOnRanToCompletion.
            Task.Delay(tickDurationMilliseconds, Token).
                ContinueWith(
                    async (t, s) =>
                    {
                        var tuple = (Tuple<Action<object>, object>)s;
                        while (!IsCancellationRequested)
                        {
                            if (waitForCallbackBeforeNextPeriod)
                            {
                                tuple.Item1(tuple.Item2);
                                await Task.Delay(timerIntervalMilliseconds, Token).ConfigureAwait(false);
                            }
                            else
                            {
                                // Both branches wait for the callback before delaying, so ticks
                                // never overlap and the period is the interval plus the callback's
                                // running time.
                                await Task.Run(() => tuple.Item1(tuple.Item2));
                                // Cancelling while waiting here faults the async continuation,
                                // which nothing observes; the loop simply ends.
                                await Task.Delay(timerIntervalMilliseconds, Token).ConfigureAwait(false);
                            }
                        }
                    },
                     Tuple.Create(callback, state), CancellationToken.None,
                    TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Cancel();
            }
            base.Dispose(disposing);
        }
    }
}
