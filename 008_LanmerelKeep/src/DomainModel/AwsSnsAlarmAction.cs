/*
 * SNS alarm action and event destination, each adding the target topic ARN to its AWS base.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class AwsSnsAlarmAction : AwsAlarmAction
    {
        public string TopicArn { get; set; }
    }

    public class AwsSnsEventDestination : CustomAwsEventDestination
    {
        public string TopicArn { get; set; }
    }
}
