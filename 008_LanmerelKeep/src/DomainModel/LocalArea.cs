namespace Lanmerel.Keep.DomainModel {
    using System.Linq;
    using System.Threading.Tasks;

    using MongoDB.Driver;
    using MongoDB.Driver.Linq;

    /// <summary>Local area APB settings and information</summary>
    public class LocalArea : KeepObject, IVerifyInstance {

        /// <summary>
        /// Given on add from 1 to 127 for each resource instance and marked NoUpdate, so it cannot
        /// change afterwards.
        /// </summary>
        [NoUpdate]
        public int Index { get; set; }

        /// <summary>If true, then when this Local Area has multiple people (more than one), then exit mode is "Primary Exit Lane w/ Shut Off" lane is forced for all lane assignments in this Local Area.</summary>
        public bool IsMultipleOccupancy { get; set; }

        public int MaximumOccupancy { get; set; }
        public int LogCountUp { get; set; }
        public int LogCountDown { get; set; }
        public bool IsAirLock { get; set; }
        public bool IsEnabled { get; set; }
        public int Occupancy { get; set; }

        public async Task BeforeAdd(Repository repository) {

            var areaIndexes = await Repository.QueryFor<LocalArea>().Where(x => x.ResourceInstanceId == ResourceInstanceId).Select(x => x.Index).ToListAsync();

            // Fills the next gap. If areas 1, 2 and 4 exist, the new one gets index 3.
            Index = areaIndexes.NextAvailable(1, 127);
        }
        public Task AfterDelete(Repository repository) {
            return Task.CompletedTask;
        }
        public Task BeforeUpdate(Repository repository) {
            return Task.CompletedTask;
        }
    }
}
