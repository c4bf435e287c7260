/*
 * Tracks which local area each person occupies, driven by access-granted events passed through a
 * process-wide blocking queue. Producers call AddToQueue, and Run consumes messages until its
 * token is cancelled. For each granted event whose reason is not "not used", Run finds the areas
 * linked to the reader. When that reader has an In or Out direction, it clears the person's
 * current InArea links. It then links the person to the first area where the reader is marked In.
 * A failure in one message is logged, and the loop continues.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Serilog;
using Lanmerel.Keep.DomainModel;

namespace Lanmerel.Keep.WebApi
{
    public class PollForOccupancyProcessing
    {
        /// <summary>
        /// Unbounded, so TryAdd never waits for space; all producers and the Run consumer share
        /// this one instance.
        /// </summary>
        private static BlockingCollection<EventMessagePosting> Queue { get; } = new BlockingCollection<EventMessagePosting>();


        public static bool AddToQueue(EventMessagePosting item)
        {
            try
            {
                // Any exception, for example after the collection is completed or disposed,
                // becomes false instead of reaching the caller.
                return Queue.TryAdd(item, 1000);
            }
            catch (Exception)
            {

                return false;
            }
        }

        public static async Task Run(CancellationToken token)
        {
            Log.Information("{module}:Starting OccupancyProcessing Loop", nameof(PollForOccupancyProcessing));


            // Blocks while the queue is empty. Cancelling the token ends enumeration with
            // OperationCanceledException, which is thrown outside the per-message try.
            foreach (var message in Queue.GetConsumingEnumerable(token))
            {
                try
                {
                    // Only this namespace and nickname are processed; any other message is logged
                    // as an error and dropped.
                    if (message.EventTypeMoniker.Namespace == "DorveviaServiceEvents" && message.EventTypeMoniker.Nickname == "dorvevia:granted")
                    {
                        var eventData = message.EventDataBsonBase64.ToBsonDocumentFromBase64();

                        //If reason is "not used' then this is a cancelled auth and should not record the access otherwise, log access and update occpancy if neccessary
                        if (eventData.Contains("Reason") && eventData["Reason"].AsString != "not used")
                        {
                            // determine which person, which reader
                            var reader = message.RelatedObjects.FirstOrDefault(x => x.Relation == "Reader");
                            // Reader and person are taken from the first related object with each
                            // relation.
                            var person = message.RelatedObjects.FirstOrDefault(x => x.Relation == "Person");

                            if (reader != null && person != null)
                            {
                                var readerId = reader.LinkedObjectKey.AsObjectId();
                                var personId = person.LinkedObjectKey.AsObjectId();

                                // A reader may belong to several areas, for example Out for one
                                // area and In for another.
                                var linkedAreas = await Repository.QueryFor<LocalArea>()
                                    .Where(x => x.ObjectLinks.Any(l => l.LinkedObjectId == readerId && l.Relation == "Reader"))
                                    .ToListAsync();

                                // When no area uses the reader, the event is ignored without any
                                // log entry.
                                if (linkedAreas.Any())
                                {

                                    var p = await Repository.QueryFor<Person>().SingleOrDefaultAsync(x => x.Id == personId);
                                    //if the person is in an area, pull them out, their most likely doing an "Out" (pending) if not, then just add them to the area          
                                    if (p.ObjectLinks.Any(x => x.Relation == "InArea") && linkedAreas.Any(area => area.ObjectLinks.Any(ol => ol.Relation == "Reader" && ol.LinkedObjectId == reader.LinkedObjectKey.AsObjectId() && new[] { "Out", "In" }.Contains(BsonSerializer.Deserialize<BsonDocument>(ol.Metadata)["Direction"].AsString))))
                                    {
                                        // Runs when the person has an InArea link and the reader
                                        // has an In or Out direction in some linked area. Every
                                        // existing InArea link is removed, whichever area it
                                        // points to.
                                        foreach (var ol in p.ObjectLinks.Where(x => x.Relation == "InArea"))
                                        {
                                            await SystemRepo.Repository.RemoveLinkedObjectAsync<Person, LocalArea>(p.InFolderId.ToString(), p.Id.ToString(), "InArea", ol.LinkedObjectId.ToString(), true);
                                        }
                                    }
                                    else
                                    {
                                        // Also logged when the person is in an area but the reader
                                        // has no In or Out direction.
                                        Log.Debug("{module}:Person {person} is not currently in an area", nameof(PollForOccupancyProcessing), p.CommonName);
                                    }


                                    // Picks the first area whose link to this reader has Direction
                                    // In. Metadata without a Direction element throws into the
                                    // catch. Example: a reader linked Out to area A only clears
                                    // the person's InArea links and adds none, which records a
                                    // departure.
                                    var areaLink = linkedAreas
                                        .FirstOrDefault(area => area.ObjectLinks.Any(ol => ol.Relation == "Reader" && ol.LinkedObjectId == reader.LinkedObjectKey.AsObjectId() && BsonSerializer.Deserialize<BsonDocument>(ol.Metadata)["Direction"].AsString == "In"));

                                    //Only put the user InArea if the area is actually configured
                                    if (areaLink != null)
                                    {
                                        // The reader's common name and the current UTC time are
                                        // stored as link metadata.
                                        await SystemRepo.Repository.AddLinkedObjectAsync<Person, LocalArea>(p.InFolderId.ToString(), p.Id.ToString(), "InArea", areaLink.Id.ToString(), true, new { reader = reader.CommonName, date = DateTime.UtcNow }.ToBsonDocument(), true);
                                    }
                                    else
                                    {
                                        Log.Debug("{module}:This reader is not in an area", nameof(PollForOccupancyProcessing));
                                    }

                                }

                            }
                            else
                            {
                                // Logged with the related objects so the missing relation can be
                                // seen.
                                Log.Error("{module}:Unable to find Reader or Person in the Event ObjectLinks {@objectLinks}", nameof(PollForOccupancyProcessing), message.RelatedObjects);
                            }
                        }
                        else
                        {
                            // Reached both when Reason is absent and when it is "not used", so a
                            // cancelled grant is also logged as an error.
                            Log.Error("{module}:Unable to determine Reason for Event", nameof(PollForOccupancyProcessing));

                        }
                    }
                    else
                    {
                        Log.Error("{module}:Received an event in the Occupancy Queue that is not an access granted DorveviaServiceEvents", nameof(PollForOccupancyProcessing));
                    }
                }
                catch (Exception ex)
                {
                    // The failed message is logged with its related objects and not requeued; the
                    // loop moves on to the next one.
                    Log.Error(ex, "{module}:Unexpected error in {method} {@relatedObjects}", nameof(PollForOccupancyProcessing), nameof(Run), message.RelatedObjects);
                }
            }
            //exit log
            Log.Information("{module} has terminated gracefully", nameof(PollForOccupancyProcessing));
        }
    }
}
