/*
 * Creates two single-field ascending indexes on KeepObjects, one on InstanceScopeId and one on
 * ResourceInstanceId, each built in the background, and then records build 36.
 */
using Flurl;
using Flurl.Http;
using MongoDB.Bson;
using MongoDB.Driver;
using Serilog;
using System;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    public partial class SetupStaticData
    {
        public static async Task Version35()
        {
            Log.Information("Applying Version 35.  Create indexes to support queries");

            // No name is given, so the server derives one from the key, such as InstanceScopeId_1,
            // and CreateOneAsync returns it for the log.
            var instancescopeIndex = new CreateIndexModel<KeepObject>(Builders<KeepObject>.IndexKeys.Ascending(x => x.InstanceScopeId), new CreateIndexOptions { Background = true });
            var instancescopeResult = await Repository.KeepObjects.Indexes.CreateOneAsync(instancescopeIndex);
            Log.Information("Created instanceScope index {result}", instancescopeResult);

            var inInstanceIndex = new CreateIndexModel<KeepObject>(Builders<KeepObject>.IndexKeys.Ascending(x => x.ResourceInstanceId), new CreateIndexOptions { Background = true });
            var inInstanceResult = await Repository.KeepObjects.Indexes.CreateOneAsync(inInstanceIndex);
            Log.Information("Created inInstance index {result}", inInstanceResult);

            await UpdateToBuild(36);
        }
    }
}
