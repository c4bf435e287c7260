/*
 * Describes an access level stored as a KeepObject. It holds schedule-and-reader entries,
 * elevator-level-and-reader entries, an escort type and optional start and end times. Its only
 * add-time work is assigning an Index within its resource instance.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;

namespace Lanmerel.Keep.DomainModel
{
    public class AccessLevel : KeepObject, IVerifyInstance
    {
        [NoUpdate]
        public int Index { get; set; }
        public AccessLevelEntry[] AccessLevelEntries { get; set; }
        public AccessLevelElevatorEntry[] ElevatorAccessLevelEntries { get; set; }
        public EscortTypes EscortType { get; set; }
        public DateTime? StartsOn { get; set; }
        public DateTime? EndsOn { get; set; }

        public async Task BeforeAdd(Repository repository)
        {
            // Gathers the Index of every stored AccessLevel with this one's ResourceInstanceId, so
            // numbering is per resource instance. Those indices go to NextAvailable with bounds 1
            // and 32767, and its result becomes Index.
            var indices = await Repository.QueryFor<AccessLevel>().Where(x => x.ResourceInstanceId == ResourceInstanceId).Select(x => x.Index).ToListAsync();
            Index = indices.NextAvailable(1, 32767);
        }
        public Task AfterDelete(Repository repository)
        {
            return Task.CompletedTask;
        }

        public Task BeforeUpdate(Repository repository)
        {
            return Task.CompletedTask;
        }
    }
}
