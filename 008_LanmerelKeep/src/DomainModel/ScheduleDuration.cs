/*
 * One time window of a schedule: a day mask, a start time and a length, plus an optional holiday
 * and its exception setting.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace Lanmerel.Keep.DomainModel
{

    [BsonIgnoreExtraElements(Inherited = true)]
    public class ScheduleDuration
    {
        public int DayMask { get;set;}
        public TimeSpan StartingAt { get; set; }
        public TimeSpan Duration { get; set; }
        public ObjectId? Holiday { get; set; }
        public HolidayExceptionTypes HolidayExceptions { get; set; }
    }
}
