/*
 * Creates two experimental compound indexes on the KeepObjects collection and then records build
 * 33. The first, Realtime_Multi_Array, indexes InstanceScopeId, then every field of the first four
 * ObjectLinks entries and the Namespace and Nickname of the first moniker, all ascending. The
 * second, InstanceScopeMonikers, is a unique partial index on InstanceScopeId and the first
 * moniker's Nickname. Both are built in the background. Both use the positional path
 * Monikers.0.Nickname, which is what Version33 later matches to drop them.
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
        public static async Task Version32()
        {
            Log.Information("Applying Version 32");
            
            // A key like ObjectLinks[0].LinkedObjectId becomes the positional path
            // ObjectLinks.0.LinkedObjectId, so only the element at that array position is indexed,
            // not every link. The chain yields 27 keys (1 + 6×4 + 2), under the server's limit of
            // 32 fields per compound index.
            var indexKeys = Builders<KeepObject>.IndexKeys.
                                 Ascending(x => x.InstanceScopeId).
                                 Ascending(x => x.ObjectLinks[0].LinkedObjectId).
                                 Ascending(x => x.ObjectLinks[0].CommonName).
                                 Ascending(x => x.ObjectLinks[0].Relation).
                                 Ascending(x => x.ObjectLinks[0].LinkedObject2Id).
                                 Ascending(x => x.ObjectLinks[0].CommonName2).
                                 Ascending(x => x.ObjectLinks[0].Relation2).
                                 Ascending(x => x.Monikers[0].Namespace).
                                 Ascending(x => x.Monikers[0].Nickname).
                                 Ascending(x => x.ObjectLinks[1].LinkedObjectId).
                                 Ascending(x => x.ObjectLinks[1].CommonName).
                                 Ascending(x => x.ObjectLinks[1].Relation).
                                 Ascending(x => x.ObjectLinks[1].LinkedObject2Id).
                                 Ascending(x => x.ObjectLinks[1].CommonName2).
                                 Ascending(x => x.ObjectLinks[1].Relation2).
                                 Ascending(x => x.ObjectLinks[2].LinkedObjectId).
                                 Ascending(x => x.ObjectLinks[2].CommonName).
                                 Ascending(x => x.ObjectLinks[2].Relation).
                                 Ascending(x => x.ObjectLinks[2].LinkedObject2Id).
                                 Ascending(x => x.ObjectLinks[2].CommonName2).
                                 Ascending(x => x.ObjectLinks[2].Relation2).
                                 Ascending(x => x.ObjectLinks[3].LinkedObjectId).
                                 Ascending(x => x.ObjectLinks[3].CommonName).
                                 Ascending(x => x.ObjectLinks[3].Relation).
                                 Ascending(x => x.ObjectLinks[3].LinkedObject2Id).
                                 Ascending(x => x.ObjectLinks[3].CommonName2).
                                 Ascending(x => x.ObjectLinks[3].Relation2);
            
            var indexName = "Realtime_Multi_Array";
            Log.Information("Having trouble querying at this level, prototype index {index}", indexName);
            
            // Background asks the server to build without blocking the collection for the whole
            // build. No uniqueness or filter is set, so documents lacking these fields are still
            // indexed.
            var indexOpts = new CreateIndexOptions<KeepObject>
            {
                Name = indexName,
                Background = true,
                
            };
            var indexModel = new CreateIndexModel<KeepObject>(indexKeys, indexOpts);
            // CreateOneAsync returns the index name, which is what the log line prints.
            var indexResults = await Repository.KeepObjects.Indexes.CreateOneAsync(indexModel);
            Log.Information("Index created {index} {@result}", indexName, indexResults);

            indexName = "InstanceScopeMonikers";
            Log.Information("Having trouble querying at this level, prototype index {index}", indexName);

            indexKeys = Builders<KeepObject>.IndexKeys.
                                 Ascending(x => x.InstanceScopeId).
                                 Ascending(x => x.Monikers[0].Nickname);

            
            // Only documents that have some Monikers.Nickname value are indexed, so objects
            // without monikers never collide on a missing key. Two objects in the same
            // InstanceScopeId whose first moniker shares a Nickname make creation or later writes
            // fail. Sparse left null sends no sparse option.
            indexOpts = new CreateIndexOptions<KeepObject>
            {
                Name = indexName,
                Background = true,
                Unique = true,
                Sparse = null,
                PartialFilterExpression = "{ 'Monikers.Nickname': { $exists: true } }"
            };
            indexModel = new CreateIndexModel<KeepObject>(indexKeys, indexOpts);
            indexResults = await Repository.KeepObjects.Indexes.CreateOneAsync(indexModel);
            Log.Information("Index created {index} {@result}", indexName, indexResults);

            await UpdateToBuild(33);
        }
    }
}
