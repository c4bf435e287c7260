/*
 * Loads the report's associated data and attaches it to each report item's Associations array, for
 * the chosen report type and associated type. Each branch either pages through the server in
 * blocks of 1000 or fetches per item, then matches the results to items by object key or takes
 * them straight from the item's object. The Events branch turns aggregated person documents into a
 * lookup from ToMetaData. SetAssociatedTypes builds the list of associated-type choices per report
 * type. The AccessLevels and AccessLevel branches both write to the shared People collection, and
 * only the AccessLevels branch clears it first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.RichEdit;
using DevExpress.XtraPrinting;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using EmbeddedResources = DevExpress.XtraPrinting.EmbeddedResources;

namespace Lanmerel.Keep.Windows
{
    public partial class ReportViewModel : GenericDocumentViewModel<GenericInfo, ReportModel>
    {
        /// <summary>
        /// Each ReportType test is a separate if, but the values are distinct strings, so at most
        /// one branch runs. Combinations with no branch here, such as Readers or Schedules, leave
        /// Associations as they were.
        /// </summary>
        private async Task LoadAssociatedTypeData()
        {
      

            // Used only by the AccessLevels paging loop, where it is incremented after each
            // request.
            var pageIndex = 0;

            // For event reports, People associations are the custom-form metadata of the person
            // linked to each event.
            if (ReportType == "Events")
            {
                if (AssociatedType == "People" && ReportFilterViewModel.CustomForm != null)
                {
                    List<BsonDocument> documents = new List<BsonDocument>();

                    // Paging stops when a page holds fewer or more than 1000 documents, or when
                    // the report is closed mid-load.
                    while (!IsClosed)
                    {
                        var matchPhase = new BsonDocument
                            {{"$match", new BsonDocument {{"_t", "Person"}}}};

                        var sortPhase = new BsonDocument
                            {{"$sort", new BsonDocument {{"_id", 1}}}};

                        // The skip offset is the number of documents gathered so far, so the
                        // second request starts at 1000. Sorting by _id keeps the pages in a
                        // stable order between requests.
                        var skipPhase = new BsonDocument
                            {{"$skip", documents.Count}};

                        var projectPhase = new BsonDocument
                        {
                            {
                                "$project",
                                new BsonDocument
                                {
                                    {"_id", "$_id"},
                                    {"CommonName", "$CommonName"},
                                    {"Metadata", "$Metadata"}
                                }
                            }
                        };
                        // Pages are awaited one after another, since each request's skip depends
                        // on the previous results.
                        var page = (await GlobalContext.Client.AggregateAsync(Folder,
                            "KeepObjects",
                            new[] {matchPhase, sortPhase, skipPhase, projectPhase}, 30, false)).ToList();

                        documents.AddRange(page);

                        if (page.Count != 1000)
                        {
                            break;
                        }
                    }

                    // Maps each person's id string to its metadata items. People with no metadata
                    // are left out, so their events get no association below.
                    var metaData = ToMetaData(documents);

                    foreach (var reportItemViewModel in KeepObjects)
                    {
                        // SingleOrDefault gives null when the event has no Person link and throws
                        // when it has more than one.
                        var personClosedCircuitMetaData = ((EventMessageData)reportItemViewModel.Object).ObjectLinks
                            .SingleOrDefault(z => z.Relation == "Person")?.LinkedObjectKey;

                        if (personClosedCircuitMetaData != null)
                        {
                            var assocMetaData = new MetadataItem[0];

                            // Only events whose linked person has metadata are updated. The item
                            // for the custom form's application is picked, and SingleOrDefault
                            // throws if a person holds two items for the same application.
                            if (metaData.TryGetValue(personClosedCircuitMetaData, out assocMetaData))
                            {
                                var data = metaData[personClosedCircuitMetaData].SingleOrDefault(x => x.Application == ReportFilterViewModel.CustomForm.ApplicationName);
                                // A blank MetadataItem stands in when the person has metadata but
                                // none for this form, so the row still gets one association.
                                reportItemViewModel.Associations = (data == null) ? new[] { new MetadataItem() } : new[] { data };
                            }
                        }
                    }
                }
                else if (AssociatedType == "People" && ReportFilterViewModel.CustomForm == null)
                {
                    // With no custom form chosen, every event gets a single blank metadata item.
                    foreach (var reportItemViewModel in KeepObjects)
                    {
                        reportItemViewModel.Associations = new[] { new MetadataItem() };
                    }
                }
             
            }

            if (ReportType == "AccessLevels")
            {
                if (AssociatedType == "People")
                {
                    People.Clear();

                    while (!IsClosed)
                    {
                        // Each call asks for page pageIndex with 1000 results, and only PersonInfo
                        // results are kept.
                        var temp = (await GlobalContext.Client.SearchAsync(Folder, "type:Person", pageIndex++,
                                1000, GlobalContext.IsEnterpriseInstance(Folder),false))
                            .OfType<PersonInfo>().ToList();

                        // People is replaced by a new collection on each page, with the new people
                        // added to those already gathered. When ActiveCardHoldersOnly is passed as
                        // true, a person needs a card that is not disabled and whose active window
                        // contains the current time.
                        this.People = new ObservableCollection<PersonInfo>(this.People.Concat(temp.ConditionalWhere(ReportFilterViewModel.ActiveCardHoldersOnly, x => x.CardAssignments.Any(y => y.IsDisabled == false && DateTime.UtcNow.Between(y.ActiveOn, y.ExpiresOn)))));

                        // The raw page size is tested, not the filtered count, so filtering out
                        // people does not end paging early.
                        if (temp.Count() != 1000)
                        {
                            break;
                        }                     
                    }

                    // An access level's people are those whose object links point at its key.
                    foreach (var keepObject in KeepObjects)
                    {
                        keepObject.Associations =
                            People.Where(x => x.ObjectLinks.Any(y => y.LinkedObjectKey == ((BaseInfo)keepObject.Object).Key))
                                .ToArray();
                    }
                }
            }

            if (ReportType == "AccessLevel")
            {
                if (AssociatedType == "People")
                {
                    // Only the first report item is read as the access level. If it is not an
                    // AccessLevelInfo, nothing is loaded.
                    var accessLevel = KeepObjects.FirstOrDefault()?.Object as AccessLevelInfo;

                    if (accessLevel != null)
                    {
                        var associations = await GlobalContext.Client.GetPeopleForAccessLevelAsync(accessLevel);

                        // People is not cleared here, so any people already held stay in the
                        // collection alongside the new ones.
                        this.People = new ObservableCollection<PersonInfo>(this.People.Concat(associations));

                        foreach (var keepObject in KeepObjects)
                        {
                            // The same key match as for AccessLevels, with results ordered by
                            // CommonName.
                            keepObject.Associations =
                                People.Where(x => x.ObjectLinks.Any(y => y.LinkedObjectKey == ((BaseInfo)keepObject.Object).Key))
                                    .OrderBy(z => z.CommonName)
                                    .ToArray();
                        }
                    }
                }

                if (AssociatedType == "AccessLevelEntries")
                {
                    var accessLevel = KeepObjects.FirstOrDefault()?.Object as AccessLevelInfo;

                    if (accessLevel != null)
                    {
                        // Door and elevator entries have different types, so each is paired with
                        // its reader name as an object. This lets both kinds sort into one list:
                        // entries read by "A" and "B" come out A then B, whichever list they came
                        // from.
                        var tuple = new List<Tuple<string, object>>();
                        tuple.AddRange(accessLevel.AccessLevelEntries.Select(x => new Tuple<string, object>(x.ReaderCommonName, x)));
                        tuple.AddRange(accessLevel.ElevatorAccessLevelEntries.Select(x =>new Tuple<string, object>(x.ReaderCommonName, x)));
                                             
                        // Only the first report item gets the entries, since it is the access
                        // level being reported.
                        KeepObjects.FirstOrDefault().Associations = tuple.OrderBy(x => x.Item1).Select(y => y.Item2).ToArray();
                    }
                }
            }

            if (ReportType == "People")
            {
                if (AssociatedType == "AccessLevelEntries")
                {
                    // When ActiveCardHoldersOnly is passed as true, only people holding an enabled
                    // card that is active now are kept.
                    KeepObjects = new ObservableCollection<ReportItemViewModel>(KeepObjects.ConditionalWhere(
                        ReportFilterViewModel.ActiveCardHoldersOnly, x =>
                        {
                            var person = x.Object as PersonInfo;
                            if (person != null)
                            {
                                return person.CardAssignments.Any(y =>
                                    y.IsDisabled == false && DateTime.UtcNow.Between(y.ActiveOn, y.ExpiresOn));
                            }

                            // Items whose object is not a PersonInfo fail the predicate.
                            return false;
                        }));

                    foreach (var keepObject in KeepObjects)
                    {
                        // One server call per person, awaited in turn, so load time grows with the
                        // number of people.
                        var associations = await
                            GlobalContext.Client.GetConnectedObjectsAsync((PersonInfo)keepObject.Object,
                                "AccessLevel");

                        // Optionally keeps only access levels active now. A missing start or end
                        // date counts as open-ended through MinValue or MaxValue. The door and
                        // elevator entries of all remaining levels are joined into one array.
                        keepObject.Associations = associations.OfType<AccessLevelInfo>()
                            .ConditionalWhere(ReportFilterViewModel.ActiveAccessLevelsOnly,
                                x => DateTime.UtcNow.Between(x?.StartsOn ?? DateTime.MinValue,
                                    x?.EndsOn ?? DateTime.MaxValue))
                            .SelectMany(x => x.AccessLevelEntries.Cast<object>().Concat(x.ElevatorAccessLevelEntries))
                            .ToArray();
                    }
                }

                if (AssociatedType == "Cards")
                {
                    if (ReportFilterViewModel.BadgeKey != null)
                    {
                        // This narrows the report to items that pass MatchesBadgeFilter, but only
                        // when a BadgeKey is set.
                        KeepObjects = new ObservableCollection<ReportItemViewModel>(KeepObjects
                            .Where(MatchesBadgeFilter));
                    }
                    
                    // Each card filter below passes everything when its setting is off. With
                    // CurrentOnly, a card expiring earlier today is dropped. Any DaysNotUsed
                    // filter hides disabled cards. The status filter keeps enabled cards for
                    // Active and disabled cards for any other value except All. ActiveAfter and
                    // ExpiresBefore are inclusive bounds.
                    foreach (var person in KeepObjects)
                    {
                        person.Associations = ((PersonInfo)person.Object).CardAssignments
                            .Where(x => ReportFilterViewModel.CurrentOnly == false || x.ExpiresOn >= DateTime.UtcNow)
                            .Where(x => Filters?.Any(y => y.Type == "DaysNotUsed") != true || x.IsDisabled == false)
                            .Where(x => ReportFilterViewModel.CardStatusType == CardStatusType.All ||
                                        (ReportFilterViewModel.CardStatusType == CardStatusType.Active
                                            ? x.IsDisabled == false
                                            : x.IsDisabled))
                            .Where(x => ReportFilterViewModel.ActiveAfter == null ||
                                        x.ActiveOn >= ReportFilterViewModel.ActiveAfter)
                            .Where(x => ReportFilterViewModel.ExpiresBefore == null ||
                                        x.ExpiresOn <= ReportFilterViewModel.ExpiresBefore)
                            .ToArray();
                    }
                }
            }
        }

       

        /// <summary>
        /// Builds the lookup keyed by ObjectId string, so keys compare directly with the string
        /// LinkedObjectKey values on events.
        /// </summary>
        private Dictionary<string, MetadataItem[]> ToMetaData(IEnumerable<BsonDocument> documents)
        {
            var metaData = new Dictionary<string, MetadataItem[]>();
            // One list is reused for all documents and cleared after each document that added
            // items.
            var list = new List<MetadataItem>();

            foreach (var document in documents)
            {
                BsonValue doc = document;
                var id = doc["_id"].AsObjectId;
                var metadata = document.GetValue("Metadata", BsonNull.Value);
                
                // A missing Metadata field becomes BsonNull through the default, so documents
                // without a metadata array add nothing.
                if (metadata != null && !metadata.IsBsonNull && metadata.IsBsonArray)
                {
                    foreach (BsonValue item in metadata.AsBsonArray)
                    {
                        list.Add(new MetadataItem()
                        { 
                            Application = item["Application"].AsString,
                            Values = item["Values"].IsBsonNull ? string.Empty : item["Values"].ToJson()
                        });
                    }
                }

                // Documents whose metadata array is empty get no dictionary entry. BSON null
                // Values become an empty string, and any other value is stored as its JSON text.
                if (list.Any())
                {
                    metaData.Add(id.ToString(), list.ToArray());
                    list.Clear();
                }
            }
            return metaData;
        }

        /// <summary>
        /// Appends to AssociatedTypes without clearing it, and always adds None first whatever the
        /// report type.
        /// </summary>
        private void SetAssociatedTypes()
        {
            AssociatedTypes.Add(new ReportTypeViewModel { Name = Properties.Resources.None, Type = "None" });

            if (ReportType == "Events")
            {
                AssociatedTypes.Add(new ReportTypeViewModel { Name = Properties.Resources.People, Type = "People" });
            }

            if (ReportType == "AccessLevels" || ReportType == "AccessLevel")
            {
                AssociatedTypes.Add(new ReportTypeViewModel { Name = Properties.Resources.People, Type = "People" });
                AssociatedTypes.Add(new ReportTypeViewModel { Name = Properties.Resources.Readers, Type = "Readers" });
                AssociatedTypes.Add(new ReportTypeViewModel { Name = Properties.Resources.Schedules, Type = "Schedules" });
                AssociatedTypes.Add(new ReportTypeViewModel { Name = Properties.Resources.Cards, Type = "Cards" });
                AssociatedTypes.Add(new ReportTypeViewModel { Name = Properties.Resources.Access_Level_Entries, Type = "AccessLevelEntries" });
            }

            if (ReportType == "Attendee")
            {
                AssociatedTypes.Add(new ReportTypeViewModel { Name = Properties.Resources.Visits, Type = "Visits" });
            }

            if (ReportType == "People")
            {
                AssociatedTypes.Add(new ReportTypeViewModel { Name = Properties.Resources.Access_Level_Entries, Type = "AccessLevelEntries" });
                AssociatedTypes.Add(new ReportTypeViewModel { Name = Properties.Resources.Access_Levels, Type = "AccessLevels" });
                AssociatedTypes.Add(new ReportTypeViewModel { Name = Properties.Resources.Cards, Type = "Cards" });
                // This entry reuses the Cards caption under the type Week, and
                // LoadAssociatedTypeData has no branch for Week.
                AssociatedTypes.Add(new ReportTypeViewModel { Name = Properties.Resources.Cards, Type = "Week"});
            }

            if (ReportType == "Readers")
            {
                AssociatedTypes.Add(new ReportTypeViewModel { Name = Properties.Resources.People, Type = "People" });
            }
        }
    }
}
