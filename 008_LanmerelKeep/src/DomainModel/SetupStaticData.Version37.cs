/*
 * Copies scoping data onto existing events and records build 38, timing the run. For each Instance
 * id, it runs two UpdateManyAsync calls on Events. These set InstanceScopeId from an InstanceScope
 * link to that instance and ResourceInstanceId from a PublishingInstance link to it. Then, for
 * each EventType object, it sets EventTypeId and AppId, taken from the type's App link, on every
 * event that links to that type by PublishingEventType.
 */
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
        public static async Task Version37()
        {
            var watch = new Stopwatch();
            watch.Start();

            Log.Information("Applying version 37.");

            // Only ids are projected, so the instance list holds ObjectIds rather than whole
            // documents.
            var instances = await Repository.KeepObjects.Find(Builders<KeepObject>.Filter.Eq("_t", "Instance")).Project(x => x.Id).ToListAsync();
            Log.Information("Working on updating events over {count} instances", instances.Count());

            //this updates events in place that have the appropriate ObjectLinks.  This is powering a query for logs that is currently way preformant for Instance scoping
            Func<string, string, ObjectId, Task<Tuple<long, long>>> updater = async (relation, fieldName, key) =>
            {
                // ElemMatch requires one link element to match both the id and the relation;
                // separate conditions could be satisfied by two different links.
                var evFilter = Builders<EventMessage>.Filter.ElemMatch(x => x.ObjectLinks,
                               Builders<ObjectLink>.Filter.And(
                                   Builders<ObjectLink>.Filter.Eq(x => x.LinkedObjectId, key),
                                   Builders<ObjectLink>.Filter.Eq(x => x.Relation, relation)));
                var evUpdate = Builders<EventMessage>.Update.Set(fieldName, key);
                var evResults = await Repository.Events.UpdateManyAsync(evFilter, evUpdate);
                var total = evResults.MatchedCount;
                // MatchedCount includes events that already hold the value, while ModifiedCount
                // counts only those changed. For example, 100 InstanceScope and 40
                // PublishingInstance matches with 30 already set log 140 found and 110 modified.
                var modified = evResults.IsModifiedCountAvailable ? evResults.ModifiedCount : 0;
                return Tuple.Create(total, modified);
            };

            int currentCount = 0;
            int totalCount = instances.Count();
            foreach (var key in instances)
            {
                Log.Information("Working on Instance {key} {currentCount} of {count}", key, ++currentCount, totalCount);
                var instancecount = await updater("InstanceScope", "InstanceScopeId", key);
                var featurecount = await updater("PublishingInstance", "ResourceInstanceId", key);
                Log.Information("Found {count} events and modified {modified}", instancecount.Item1 + featurecount.Item1, instancecount.Item2 + featurecount.Item2);
            }

            var eventTypes = await Repository.KeepObjects.Find(Builders<KeepObject>.Filter.Eq("_t", "EventType")).ToListAsync();
            Log.Information("Working on updating events over {count} eventTypes", eventTypes.Count());
            foreach (var eventType in eventTypes)
            {
                Log.Information("Working on {eventType}", eventType.CommonName);
                // Single throws if an EventType has no App link or more than one, which stops the
                // remaining types.
                var appId = eventType.ObjectLinks.Single(x => x.Relation == "App").LinkedObjectId;
                var evFilter = Builders<EventMessage>.Filter.ElemMatch(x => x.ObjectLinks,
                               Builders<ObjectLink>.Filter.And(
                                   Builders<ObjectLink>.Filter.Eq(x => x.LinkedObjectId, eventType.Id),
                                   Builders<ObjectLink>.Filter.Eq(x => x.Relation, "PublishingEventType")));
                var evUpdate = Builders<EventMessage>.Update.Set(x => x.AppId, appId).Set(x => x.EventTypeId, eventType.Id);
                var evResults = await Repository.Events.UpdateManyAsync(evFilter, evUpdate);
                // -1 is logged when the server returns no modified count.
                Log.Information("Updated {count} events", evResults.IsModifiedCountAvailable ? evResults.ModifiedCount : -1);
            }

            await UpdateToBuild(38);
            watch.Stop();
            Log.Information("Time to complete update: {elapsed}", watch.Elapsed);
        }
    }
}
