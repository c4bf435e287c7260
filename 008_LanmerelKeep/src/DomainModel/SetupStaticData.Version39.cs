/*
 * Removes duplicated monikers from KeepObjects, replaces the moniker index with a unique one, then
 * records build 40. An aggregation finds every combination of InstanceScopeId, Namespace and
 * Nickname seen more than once. For each, one update pulls that moniker from all objects in the
 * scope. Then any index keyed on InstanceScopeId, Monikers.Namespace and Monikers.Nickname is
 * dropped, and Monikers_Unique is created on the same three paths. Any exception is logged and
 * rethrown, so work done before it stays in place.
 */
using Flurl;
using Flurl.Http;
using MongoDB.Bson;
using MongoDB.Driver;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    public partial class SetupStaticData
    {
        public static async Task Version39()
        {
            Log.Information("Executing SetupStaticData {version}", "Version39");

            try
            {
                Log.Information("Confirming all monikers are unique");
                // $unwind gives one document per moniker and drops objects whose Monikers is
                // missing or empty, so those objects never count as duplicates.
                BsonDocument unwindMonikers = new BsonDocument {
                        {
                            "$unwind", "$Monikers"
                        }
                    };

                // The group key is the scope plus the moniker pair, and count adds one per unwound
                // moniker, so a pair repeated inside a single object also counts.
                BsonDocument groupByUniqueMoniker = new BsonDocument {
                        {
                            "$group", new BsonDocument {
                                { "_id", new BsonDocument
                                    {
                                        { "is", "$InstanceScopeId" },
                                        { "ns", "$Monikers.Namespace" },
                                        { "nk", "$Monikers.Nickname" }
                                    }
                                },
                                { "count", new BsonDocument{
                                        { "$sum" , 1 }
                                    }
                                }
                            }
                        }
                    };

                BsonDocument onlyDuplicates = new BsonDocument {
                        {
                            "$match", new BsonDocument {
                                {
                                    "count", new BsonDocument {
                                        { "$gt", 1 }
                                    }
                                }
                            }
                        }
                    };

                BsonDocument[] pipeline = new[] { unwindMonikers, groupByUniqueMoniker, onlyDuplicates };

                // AllowDiskUse lets the $group stage spill to disk on large collections instead of
                // failing on the stage memory limit.
                using (var monikerCursor = await Repository.KeepObjects.AggregateAsync<BsonDocument>(pipeline, new AggregateOptions { AllowDiskUse = true }))
                {
                    foreach (var item in monikerCursor.ToEnumerable())
                    {
                        Moniker monikerInstance = new Moniker
                        {
                            Namespace = item["_id"]["ns"].AsString,
                            Nickname = item["_id"]["nk"].AsString
                        };

                        // The filter covers every object in the scope that holds the pair, so all
                        // copies are pulled and none keeps it. With 3 objects sharing a pair, the
                        // update modifies 3.
                        var objectMonikersFilter = Builders<KeepObject>.Filter.And(
                            Builders<KeepObject>.Filter.Eq(x => x.InstanceScopeId, item["_id"]["is"].AsObjectId),
                            Builders<KeepObject>.Filter.ElemMatch(x => x.Monikers,
                            Builders<Moniker>.Filter.And(
                                Builders<Moniker>.Filter.Eq(x => x.Namespace, monikerInstance.Namespace),
                                Builders<Moniker>.Filter.Eq(x => x.Nickname, monikerInstance.Nickname))));
                        // The pull matches on Namespace and Nickname, so only the duplicated
                        // moniker is removed from each matching object.
                        var removeMonikers = Builders<KeepObject>.Update.PullFilter(it => it.Monikers, Builders<Moniker>.Filter.And(Builders<Moniker>.Filter.Eq(x => x.Namespace, monikerInstance.Namespace), Builders<Moniker>.Filter.Eq(x => x.Nickname, monikerInstance.Nickname)));
                        var results = await Repository.KeepObjects.UpdateManyAsync(objectMonikersFilter, removeMonikers);
                        Log.Information("Found {@moniker} as a duplicate.  Removed monikers {@result}", monikerInstance, results);
                    }
                }

                // Dropping first matters: the server rejects a new index whose keys match an
                // existing one under another name or options.
                List<BsonDocument> indexes = await (await Repository.KeepObjects.Indexes.ListAsync()).ToListAsync();

                foreach (var item in indexes)
                {
                    var keys = item["key"].AsBsonDocument;
                    // Matching on the three key paths rather than a name catches indexes created
                    // by earlier runs, whatever they were called.
                    if (keys.Contains("InstanceScopeId") && keys.Contains("Monikers.Namespace") && keys.Contains("Monikers.Nickname"))
                    {
                        Log.Information("Dropping existing monikers index {name} monikers index", item["name"].AsString);
                        await Repository.KeepObjects.Indexes.DropOneAsync(item["name"].AsString);
                    }
                }

                Log.Information("Creating new unique index on Monikers");
                var monikerIndexKeys = Builders<KeepObject>.IndexKeys
                .Ascending("InstanceScopeId")
                .Ascending("Monikers.Namespace")
                .Ascending("Monikers.Nickname");

                // The partial filter indexes only objects with at least one moniker, so objects
                // without monikers don't clash on missing keys. Uniqueness is enforced across
                // objects.
                var monikerIndexOpts = new CreateIndexOptions<KeepObject>
                {
                    Name = "Monikers_Unique",
                    Unique = true,
                    Background = true,
                    PartialFilterExpression = "{\"Monikers.0\":{\"$exists\":true}}"
                };
                var monikerIndexModel = new CreateIndexModel<KeepObject>(monikerIndexKeys, monikerIndexOpts);
                var monikerIndexResults = await Repository.KeepObjects.Indexes.CreateOneAsync(monikerIndexModel);
                Log.Information("Index created {@result}", monikerIndexResults);

                await UpdateToBuild(40);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed in the creation of the Monikers index");
                throw;
            }
        }
    }
}
