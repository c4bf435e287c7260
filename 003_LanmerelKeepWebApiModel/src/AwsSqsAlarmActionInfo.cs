/*
 * AWS alarm action carrying the URI of an SQS queue.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class AwsSqsAlarmActionInfo : AwsAlarmActionInfo
    {
        public String QueueUri { get; set; }
    }
}
