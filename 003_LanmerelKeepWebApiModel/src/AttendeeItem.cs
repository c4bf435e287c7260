using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// A person attending a visit, with the attendee's status for that visit.
    /// </summary>
    public class AttendeeItem
    {
        public AttendeeStatus Status { get; set; }
        public PersonInfo Person { get; set; }
    }
}
