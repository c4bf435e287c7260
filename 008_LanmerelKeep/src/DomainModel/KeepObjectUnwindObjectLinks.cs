/*
 * Repeats KeepObject's common fields but holds a single ObjectLink where KeepObject holds a
 * collection, so each instance pairs one link with the shared fields.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    // Some support classes that aren't intended to be the database objects.
    public class KeepObjectUnwindObjectLinks
    {
        public ObjectId Id { get; set; }
        public string CommonName { get; set; }
        public ObjectId? InFolderId { get; set; }
        public ObjectId[] ParentFolderIds { get; set; } = new ObjectId[] { };
        public bool IsDeleted { get; set; }

        public Moniker[] Monikers { get; set; } = new Moniker[] { };
        public Metadata[] Metadata { get; set; } = new Metadata[] { };
        public ObjectLink ObjectLinks { get; set; }
    }
}
