using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class VisitInfo : BaseInfo
    {
        public DateTime StartingOn { get; set; }
        public DateTime EndingOn { get; set; }
        public bool IsAllDay { get; set; }
        public string Location { get; set; }
        public VisitStatus Status { get; set; }
        public PersonInfo Host { get; set; }
        public AttendeeItem[] Attendees { get; set; } = new AttendeeItem[0];
    }
}
