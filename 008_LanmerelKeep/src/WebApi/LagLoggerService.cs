/*
 * Measures the delay between when events are published and when they are received, and logs the
 * average once per timer interval. ReportReceivedEvent adds to a count and a running total of
 * milliseconds. Run hooks the timer so each tick logs these values and resets them, starts the
 * timer, and returns a task that waits for the stopping token and then stops the timer. All state
 * is static and shared.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Serilog;

namespace Lanmerel.Keep.WebApi
{
    public class LagLoggerService
    {
        public static void Start()
        {
            _counter = 0;
            _totalLag = 0.0;
            Log.Information("{module} Starting EventPublisher Lag Logger.  Reporting is every {reportingInterval} ms",
                nameof(LagLoggerService), _timer.Interval);
            _timer.Start();
        }

        public static void Stop()
        {
            Log.Information("{module} Stopping EventPublisher Lag Logger", nameof(LagLoggerService));
            _timer.Stop();
        }

        public static void ReportReceivedEvent(DateTime publishedOn)
        {
            _counter++;
            // The value is compared with UtcNow, so publishedOn must be in UTC or the lag is off
            // by the time-zone offset.
            var timeDelta = DateTime.UtcNow.Subtract(publishedOn).TotalMilliseconds;
            _totalLag += timeDelta;
        }

        public static Task Run(CancellationToken stoppingToken)
        {
            _timer.Elapsed += (s, e) =>
            {
                Log.Information("{module} Calls {calls} Average lag {average}.",
                    nameof(LagLoggerService), _counter, Math.Round(_totalLag / (_counter == 0 ? 1 : _counter)));
                _totalLag = 0.0;
                _counter = 0;
            };

            Start();

            return Task.Run(() =>
            {
                // The returned task holds a pool thread until the token is signalled.
                stoppingToken.WaitHandle.WaitOne(); // Wait for notification that the host is stopping...
                Log.Information("{module} received signal to stop Lag Logging", nameof(LagLoggerService));
                Stop();
            }, stoppingToken);
        }

        private static long _counter;
        private static double _totalLag;
        /// <summary>
        /// 60000 ms, so a report is logged once a minute.
        /// </summary>
        private static System.Timers.Timer _timer = new System.Timers.Timer(60000);
    }
}
