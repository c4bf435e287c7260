/*
 * Describes a CloudWatch metric target: role ARN, region, namespace, metric name, plus an integer
 * interval.
 */
namespace Lanmerel.Keep.Dorvevia.Models
{
    public class CloudWatchMetricMeta
    {
        public string RoleArn { get; set; }
        public string Region { get; set; }
        public string Namespace { get; set; }
        public string MetricName { get; set; }
        public int Interval { get; set; }
    }
}
