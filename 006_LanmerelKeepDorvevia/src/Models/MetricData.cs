/*
 * One metric sample: a long value tagged with MAC address and timestamp.
 */
using System;

namespace Lanmerel.Keep.Dorvevia.Models
{
    public class MetricData
    {
        public long Value { get; set; }
        public string MacAddress { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
