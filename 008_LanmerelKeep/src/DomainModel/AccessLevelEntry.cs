/*
 * Links a schedule to a reader by ObjectId for an access level, and keeps each one's common name
 * alongside.
 */
using MongoDB.Bson;

namespace Lanmerel.Keep.DomainModel
{
    public class AccessLevelEntry
    {
        public ObjectId ScheduleId { get; set; }
        public string ScheduleCommonName { get; set; }
        public ObjectId ReaderId { get; set; }
        public string ReaderCommonName { get; set; }
    }
}
