// Stands in for AWSSDK.CloudWatch on the 3.7 line (not served): PutMetricData, kept in SentRequests
// (a copy of each request, in order) instead of going to AWS.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudWatch.Model;
using Amazon.Runtime;

namespace Amazon.CloudWatch
{
    public interface IAmazonCloudWatch : IDisposable
    {
        Task<PutMetricDataResponse> PutMetricDataAsync(PutMetricDataRequest request, CancellationToken cancellationToken = default(CancellationToken));
    }

    public class AmazonCloudWatchClient : IAmazonCloudWatch
    {
        // Every request this process would have sent to CloudWatch, in order.
        public static ConcurrentQueue<PutMetricDataRequest> SentRequests { get; } = new ConcurrentQueue<PutMetricDataRequest>();

        public AmazonCloudWatchClient(AWSCredentials credentials, RegionEndpoint region)
        {
            Credentials = credentials;
            Region = region;
        }

        public AWSCredentials Credentials { get; }

        public RegionEndpoint Region { get; }

        public Task<PutMetricDataResponse> PutMetricDataAsync(PutMetricDataRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (string.IsNullOrEmpty(request.Namespace))
                throw new AmazonServiceException("Namespace is required") { StatusCode = HttpStatusCode.BadRequest };
            SentRequests.Enqueue(new PutMetricDataRequest
            {
                Namespace = request.Namespace,
                MetricData = request.MetricData.Select(d => new MetricDatum
                {
                    MetricName = d.MetricName,
                    Value = d.Value,
                    Unit = d.Unit,
                    Timestamp = d.Timestamp,
                    Dimensions = d.Dimensions.Select(x => new Dimension { Name = x.Name, Value = x.Value }).ToList()
                }).ToList()
            });
            return Task.FromResult(new PutMetricDataResponse { HttpStatusCode = HttpStatusCode.OK });
        }

        public void Dispose()
        {
        }
    }

    public class StandardUnit : ConstantClass
    {
        public static readonly StandardUnit Count = new StandardUnit("Count");

        public StandardUnit(string value) : base(value)
        {
        }
    }
}

namespace Amazon.CloudWatch.Model
{
    public class PutMetricDataRequest : AmazonWebServiceRequest
    {
        public string Namespace { get; set; }

        public List<MetricDatum> MetricData { get; set; } = new List<MetricDatum>();
    }

    public class PutMetricDataResponse : AmazonWebServiceResponse
    {
    }

    public class MetricDatum
    {
        public string MetricName { get; set; }

        public double Value { get; set; }

        public StandardUnit Unit { get; set; }

        public DateTime Timestamp { get; set; }

        public List<Dimension> Dimensions { get; set; } = new List<Dimension>();
    }

    public class Dimension
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
