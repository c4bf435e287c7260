/*
 * Adds the role, relay interval and batch size settings shared by the shown AWS alarm actions.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class AwsAlarmAction : AlarmAction
    {
        public string AssumedRoleArn { get; set; }
        public int RelayInterval { get; set; }
        public int MaxBatchSize { get; set; }
    }
}
