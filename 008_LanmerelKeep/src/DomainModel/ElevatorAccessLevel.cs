/*
 * An elevator access level stored as a KeepObject. Its only own data is an Index, assigned when
 * the record is added.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;

namespace Lanmerel.Keep.DomainModel
{
    public class ElevatorAccessLevel : KeepObject, IVerifyInstance
    {
        public int Index { get; set; }

        public async Task BeforeAdd(Repository repository)
        {
            // Indices come only from ElevatorAccessLevel records with the same ResourceInstanceId.
            // They go to NextAvailable with bounds 1 and 254, a narrower range than AccessLevel
            // uses.
            var indices = await Repository.QueryFor<ElevatorAccessLevel>().Where(x => x.ResourceInstanceId == ResourceInstanceId).Select(x => x.Index).ToListAsync();
            Index = indices.NextAvailable(1, 254);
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
