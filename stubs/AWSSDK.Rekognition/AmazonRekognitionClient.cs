// Stands in for AWSSDK.Rekognition on the 3.7 line (not served): CompareFaces, kept in SentRequests. No face
// recognition service is here: only the very same picture counts as a match (similarity 100); any other
// pair comes back with no FaceMatches.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Rekognition.Model;
using Amazon.Runtime;
using Amazon.Runtime.Internal.Auth;

namespace Amazon.Rekognition
{
    public class AmazonRekognitionConfig : ClientConfig
    {
        public AmazonRekognitionConfig()
        {
            RegionEndpoint = RegionEndpoint.USEast1;
        }

        public override string RegionEndpointServiceName => "rekognition";
        public override string ServiceVersion => "2016-06-27";
        public override string UserAgent => "aws-sdk-dotnet-stand-in/rekognition";
    }

    public class AmazonRekognitionClient : AmazonServiceClient
    {
        // Every comparison this process would have asked Rekognition for, in order.
        public static ConcurrentQueue<CompareFacesRequest> SentRequests { get; } = new ConcurrentQueue<CompareFacesRequest>();

        public AmazonRekognitionClient() : base(new AnonymousAWSCredentials(), new AmazonRekognitionConfig()) { }

        protected override AbstractAWSSigner CreateSigner() => new NullSigner();

        public Task<CompareFacesResponse> CompareFacesAsync(CompareFacesRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            SentRequests.Enqueue(request);
            var response = new CompareFacesResponse { HttpStatusCode = HttpStatusCode.OK };
            var source = request.SourceImage?.Bytes?.ToArray();
            var target = request.TargetImage?.Bytes?.ToArray();
            if (source != null && target != null && source.Length > 0 && source.SequenceEqual(target))
                response.FaceMatches.Add(new CompareFacesMatch { Similarity = 100 });
            return Task.FromResult(response);
        }
    }
}

namespace Amazon.Rekognition.Model
{
    public class CompareFacesRequest
    {
        public float SimilarityThreshold { get; set; }
        public Image SourceImage { get; set; }
        public Image TargetImage { get; set; }
    }

    public class Image
    {
        public MemoryStream Bytes { get; set; }
    }

    public class CompareFacesResponse : AmazonWebServiceResponse
    {
        public List<CompareFacesMatch> FaceMatches { get; set; } = new List<CompareFacesMatch>();
    }

    public class CompareFacesMatch
    {
        public float Similarity { get; set; }
    }
}
