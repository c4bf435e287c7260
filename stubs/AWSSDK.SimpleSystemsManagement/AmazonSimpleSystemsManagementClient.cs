// Stands in for AWSSDK.SimpleSystemsManagement on the 3.7 line (only 4.x is served): GetParameter reads
// the parameter from a local JSON file, {"/name": "value", ...}, whose path the environment variable
// AWS_SSM_PARAMETERS_FILE names. A value that is not a string is returned as its JSON text.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.SimpleSystemsManagement.Model;
using Newtonsoft.Json.Linq;

namespace Amazon.SimpleSystemsManagement
{
    public class AmazonSimpleSystemsManagementClient
    {
        public const string ParametersFileVariable = "AWS_SSM_PARAMETERS_FILE";

        public AmazonSimpleSystemsManagementClient(RegionEndpoint region) { }

        public AmazonSimpleSystemsManagementClient(AWSCredentials credentials, RegionEndpoint region) { }

        public Task<GetParameterResponse> GetParameterAsync(GetParameterRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            var file = Environment.GetEnvironmentVariable(ParametersFileVariable);
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                throw new AmazonServiceException($"No parameter file: set {ParametersFileVariable} to a JSON file of parameters");

            var token = JObject.Parse(File.ReadAllText(file))[request.Name];
            if (token == null)
                throw new AmazonServiceException($"Parameter {request.Name} not found.", ErrorType.Sender, "ParameterNotFound", null, HttpStatusCode.BadRequest);

            var value = token.Type == JTokenType.String ? (string)token : token.ToString(Newtonsoft.Json.Formatting.None);
            return Task.FromResult(new GetParameterResponse
            {
                Parameter = new Parameter { Name = request.Name, Value = value },
                HttpStatusCode = HttpStatusCode.OK
            });
        }
    }
}

namespace Amazon.SimpleSystemsManagement.Model
{
    public class GetParameterRequest : AmazonWebServiceRequest
    {
        public string Name { get; set; }
        public bool WithDecryption { get; set; }
    }

    public class GetParameterResponse : AmazonWebServiceResponse
    {
        public Parameter Parameter { get; set; }
    }

    public class Parameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
