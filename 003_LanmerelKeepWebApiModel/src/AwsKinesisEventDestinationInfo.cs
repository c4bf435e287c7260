/*
 * AWS event destination carrying the name of a Kinesis stream.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class AwsKinesisEventDestinationInfo : CustomAwsEventDestinationInfo
    {
        public String StreamName { get; set; }
    }
}
