/*
 * Process-wide singleton that runs keyed actions once after a delay. Each key owns at most one
 * pending timer. Starting a key again replaces and disposes the previous timer, and stopping it
 * cancels it. When a timer fires, its entry is removed and disposed before the action runs, so
 * every schedule is one-shot.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Lanmerel.Keep.Dorvevia.Monitor
{
    public class MonitorService
    {
        private static readonly Lazy<MonitorService> InstanceLazy = new Lazy<MonitorService>(() => new MonitorService());

        private MonitorService()
        {
        }

        public static MonitorService Instance
        {
            get { return InstanceLazy.Value; }
        }

        private readonly ConcurrentDictionary<string, Timer> _timers = new ConcurrentDictionary<string, Timer>();

        public void StartTimer(IIntervalAction intervalAction)
        {
            // A period of -1 milliseconds disables repeating, and the default delay is 60 seconds.
            var timer = new Timer(Interval, intervalAction, TimeSpan.FromSeconds(60), TimeSpan.FromMilliseconds(-1));
            // Scheduling an existing key disposes its old timer, so only the newest schedule
            // fires.
            _timers.AddOrUpdate(intervalAction.Key, timer, (s, timer1) =>
            {
                timer1.Dispose();
                return timer;
            });
        }

        public void StartTimer(IIntervalAction intervalAction, TimeSpan timeout)
        {
            var timer = new Timer(Interval, intervalAction, timeout, TimeSpan.FromMilliseconds(-1));
            _timers.AddOrUpdate(intervalAction.Key, timer, (s, timer1) =>
            {
                timer1.Dispose();
                return timer;
            });
        }

        public void StopTimer(string key)
        {
            Timer timer;
            if (!_timers.TryRemove(key, out timer))
                return;

            timer.Dispose();
        }

        private void Interval(object stateInfo)
        {
            var action = stateInfo as IIntervalAction;
            if (action == null)
                return;

            Timer timer;
            // Returns without running the action if the key is no longer registered, for example
            // after StopTimer.
            if (!_timers.TryRemove(action.Key, out timer))
                return;

            try
            {
                timer.Dispose();
                action.Invoke();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disposes every timer but leaves their entries in the dictionary.
        /// </summary>
        public void Stop()
        {
            foreach (var timer in _timers)
            {
                try
                {
                    timer.Value.Dispose();
                }
                catch
                {
                }
            }
        }
    }
}
