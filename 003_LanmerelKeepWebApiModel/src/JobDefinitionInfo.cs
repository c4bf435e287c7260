/*
 * Job definition: a description, an assembly file name and an AWS task definition ARN.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class JobDefinitionInfo : BaseInfo
    {
        public string Description { get; set; }

        public string AssemblyFileName { get; set; }

        public string AwsTaskDefinitionArn { get; set; }
    }
}
