/*
 * Groups the visit, attendee and person records, along with their linked object items, for one
 * attendee report entry.
 */
namespace Lanmerel.Keep.Windows
{
    public class AttendeeReportModel
    {
        public WebApi.Model.ObjectLinkItem[] Data { get; set; }
        public WebApi.Model.VisitInfo Visit { get; set; }
        public WebApi.Model.AttendeeInfo Attendee { get; set; }
        public WebApi.Model.PersonInfo Person { get; set; }
    }
}
