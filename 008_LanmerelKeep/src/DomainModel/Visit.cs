/*
 * Describes a visit as a keep object with start and end times, an all-day flag, a location and a
 * status value.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class Visit : KeepObject
    {
        public DateTime StartingOn { get; set; }
        public DateTime EndingOn { get; set; }
        public bool IsAllDay { get; set; }
        public string Location { get; set; }
        public VisitStatus Status { get; set; }
    }
}
