/*
 * Gives each new KoneCabinAccess an Index on add, chosen by NextAvailable with bounds 1 and 32000
 * from the Index values already used in its resource instance; the delete and update hooks do
 * nothing.
 */
namespace Lanmerel.Keep.DomainModel {
    using System.Linq;
    using System.Threading.Tasks;

    using MongoDB.Driver;
    using MongoDB.Driver.Linq;

    public class KoneCabinAccess : KeepObject, IVerifyInstance {

        [NoUpdate]
        public int Index { get; set; }

        /// <summary>Specifies which cabins this KoneCabinAccess is allowed to control</summary>
        [AllowUpdate]
        public bool[] ElevatorCabinAllowed { get; set; }
               

        public Task AfterDelete(Repository repository) {
            return Task.CompletedTask;
        }
        public async Task BeforeAdd(Repository repository) {            
            // Only records sharing this ResourceInstanceId count, so Index values may repeat
            // across instances.
            var indexes = await Repository.QueryFor<KoneCabinAccess>().Where(x => x.ResourceInstanceId == ResourceInstanceId).Select(x => x.Index).ToListAsync();

            Index = indexes.NextAvailable(1, 32000);
        }
        public Task BeforeUpdate(Repository repository) {
            
            return Task.CompletedTask;
        }
    }
}
