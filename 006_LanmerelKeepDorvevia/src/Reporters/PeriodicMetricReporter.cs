using Amazon;
using Amazon.CloudWatch;
using Amazon.CloudWatch.Model;
using Polly;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Lanmerel.Keep.Dorvevia.Reporters
{
    /// <summary>
    /// Counts increments and publishes the accumulated total on a one-shot timer that rearms itself
    /// after each tick.
    /// </summary>
    internal class PeriodicMetricReporter
    {
        private readonly RegionEndpoint Region;
        private readonly IAmazonCloudWatch _cloudWatchClient;
        public long MetricValue;

        private readonly List<Dimension> _metricDimensions = new List<Dimension>();
        private readonly Amazon.Runtime.AWSCredentials _credentials;

        /// <summary>
        /// Shared by all instances: six retries ten seconds apart; a slow publish does not delay
        /// the next tick because the timer is rearmed first.
        /// </summary>
        private static Policy Policy =
            Policy.Handle<Exception>().WaitAndRetryAsync(6, i => TimeSpan.FromSeconds(10));

        /// <summary>
        /// Constructs Metric object.
        /// </summary>
        /// <param name="credentials">
        /// </param>
        /// <param name="region"></param>
        /// <param name="metricNamespace"></param>
        /// <param name="metricName"></param>
        /// <param name="interval">
        /// Interval that metrics value should increase in seconds, defaults to 60 seconds.
        /// </param>
        /// <param name="dimensions"></param>
        public PeriodicMetricReporter(Amazon.Runtime.AWSCredentials credentials, string region, string metricNamespace,
            string metricName, int interval = 60, Dictionary<string, string> dimensions = null)
        {
            _credentials = credentials;
            Region = RegionEndpoint.GetBySystemName(region);
            MetricNamespace = metricNamespace;
            MetricName = metricName;
            // Milliseconds, as the timer due time; zero or negative falls back to 60000.
            Interval = interval <= 0
                ? (int)TimeSpan.FromSeconds(60).TotalMilliseconds
                : (int)TimeSpan.FromSeconds(interval).TotalMilliseconds;
            Dimensions = dimensions;

            //Lets build the metic dimensions list
            foreach (var keyValuePair in Dimensions ?? Enumerable.Empty<KeyValuePair<string, string>>())
            {
                _metricDimensions.Add(new Dimension
                {
                    Name = keyValuePair.Key,
                    Value = keyValuePair.Value
                });
            }

            _cloudWatchClient = new AmazonCloudWatchClient(_credentials, Region);

            // Period -1 makes the timer fire once; PublishMetric rearms it, so ticks never
            // overlap.
            Timer = new Timer(PublishMetric, null, Interval, -1);
        }

        public Dictionary<string, string> Dimensions { get; }

        public string MetricNamespace { get; }

        public string MetricName { get; }

        public int Interval { get; }
        private Timer Timer { get; set; }

        public void IncrementMetric()
        {
            // Atomic so callers on any thread can increment while a publish reads and resets the
            // value.
            Interlocked.Increment(ref MetricValue);
        }

        /// <summary>
        /// async void, so every exception must be caught inside; an escaping one would not return
        /// to the timer.
        /// </summary>
        private async void PublishMetric(object state)
        {
            //Make sure to read the current value in one shot and then reset the value to zero
            var metricToPublish = Interlocked.Exchange(ref MetricValue, 0);

            //Change the Timer now in case our metric publish takes a while, don't want multible timers
            try
            {
                Timer.Change(Interval, -1);
            }
            catch (ObjectDisposedException)
            {
            }

            var metricData = new MetricDatum
            {
                Value = metricToPublish,
                Timestamp = DateTime.UtcNow,
                MetricName = MetricName,
                Unit = StandardUnit.Count,
                Dimensions = _metricDimensions
            };

            var metricRequest = new PutMetricDataRequest
            {
                MetricData = new List<MetricDatum> {metricData},
                Namespace = MetricNamespace
            };

            try
            {
                await Policy.ExecuteAsync(async () => await _cloudWatchClient.PutMetricDataAsync(metricRequest));
            }
            catch (Exception e)
            {
                Log.Warning(e, "Unable to publish CloudWatch Metrics for {MetricNamespace}", MetricNamespace);
                //Do Nothing.  Don't throw here, as we don't want to realize this error.
            }
        }

        /// <summary>
        /// Stops further publishing; a tick already in progress still completes. Dispose errors are
        /// ignored.
        /// </summary>
        public void StopTimer()
        {
            try
            {
                Timer.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }
}
