using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanmerel.Keep.AwsClient;
using MimeKit;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Options;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Serilog;

namespace Lanmerel.Keep.DomainModel {
    public partial class Repository: IRepository {
        public async Task<IEnumerable<EventType>> GetEventTypesForAppByFolderAsync(string folderId, string appId) {
            var folder = await QueryFor<Folder>().SingleOrDefaultAsync(x => x.Id == folderId.AsObjectId());
            if (folder == null) {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, "Unable to find folder in GetEventTypesForAppByFolderAsync");
            }

            var apps = await GetAppsForFolderAsync(folderId);
            var app = apps.SingleOrDefault(x => x.Id == appId.AsObjectId());
            if (app == null) {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound);
            }

            var t = await QueryFor<EventType>().Where(x =>
                    x.ObjectLinks.Any(l => l.Relation == "App" && l.LinkedObjectId == app.Id))
                .ToListAsync();
            return t;
        }
        /// <summary>
        /// Returns, for each id in keys, the newest event linked to it no older than one hour; a
        /// since earlier than that is raised to one hour ago, so a since three hours back still
        /// yields only the last hour.
        /// </summary>
        public async Task<IEnumerable<EventMessageSummary>> GetMostRecentEventMessageAsync(DateTime since, string[] keys, string folderId) {
            if ((DateTime.UtcNow - since.ToUniversalTime()).TotalHours > 1) {
                since = DateTime.UtcNow.AddHours(-1.0);
            }

            //Fetch the event type id from the 'keys' strings
            var ids = keys.Select(x => new ObjectId(x)).ToArray();
            var startingFolder = folderId.AsObjectId();
            // Unwinding makes one row per link, so an event linked to two chosen keys can be the
            // latest for both; sorting newest first within each key lets the group keep its first
            // row as the latest event.
            var t = await Events
                .Aggregate(new AggregateOptions {AllowDiskUse = true})
                .Match(e => e.ParentFolderIds.Contains(startingFolder) && e.PublishedOn >= since && e.ObjectLinks.Any(ol => ids.Contains(ol.LinkedObjectId)))
                .Unwind<EventMessage, EventMessageUnwindObjectLinks>(x => x.ObjectLinks)
                .Match(e => ids.Contains(e.ObjectLinks.LinkedObjectId))
                .Sort(Builders<EventMessageUnwindObjectLinks>.Sort.Combine(Builders<EventMessageUnwindObjectLinks>.Sort.Ascending(x => x.ObjectLinks.LinkedObjectId), Builders<EventMessageUnwindObjectLinks>.Sort.Descending(x => x.PublishedOn)))
                .Group(x => new { x.ObjectLinks.LinkedObjectId },
                    g => new {Id = g.Key, FirstEvent = g.Select(x => new EventMessageSummary {Id = x.Id, InFolderId = x.InFolderId.Value, MessageShort = x.MessageShort, MessageLong = x.MessageLong, PublishedOn = x.PublishedOn})
                        .First()})
                .ToListAsync();
            // A key with no matching event in the window gets no entry, so the result can hold
            // fewer items than keys.
            return t.Select(x => new EventMessageSummary {
                EventSourceId = x.Id.LinkedObjectId,
                Id = x.FirstEvent.Id,
                MessageShort = x.FirstEvent.MessageShort,
                MessageLong = x.FirstEvent.MessageLong,
                PublishedOn = x.FirstEvent.PublishedOn
            });
        }
        public async Task<IEnumerable<MobilePlatformAppEndpoint>> MobileEndPointsForEventMessageAsync(EventMessage eventMessage) {
            var targets = eventMessage.ObjectLinks.Select(x => x.LinkedObjectId).ToArray();
            // An InstanceScope link sets the scope; without one the event's own folder is used,
            // and InFolderId must then have a value. Two InstanceScope links make SingleOrDefault
            // throw.
            var scope = eventMessage.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectId ?? eventMessage.InFolderId.Value;
            // People are those whose users in that scope have favourited any object the event
            // links to; the Person link on each such user gives the person id.
            var people = QueryFor<User>().Where(x => x.InstanceScopeId == scope && x.ObjectLinks.Any(l => l.Relation == "Favorites" && targets.Contains(l.LinkedObjectId)))
                .SelectMany(x => x.ObjectLinks)
                .Where(x => x.Relation == "Person")
                .Select(x => x.LinkedObjectId).ToArray();
            // Only endpoints in one of the event's parent folders are returned, so a favouriting
            // person's device outside that tree is left out.
            return await QueryFor<MobilePlatformAppEndpoint>().Where(x =>
                    eventMessage.ParentFolderIds.Contains(x.InFolderId.Value) &&
                    x.ObjectLinks.Any(l => l.Relation == "Person" && people.Contains(l.LinkedObjectId))
                    ).ToListAsync();
        }
#if false // other version (RootFolderIdForPersonAsync), nothing calls it
        public async Task<ObjectId> DynamoFolderIdForPersonAsync(string dynamoId, CancellationToken token) {
            // Throws if more than one user carries a Dynamo link to this id.
            var userLink = await QueryFor<User>().SingleOrDefaultAsync(u => u.ObjectLinks.Any(l => l.Relation == "Dynamo"  && l.LinkedObjectId == dynamoId.AsObjectId()), token);
            if (userLink == null) {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound);
            }

            return await RootFolderIdForPersonAsync(userLink.Id, token);
        }
#endif
    }
}
