/*
 * AWS alarm action carrying the ARN of an SNS topic.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class AwsSnsAlarmActionInfo : AwsAlarmActionInfo
    {
        public String TopicArn { get; set; }
    }
}
