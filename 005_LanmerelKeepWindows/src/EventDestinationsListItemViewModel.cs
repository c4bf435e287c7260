/*
 * Wraps one event destination for a grid row. Each column property casts the item to one
 * destination kind and gives null when the item is a different kind.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows;

public class EventDestinationsListItemViewModel(BaseInfo item) : InfoViewModel<BaseInfo>(item)
{
    public string TopicARN => (Item as AwsSnsEventDestinationInfo)?.TopicArn;
    public string StreamName => (Item as AwsKinesisEventDestinationInfo)?.StreamName;
    public string QueueURI => (Item as AwsSqsEventDestinationInfo)?.QueueUri;
    /// <summary>
    /// SNS and Kinesis are tested first, so any other item gets the SQS label.
    /// </summary>
    public string EventType => Item is AwsSnsEventDestinationInfo ? Properties.Resources.Aws_Sns_Event_Destination : Item is AwsKinesisEventDestinationInfo ? Properties.Resources.Aws_Kinesis_Event_Destination : Properties.Resources.Aws_Sqs_Event_Destination;
}
