/*
 * AWS event destination carrying the URI of an SQS queue.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class AwsSqsEventDestinationInfo : CustomAwsEventDestinationInfo
    {
        public String QueueUri { get; set; }
    }
}
