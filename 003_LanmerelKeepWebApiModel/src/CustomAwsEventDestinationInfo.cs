/*
 * AWS event destination base adding an assumed role ARN.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class CustomAwsEventDestinationInfo : CustomEventDestinationInfo
    {
        public string AssumedRoleArn { get; set; }
    }
}
