/*
 * Fills InstanceScopeId and ResourceInstanceId on KeepObjects from their object links, removes
 * deleted objects and records build 37, timing the whole run. A local updater first aggregates the
 * distinct LinkedObjectId values of all links with a given Relation. Then, for each value, it runs
 * one UpdateManyAsync that copies the value into the target field on the documents holding such a
 * link. It runs twice: InstanceScope into InstanceScopeId, then InInstance into
 * ResourceInstanceId. The estimated object count serves only for progress logging.
 */
using Flurl;
using Flurl.Http;
using MongoDB.Bson;
using MongoDB.Driver;
using Serilog;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    public partial class SetupStaticData
    {
        public static async Task Version36()
        {
            var watch = new Stopwatch();
            watch.Start();
            Log.Information("Applying version 36.  Assigning InstanceScopeId and ResourceInstanceId to KeepObjects");

            // Estimated counts come from collection metadata rather than a scan, so they are fast
            // but approximate; the event count is only logged.
            var objectCount = await Repository.KeepObjects.EstimatedDocumentCountAsync();
            var eventCount = await Repository.Events.EstimatedDocumentCountAsync();
            Log.Information("There are {objectCount} objects and {eventCount} events", objectCount, eventCount);

            Func<string, string, string, long,  Task> updater = async (collectionName, relation, fieldName, docCount) =>
            {
                //there seems to be a bug with the C# driver that prevents you for using elumMatch with aggregation so resort to Bson for the same filter
                var unwindDoc = new BsonDocument {
                    {
                        "$unwind", "$ObjectLinks"
                    }
                };

                var relationDoc = new BsonDocument {
                    {
                        "$match", new BsonDocument {
                            {
                                "ObjectLinks.Relation", relation
                            }
                        }
                    }
                };

                var linkIdsDoc = new BsonDocument {
                    {
                        "$group", new BsonDocument {
                            { "_id", "$ObjectLinks.LinkedObjectId" }
                        }
                    }
                };

                // $unwind emits one document per link, $match keeps links with the wanted
                // Relation, and $group collapses them to one document per distinct LinkedObjectId.
                // So an instance linked from 5,000 objects is handled by a single UpdateManyAsync.
                var pipeline = new[] { unwindDoc, relationDoc, linkIdsDoc };
                var collection = Repository.Database.GetCollection<BsonDocument>(collectionName);
                using (var cursor = await collection.AggregateAsync<BsonDocument>(pipeline))
                {
                    long currentCount = 0;
                    // ForEachAsync awaits each async callback before taking the next key, so the
                    // shared currentCount is updated one key at a time.
                    await cursor.ForEachAsync(async keyDoc =>
                   {
                       //go through all the KeepObjects updateing InstanceScopeIds
                       var key = keyDoc["_id"].AsObjectId;
                        // Slow way of avoiding wasted changeRev
                        var filter = Builders<BsonDocument>.Filter.ElemMatch("ObjectLinks", 
                                        Builders<BsonDocument>.Filter.And(
                                            Builders<BsonDocument>.Filter.Eq("LinkedObjectId", key), 
                                            Builders<BsonDocument>.Filter.Eq("Relation", relation),
                                            Builders<BsonDocument>.Filter.Or(
                                                Builders<BsonDocument>.Filter.Eq("InstanceScopeId", BsonNull.Value),
                                                Builders<BsonDocument>.Filter.Eq("ResourceInstanceId", BsonNull.Value))));
                       var update = Builders<BsonDocument>.Update.Set(fieldName, key);
                       var results = await collection.UpdateManyAsync(filter, update);
                       // Only modified documents count, and an unacknowledged write, which reports
                       // no count, adds 0.
                       currentCount += results.IsModifiedCountAvailable ? results.ModifiedCount : 0;
                       // Example: 2,500 modified of an estimated 10,000 gives 25.0. A docCount of
                       // zero would throw here, but an empty collection yields no keys, so the
                       // callback never runs.
                       var percent = Math.Round((decimal.Divide(currentCount, docCount) * 100), 1);
                       Log.Information("Setting {collection} {fieldName} {key} {updated} of {objectCount} {percent}%", collectionName, fieldName, key.ToString(), currentCount, docCount, percent);
                   });
                }
            };

            await updater("KeepObjects", "InstanceScope", "InstanceScopeId", objectCount);
            await updater("KeepObjects", "InInstance", "ResourceInstanceId", objectCount);

            // Removes every KeepObject whose IsDeleted is true, after both fields have been
            // filled.
            var cleanDeleted = await Repository.KeepObjects.DeleteManyAsync(x => x.IsDeleted);
            Log.Information("Deleted {count} objects", cleanDeleted.DeletedCount);

            await UpdateToBuild(37);
            watch.Stop();
            Log.Information("Time to complete update: {elapsed}", watch.Elapsed);
        }
    }
}
