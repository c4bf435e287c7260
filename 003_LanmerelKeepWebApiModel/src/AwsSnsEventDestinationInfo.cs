/*
 * AWS event destination carrying the ARN of an SNS topic.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class AwsSnsEventDestinationInfo : CustomAwsEventDestinationInfo
    {
        public String TopicArn { get; set; }
    }
}
