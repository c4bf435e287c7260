/*
 * A panel whose service link is read from ObjectLinks and whose per-feature capacity comes from
 * GetMaxNumber, which model subclasses override. Of its IVerifyInstance hooks, only AfterDelete
 * does work: it cascades to every object linked to the panel.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;

namespace Lanmerel.Keep.DomainModel
{
    public class BoschPanel : KeepObject, IVerifyInstance
    {
        [BsonIgnore]
        public ObjectId BoschServiceId
        {
            // Not persisted, and the setter discards values, so the id always comes from the
            // single "BoschService" link, or ObjectId.Empty without one; two such links make
            // SingleOrDefault throw.
            get => ObjectLinks.SingleOrDefault(x => x.Relation == "BoschService")?.LinkedObjectId ?? ObjectId.Empty;
            set { }
        }

        public string IpAddress { get; set; }

        public int Port { get; set; }

        public string PassCode { get; set; }

        public string VersionNumber { get; set; }

        public string TimeZone { get; set; }

        public string UserRange { get; set; }

        public PanelStatus Status { get; set; }

        /// <summary>
        /// A plain panel answers 0 for every feature; each model subclass supplies its own limits.
        /// </summary>
        public virtual int GetMaxNumber(System.Type feature)
        {
            return 0;
        }

        public Task BeforeAdd(Repository repository)
        {
            return Task.CompletedTask;
        }

        public Task BeforeUpdate(Repository repository)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Finds every KeepObject with a "BoschPanel" link to this Id, then for each one deletes
        /// its document and removes links pointing at it, one object at a time.
        /// </summary>
        public async Task AfterDelete(Repository repository)
        {
            var linkedObjects = await Repository.QueryFor<KeepObject>()
                .Where(x => x.ObjectLinks.Any(l => l.Relation == "BoschPanel" && l.LinkedObjectId == this.Id))
                .ToListAsync();
            foreach (var linkedObject in linkedObjects)
            {
                await Repository.KeepObjects.DeleteOneAsync(Builders<KeepObject>.Filter.Eq(x => x.Id, linkedObject.Id));
                await repository.RemoveAllLinkedObjectAsync(linkedObject.Id);
            }
        }

        public DateTime? LastPing { get; set; }
    }
}
