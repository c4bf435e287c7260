/*
 * Sends single Count data points to a CloudWatch namespace and metric name fixed at construction.
 * The constructor resolves the region, turns the optional dimension dictionary into a fixed list
 * and creates one client. Each PublishMetric call builds a fresh datum from that list, optionally
 * adds a MacAddress dimension, and puts it through a shared retry policy. If every attempt fails,
 * it logs a warning instead of throwing.
 */
using Amazon;
using Amazon.CloudWatch;
using Amazon.CloudWatch.Model;
using Polly;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Dorvevia.Reporters
{
    public class MetricReporter
    {
        private readonly RegionEndpoint Region;
        private readonly IAmazonCloudWatch _cloudWatchClient;
        private readonly List<Dimension> _metricDimensions = new List<Dimension>();
        private readonly Amazon.Runtime.AWSCredentials _credentials;

        /// <summary>
        /// Shared across all instances. Six retries 10 seconds apart allow up to seven attempts and
        /// about a minute of waiting before giving up.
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
        public MetricReporter(Amazon.Runtime.AWSCredentials credentials, string region, string metricNamespace,
            string metricName, int interval = 60, Dictionary<string, string> dimensions = null)
        {
            _credentials = credentials;
            // Takes a system region name such as "us-east-1".
            Region = RegionEndpoint.GetBySystemName(region);
            MetricNamespace = metricNamespace;
            MetricName = metricName;
            // Seconds are converted to milliseconds, for example 30 gives 30000. Zero or any
            // negative value falls back to 60000.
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
        }

        public Dictionary<string, string> Dimensions { get; }

        public string MetricNamespace { get; }

        public string MetricName { get; }

        public int Interval { get; }

        /// <summary>
        /// pass mac address so that it will take precendence over any assigned
        /// metricdimention.
        /// </summary>
        /// <param name="metricValue"></param>
        /// <param name="macAddress"></param>
        /// <param name="timeStamp"></param>
        /// <returns></returns>
        public async Task PublishMetric(long metricValue, string macAddress, DateTime timeStamp)
        {
            // ToList gives each call its own list, so the per-call MacAddress dimension never
            // builds up in the shared dimension list.
            var metricData = new MetricDatum
            {
                Value = metricValue,
                Timestamp = timeStamp,
                MetricName = MetricName,
                Unit = StandardUnit.Count,
                Dimensions = _metricDimensions.ToList()
            };

            // A null or empty address adds no dimension, and the datum keeps only the
            // constructor's dimensions.
            if (!string.IsNullOrEmpty(macAddress))
            {
                metricData.Dimensions.Add(new Dimension
                {
                    Name = "MacAddress",
                    Value = macAddress
                });
            }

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
                // The returned task still completes normally, so callers cannot tell that the
                // publish failed.
                Log.Warning(e, "Unable to publish CloudWatch Metrics for {MetricNamespace}", MetricNamespace);
                //Do Nothing.  Don't throw here, as we don't want to realize this error.
            }
        }
    }
}
