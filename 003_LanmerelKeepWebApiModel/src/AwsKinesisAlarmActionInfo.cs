/*
 * AWS alarm action carrying the name of a Kinesis stream.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class AwsKinesisAlarmActionInfo : AwsAlarmActionInfo
    {
        public String StreamName { get; set; }
    }
}
