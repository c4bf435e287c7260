/*
 * Buffers incoming event messages in a shared static blocking queue and, in a background loop,
 * records the last card use of a person for door-access events. AddtoQueue is the producer side.
 * Run first asks the repository for the ids of event-type objects whose monikers match either of
 * two namespace and nickname pairs, then consumes the queue until its token is cancelled. Each
 * event of one of those types that links a person and carries a positive encoded card number
 * becomes a LastUsedItem written through UpdateLastUsedAsync.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanmerel.Keep.DomainModel;
using MongoDB.Bson;
using Serilog;

namespace Lanmerel.Keep.WebApi
{
    public class CardUsedProcessing
    {
        /// <summary>
        /// Created without a capacity, so producers are not held back by a full queue.
        /// </summary>
        public static BlockingCollection<EventMessage> Queue { get; } = new BlockingCollection<EventMessage>();

        /// <summary>
        /// Waits up to 1000 ms to add; a timeout or any exception returns false, so callers only
        /// ever see a bool.
        /// </summary>
        public static bool AddtoQueue(EventMessage item)
        {
            try
            {
                return Queue.TryAdd(item, 1000);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static async Task Run(CancellationToken token)
        {
            Log.Debug("{module}:Starting Background processing Loop", nameof(CardUsedProcessing));
            var repo = SystemRepo.Repository;
            var monikers = new Moniker[]
                           {
                               new Moniker
                               {
                                   Namespace = "DorveviaServiceEvents",
                                   Nickname = "dorvevia:granted"
                               },
                               new Moniker
                               {
                                   Namespace = "DorveviaServiceEvents",
                                   Nickname = "dorvevia:denied"
                               }
                           };

            var m = new List<BsonDocument>();
            // One $elemMatch per moniker, so a document matches only when a single Monikers
            // element has both the namespace and the nickname.
            foreach (var moniker in monikers) m.Add(new BsonDocument {{"Monikers", new BsonDocument {{"$elemMatch", new BsonDocument{{"Namespace", moniker.Namespace},{"Nickname", moniker.Nickname} } } } } });
            // The per-moniker filters are joined with $or, and the projection keeps only _id.
            var bsonDocument = new BsonDocument("$match", new BsonDocument { { "$or", new BsonArray(m) } });
            var bsonDocument2 = new BsonDocument("$project", new BsonDocument { { "_id", 1 } });
            var idsAlot = await repo.AggregateAsync(repo.CurrentInstance.Id.ToString(), "KeepObjects",
                new BsonDocument[]
                    { bsonDocument, bsonDocument2 }, 30);

            // These event-type ids are the only types the loop below acts on.
            var ids = idsAlot.Select(x => x["_id"].AsObjectId);
            Log.Debug("Scanning for eventTypes: {@ids}", ids);

            Log.Information("{module}:Starting Processing Loop", nameof(CardUsedProcessing));
            // Blocks while the queue is empty; cancelling the token ends the enumeration with an
            // OperationCanceledException, which ends Run.
            foreach (var evt in Queue.GetConsumingEnumerable(token))
            {
                // Events of any other type are dropped without logging.
                if (ids.Contains(evt.EventTypeId))
                {
                    try
                    {
                        // Missing links or no "Person" relation leave personId null and the event
                        // is skipped; a missing reader is stored as null.
                        var personId = evt.ObjectLinks?.FirstOrDefault(r => r.Relation == "Person")?.LinkedObjectId;
                        var reader = evt.ObjectLinks?.FirstOrDefault(r => r.Relation == "Reader")?.CommonName;
                        if (personId.HasValue)
                        {
                            // A missing key gives -1, so with a value of 0 or below nothing is
                            // written.
                            var encodedCardNumber = evt.EventData.Contains("EncodedCardNumber")
                                ? evt.EventData["EncodedCardNumber"].AsInt64
                                : -1;
                            if (encodedCardNumber > 0)
                            {
                                await repo.UpdateLastUsedAsync(personId.Value, encodedCardNumber,
                                    new LastUsedItem
                                    {
                                        LastUsedOn = evt.OccurredOn,
                                        MessageLong = evt.MessageLong,
                                        MessageShort = evt.MessageShort,
                                        Reader = reader,
                                        SeenOnEventId = evt.Id
                                    });
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Per-event failures are logged here, so the loop keeps consuming.
                        Log.Error(e, "Unexpected error in {module}", nameof(CardUsedProcessing));
                    }
                }
            }
        }
    }
}
