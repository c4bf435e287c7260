// Stands in for AWSSDK.Kinesis on the 3.7 line (only 4.x is served): PutRecords, kept in SentRequests
// instead of going to AWS, each record answered with a sequence number.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Kinesis.Model;
using Amazon.Runtime;
using Amazon.Runtime.Internal.Auth;

namespace Amazon.Kinesis
{
    public class AmazonKinesisConfig : ClientConfig
    {
        public AmazonKinesisConfig()
        {
            RegionEndpoint = RegionEndpoint.USEast1;
        }

        public override string RegionEndpointServiceName => "kinesis";
        public override string ServiceVersion => "2013-12-02";
        public override string UserAgent => "aws-sdk-dotnet-stand-in/kinesis";
    }

    public class AmazonKinesisClient : AmazonServiceClient
    {
        // Every request this process would have sent to Kinesis, in order.
        public static ConcurrentQueue<PutRecordsRequest> SentRequests { get; } = new ConcurrentQueue<PutRecordsRequest>();

        static long _sequence;

        public AmazonKinesisClient(AWSCredentials credentials) : base(credentials, new AmazonKinesisConfig()) { }

        protected override AbstractAWSSigner CreateSigner() => new NullSigner();

        public Task<PutRecordsResponse> PutRecordsAsync(PutRecordsRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            var sent = new PutRecordsRequest { StreamName = request.StreamName };
            sent.Records.AddRange(request.Records.Select(r => new PutRecordsRequestEntry
            {
                PartitionKey = r.PartitionKey,
                Data = new MemoryStream(r.Data?.ToArray() ?? new byte[0])
            }));
            SentRequests.Enqueue(sent);
            var response = new PutRecordsResponse { HttpStatusCode = HttpStatusCode.OK };
            response.Records.AddRange(request.Records.Select(r => new PutRecordsResultEntry
            {
                ShardId = "shardId-000000000000",
                SequenceNumber = Interlocked.Increment(ref _sequence).ToString()
            }));
            return Task.FromResult(response);
        }
    }
}

namespace Amazon.Kinesis.Model
{
    public class PutRecordsRequest
    {
        public string StreamName { get; set; }
        public List<PutRecordsRequestEntry> Records { get; set; } = new List<PutRecordsRequestEntry>();
    }

    public class PutRecordsRequestEntry
    {
        public MemoryStream Data { get; set; }
        public string PartitionKey { get; set; }
    }

    public class PutRecordsResponse : AmazonWebServiceResponse
    {
        public int FailedRecordCount { get; set; }
        public List<PutRecordsResultEntry> Records { get; set; } = new List<PutRecordsResultEntry>();
    }

    public class PutRecordsResultEntry
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string SequenceNumber { get; set; }
        public string ShardId { get; set; }
    }
}
