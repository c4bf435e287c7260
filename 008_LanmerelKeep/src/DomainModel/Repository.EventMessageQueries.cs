using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Driver;
using MongoDB.Bson;
using MongoDB.Driver.Linq;
using Serilog;

namespace Lanmerel.Keep.DomainModel {
    public partial class Repository : IRepository {
        public async Task<IFindFluent<EventMessage, EventMessage>> GetEventMessagesAsync(
            string folderId, 
            bool includeSubFolders = false,
            bool includeSharedInstances = false,
            bool spanScope = false,
            bool requiresAck = false,
            DateTime? startingOn = null,
            DateTime? endingOn = null,
            TimeSpan? timeWindowStarting = null,
            TimeSpan? timeWindowEnding = null,
            int priorityThreshold = 0,
            string[] forAnyKeys = null,
            string[] forAllKeys = null,
            string sinceKey = null,
            string query = null,
            string[] forPeopleInAccessLevels = null) {

            var folder = await SingleByIdAsync<Folder>(folderId, "Read");
            var types = (from x in typeof(KeepObject).Assembly.GetTypes()
                where (x.IsClass && x.IsAssignableFrom(typeof(EventMessage)))
                select x.Name);

            var rights = (await GetRights(folder, "Read", "KeepApi", includeSubFolders))
                .Where(x => x.System == "*" || types.Contains(x.System))
                .ToList();

            if ((rights == null)
                || (!rights.Any(x => x.GrantType == GrantTypes.Grant)
                    || rights.Any(x => x.GrantType == GrantTypes.Deny && (x.Tags?.Length == 0 && !x.ObjectLinks.Any(l => l.Relation == "AppliesTo")))))
                throw new KeepException(KeepExceptionMessages.PermissionsError, $"Missing Read permission for Event Messages");

            FilterDefinition<EventMessage> filterSelf = null;
            if (rights.All(x =>
                (x.GrantType == GrantTypes.Grant && (x.Tags?.Length > 0 || x.ObjectLinks.Any(l => l.Relation == "AppliesTo"))))) {
                var linksAnySelf = new List<FilterDefinition<EventMessage>>();
                linksAnySelf.AddRange(rights.SelectMany(x => x.ObjectLinks)
                    .Where(x => x.Relation == "AppliesTo")
                    .Select(x => Builders<EventMessage>.Filter.ElemMatch(o => o.ObjectLinks, Builders<ObjectLink>.Filter.Eq(l => l.LinkedObjectId, x.LinkedObjectId))));
                linksAnySelf.AddRange(
                    rights.Where(x => x.Tags.Any())
                        .Select(
                            x => Builders<EventMessage>.Filter.All(z => z.Tags, x.Tags)));
                filterSelf = Builders<EventMessage>.Filter.Or(linksAnySelf);
            }

            FilterDefinition<EventMessage> filterDenySelf = null;
            if (rights.Any(x =>
                (x.GrantType == GrantTypes.Deny && (x.Tags?.Length > 0 || x.ObjectLinks.Any(l => l.Relation == "AppliesTo"))))) {
                var linksAnySelf = new List<FilterDefinition<EventMessage>>();
                linksAnySelf.AddRange(rights.Where(x => x.GrantType == GrantTypes.Deny).SelectMany(x => x.ObjectLinks)
                    .Where(x => x.Relation == "AppliesTo")
                    .Select(x => Builders<EventMessage>.Filter.ElemMatch(o => o.ObjectLinks, Builders<ObjectLink>.Filter.Eq(l => l.LinkedObjectId, x.LinkedObjectId))));
                linksAnySelf.AddRange(
                    rights.Where(x => x.GrantType == GrantTypes.Deny && x.Tags?.Length > 0)
                        .Select(
                            x => Builders<EventMessage>.Filter.All(z => z.Tags, x.Tags)));
                filterDenySelf = Builders<EventMessage>.Filter.Not(Builders<EventMessage>.Filter.Or(linksAnySelf));
            }

            FilterDefinition<EventMessage> filter = FilterDefinition<EventMessage>.Empty;

            if (filterSelf != null) {
                filter = Builders<EventMessage>.Filter.And(filter, filterSelf);
            }
            if (filterDenySelf != null) {
                filter = Builders<EventMessage>.Filter.And(filter, filterDenySelf);
            }

            if (includeSubFolders) {
                filter = Builders<EventMessage>.Filter.And(filter,
                    Builders<EventMessage>.Filter.AnyEq(x => x.ParentFolderIds, folder.Id));
            }
            else {
                filter = Builders<EventMessage>.Filter.And(filter,
                    Builders<EventMessage>.Filter.Eq(x => x.InFolderId, folder.Id));
            }

            if (includeSharedInstances) {
                filter = Builders<EventMessage>.Filter.And(filter,
                    Builders<EventMessage>.Filter.Eq(x => x.InstanceScopeId, folder.InstanceScopeId));
            }
            else {
                filter = Builders<EventMessage>.Filter.And(filter,
                    Builders<EventMessage>.Filter.Eq(x => x.ResourceInstanceId, folder.ResourceInstanceId));
            }

            if (requiresAck) {
                filter = Builders<EventMessage>.Filter.And(filter,
                    Builders<EventMessage>.Filter.Eq(x => x.RequiresAcknowledgement, true));
            }

            if (startingOn.HasValue) {
                filter = Builders<EventMessage>.Filter.And(filter,
                    Builders<EventMessage>.Filter.Gte(x => x.OccurredOn.Date, startingOn.Value));
            }

            if (endingOn.HasValue) {
                filter = Builders<EventMessage>.Filter.And(filter,
                    Builders<EventMessage>.Filter.Lt(x => x.OccurredOn.Date, endingOn.Value));
            }

            if (timeWindowStarting.HasValue) {
                filter = Builders<EventMessage>.Filter.And(filter,
                    Builders<EventMessage>.Filter.Gte(x => x.OccurredOn.Time, timeWindowStarting.Value));
            }

            if (timeWindowEnding.HasValue) {
                filter = Builders<EventMessage>.Filter.And(filter,
                    Builders<EventMessage>.Filter.Lt(x => x.OccurredOn.Time, timeWindowEnding.Value));
            }

            if (priorityThreshold > 0) {
                filter = Builders<EventMessage>.Filter.And(filter,
                    Builders<EventMessage>.Filter.Gte(x => x.Priority, priorityThreshold));
            }

            if (forAnyKeys != null && forAnyKeys.Length > 0) {
                var visableKeys = forAnyKeys.Select(ObjectId.Parse).Distinct().ToArray();
                var objectLinks = (await SecureQueryFor<KeepObject>(x => visableKeys.Contains(x.Id), "Read")).ToList();

                if (objectLinks.Any(x => x is EventType)) {
                    filter = Builders<EventMessage>.Filter.And(filter,
                        Builders<EventMessage>.Filter.Or(objectLinks.OfType<EventType>()
                            .Select(x => Builders<EventMessage>.Filter.Eq(e => e.EventTypeId, x.Id))));
                }
                if (objectLinks.Any(x => !(x is EventType))) {
                    filter = Builders<EventMessage>.Filter.And(filter,
                        Builders<EventMessage>.Filter.In("ObjectLinks.LinkedObjectId", objectLinks.Where(x => !(x is EventType)).Select(x => x.Id)));
                }

            }
            if (forAllKeys != null && forAllKeys.Length > 0) {
                var visableKeys = forAllKeys.Select(ObjectId.Parse).Distinct().ToArray();
                var objectLinks = (await SecureQueryFor<KeepObject>(x => visableKeys.Contains(x.Id), "Read")).Select(x => x.Id);
                if (objectLinks.Any()) {
                    var criteria = objectLinks.Select(x => Builders<EventMessage>.Filter.ElemMatch(o => o.ObjectLinks,
                        Builders<ObjectLink>.Filter.Eq(l => l.LinkedObjectId, x)));
                    filter = Builders<EventMessage>.Filter.And(new[] { filter }.Concat(criteria));
                }
            }

            if (forPeopleInAccessLevels != null && forPeopleInAccessLevels.Any()) {

                var visableKeys = forPeopleInAccessLevels.Select(ObjectId.Parse).Distinct().ToArray();
                var accessLevels = (await SecureQueryFor<AccessLevel>(x => visableKeys.Contains(x.Id), "Read"));
                var accessLevelKeys = accessLevels.Select(x => x.Id);
                var peopleKeys = (await SecureQueryFor<Person>(x => x.ObjectLinks.Any(l => l.Relation == "AccessLevel" && accessLevelKeys.Contains(l.LinkedObjectId)), "Read")).Select(x => x.Id);

                if (peopleKeys.Any()) {
                    filter = Builders<EventMessage>.Filter.And(filter, Builders<EventMessage>.Filter.In("ObjectLinks.LinkedObjectId", peopleKeys));
                }

            }

            if (!string.IsNullOrEmpty(sinceKey)) {
                filter = Builders<EventMessage>.Filter.And(filter,
                    Builders<EventMessage>.Filter.Lt(x => x.Id, sinceKey.AsObjectId()));
            }

            string queryText;
            try {
                if (!string.IsNullOrEmpty(query)) {
                    filter = Builders<EventMessage>.Filter.And(filter, BsonDocument.Parse(query));
                }

                queryText = Events.Find(filter).ToString();
                Log.Debug("{module} {queryText}", "GetEventMessagesAsync", queryText);
                return Events.Find(filter);
            }
            catch (Exception ex) {
                throw new KeepException(KeepExceptionMessages.BadQueryFormat,
                    "Unable to build EventMessage filter based on query", ex);
            }
        }


#if false // other version: Repository.EventMessagesAndApps.cs holds the GetEventMessageAsync in the build
        public async Task<EventMessage> GetEventMessageAsync(string folderId, string id) {
            var folder = await SingleByIdAsync<Folder>(folderId, "Read");
            var match = Builders<EventMessage>.Filter.Eq(x => x.Id, ExtensionMethods.AsObjectId(id));
            var filter = Builders<EventMessage>.Filter.And(match);

            if (folder is Instance) {
                filter = Builders<EventMessage>.Filter.And(filter,
                    Builders<EventMessage>.Filter.Eq(x => x.ResourceInstanceId, folder.Id));
            }

            return await Events.Find(filter).SingleOrDefaultAsync();
        }
#endif

#if false // other version (Acknowledgements): Repository.Core.cs forwards SetHasImageFlagForAcknowledgementAsync to Repository.EventMessagesAndApps.cs UpdateEventAsync
        public async Task SetHasImageFlagForAcknowledgementAsync(ObjectId eventId, ObjectId ackId, bool value) {
            var filter = Builders<EventMessage>.Filter.Eq(x => x.Id, eventId) & Builders<EventMessage>.Filter.ElemMatch(x => x.Acknowledgements, a => a.Id == ackId);
            var update = Builders<EventMessage>.Update.Set(x => x.Acknowledgements.FirstMatchingElement().HasImage, value);
            await Events.UpdateManyAsync(filter, update);
        }
#endif

#if false // other version (Acknowledgements): Repository.EventMessagesAndApps.cs holds the AddAlarmAcknowledgementAsync in the build
        public async Task<ObjectId> AddAlarmAcknowledgementAsync(
            string eventId,
            AlarmAcknowlegement acknowledgement) {
            var filter = Builders<EventMessage>.Filter.Eq(x => x.Id, eventId.AsObjectId());
            var updateAck = Builders<EventMessage>.Update.Push(x => x.Acknowledgements, acknowledgement);
            await Events.UpdateOneAsync(filter, updateAck);
            var ev = await GetEventMessageAsync(null, eventId);

            return ev.AcknowledgementsCount < 1 ? ObjectId.Empty : ev.Acknowledgements.Last().Id;
        }
#endif

#if false // other version: Repository.EventMessagesAndApps.cs holds the GetAppsForFolderAsync in the build
        public async Task<IEnumerable<App>> GetAppsForFolderAsync(string folderId) {
            var folder = await SingleByIdAsync<Folder>(folderId, "Read");
            var rights = await GetRights(folder, false, "KeepApi", "Read");
            if (rights.Any(x => x.ObjectLinks.Any(l => l.Relation == "InstanceOf" && l.Context == "All App Types"))) {
                return await QueryFor<App>().ToListAsync();
            }

            var links = rights.SelectMany(x => x.ObjectLinks).Where(x => x.Relation == "InstanceOf" && x.Context == "Specific App Types").Select(x => x.LinkedObjectId);
            return await QueryFor<App>().Where(x => links.Contains(x.Id)).ToListAsync();
        }
#endif

#if false // other version: Repository.EventTypesAndRecentEvents.cs holds the GetEventTypesForAppByFolderAsync in the build
        public async Task<IEnumerable<EventType>> GetEventTypesForAppByFolderAsync(string folderId, string appId) {
            var folder = await SingleByIdAsync<Folder>(folderId, "Read");
            var rights = await GetRights(folder, false, "KeepApi", "Read");
            if (rights.Any(x => x.ObjectLinks.Any(l => l.Relation == "InstanceOf" && l.Context == "All App Types"))) {
                return await QueryFor<EventType>().Where(x => x.ObjectLinks.Any(l => l.Relation == "App" && (l.LinkedObjectId == ObjectId.Empty || l.LinkedObjectId == appId.AsObjectId()))).ToListAsync();
            }

            var links = rights.SelectMany(x => x.ObjectLinks).Where(x => x.Relation == "InstanceOf" && x.Context == "Specific App Types").Select(x => x.LinkedObjectId);
            return await QueryFor<EventType>().Where(x => links.Contains(x.Id) || x.ObjectLinks.Any(l => l.Relation == "App" && l.LinkedObjectId == appId.AsObjectId())).ToListAsync();
        }
#endif

