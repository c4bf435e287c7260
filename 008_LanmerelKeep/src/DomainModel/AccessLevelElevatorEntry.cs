/*
 * Links an elevator access level to a reader by ObjectId, and keeps each one's common name
 * alongside.
 */
using MongoDB.Bson;

namespace Lanmerel.Keep.DomainModel
{
    public class AccessLevelElevatorEntry
    {
        public ObjectId ElevatorAccessLevelId { get; set; }
        public string ElevatorAccessLevelCommonName { get; set; }
        public ObjectId ReaderId { get; set; }
        public string ReaderCommonName { get; set; }
    }
}
