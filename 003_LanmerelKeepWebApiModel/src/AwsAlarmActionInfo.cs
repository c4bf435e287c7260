/*
 * AWS alarm-action base adding an assumed role ARN, a relay interval and a batch size limit.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class AwsAlarmActionInfo : AlarmActionInfo
    {
        public string AssumedRoleArn { get; set; }
        public Int32 RelayInterval { get; set; }
        public Int32 MaxBatchSize { get; set; }
        
    }
}
