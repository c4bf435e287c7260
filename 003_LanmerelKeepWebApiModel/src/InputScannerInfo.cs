/*
 * Input scanner settings: a priority and status code for non-settling errors, plus a list of
 * reporting priorities for resistance-code ranges.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class InputScannerInfo : BaseInfo
    {
        public Int32 NonSettlingErrorPriority { get; set; }
        [GeneratorIgnore]
        public InputScannerStatusCodes NonSettlingErrorStatus { get; set; }

        public InputScannerReportingPriority[] InputScannerReportingPriorities { get; set; }
    }
}
