/*
 * Part of the MongoDB-backed repository: it picks the alarm definitions that apply to an incoming
 * event, and it links a new event type to an app before storing it. Matching runs in two stages. A
 * database query narrows candidates by folder, instance scope, event-type links and event-source
 * links, and orders them by descending Priority. Each candidate's optional FilterQuery text is
 * then evaluated in memory against the event itself, and definitions whose filter rejects the
 * event or cannot be evaluated are dropped.
 */
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Driver;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// A MongoDb implementation of a repository
    /// </summary>
    public partial class Repository : IRepository
    {
        /// <summary>
        /// Returns the matching definitions with the highest Priority first. It does not throw: any
        /// error is logged and gives an empty sequence.
        /// </summary>
        private async Task<IEnumerable<AlarmDefinition>> getAlarmDefinitionsForEvent(EventMessage eventMessage)
        {
            try
            {
                var eventTypeId = eventMessage.EventTypeId;
                var instanceScopeId = eventMessage.InstanceScopeId;
                // Links whose Relation begins with "Publishing" are left out, so only the
                // remaining linked ids count as sources of this event.
                var eventSources = eventMessage.ObjectLinks.Where(x => !x.Relation.StartsWith("Publishing")).Select(x => x.LinkedObjectId).ToArray();

                var alarmsKO = KeepObjects.OfType<AlarmDefinition>();
                // Matches on the stored type discriminator, so other object kinds in the same
                // collection are not returned.
                var typeFilter = Builders<AlarmDefinition>.Filter.Eq("_t", "AlarmDefinition");
                // A definition must sit directly in one of the event's parent folders and share
                // its instance scope. The Cast lets the ObjectId list be compared with the
                // nullable InFolderId.
                var parentFolderFilter = Builders<AlarmDefinition>.Filter.And(Builders<AlarmDefinition>.Filter.In(x => x.InFolderId, eventMessage.ParentFolderIds.Cast<ObjectId?>()), Builders<AlarmDefinition>.Filter.Eq(x => x.InstanceScopeId, instanceScopeId));
                var emptyEventsLinkFilter = Builders<AlarmDefinition>.Filter.Not(Builders<AlarmDefinition>.Filter.ElemMatch(x => x.ObjectLinks, l => l.Relation == "EventTypes"));
                var emptyEventSourceLinkFilter = Builders<AlarmDefinition>.Filter.Not(Builders<AlarmDefinition>.Filter.ElemMatch(x => x.ObjectLinks, l => l.Relation == "EventSources"));
                var eventTypeLinkFilter = Builders<AlarmDefinition>.Filter.ElemMatch(x => x.ObjectLinks, Builders<ObjectLink>.Filter.And(Builders<ObjectLink>.Filter.Eq(l => l.Relation, "EventTypes"), Builders<ObjectLink>.Filter.Eq(l => l.LinkedObjectId, eventTypeId)));
                var eventSourceLinkFilter = Builders<AlarmDefinition>.Filter.ElemMatch(x => x.ObjectLinks, links => links.Relation == "EventSources" && eventSources.Contains(links.LinkedObjectId));
                // A missing EventTypes link acts as a wildcard: a definition with no such link
                // matches every event type, while one that has such links must include the event's
                // type id.
                var parentFolderTypesFilter = Builders<AlarmDefinition>.Filter.Or(emptyEventsLinkFilter, eventTypeLinkFilter);
                // Sources follow the same rule. For example, a definition linked to sources A and
                // B matches an event linked to B, but not an event linked only to C.
                var parentFolderSourcesFilter = Builders<AlarmDefinition>.Filter.Or(emptyEventSourceLinkFilter, eventSourceLinkFilter);
                var finalFilter = Builders<AlarmDefinition>.Filter.And(typeFilter, parentFolderFilter, parentFolderTypesFilter, parentFolderSourcesFilter);

                var retList = await alarmsKO.Find(finalFilter).SortByDescending(x => x.Priority).ToListAsync();

                // Only definitions that carry a filter expression need the in-memory check; the
                // others pass unchanged.
                var filteredResults = retList.Where(result => !string.IsNullOrEmpty(result.FilterQuery)).ToList();
                var queryExclusionList = new List<AlarmDefinition>();

                foreach (var filteredResult in filteredResults)
                {
                    try
                    {
                        // System.Linq.Dynamic.Core parses the text as a predicate over
                        // EventMessage and applies it to a one-element sequence holding just this
                        // event, so the query yields either the event or nothing.
                        var query = System.Linq.Dynamic.Core.DynamicQueryableExtensions.Where(new EventMessage[] { eventMessage }.AsQueryable(), filteredResult.FilterQuery);
                        var firstResult = query.SingleOrDefault();
                        if (firstResult == null)
                        {
                            queryExclusionList.Add(filteredResult);
                        }
                    }
                    catch (System.Linq.Dynamic.Core.Exceptions.ParseException ex)
                    {
                        // Every catch below also excludes the definition, so a filter that cannot
                        // be evaluated never lets its definition through.
                        Log.Information("Query Filter failed to parse {message}", ex.Message);
                        queryExclusionList.Add(filteredResult);
                    }
                    catch (KeyNotFoundException ex)
                    {
                        Log.Information("Filter references element that is not in the event data {message}", ex.Message);
                        queryExclusionList.Add(filteredResult);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Failed to build exclude list of alarm definitions.  Likely cause: malformed Filter Query");
                        queryExclusionList.Add(filteredResult);
                    }
                }

                // Except removes the same instances collected above and keeps the Priority order
                // of the remaining definitions.
                retList = retList.Except(queryExclusionList).ToList();
                return retList;
            }
            catch (Exception ex)
            {
                // The @ operator logs the whole event as structured data.
                Log.Error(ex, "Unable to get Alarm Definitions. {message} with {@eventMessage}", ex.Message, eventMessage);
                return Enumerable.Empty<AlarmDefinition>();
            }
        }

        /// <summary>
        /// Looks up the app first, passing "Read", then stores the event type in the given folder,
        /// linked to that app.
        /// </summary>
        public async Task<EventType> AddEventTypeToAppAsync(string folderId, string appId, EventType item)
        {
            var app = await SingleByIdAsync<App>(appId, "Read");
            // This replaces any links already set on item with a single "App" link that carries
            // the app's id and common name.
            item.ObjectLinks = new List<ObjectLink>
                                {
                                    new ObjectLink
                                    {
                                        CommonName = app.CommonName,
                                        LinkedObjectId = app.Id,
                                        Relation = "App"
                                    }
                                };

            return await AddAsync(item, folderId);
        }
    }
}
