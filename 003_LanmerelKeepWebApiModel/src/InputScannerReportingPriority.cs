/*
 * Named reporting rule that gives a priority and a status code for the resistance-code range from
 * MinResistanceCode to MaxResistanceCode.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class InputScannerReportingPriority
    {
        public String CommonName {  get; set; }
        public Int32 Priority {  get; set; }
        [GeneratorIgnore]
        public InputScannerStatusCodes StatusCode {  get; set; }
        public Int32 MinResistanceCode {  get; set; }
        public Int32 MaxResistanceCode { get; set; }
    }
}
