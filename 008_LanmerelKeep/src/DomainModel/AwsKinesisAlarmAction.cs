/*
 * Kinesis alarm action and event destination, each adding the target stream name to its AWS base
 * type.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class AwsKinesisAlarmAction : AwsAlarmAction
    {
        public string StreamName { get; set; }
    }

    public class AwsKinesisEventDestination : CustomAwsEventDestination
    {
        public string StreamName { get; set; }
    }
}
