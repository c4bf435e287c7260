/*
 * Fills the report's row list for the current ReportType by querying GlobalContext.Client, with
 * filters taken from ReportFilterViewModel and Filters. A single async method switches on the
 * report type, builds a query or key list for that case, fetches the matching objects and wraps
 * each in a ReportItemViewModel. Paged cases ask for 1000 items per request and append each page
 * to KeepObjects. They stop on a short page or once IsClosed is set, and the event-based reports
 * also stop at 10000 rows. Some cases also fill People, EngageGateways or the assigned columns,
 * and a report type that matches no case leaves the list empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public partial class ReportViewModel : GenericDocumentViewModel<GenericInfo, ReportModel>
    {
        /// <summary>
        /// Runs one case per call and only assigns KeepObjects (and People, EngageGateways,
        /// AssignedColumns) on this instance, so callers read the results from those properties
        /// after awaiting it.
        /// </summary>
        private async Task LoadReportTypeData()
        {
            // Clearing first means any case that assigns nothing leaves an empty list: an
            // unmatched report type, "AccessLevel" with no key, or an attendee report with no
            // visits. The paged cases concatenate onto this emptied collection.
            KeepObjects.Clear();

            // Page counter shared by every paged loop below; it goes up by one per request. The
            // card deactivation pass resets it before reusing it for person-key batches.
            int searchItemStart = 0;

            switch (ReportType)
            {
                case "AccessLevels":
                    {
                        // The comparison with true makes a null Filters count as no reader filter,
                        // instead of throwing.
                        var hasReaderFilter = Filters?.Any(x => x.Type == "Reader") == true;

                        // The reader item is cast only when a reader filter exists. An elevator
                        // reader switches the matched field to ElevatorAccessLevelEntries.ReaderId
                        // instead of AccessLevelEntries.ReaderId.
                        var elevatorAccessLevels =
                            hasReaderFilter &&
                            ((DorveviaReaderInfo)ReportFilterViewModel.Reader.Item).ElevatorType !=
                            DorveviaElevatorType.None
                                ? "Elevator"
                                : "";


                        // With a reader filter the query becomes, for example, type:AccessLevel {
                        // 'AccessLevelEntries.ReaderId' : ObjectId('<reader key>') }; without one
                        // it is just type:AccessLevel.
                        var query =
                            $"type:AccessLevel{(hasReaderFilter ? " { '" + elevatorAccessLevels + "AccessLevelEntries.ReaderId' : ObjectId('" + ReportFilterViewModel.ReaderKey + "') }" : "")}";

                        var items = await GlobalContext.Client.SearchAsync(Folder, query, 0, int.MaxValue, GlobalContext.IsEnterpriseInstance(Folder));
                        // In the date check, a missing StartsOn counts as DateTime.MinValue and a
                        // missing EndsOn as DateTime.MaxValue, so a level with no dates passes as
                        // active. Non-AccessLevelInfo results are dropped by OfType.
                        KeepObjects = new ObservableCollection<ReportItemViewModel>(items.OfType<AccessLevelInfo>().ConditionalWhere(ReportFilterViewModel.ActiveAccessLevelsOnly, x => DateTime.UtcNow.Between(x?.StartsOn ?? DateTime.MinValue, x?.EndsOn ?? DateTime.MaxValue)).Select(x => new ReportItemViewModel { Object = x }));
                        break;
                    }
                // The when guard sends an "AccessLevel" report with no selected key past every
                // case, so the list stays empty and no request is made.
                case "AccessLevel" when ReportFilterViewModel.AccessLevelKey != null:
                    {
                        var items = await GlobalContext.Client.GetByIdsAsync(new[] { ReportFilterViewModel.AccessLevelKey });
                        KeepObjects = new ObservableCollection<ReportItemViewModel>(items.Select(x => new ReportItemViewModel { Object = x }));
                        break;
                    }
                case "AuditLogs":
                    {
                        var isCardDeactivationNeeded =
                            Filters?.Any(x => x.Type == "CardDeactivation") == true;

                        // With the card deactivation filter, only PUT events on card assignments
                        // are requested where the saved data is disabled or already expired
                        // (ExpiresOn at or before the server's current date). Otherwise the query
                        // is null and no extra condition is sent.
                        var query = isCardDeactivationNeeded
                            ? "{ $and: [ { 'EventData.Action': 'PUT' }, " +
                              "{ 'EventData.Types': 'CardAssignment' } ], " +
                              "$or: [ { 'EventData.AfterData.IsDisabled': true }, " +
                              "{ 'EventData.AfterData.ExpiresOn' : { $lte: new Date() } } ] }"
                            : null;

                        // IsClosed is tested before each request, so closing the report stops
                        // further paging; pages already appended stay in KeepObjects.
                        while (!IsClosed)
                        {
                            // Assigned access levels take precedence over assigned people when
                            // both are set. A null result means no person filter, so every event
                            // in the page is kept.
                            var keys = ReportFilterViewModel.AssignedAccessLevels.Any() ?
                                await GetPersonKeysForAccessLevels(
                                ReportFilterViewModel.AssignedAccessLevels.Select(x => (AccessLevelInfo)x.Item)) :
                                ReportFilterViewModel.AssignedPeople.Any() ? ReportFilterViewModel.AssignedPeople.Select(x => x.Key).ToArray() : null;

                            // The person filter runs on each page after it is fetched. The Count
                            // check below is on the whole page, before the filter.
                            var page = (await GlobalContext.Client.GetEventsAsync(Folder, searchItemStart++, 1000, false, false, false, false, ReportFilterViewModel.StartDate?.ToUniversalTime(), ReportFilterViewModel.EndDate?.ToUniversalTime(), query: query, forKeys: new [] { GlobalContext.KeepApiApp.Key })).ToList();
                            var items = page
                                .Where(x => keys == null || x.ObjectLinks.Any(y => y.Relation == "Person" && keys.Contains(y.LinkedObjectKey))).Select(x => new ReportItemViewModel { Object = x }).ToList();

                            KeepObjects = new ObservableCollection<ReportItemViewModel>(KeepObjects.Concat(items));

                            // A page shorter than 1000 is taken as the last one. The 10000 cap
                            // counts the filtered rows, so heavy filtering can need more than ten
                            // requests to reach it.
                            if (page.Count != 1000 || KeepObjects.Count() >= 10000)
                            {
                                break;
                            }
                        }

                        // Card deactivation reports also need the people linked to the events.
                        if (Filters?.Any(x => x.Type == "CardDeactivation") == true)
                        {
                            // People is rebuilt from scratch; the batch counter is the offset into
                            // the linked person keys.
                            People.Clear();
                            searchItemStart = 0;

                            while (!IsClosed)
                            {
                                // Collects every person link across all loaded events, each person
                                // once, so no person is requested twice.
                                var linkedData =
                                    KeepObjects.SelectMany(x =>
                                    ((EventMessageData)x.Object).ObjectLinks
                                    .Where(y => y.Relation == "Person")).Select(x => x.LinkedObjectKey).Distinct();

                                // Asks for the next 1000 keys after those already asked for. For
                                // example, 2500 people need batches of 1000, 1000 and 500. The loop
                                // ends on the short batch of keys, whatever number of people it
                                // finds.
                                var batch = linkedData.Skip(searchItemStart++ * 1000).Take(1000).ToArray();
                                var keys = batch.Any() ?
                                    (await GlobalContext.Client.GetByIdsAsync(batch))
                                    .OfType<PersonInfo>()
                                    .ToArray() : Array.Empty<PersonInfo>();

                                People = new ObservableCollection<PersonInfo>(People.Concat(keys));

                                if (batch.Length != 1000)
                                {
                                    break;
                                }
                            }
                        }

                        break;
                    }
                case "Events":
                    {
                        // Builds an $and of up to two $or groups, one matching any assigned reader
                        // and one matching any assigned person on ObjectLinks.LinkedObjectId. For
                        // example, one reader R and one person P give { $and: [ { $or: [ {…R…} ]
                        // },{ $or: [ {…P…} ] }] }. With neither assigned the query is null.
                        var query = ReportFilterViewModel.AssignedReaders.Any() ||
                                    ReportFilterViewModel.AssignedPeople.Any() ?
                                    "{ $and: [ " +
                                    (ReportFilterViewModel.AssignedReaders.Any()
                                        ? "{ $or: [ " +
                                          string.Join(", ", ReportFilterViewModel.AssignedReaders.Select(x => "{ 'ObjectLinks.LinkedObjectId' : ObjectId('" + x.Key + "') }")) + " ] },"
                                        : "") +
                                    (ReportFilterViewModel.AssignedPeople.Any()
                                        ? "{ $or: [ " +
                                          string.Join(", ", ReportFilterViewModel.AssignedPeople.Select(x => "{ 'ObjectLinks.LinkedObjectId' : ObjectId('" + x.Key + "') }")) + " ] }"
                                        : "") +
                                    "] }" : null;


                        while (!IsClosed)
                        {
                            // Assigned event types go as forKeys and assigned access levels as
                            // forPeopleInAccessLevels, each null when nothing is assigned.
                            // Filtering here happens in the request, unlike the per-page person
                            // filter of the audit log case.
                            var items = (await GlobalContext.Client.GetEventsAsync(Folder, searchItemStart++, 1000, false, false, false, false, ReportFilterViewModel.StartDate?.ToUniversalTime(), ReportFilterViewModel.EndDate?.ToUniversalTime(), forKeys: ReportFilterViewModel.AssignedEventTypes.Any() ? ReportFilterViewModel.AssignedEventTypes.Select(x => x.Key).ToArray() : null, query: query,
                                forPeopleInAccessLevels: ReportFilterViewModel.AssignedAccessLevels.Any() ? ReportFilterViewModel.AssignedAccessLevels.Select(x => x.Key).ToArray() : null)).Select(x => new ReportItemViewModel { Object = x });

                            KeepObjects = new ObservableCollection<ReportItemViewModel>(KeepObjects.Concat(items));

                            // The same stop rule as the audit log loop: a short page, or 10000
                            // accumulated rows.
                            if (items.Count() != 1000 || KeepObjects.Count() >= 10000)
                            {
                                break;
                            }
                        }

                        break;
                    }
                case "Inputs":
                    {
                        // Only inputs with no "Reader" object link are listed.
                        var baseItems = await GlobalContext.Client.SearchAsync(Folder, "type:DorveviaInput", 0, int.MaxValue);
                        KeepObjects = new ObservableCollection<ReportItemViewModel>(baseItems.Where(x => !x.ObjectLinks.Any(y => y.Relation == "Reader")).Select(x => new ReportItemViewModel { Object = x }));
                        break;
                    }
                case "Outputs":
                    {
                        // As with inputs, outputs linked to a reader are left out.
                        var baseItems = await GlobalContext.Client.SearchAsync(Folder, "type:DorveviaOutput", 0, int.MaxValue);
                        KeepObjects = new ObservableCollection<ReportItemViewModel>(baseItems.Where(x => !x.ObjectLinks.Any(y => y.Relation == "Reader")).Select(x => new ReportItemViewModel { Object = x }));
                        break;
                    }
                // Filters are tried in a fixed order: the single person, then assigned people,
                // then assigned access levels, then assigned badge types, and only then the
                // general person search.
                case "People":
                    {
                        // Get a specific person.
                        if (ReportFilterViewModel.Person != null)
                        {
                            var baseItems = await GlobalContext.Client.GetByIdsAsync(new[] { ReportFilterViewModel.Person.Key });
                            KeepObjects = new ObservableCollection<ReportItemViewModel>(baseItems.Select(x => new ReportItemViewModel { Object = x }));
                        }
                        // Get all assigned people.
                        else if (ReportFilterViewModel.AssignedPeople.Any())
                        {
                            var baseItems = await GlobalContext.Client.GetByIdsAsync(ReportFilterViewModel.AssignedPeople.Select(x => x.Key).ToArray());
                            KeepObjects = new ObservableCollection<ReportItemViewModel>(baseItems.Select(x => new ReportItemViewModel { Object = x }));
                        }
                        else
                        {
                            // Get all people associated to assigned access levels.
                            if (ReportFilterViewModel.AssignedAccessLevels.Any())
                            {
                                // Results from each access level are appended in the order the
                                // levels are assigned, with no de-duplication. A person in two
                                // assigned levels therefore yields two rows.
                                var people = new List<PersonInfo>();

                                foreach(var accessLevel in ReportFilterViewModel.AssignedAccessLevels)
                                {
                                    people.AddRange(await GlobalContext.Client.GetPeopleForAccessLevelAsync((AccessLevelInfo)accessLevel.Item));
                                }

                                KeepObjects = new ObservableCollection<ReportItemViewModel>(people.Select(x => new ReportItemViewModel { Object = x }));
                            }
                            // Get all people associated to assigned badge types.
                            else if (ReportFilterViewModel.AssignedBadgeTypes.Any())
                            {
                                var people = new List<PersonInfo>();

                                foreach (var badgeType in ReportFilterViewModel.AssignedBadgeTypes)
                                {
                                    // Each badge type is asked for the PersonInfo objects that
                                    // reference it, one request per badge type, appended as with
                                    // access levels.
                                    people.AddRange(await GlobalContext.Client.GetReferencingObjectsAsync<PersonInfo>((BadgeTypeInfo)badgeType.Item));
                                }

                                KeepObjects = new ObservableCollection<ReportItemViewModel>(people.Select(x => new ReportItemViewModel { Object = x }));
                            }
                            else
                            {
                                // For card reports, one $elemMatch on CardAssignments combines
                                // optional conditions. ActiveOn must be at or after ActiveAfter;
                                // CurrentOnly requires ExpiresOn at or after now, and
                                // ExpiresBefore requires ExpiresOn at or before that date.
                                // IsDisabled is false for a DaysNotUsed filter or Active status
                                // and true for Inactive. For example, CurrentOnly with Active
                                // status gives type:Person { CardAssignments : { $elemMatch : {
                                // ExpiresOn : { $gte : new ISODate('<now>'), }, IsDisabled :
                                // false} } }. Dates are sent in UTC round-trip ("o") form. Other
                                // associated types search all people.
                                var query = AssociatedType == "Cards" ?
                                    "type:Person { CardAssignments : { $elemMatch : { " + 
                                    (ReportFilterViewModel.ActiveAfter != null ? "ActiveOn : { $gte: new ISODate('" +
                                        ReportFilterViewModel.ActiveAfter.Value.ToUniversalTime().ToString("o") + "') }, " : "") +
                                    (ReportFilterViewModel.CurrentOnly || ReportFilterViewModel.ExpiresBefore != null ? "ExpiresOn : { " +
                                    (ReportFilterViewModel.CurrentOnly ? "$gte : new ISODate('" + DateTime.UtcNow.ToString("o") + "')," : "") +
                                    (ReportFilterViewModel.ExpiresBefore != null ?
                                        "$lte : new ISODate('" + ReportFilterViewModel.ExpiresBefore.Value.ToUniversalTime().ToString("o") + "')" : "") +
                                    " }, " : "") +
                                    (Filters?.Any(y => y.Type == "DaysNotUsed") == true ||
                                     ReportFilterViewModel.CardStatusType == CardStatusType.Active ?  "IsDisabled : false" : 
                                     ReportFilterViewModel.CardStatusType == CardStatusType.Inactive ? "IsDisabled : true" : "") +
                                    "} } }": "type:Person";

                                // Unlike the event reports, this loop has no 10000-row cap; it
                                // ends only on a short page or when the report is closed.
                                while (!IsClosed)
                                {

                                    var items = (await GlobalContext.Client.SearchAsync(Folder, query, searchItemStart++, 1000, GlobalContext.IsEnterpriseInstance(Folder))).Select(x => new ReportItemViewModel { Object = x });
                                    KeepObjects = new ObservableCollection<ReportItemViewModel>(KeepObjects.Concat(items));

                                    if (items.Count() != 1000)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        break;
                    }
                case "Attendee":
                    {
                        // Missing dates widen the range to the whole DateTime span before
                        // conversion to UTC for the request.
                        var startDate = ReportFilterViewModel.StartDate ?? DateTime.MinValue;
                        var endDate = ReportFilterViewModel.EndDate ?? DateTime.MaxValue;

                        var allVisits = new ObservableCollection<VisitInfo>();

                        while (!IsClosed)
                        {
                            var visits = new ObservableCollection<VisitInfo>(await GlobalContext.Client.GetVisitsAsync(Folder, searchItemStart++, 1000, startDate.ToUniversalTime(), endDate.ToUniversalTime()));
                            // Visits are gathered in full before any lookups, so attendees and
                            // people are each fetched in one request rather than per page.
                            allVisits = new ObservableCollection<VisitInfo>(allVisits.Concat(visits));

                            if (visits.Count != 1000)
                            {
                                break;
                            }
                        }

                        if (allVisits.Any())
                        {
                            // Every "Visitor" link on every visit is requested by key, and the
                            // attendees found are indexed by their Key for the row-building step.
                            var attendees = (await GlobalContext.Client.GetByIdsAsync(allVisits
                                .SelectMany(x => x.ObjectLinks.Where(y => y.Relation == "Visitor")).Select(x => x.LinkedObjectKey)
                                .ToArray())).OfType<AttendeeInfo>().ToDictionary(k => k.Key);

                            var people = new Dictionary<string, PersonInfo>();
                            if (attendees.Any())
                            {
                                // Each distinct PersonKey is requested once, and the results are
                                // indexed by Key. This runs only when at least one attendee was
                                // found.
                                people = (await GlobalContext.Client.GetByIdsAsync(attendees.Select(x => x.Value.PersonKey).Distinct()
                                    .ToArray())).OfType<PersonInfo>().ToDictionary(k => k.Key);

                            }


                            // Produces one row per visitor link per visit. A link whose attendee
                            // was not returned gets a placeholder AttendeeInfo carrying only the
                            // link's CommonName. Person is looked up through the attendee's
                            // PersonKey and stays null when not found. Data holds the visit's
                            // Building and Host links. Sorting descending on CheckedInOn.HasValue
                            // puts checked-in attendees first, and OrderByDescending keeps the
                            // original visit order within each group.
                            KeepObjects = new ObservableCollection<ReportItemViewModel>(allVisits
                                .SelectMany(x => x.ObjectLinks.Where(y => y.Relation == "Visitor"), (x, y) => new AttendeeReportModel
                                {
                                    Visit = x,
                                    Attendee = attendees.ContainsKey(y.LinkedObjectKey) ? attendees[y.LinkedObjectKey] : new AttendeeInfo{CommonName = y.CommonName},
                                    Person = people.ContainsKey(attendees.ContainsKey(y.LinkedObjectKey) ? attendees[y.LinkedObjectKey].PersonKey : "") ? people[attendees[y.LinkedObjectKey].PersonKey] : null,
                                    Data = x.ObjectLinks.Where(z => z.Relation == "Building" || z.Relation == "Host").ToArray()
                                })
                                .OrderByDescending(o => o.Attendee.CheckedInOn.HasValue)
                                .Select(x => new ReportItemViewModel
                                {
                                    Object = x
                                }));
                        }
                       
                        break;
                    }
                case "Readers":
                    {
                        // Both reader searches request the whole result in one call (start 0,
                        // count int.MaxValue), with no paging loop.
                        var items = await GlobalContext.Client.SearchAsync(Folder, "type:DorveviaReader", 0, int.MaxValue);
                        KeepObjects = new ObservableCollection<ReportItemViewModel>(items.Select(x => new ReportItemViewModel { Object = x }));
                        // Engage readers are listed after the Dorvevia readers.
                        KeepObjects.AddRange((await GlobalContext.Client.SearchAsync(Folder, "type:EngageReader", 0, int.MaxValue)).Select(x=>new ReportItemViewModel { Object = x }));

                        // Gateways and the extra columns are loaded only when at least one Engage
                        // reader is listed.
                        if (KeepObjects.Any(x => x.Object is EngageReaderInfo))
                        { 
                            var gateways = await GlobalContext.Client.GetEngageIpGatewayAsync(Folder);
                            EngageGateways = new ObservableCollection<EngageIpGatewayInfo>(gateways);
                            // Adds the "Gateway" and "Version" keys after the current Columns and
                            // maps each key to its AvailableColumns entry. Single throws if a key
                            // has no matching entry or more than one.
                            AssignedColumns = new ObservableCollection<AssociationViewModel>(Columns.Concat(new[] { "Gateway", "Version" })
                            .Select(x => AvailableColumns.Single(y => y.Key == x)));
                            // Raised after AssignedColumns is replaced, so subscribers see the new
                            // column set.
                            ReportColumnChanged?.Invoke(this, new EventArgs());
                        }

                        break;
                    }
            }
        }
    }
}
