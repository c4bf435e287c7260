using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class InputReportItemModel
    {
        public object Input { get; set; }
        public object Address { get; set; }
        public Behaviour Behavior { get; set; }
        public object Debounce { get; set; }
        public object Downstream { get; set; }
        public object Controller { get; set; }
        public object Reader { get; set; }
        public LatchMode LatchMode { get; set; }
        public object EntryDelay { get; set; }
        public object ExitDelay { get; set; }
        public object Tags { get; set; }
    }
}
