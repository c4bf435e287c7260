using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class ReaderReportItemModel
    {
        public object Reader { get; set; }
        public object Downstream { get; set; }
        public object Controller { get; set; }
        public object AccessMode { get; set; }
        public object AntiPassbackTimeout { get; set; }
        public object DorveviaReaderAccessMethods { get; set; }
        public object DorveviaAntiPassbackType { get; set; }
        public object ReaderType { get; set; }
        public object OfflineAccessMethod { get; set; }
        public object ElevatorType { get; set; }
        public object Tags { get; set; }
    }
}
