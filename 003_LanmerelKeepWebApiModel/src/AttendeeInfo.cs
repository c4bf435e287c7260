using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class AttendeeInfo : BaseInfo
    {
        public CardAssignmentInfo Card { get; set; }
        public AttendeeStatus Status { get; set; }
        public DateTime? CheckedInOn { get; set; }
        public DateTime? CheckedOutOn { get; set; }
        public String PersonKey { get; set; }
    }
}
