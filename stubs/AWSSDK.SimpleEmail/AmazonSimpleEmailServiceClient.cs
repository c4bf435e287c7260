// Stands in for AWSSDK.SimpleEmail on the 3.7 line (not served): SendEmail, kept in SentRequests instead of
// going to AWS, answered with a message id.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.Runtime.Internal.Auth;
using Amazon.SimpleEmail.Model;

namespace Amazon.SimpleEmail
{
    public class AmazonSimpleEmailServiceConfig : ClientConfig
    {
        public AmazonSimpleEmailServiceConfig()
        {
            RegionEndpoint = RegionEndpoint.USEast1;
        }

        public override string RegionEndpointServiceName => "email";
        public override string ServiceVersion => "2010-12-01";
        public override string UserAgent => "aws-sdk-dotnet-stand-in/ses";
    }

    public class AmazonSimpleEmailServiceClient : AmazonServiceClient
    {
        // Every e-mail this process would have sent through SES, in order.
        public static ConcurrentQueue<SendEmailRequest> SentRequests { get; } = new ConcurrentQueue<SendEmailRequest>();

        public AmazonSimpleEmailServiceClient() : base(new AnonymousAWSCredentials(), new AmazonSimpleEmailServiceConfig()) { }

        protected override AbstractAWSSigner CreateSigner() => new NullSigner();

        public Task<SendEmailResponse> SendEmailAsync(SendEmailRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            SentRequests.Enqueue(request);
            return Task.FromResult(new SendEmailResponse { MessageId = Guid.NewGuid().ToString(), HttpStatusCode = HttpStatusCode.OK });
        }
    }
}

namespace Amazon.SimpleEmail.Model
{
    public class SendEmailRequest
    {
        public string Source { get; set; }
        public Destination Destination { get; set; }
        public Message Message { get; set; }
    }

    public class Destination
    {
        public List<string> ToAddresses { get; set; } = new List<string>();
    }

    public class Message
    {
        public Content Subject { get; set; }
        public Body Body { get; set; }
    }

    public class Body
    {
        public Content Html { get; set; }
        public Content Text { get; set; }
    }

    public class Content
    {
        public Content() { }

        public Content(string data)
        {
            Data = data;
        }

        public string Data { get; set; }
    }

    public class SendEmailResponse : AmazonWebServiceResponse
    {
        public string MessageId { get; set; }
    }
}
