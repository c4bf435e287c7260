/*
 * SQS alarm action and event destination, each adding the target queue URI to its AWS base.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class AwsSqsAlarmAction : AwsAlarmAction
    {
        public string QueueUri { get; set; }
    }

    public class AwsSqsEventDestination : CustomAwsEventDestination
    {
        public string QueueUri { get; set; }
    }
}
