/*
 * Cascades floorplan deletion: AfterDelete deletes each FloorplanItem linked to this floorplan,
 * along with its links, while the add and update hooks do nothing.
 */
namespace Lanmerel.Keep.DomainModel {
    using System.Linq;
    using System.Threading.Tasks;

    using MongoDB.Driver;
    using MongoDB.Driver.Linq;

    ///<summary>Defines a floorplan</summary>
    public class Floorplan : KeepObject, IVerifyInstance {
        public async Task AfterDelete(Repository repository) {
            // Selects items that have a "Floorplan" relation link to this Id, and reads them fully
            // into a list before the loop deletes anything.
            var items = await Repository.QueryFor<FloorplanItem>().Where(x => x.ObjectLinks.Any(l => l.Relation == "Floorplan" && l.LinkedObjectId == Id))
                .ToListAsync();

            foreach (var item in items) {
                //Delete the item and remove associations to this floorplan
                await Repository.KeepObjects.DeleteOneAsync(Builders<KeepObject>.Filter.Eq(x => x.Id, item.Id));
                // The item's links are cleared after its document is gone.
                await repository.RemoveAllLinkedObjectAsync(item.Id);                
            }
        }

        public Task BeforeAdd(Repository repository) {
            return Task.CompletedTask;
        }

        public Task BeforeUpdate(Repository repository) {
            return Task.CompletedTask;
        }
    }
}