        public async Task<IEnumerable<AlarmDefinition>> GetAlarmDefinitionsForEventMessage(EventMessage eventMessage) {
            var link = eventMessage.ObjectLinks
                .Where(x => x.Relation == "PublishingAlarmDefinition")
                .Select(x => x.LinkedObjectId)
                .ToList();
            if (!link.Any())
            {
                return Enumerable.Empty<AlarmDefinition>();
            }
            return await QueryFor<AlarmDefinition>().Where(x => link.Contains(x.Id)).ToListAsync();
        }

        public async Task<IEnumerable<AlarmAction>> GetAlarmActionsForAlarmDefinitionAsync(AlarmDefinition alarmDefinition) {
            var links = alarmDefinition.ObjectLinks
                .Where(x => x.Relation == "AlarmActions")
                .Select(x => x.LinkedObjectId)
                .ToArray();
            return await QueryFor<AlarmAction>().Where(x=>x.IsEnabled && links.Contains(x.Id)).ToListAsync();
        }

        public async Task<IEnumerable<T>> GetRelatedObjectFromList<T>(ObjectLink[] objectLinks) where T : KeepObject {
            if (objectLinks == null)
                return Enumerable.Empty<T>();

            var linkIds = objectLinks.Select(x => x.LinkedObjectId).ToArray();
            return await QueryFor<T>().Where(x => linkIds.Contains(x.Id)).ToListAsync();
        }
    }
}
