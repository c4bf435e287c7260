/*
 * Shows a paged list of audit events for one folder, optionally narrowed to a set of objects, and
 * turns each object-modified event into a table of before and after rows. Each filter property
 * (dates, times, child folders, event source) ends in Refresh, which cancels any pending load,
 * clears the rows and the record of requested pages, and asks LoadData for page 0. LoadData
 * fetches 200 events per request through GlobalContext.Client and, for object-modified events,
 * decodes the stored BSON before and after snapshots. InitializeProperties maps each snapshot to
 * PropertyViewModel rows by its _t discriminator, and the Add*Properties methods decide which rows
 * reach the item's Properties list and set their background by action.
 */
namespace Lanmerel.Keep.Windows
{
    using DevExpress.Mvvm.POCO;
    using Lanmerel.Keep.WebApi.Model;
    using MongoDB.Bson.Serialization;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Dynamic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Media;
    using System.Xml.Linq;

    /// <summary>
    /// Rows are AuditLogItemViewModel instances held in the inherited ItemsCollection. Instances
    /// are built in Create through DevExpress ViewModelSource, which makes the virtual
    /// auto-properties below raise change notification and call their protected On...Changed
    /// methods after each change.
    /// </summary>
    public class AuditLogsViewModel : ListViewModel<AuditLogItemViewModel>
    {
        /// <summary>
        /// Rows requested per GetEventsAsync call, and also the divisor that maps a row count to a
        /// page index: 0 rows gives page 0, 200 gives page 1, 400 gives page 2.
        /// </summary>
        private const int PAGE_SIZE = 200;

        /// <summary>
        /// Page indexes requested since the last Refresh. A page is recorded before its request is
        /// awaited, so a second LoadData call for the same page while the first is pending stops at
        /// the check. A page whose request threw also stays recorded until Refresh clears the list.
        /// </summary>
        private List<int> LoadedPages { get; set; } = new List<int>();

        /// <summary>
        /// Its token lets LoadData drop a response that arrives after Refresh has started.
        /// Refresh swaps in a new source each time, so only the current load can add rows.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; set; } = new CancellationTokenSource();

        /// <summary>
        /// Optional lower bound on event date, converted to UTC when sent; null sends no bound. Its
        /// changes are debounced by OnStartDateChanged rather than reloading at once.
        /// </summary>
        public virtual DateTime? StartDate { get; set; }

        /// <summary>
        /// Identity string for this view model, first set in Create from the folder key and the
        /// object keys, then assigned again in Initialize by the same rule.
        /// </summary>
        public override string Key { get; set; }

        /// <summary>
        /// Runs after StartDate changes. Instead of reloading at once it replaces RefreshTimer with
        /// a one-shot 500 ms timer, so a burst of changes, such as stepping through dates, gives a
        /// single Refresh 500 ms after the last change. Changes made before IsInitialized is true
        /// start no timer, so the initial value does not start a load.
        /// </summary>
        protected void OnStartDateChanged()
        {
            if (IsInitialized)
            {
                // Disposing the previous timer keeps it from firing if its due time has not yet
                // passed; this is what restarts the 500 ms wait on each change.
                RefreshTimer?.Dispose();
                // The timer callback runs on a thread-pool thread, so the Refresh is passed to
                // DispatcherService to run on the dispatcher, where the rows are cleared and
                // reloaded. InfiniteTimeSpan as the period makes the timer fire only once.
                RefreshTimer = new Timer((x) =>
                {
                    DispatcherService.BeginInvoke(async () =>
                    {
                        await this.Refresh();
                    });
                }, null, TimeSpan.FromMilliseconds(500), System.Threading.Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Optional upper bound on event date, handled like StartDate: converted to UTC when sent
        /// and debounced through the same RefreshTimer.
        /// </summary>
        public virtual DateTime? EndDate { get; set; }

        /// <summary>
        /// Same debounce as OnStartDateChanged. Both handlers share RefreshTimer, so changing
        /// StartDate and then EndDate within 500 ms still gives one Refresh, 500 ms after the
        /// second change.
        /// </summary>
        protected void OnEndDateChanged()
        {
            if (IsInitialized)
            {
                RefreshTimer?.Dispose();
                RefreshTimer = new Timer((x) =>
                {
                    DispatcherService.BeginInvoke(async () =>
                    {
                        await this.Refresh();
                    });
                }, null, TimeSpan.FromMilliseconds(500), System.Threading.Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// The one pending debounce timer for both date filters; null until the first date change
        /// after initialization.
        /// </summary>
        private Timer RefreshTimer { get; set; }

        /// <summary>
        /// The two times of day are sent only once this is true. It starts false, so the default
        /// StartTime and EndTime filter nothing; the first change to either time sets it, and
        /// nothing in this class sets it back to false.
        /// </summary>
        private bool IsTimeFilterEnabled { get; set; } = false;

        /// <summary>
        /// Only TimeOfDay of this value is sent, and only after IsTimeFilterEnabled is set; its
        /// date part is ignored.
        /// </summary>
        public virtual DateTime StartTime { get; set; } = DateTime.Today;

        /// <summary>
        /// Unlike the date handlers this reloads at once, with no debounce and no IsInitialized
        /// check. It enables the time filter before reloading so the new request carries both
        /// times.
        /// </summary>
        protected async void OnStartTimeChanged()
        {
            this.IsTimeFilterEnabled = true;

            await this.Refresh();
        }

        /// <summary>
        /// Defaults to 23:59:59 today, so when a StartTime change turns the time filter on, the
        /// window still runs to the end of the day.
        /// </summary>
        public virtual DateTime EndTime { get; set; } = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 23, 59, 59);

        /// <summary>
        /// Mirrors OnStartTimeChanged: turns the time filter on, then reloads from page 0 without
        /// debounce.
        /// </summary>
        protected async void OnEndTimeChanged()
        {
            this.IsTimeFilterEnabled = true;

            await this.Refresh();
        }

        /// <summary>
        /// Objects whose events are shown. Null sends no object filter; otherwise their keys go to
        /// GetEventsAsync and also make up Key and Caption.
        /// </summary>
        private BaseInfo[] KeepObjects { get; set; }

        /// <summary>
        /// Passed to GetEventsAsync in two of its flag positions; a change reloads from page 0.
        /// </summary>
        public virtual bool IncludeChildFolders { get; set; }

        /// <summary>
        /// Reloads at once, without the debounce the date filters use.
        /// </summary>
        protected async void OnIncludeChildFoldersChanged()
        {
            await this.Refresh();
        }

        /// <summary>
        /// Backed by GlobalContext.UserSettings rather than a field, so the choice is shared with
        /// other readers of those settings and is written out when Close saves them. The setter
        /// calls OnAuditLogsFilterTypeChanged itself, so every assignment reloads, even one that
        /// sets the same value again.
        /// </summary>
        public virtual AuditLogsFilterType AuditLogsFilterType
        {
            get
            {
                return GlobalContext.UserSettings.AuditLogsFilterType;
            }
            set
            {
                GlobalContext.UserSettings.AuditLogsFilterType = value;
                OnAuditLogsFilterTypeChanged();
            }
        }

        /// <summary>
        /// Reloads from page 0; LoadData turns the chosen filter into a single event-source key or
        /// none.
        /// </summary>
        protected async void OnAuditLogsFilterTypeChanged()
        {
            await this.Refresh();
        }

        /// <summary>
        /// Builds the view model through ViewModelSource and sets Folder, KeepObjects and Key. It
        /// returns a task that is already complete: no events are loaded here, Initialize does
        /// that.
        /// </summary>
        public static Task<AuditLogsViewModel> Create(FolderInfo folder, BaseInfo[] keepObjects = null)
        {
            // Caption: with one object it is the Audit_Logs resource, then the For resource
            // between spaces, then that object's CommonName; with 3 objects it is Audit_Logs
            // followed by a space, For, 3 and Items; with null or no objects it is Audit_Logs
            // alone.
            AuditLogsViewModel viewModel = ViewModelSource.Create(() => new AuditLogsViewModel
            {
                Caption = string.Format("{0}{1}", Properties.Resources.Audit_Logs, keepObjects != null && keepObjects.Count() == 1 ? string.Format(" {0} ", Properties.Resources.For) + keepObjects[0].CommonName : keepObjects != null && keepObjects.Count() > 1 ? string.Format(" {0} {1} {2}", Properties.Resources.For, keepObjects.Count(), Properties.Resources.Items) : string.Empty),
                CaptionImage = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("/Images/Function Library/Lookup&Reference_16x16.png")
            });

            // Folder must be non-null, because the Key line below reads Folder.Key.
            viewModel.Folder = folder;
            viewModel.KeepObjects = keepObjects;
            // String.Concat treats the null third part as empty, so with no objects the key is the
            // prefix plus the folder key. Example: folder key F1 and objects keyed A, null and B
            // give AuditLogsViewModelF1AB, the null key adding nothing.
            viewModel.Key = String.Concat("AuditLogsViewModel", viewModel.Folder.Key, keepObjects == null ? (string)null : String.Join("", keepObjects.Select(x => x.Key ?? "").ToArray()));

            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// Loads the first page, then assigns Key by the rule Create used; for null or empty
        /// KeepObjects both rules give the prefix plus the folder key, so the value matches.
        /// LoadData rethrows its errors while IsInitialized is false, and Key is then not
        /// reassigned.
        /// </summary>
        protected override async Task Initialize()
        {
            await LoadData(0);
            var key = "AuditLogsViewModel" + this.Folder.Key;
            this.Key = this.KeepObjects != null && this.KeepObjects.Any() ? key + string.Join("", this.KeepObjects.Select(x => x.Key ?? "").ToArray()) : key;
        }

        /// <summary>
        /// Requests the page that starts at itemCount and appends its rows. itemCount is the number
        /// of rows the caller has seen; the request goes out only when it equals the current row
        /// count and the page itemCount / 200 is not yet recorded. Example: 200 rows and itemCount
        /// 200 fetch page 1; 350 rows and itemCount 350 give page 1 again, already recorded, so
        /// nothing happens; itemCount 200 with 400 rows present fails the count check.
        /// </summary>
        public async Task LoadData(int itemCount = 0)
        {
            try
            {
                // A call made with a row count that has since changed, for example one queued
                // before a Refresh cleared the list, stops here.
                if (this.ItemsCollection.Count() == itemCount)
                {
                    // Integer division, so any itemCount from 200 to 399 maps to page 1.
                    var page = itemCount / PAGE_SIZE;

                    if (!this.LoadedPages.Contains(page))
                    {
                        // Recorded before the request is awaited, so concurrent calls for this
                        // page stop at the Contains check above.
                        this.LoadedPages.Add(page);

                        // Arguments are positional: folder, page index, page size,
                        // IncludeChildFolders in two flag positions, the UTC dates or null, both
                        // times of day only when the time filter is on, and 0. The source array
                        // holds one key: KeepAPI and the commands value map to their GlobalContext
                        // app keys, and any other value but All maps to ObjectModifiedEvent.Key;
                        // All sends null. The last argument is the KeepObjects keys, or null.
                        var getEventsAsyncTask = GlobalContext.Client.GetEventsAsync(
                            Folder,
                            page,
                            PAGE_SIZE,
                            this.IncludeChildFolders,
                            false,
                            this.IncludeChildFolders,
                            false,
                            this.StartDate?.ToUniversalTime(),
                            this.EndDate?.ToUniversalTime(),
                            this.IsTimeFilterEnabled ? this.StartTime.TimeOfDay : (TimeSpan?)null,
                            this.IsTimeFilterEnabled ? this.EndTime.TimeOfDay : (TimeSpan?)null,
                            0,
                            this.AuditLogsFilterType != AuditLogsFilterType.All ? new[] {
                                AuditLogsFilterType == AuditLogsFilterType.KeepAPI ? GlobalContext.KeepApiApp.Key :
                                AuditLogsFilterType == AuditLogsFilterType.DorveviaCommands ? GlobalContext.DorveviaCommandsApp.Key :
                                GlobalContext.ObjectModifiedEvent.Key } : null,
                            this.KeepObjects?.Select(x => x.Key).ToArray()
                        );

                        // Races the request against a delay that never ends by itself and
                        // completes only when this load's token is cancelled by Refresh. If the
                        // request wins its rows are used; if Refresh came first the response is
                        // dropped and nothing is added. The token is read at this call, so a later
                        // Refresh that swaps the source still cancels this wait.
                        if (await Task.WhenAny(
                            getEventsAsyncTask,
                            Task.Delay(System.Threading.Timeout.Infinite, this.CancellationTokenSource.Token))
                        == getEventsAsyncTask)
                        {
                            // Each event becomes an AuditLogItemViewModel made through
                            // ViewModelSource, with its base64 BSON payload decoded to an
                            // ExpandoObject as EventData. This runs inside the outer try, so a
                            // payload that fails to decode drops the whole page into the outer
                            // catch.
                            var events = new ObservableCollection<AuditLogItemViewModel>((await getEventsAsyncTask).Select(x => ViewModelSource.Create(() => new AuditLogItemViewModel
                            {
                                Event = x,
                                EventData = ObjectPersistence.BsonBase64To<ExpandoObject>(x.EventDataBsonBase64)
                            })));

                            //Finding Event for ObjectModified only
                            var objectModifiedEvents = events.Where(x => x.Event.EventTypeKey == GlobalContext.ObjectModifiedEvent.Key);

                            // Each object-modified item has its own try, so one malformed payload
                            // is reported through HandleException and the rest of the page still
                            // loads; that item keeps whatever rows were added before the failure.
                            foreach (var item in objectModifiedEvents)
                            {
                                try
                                {
                                    // The payload is decoded again as a raw BsonDocument so that
                                    // BeforeData and AfterData can be passed on as BsonDocuments,
                                    // whose _t fields InitializeProperties reads.
                                    var bsonDocument = BsonSerializer.Deserialize<MongoDB.Bson.BsonDocument>(Convert.FromBase64String(item.Event.EventDataBsonBase64));
                                    // A BsonNull snapshot fails the as-cast and reaches
                                    // InitializeProperties as null, which adds no rows, so that
                                    // side's list stays empty.
                                    if (bsonDocument.Contains("BeforeData"))
                                    {
                                        InitializeProperties(item.BeforeProperties, bsonDocument["BeforeData"] as MongoDB.Bson.BsonDocument);
                                    }

                                    if (bsonDocument.Contains("AfterData"))
                                    {
                                        InitializeProperties(item.AfterProperties, bsonDocument["AfterData"] as MongoDB.Bson.BsonDocument);
                                    }

                                    // POST: every non-empty after row is shown, with no
                                    // comparison.
                                    if (((string)item.EventData["Action"]) == "POST")
                                        AddPostProperties(item.AfterProperties, item.Properties);

                                    // PUT is split by the after snapshot: BsonNull goes to the
                                    // comparison; a non-empty document is treated as a creation
                                    // when BeforeData is BsonNull and compared otherwise; an empty
                                    // document, whose BsonValue string is "{ }", is compared.
                                    if (((string)item.EventData["Action"]) == "PUT")
                                    {
                                        if (bsonDocument["AfterData"].IsBsonNull)
                                        {
                                            AddPutProperties(item.BeforeProperties, item.AfterProperties, item.Properties);
                                        }
                                        else
                                        if (bsonDocument["AfterData"]?.AsBsonValue?.ToString() != "{ }")
                                        {
                                            // With no before snapshot there is nothing to compare
                                            // against, so the after rows are shown as for POST.
                                            if (bsonDocument["BeforeData"].IsBsonNull)
                                                AddPostProperties(item.AfterProperties, item.Properties);
                                            else
                                                AddPutProperties(item.BeforeProperties, item.AfterProperties, item.Properties);
                                        }
                                        else
                                            AddPutProperties(item.BeforeProperties, item.AfterProperties, item.Properties);
                                    }

                                    // DELETE: every non-empty before row is shown, with no
                                    // comparison.
                                    if (((string)item.EventData["Action"]) == "DELETE")
                                        AddDeleteProperties(item.BeforeProperties, item.Properties);
                                }
                                catch (Exception ex)
                                {
                                    // Reported against LoadData; the loop goes on with the next
                                    // object-modified item.
                                    GlobalContext.HandleException(ex, nameof(AuditLogsViewModel), nameof(LoadData));
                                }
                            }

                            // Appended in one AddRange after every item is processed, so a page
                            // appears whole. This runs only when the request finished before any
                            // cancellation.
                            this.ItemsCollection.AddRange(events);
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                // Before initialization the error is rethrown, so a failed first load reaches
                // Initialize's caller; later failures from paging or refreshes are only reported
                // and leave the rows as they were.
                if (!this.IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(AuditLogsViewModel), nameof(LoadData));
            }
        }

        /// <summary>
        /// Fills properties with display rows for one snapshot, chosen by its _t discriminator. The
        /// MongoDB driver writes _t as one class name or, for a class hierarchy, as an array of
        /// names from base to most derived; a lone string is wrapped in an array so both shapes are
        /// handled alike. A null document adds nothing. Each case deserializes the document to the
        /// matching model and adds labelled rows; lists become a group row holding one Item row per
        /// entry.
        /// </summary>
        private void InitializeProperties(ObservableCollection<PropertyViewModel> properties, MongoDB.Bson.BsonDocument bsonDocument)
        {
            // Example: _t "PhoneInfo" becomes ["PhoneInfo"]; _t ["BaseInfo","PersonInfo"] is used
            // as it is.
            var _tArray = bsonDocument != null && bsonDocument["_t"].IsBsonArray ? bsonDocument["_t"].AsBsonArray :
                    (bsonDocument != null && bsonDocument["_t"].IsString ? new MongoDB.Bson.BsonArray(new string[] { bsonDocument["_t"].AsString }) : null);

            if (_tArray != null)
            {
                // Five names are checked before the last one, so any subclass of those types uses
                // the base type's case. BadgeTypeFieldInfo and FloorplanItemInfo then test the
                // array again for subclass rows. Example:
                // ["BaseInfo","BadgeTypeFieldInfo","BadgeTypeTextFieldInfo"] selects
                // BadgeTypeFieldInfo, whose case adds the text rows; ["BaseInfo","UserInfo"]
                // selects UserInfo, the last name.
                var type = _tArray.Contains("BadgeTypeFieldInfo") ? "BadgeTypeFieldInfo" :
                        _tArray.Contains("FloorplanItemInfo") ? "FloorplanItemInfo" :
                        _tArray.Contains("DorveviaControllerInfo") ? "DorveviaControllerInfo" :
                        _tArray.Contains("DorveviaDownstreamInfo") ? "DorveviaDownstreamInfo" :
                        _tArray.Contains("DorveviaReaderInfo") ? "DorveviaReaderInfo" :
                        _tArray.Last().AsString;

                // Cases compare against nameof of the model types, so a discriminator that matches
                // no case adds no rows here; only the Tags row below can still be added.
                switch (type)
                {
                    // Null entry lists give an empty group row rather than no row, so the group
                    // label is always present for the comparison; each entry shows its reader and
                    // schedule names.
                    case nameof(AccessLevelInfo):
                        var accessLevelInfo = BsonSerializer.Deserialize<AccessLevelInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = accessLevelInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Escort_Type, Value = accessLevelInfo.EscortType });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Start_Date, Value = accessLevelInfo.StartsOn });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.End_Date, Value = accessLevelInfo.EndsOn });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Access_Level_Entries, Properties = accessLevelInfo.AccessLevelEntries != null ? new ObservableCollection<PropertyViewModel>(accessLevelInfo.AccessLevelEntries.Select(x => new PropertyViewModel
                        {
                            Property = Properties.Resources.Item,
                            Properties = new ObservableCollection<PropertyViewModel>(new PropertyViewModel[]
                            {
                                new PropertyViewModel { Property = Properties.Resources.Reader, Value = x.ReaderCommonName },
                                new PropertyViewModel { Property = Properties.Resources.Schedule, Value = x.ScheduleCommonName }
                            })
                        })) : new ObservableCollection<PropertyViewModel>() });
                        // Elevator entries follow the same pattern, with the elevator access level
                        // name in place of the schedule.
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Elevator_Access_Level_Entries, Properties = accessLevelInfo.ElevatorAccessLevelEntries != null ? new ObservableCollection<PropertyViewModel>(accessLevelInfo.ElevatorAccessLevelEntries.Select(x => new PropertyViewModel
                        {
                            Property = Properties.Resources.Item,
                            Properties = new ObservableCollection<PropertyViewModel>(new PropertyViewModel[]
                            {
                                new PropertyViewModel { Property = Properties.Resources.Reader, Value = x.ReaderCommonName },
                                new PropertyViewModel { Property = Properties.Resources.Elevator_Access_Level, Value = x.ElevatorAccessLevelCommonName }
                            })
                        })) : new ObservableCollection<PropertyViewModel>() });
                        break;
                    // A single entry snapshot shows only the two linked names it carries.
                    case nameof(AccessLevelEntryItem):
                        var accessLevelEntryItem = BsonSerializer.Deserialize<AccessLevelEntryItem>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Reader, Value = accessLevelEntryItem.ReaderCommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Schedule, Value = accessLevelEntryItem.ScheduleCommonName });
                        break;
                    case nameof(AccessLevelElevatorEntryItem):
                        var accessLevelElevatorEntryItem = BsonSerializer.Deserialize<AccessLevelElevatorEntryItem>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Reader, Value = accessLevelElevatorEntryItem.ReaderCommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Elevator_Access_Level, Value = accessLevelElevatorEntryItem.ElevatorAccessLevelCommonName });
                        break;
                    // Link rows use SingleOrDefault, which gives null when no link has that
                    // relation and throws when two do; a throw ends this item in LoadData's
                    // per-item catch.
                    case nameof(AlarmDefinitionInfo):
                        var alarmDefinitionInfo = BsonSerializer.Deserialize<AlarmDefinitionInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = alarmDefinitionInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Message_Long, Value = alarmDefinitionInfo.MessageTemplateLong });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Message_Short, Value = alarmDefinitionInfo.MessageTemplateShort });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Filter_Query, Value = alarmDefinitionInfo.FilterQuery });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Requires_Acknowledgement, Value = alarmDefinitionInfo.RequiresAcknowledgement });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Priority, Value = alarmDefinitionInfo.Priority });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Sound_Effect, Value = alarmDefinitionInfo.ObjectLinks.SingleOrDefault(x => x.Relation == "SoundEffect")?.CommonName });
                        // Instructions come from the Metadata entry whose Application is
                        // Instructions, deserialized as ValueModel; with no such entry the value
                        // is null, and Single throws when there are two.
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Instructions, Value = alarmDefinitionInfo.Metadata.Any(x => x.Application == "Instructions") ? BsonSerializer.Deserialize<ValueModel>(alarmDefinitionInfo.Metadata.Single(x => x.Application == "Instructions").Values).Value : null });
                        // Event types, alarm actions and event sources are grouped by link
                        // relation, one Item row per linked name; a relation with no links gives
                        // an empty group.
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Event_Types,
                            Properties = new ObservableCollection<PropertyViewModel>(alarmDefinitionInfo.ObjectLinks.Where(x => x.Relation == "EventTypes").Select(x => new PropertyViewModel
                            {
                                Property = Properties.Resources.Item,
                                Value = x.CommonName
                            }))
                        });
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Alarm_Actions,
                            Properties = new ObservableCollection<PropertyViewModel>(alarmDefinitionInfo.ObjectLinks.Where(x => x.Relation == "AlarmActions").Select(x => new PropertyViewModel
                            {
                                Property = Properties.Resources.Item,
                                Value = x.CommonName
                            }))
                        });
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Event_Sources,
                            Properties = new ObservableCollection<PropertyViewModel>(alarmDefinitionInfo.ObjectLinks.Where(x => x.Relation == "EventSources").Select(x => new PropertyViewModel
                            {
                                Property = Properties.Resources.Item,
                                Value = x.CommonName
                            }))
                        });
                        break;
                    case nameof(AreaAssignmentInfo):
                        var areaAssignmentInfoInfo = BsonSerializer.Deserialize<AreaAssignmentInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = areaAssignmentInfoInfo.CommonName });
                        break;
                    case nameof(AreaAuthorityInfo):
                        var areaAuthorityInfo = BsonSerializer.Deserialize<AreaAuthorityInfo>(bsonDocument);
                        // Area and authority are read from links by relation, each null when its
                        // link is missing.
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Area, Value = areaAuthorityInfo.ObjectLinks.SingleOrDefault(x => x.Relation == "BoschArea")?.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Authority, Value = areaAuthorityInfo.ObjectLinks.SingleOrDefault(x => x.Relation == "BoschAuthorityLevel")?.CommonName });
                        break;
                    case nameof(BadgeTypeInfo):
                        var badgeTypeInfo = BsonSerializer.Deserialize<BadgeTypeInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = badgeTypeInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Front_Border_Thickness, Value = badgeTypeInfo.FrontBorderThickness });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Front_Border_Brush, Value = badgeTypeInfo.FrontBorderBrush });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Back_Border_Thickness, Value = badgeTypeInfo.BackBorderThickness });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Back_Border_Brush, Value = badgeTypeInfo.BackBorderBrush });
                        // The expiry kind is Sliding when SlidingExpirySpan is set and Exact
                        // otherwise, and the rows after it depend on that choice.
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Assign_Expiry_Date, Value = badgeTypeInfo.SlidingExpirySpan != null ? Properties.Resources.Sliding_Expiry : Properties.Resources.Exact_Expiry });
                        if (badgeTypeInfo.SlidingExpirySpan != null)
                        {
                            // The cast applies to TotalDays before dividing, so whole days are
                            // split with 365-day years and the fraction dropped: 800 days gives 2
                            // years and 70 days, and 364.9 days gives 0 years and 364 days.
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Years, Value = (int)badgeTypeInfo.SlidingExpirySpan.Value.TotalDays / 365 });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Days, Value = (int)badgeTypeInfo.SlidingExpirySpan.Value.TotalDays % 365 });
                        }
                        else
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Date, Value = badgeTypeInfo.AbsoluteExpiryDate?.ToShortDateString() });
                        // Default access levels are the names of links with relation AccessLevel.
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Default_Access_Levels,
                            Properties = new ObservableCollection<PropertyViewModel>(badgeTypeInfo.ObjectLinks.Where(x => x.Relation == "AccessLevel").Select(x => new PropertyViewModel
                            {
                                Property = Properties.Resources.Item,
                                Value = x.CommonName
                            }))
                        });
                        break;
                    case nameof(BadgeTypeFieldInfo):
                        var badgeTypeFieldInfo = BsonSerializer.Deserialize<BadgeTypeFieldInfo>(bsonDocument);
                        // Enum values become resource strings; an alignment outside the three
                        // listed values shows None.
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Badge_Side, Value = badgeTypeFieldInfo.BadgeSide == BadgeSides.Front ? Properties.Resources.Front : Properties.Resources.Back });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Horizontal_Alignment, Value = badgeTypeFieldInfo.HorizontalAlignment == HorizontalAlignmentTypes.Left ? Properties.Resources.Left :
                                                                                            badgeTypeFieldInfo.HorizontalAlignment == HorizontalAlignmentTypes.Center ? Properties.Resources.Center :
                                                                                            badgeTypeFieldInfo.HorizontalAlignment == HorizontalAlignmentTypes.Right ? Properties.Resources.Right :
                                                                                            Properties.Resources.None });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Vertical_Alignment, Value = badgeTypeFieldInfo.VerticalAlignment == VerticalAlignmentTypes.Top ? Properties.Resources.Top :
                                                                                                        badgeTypeFieldInfo.VerticalAlignment == VerticalAlignmentTypes.Center ? Properties.Resources.Center :
                                                                                                        badgeTypeFieldInfo.VerticalAlignment == VerticalAlignmentTypes.Bottom ? Properties.Resources.Bottom :
                                                                                                        Properties.Resources.None });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.X, Value = badgeTypeFieldInfo.X });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Y, Value = badgeTypeFieldInfo.Y });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Z_Index, Value = badgeTypeFieldInfo.ZIndex });
                        // Null brush, colour, font and style values are shown as the defaults
                        // written in this case, so a before snapshot with null and an after
                        // snapshot with that default compare as equal.
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Border_Brush, Value = badgeTypeFieldInfo.BorderBrush ?? "Black" });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Border_Thickness, Value = badgeTypeFieldInfo.BorderThickness });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Opacity, Value = badgeTypeFieldInfo.Opacity });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Height, Value = badgeTypeFieldInfo.Height });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Width, Value = badgeTypeFieldInfo.Width });
                        // Text subclass rows. Insert(0) puts Text first, shifting Badge_Side to
                        // index 1, so Insert(2) lands Text_Alignment right after it: [Text,
                        // Badge_Side, Text_Alignment, Horizontal_Alignment, ...].
                        if (_tArray.Contains("BadgeTypeTextFieldInfo"))
                        {
                            var badgeTypeTextFieldInfo = BsonSerializer.Deserialize<BadgeTypeTextFieldInfo>(bsonDocument);
                            properties.Insert(0, new PropertyViewModel { Property = Properties.Resources.Text, Value = badgeTypeTextFieldInfo.Text });
                            properties.Insert(2, new PropertyViewModel { Property = Properties.Resources.Text_Alignment, Value = badgeTypeTextFieldInfo.TextAlignment ?? "Left" });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Auto_Size, Value = badgeTypeTextFieldInfo.AutoSize });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Color, Value = badgeTypeTextFieldInfo.Color ?? "Black" });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Font_Family, Value = badgeTypeTextFieldInfo.FontFamily ?? "Segoe UI" });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Font_Size, Value = badgeTypeTextFieldInfo.FontSize });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Font_Style, Value = badgeTypeTextFieldInfo.FontStyle ?? "Normal" });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Font_Weight, Value = badgeTypeTextFieldInfo.FontWeight ?? "Normal" });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Upper_Case, Value = badgeTypeTextFieldInfo.UpperCase });
                        }
                        break;
                    case nameof(BoschAreaInfo):
                        var boschAreaInfo = BsonSerializer.Deserialize<BoschAreaInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = boschAreaInfo.CommonName });
                        break;
                    case nameof(BoschAuthorityLevelInfo):
                        var boschAuthorityLevelInfo = BsonSerializer.Deserialize<BoschAuthorityLevelInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = boschAuthorityLevelInfo.CommonName });
                        break;
                    case nameof(BoschDeviceInfo):
                        var boschDeviceInfo = BsonSerializer.Deserialize<BoschDeviceInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = boschDeviceInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Type, Value = boschDeviceInfo.DeviceType });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Device_Number, Value = boschDeviceInfo.Index });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Bus, Value = boschDeviceInfo.Bus });
                        break;
                    case nameof(BoschDoorInfo):
                        var boschDoorInfo = BsonSerializer.Deserialize<BoschDoorInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = boschDoorInfo.CommonName });
                        break;
                    case nameof(BoschOutputInfo):
                        var boschOutputInfo = BsonSerializer.Deserialize<BoschOutputInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = boschOutputInfo.CommonName });
                        break;
                    case nameof(BoschPanelInfo):
                        var boschPanelInfo = BsonSerializer.Deserialize<BoschPanelInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = boschPanelInfo.CommonName });
                        // The service row reads the name of the link with relation BoschService,
                        // null when absent.
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Bosch_Service, Value = boschPanelInfo.ObjectLinks.SingleOrDefault(x => x.Relation == "BoschService")?.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.IP_Address, Value = boschPanelInfo.IpAddress });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Port, Value = boschPanelInfo.Port });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Password, Value = boschPanelInfo.PassCode });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Version, Value = boschPanelInfo.VersionNumber });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Time_Zone, Value = boschPanelInfo.TimeZone });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.User_Range, Value = boschPanelInfo.UserRange });
                        break;
                    case nameof(BoschPointInfo):
                        var boschPointInfo = BsonSerializer.Deserialize<BoschPointInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = boschPointInfo.CommonName });
                        break;
                    case nameof(BoschServiceInfo):
                        var boschServiceInfo = BsonSerializer.Deserialize<BoschServiceInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = boschServiceInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Serial_Number, Value = boschServiceInfo.SerialNumber });
                        break;
                    case nameof(BoschSkedInfo):
                        var boschSkedInfo = BsonSerializer.Deserialize<BoschSkedInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = boschSkedInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Sked_Number, Value = boschSkedInfo.Index });
                        break;
                    case nameof(BoschUserInfo):
                        var boschUserInfo = BsonSerializer.Deserialize<BoschUserInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Username, Value = boschUserInfo.UserName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.User_Number, Value = boschUserInfo.Index });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.User_Group, Value = boschUserInfo.UserWindowGroup });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Passcode, Value = boschUserInfo.PassCode });
                        break;
                    case nameof(CameraInfo):
                        var cameraInfo = BsonSerializer.Deserialize<CameraInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = cameraInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Pre_Seconds, Value = cameraInfo.PreEventDeafult });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Post_Seconds, Value = cameraInfo.PostEventDefault });
                        break;
                    // Active is the inverse of IsDisabled, so a disabled assignment shows false.
                    case nameof(CardAssignmentInfo):
                        var cardAssignmentInfo = BsonSerializer.Deserialize<CardAssignmentInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Card_Number, Value = cardAssignmentInfo.DisplayCardNumber });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Encoded_Card_Number, Value = cardAssignmentInfo.EncodedCardNumber });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Active_On, Value = cardAssignmentInfo.ActiveOn });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Expires_On, Value = cardAssignmentInfo.ExpiresOn });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Active, Value = !cardAssignmentInfo.IsDisabled });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Note, Value = cardAssignmentInfo.Note });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Anti_Passback_Exempt, Value = cardAssignmentInfo.AntiPassbackExempt });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.PIN_Exempt, Value = cardAssignmentInfo.PinExempt });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Extended_Access, Value = cardAssignmentInfo.ExtendedAccess });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Manager_Level, Value = cardAssignmentInfo.ManagerLevel });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Max_Use_Limit, Value = cardAssignmentInfo.OriginalUseCount });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Current_Use_Count, Value = cardAssignmentInfo.CurrentUseCount });
                        break;
                    // MagneticFormat picks the row set: standard formats show bit length and a
                    // parity group, magnetic ones show minimum digits and, under the
                    // maximum-digits label, NumberOfBits. The card number, facility code and issue
                    // code groups follow in both cases.
                    case nameof(CardFormatInfo):
                        var cardFormatInfo = BsonSerializer.Deserialize<CardFormatInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = cardFormatInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Card_Format_Type, Value = cardFormatInfo.MagneticFormat ? "Magnetic Stripe" : "Standard" });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Facility_Code, Value = cardFormatInfo.FacilityCode });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Card_Number_Offset, Value = cardFormatInfo.Offset });
                        if (!cardFormatInfo.MagneticFormat)
                        {
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Card_Format_Bit_Length, Value = cardFormatInfo.NumberOfBits });
                            properties.Add(new PropertyViewModel
                            {
                                Property = Properties.Resources.Parity_Bits_Formatting,
                                Properties = new ObservableCollection<PropertyViewModel>(new PropertyViewModel[]
                                {
                                new PropertyViewModel { Property = Properties.Resources.Even_Parity_Starting_Bit, Value = cardFormatInfo.EvenParityBitsStartingAt },
                                new PropertyViewModel { Property = Properties.Resources.Even_Parity_Bit_Length, Value = cardFormatInfo.EvenParityBitsLength },
                                new PropertyViewModel { Property = Properties.Resources.Odd_Parity_Starting_Bit, Value = cardFormatInfo.OddParityBitsStartingAt },
                                new PropertyViewModel { Property = Properties.Resources.Odd_Parity_Bit_Length, Value = cardFormatInfo.OddParityBitsLength }
                                })
                            });
                        }
                        else
                        {
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Min_Number_of_Digits, Value = cardFormatInfo.MinCardNumberDigits });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Max_Number_of_Digits, Value = cardFormatInfo.NumberOfBits });
                        }
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Card_Number_Formatting,
                            Properties = new ObservableCollection<PropertyViewModel>(new PropertyViewModel[]
                            {
                                new PropertyViewModel { Property = Properties.Resources.Starting_Bit, Value = cardFormatInfo.CardNumberStartingAt },
                                new PropertyViewModel { Property = Properties.Resources.Bit_Length, Value = cardFormatInfo.CardNumberLength }
                            })
                        });
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Facility_Code_Formatting,
                            Properties = new ObservableCollection<PropertyViewModel>(new PropertyViewModel[]
                            {
                                new PropertyViewModel { Property = Properties.Resources.Starting_Bit, Value = cardFormatInfo.FacilityCodeStartingAt },
                                new PropertyViewModel { Property = Properties.Resources.Bit_Length, Value = cardFormatInfo.FacilityCodeLength }
                            })
                        });
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Issue_Code_Formatting,
                            Properties = new ObservableCollection<PropertyViewModel>(new PropertyViewModel[]
                            {
                                new PropertyViewModel { Property = Properties.Resources.Starting_Bit, Value = cardFormatInfo.IssueCodeStartingAt },
                                new PropertyViewModel { Property = Properties.Resources.Bit_Length, Value = cardFormatInfo.IssueCodeLength }
                            })
                        });
                        break;
                    case nameof(ElevatorAccessLevelInfo):
                        var elevatorAccessLevelInfo = BsonSerializer.Deserialize<ElevatorAccessLevelInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = elevatorAccessLevelInfo.CommonName });
                        break;
                    case nameof(EmailAddressInfo):
                        var emailAddressInfo = BsonSerializer.Deserialize<EmailAddressInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Email, Value = emailAddressInfo.MailTo });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Type, Value = emailAddressInfo.Type });
                        break;
                    case nameof(ExecuteProcedureActionInfo):
                        var executeProcedureActionInfo = BsonSerializer.Deserialize<ExecuteProcedureActionInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = executeProcedureActionInfo.CommonName });
                        // Procedures are the names of links with relation Procedure.
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Procedures,
                            Properties = new ObservableCollection<PropertyViewModel>(executeProcedureActionInfo.ObjectLinks.Where(x => x.Relation == "Procedure").Select(x => new PropertyViewModel
                            {
                                Property = Properties.Resources.Item,
                                Value = x.CommonName
                            }))
                        });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Is_Enabled, Value = executeProcedureActionInfo.IsEnabled });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Logged, Value = executeProcedureActionInfo.Logged });
                        break;
                    case nameof(FloorplanInfo):
                        var floorplanInfo = BsonSerializer.Deserialize<FloorplanInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = floorplanInfo.CommonName });
                        break;
                    // The base item is read first for its links and coordinates; hardware and
                    // label subclasses add their rows before the common Floorplan, X and Y rows.
                    // The hardware and floorplan rows show linked object keys, not names.
                    case nameof(FloorplanItemInfo):
                        FloorplanItemInfo floorplanItemInfo = BsonSerializer.Deserialize<FloorplanItemInfo>(bsonDocument);

                        if (_tArray.Contains("FloorplanHardwareItemInfo"))
                        {
                            var floorplanHardwareItemInfo = BsonSerializer.Deserialize<FloorplanHardwareItemInfo>(bsonDocument);
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Hardware_Type, Value = floorplanHardwareItemInfo.HardwareType });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Hardware, Value = floorplanHardwareItemInfo.ObjectLinks.SingleOrDefault(x => x.Relation == "Hardware")?.LinkedObjectKey });
                        }
                        if (_tArray.Contains("FloorplanLabelItemInfo"))
                        {
                            var floorplanLabelItemInfo = BsonSerializer.Deserialize<FloorplanLabelItemInfo>(bsonDocument);
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = floorplanLabelItemInfo.CommonName });
                        }
                        // Any guards the Single below, which would throw on no match; two
                        // FloorplanLink links still throw.
                        if (floorplanItemInfo.ObjectLinks.Any(x => x.Relation == "FloorplanLink"))
                        {
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Floorplan, Value = floorplanItemInfo.ObjectLinks.Single(x => x.Relation == "FloorplanLink").LinkedObjectKey });
                        }
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.X, Value = floorplanItemInfo.X });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Y, Value = floorplanItemInfo.Y });
                        break;
                    // The inner switch on TypeName deserializes Values to a model per known type
                    // name; any other name leaves only the display-name row.
                    case nameof(GenericInfo):
                        var genericInfo = BsonSerializer.Deserialize<GenericInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = genericInfo.CommonName });
                        switch (genericInfo.TypeName)
                        {
                            case "AlarmPriorityDefault":
                                var alarmPriorityDefaultModel = BsonSerializer.Deserialize<AlarmPriorityDefaultModel>(genericInfo.Values);
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Priority, Value = alarmPriorityDefaultModel.Priority });
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Color, Value = alarmPriorityDefaultModel.Color });
                                break;
                            // Contact and alternate contact come from links, each null when its
                            // link is missing.
                            case "Company":
                                var companyModel = BsonSerializer.Deserialize<CompanyModel>(genericInfo.Values);
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Contact, Value = genericInfo.ObjectLinks.SingleOrDefault(x => x.Relation == "Contact")?.CommonName });
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Alternate_Contact, Value = genericInfo.ObjectLinks.SingleOrDefault(x => x.Relation == "AlternateContact")?.CommonName });
                                break;
                            case "CustomForm":
                                var customFormModel = BsonSerializer.Deserialize<CustomFormModel>(genericInfo.Values);
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Editor, Value = customFormModel.Editor });
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Application_Name, Value = customFormModel.ApplicationName });
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Naming_Convention, Value = customFormModel.NamingConvention });
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.XML_Layout, Value = customFormModel.XmlLayout });
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Publish_On_Event, Value = genericInfo.ShouldPublishUpdateEvents });
                                break;
                            // Manager rows come from links; the other rows come from the
                            // deserialized ProjectModel.
                            case "Project":
                                var projectModel = BsonSerializer.Deserialize<ProjectModel>(genericInfo.Values);
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Manager, Value = genericInfo.ObjectLinks.SingleOrDefault(x => x.Relation == "Manager")?.CommonName });
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Alternate_Manager, Value = genericInfo.ObjectLinks.SingleOrDefault(x => x.Relation == "AlternateManager")?.CommonName });
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Purchase_Order_Quote, Value = projectModel.PurchaseOrder });
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Location, Value = projectModel.Location });
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Start_Date, Value = projectModel.StartDate });
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.End_Date, Value = projectModel.EndDate });
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Morning, Value = projectModel.Morning });
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Afternoon, Value = projectModel.Afternoon });
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Evening, Value = projectModel.Evening });
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Weekends, Value = projectModel.Weekends });
                                break;
                            case "View":
                                var viewModel = BsonSerializer.Deserialize<View>(genericInfo.Values);
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Pre_Seconds, Value = viewModel.PreEventDefault });
                                properties.Add(new PropertyViewModel { Property = Properties.Resources.Post_Seconds, Value = viewModel.PostEventDefault });
                                break;
                        }
                        break;
                    case nameof(GroupInfo):
                        var groupInfo = BsonSerializer.Deserialize<GroupInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = groupInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Description, Value = groupInfo.Description });
                        break;
                    case nameof(HgProcedureInfo):
                        var hgProcedureInfo = BsonSerializer.Deserialize<HgProcedureInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = hgProcedureInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Controller, Value = hgProcedureInfo.ObjectLinks.SingleOrDefault(x => x.Relation == "Controller")?.CommonName });
                        break;
                    case nameof(HgTriggerInfo):
                        // EventTrigger must be non-null here, since its source type and name are
                        // read directly.
                        var hgTriggerInfo = BsonSerializer.Deserialize<HgTriggerInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = hgTriggerInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Source_Type, Value = hgTriggerInfo.EventTrigger.SourceType });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Event, Value = hgTriggerInfo.EventTrigger.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Schedule, Value = hgTriggerInfo.ObjectLinks.SingleOrDefault(x => x.Relation == "Schedule")?.CommonName });
                        break;
                    case nameof(HolidayInfo):
                        var holidayInfo = BsonSerializer.Deserialize<HolidayInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = holidayInfo.CommonName });
                        // Each holiday duration becomes an Item row holding its name, start and
                        // end.
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Holiday_Durations,
                            Properties = new ObservableCollection<PropertyViewModel>(holidayInfo.HolidayDurations.Select(x => new PropertyViewModel
                            {
                                Property = Properties.Resources.Item,
                                Properties = new ObservableCollection<PropertyViewModel>(new PropertyViewModel[]
                                {
                                    new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = x.CommonName },
                                    new PropertyViewModel { Property = Properties.Resources.Start_Date, Value = x.StartingOn },
                                    new PropertyViewModel { Property = Properties.Resources.End_Date, Value = x.EndingOn }
                                })
                            }))
                        });
                        break;
                    case nameof(LdapAgentInfo):
                        var ldapAgentInfo = BsonSerializer.Deserialize<LdapAgentInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = ldapAgentInfo.CommonName });
                        // LDAP queries are the names of links with relation LdapQuery.
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.LDAP_Queries,
                            Properties = new ObservableCollection<PropertyViewModel>(ldapAgentInfo.ObjectLinks.Where(x => x.Relation == "LdapQuery").Select(x => new PropertyViewModel
                            {
                                Property = Properties.Resources.Item,
                                Value = x.CommonName
                            }))
                        });
                        break;
                    case nameof(LdapQueryInfo):
                        var ldapQueryInfo = BsonSerializer.Deserialize<LdapQueryInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = ldapQueryInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Host_Name, Value = ldapQueryInfo.HostName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Bind_Path, Value = ldapQueryInfo.BindPath });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Port, Value = ldapQueryInfo.Port });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Use_SSL, Value = ldapQueryInfo.UseSsl });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Username, Value = ldapQueryInfo.UserName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Password, Value = ldapQueryInfo.Password });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Frequency, Value = ldapQueryInfo.Frequency });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Query, Value = ldapQueryInfo.Query });
                        break;
                    // The certificate is XML; the contact groups and feature rows come from its
                    // LicenseAttributes and ProductFeatures elements, whose values hold JSON.
                    case nameof(LicenseInfo):
                        var licenseInfo = BsonSerializer.Deserialize<LicenseInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = licenseInfo.CommonName });
                        var licenseDocument = XDocument.Parse(licenseInfo.Certificate);
                        // Attributes named LicensedBy are JSON-decoded to ContactModel;
                        // SingleOrDefault gives null when there is none, which skips the reseller
                        // group, and throws when there are two.
                        var value = licenseDocument.Root.Element("LicenseAttributes").Elements("Attribute").Where(x => x.Attribute("name").Value == "LicensedBy").Select(x => JsonConvert.DeserializeObject<ContactModel>(x.Value)).SingleOrDefault();
                        if (value != null)
                        {
                            properties.Add(new PropertyViewModel
                            {
                                Property = Properties.Resources.Value_Added_Reseller_Information,
                                Properties = new ObservableCollection<PropertyViewModel>(new PropertyViewModel[]
                                {
                                    new PropertyViewModel { Property = Properties.Resources.Company_Name, Value = value.CompanyName },
                                    new PropertyViewModel { Property = Properties.Resources.Phone_Number, Value = value.PhoneNumber },
                                    new PropertyViewModel { Property = Properties.Resources.Email_Address, Value = value.EmailAddress },
                                    new PropertyViewModel { Property = Properties.Resources.Street, Value = value.MailingAddress.Street },
                                    new PropertyViewModel { Property = Properties.Resources.City, Value = value.MailingAddress.City },
                                    new PropertyViewModel { Property = Properties.Resources.State_Province, Value = value.MailingAddress.Province },
                                    new PropertyViewModel { Property = Properties.Resources.Zip_Postal_Code, Value = value.MailingAddress.PostalCode },
                                    new PropertyViewModel { Property = Properties.Resources.Country, Value = value.MailingAddress.Country }
                                })
                            });
                        }
                        // Same lookup for Licensee, shown as the client group.
                        var value1 = licenseDocument.Root.Element("LicenseAttributes").Elements("Attribute").Where(x => x.Attribute("name").Value == "Licensee").Select(x => JsonConvert.DeserializeObject<ContactModel>(x.Value)).SingleOrDefault();
                        if (value1 != null)
                        {
                            properties.Add(new PropertyViewModel
                            {
                                Property = Properties.Resources.Client_Information,
                                Properties = new ObservableCollection<PropertyViewModel>(new PropertyViewModel[]
                                {
                                    new PropertyViewModel { Property = Properties.Resources.Company_Name, Value = value1.CompanyName },
                                    new PropertyViewModel { Property = Properties.Resources.Phone_Number, Value = value1.PhoneNumber },
                                    new PropertyViewModel { Property = Properties.Resources.Email_Address, Value = value1.EmailAddress },
                                    new PropertyViewModel { Property = Properties.Resources.Street, Value = value1.MailingAddress.Street },
                                    new PropertyViewModel { Property = Properties.Resources.City, Value = value1.MailingAddress.City },
                                    new PropertyViewModel { Property = Properties.Resources.State_Province, Value = value1.MailingAddress.Province },
                                    new PropertyViewModel { Property = Properties.Resources.Zip_Postal_Code, Value = value1.MailingAddress.PostalCode },
                                    new PropertyViewModel { Property = Properties.Resources.Country, Value = value1.MailingAddress.Country }
                                })
                            });
                        }
                        // value2 is a lazy query: each Any and SingleOrDefault below walks the
                        // Feature elements and decodes their JSON again.
                        var value2 = licenseDocument.Root.Element("ProductFeatures").Elements("Feature").Select(x => JsonConvert.DeserializeObject<LicenseComponentModel>(x.Value));
                        if (value2 != null)
                        {
                            // Instance type precedence: Standard (including demo-to-standard),
                            // then Enterprise, then Demo, then VAR, else None; a licence holding
                            // both a standard and an enterprise code shows Standard.
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Instance_Type, Value = value2.Any(x => x.PrivateProductCode == "STANDARDInstance" || x.PrivateProductCode == "DEMOtoSTANDARDInstance") ? Properties.Resources.Standard : value2.Any(x => x.PrivateProductCode == "ENTERPRISEInstance" || x.PrivateProductCode == "DEMOtoENTERPRISEInstance") ? Properties.Resources.Enterprise : value2.Any(x => x.PrivateProductCode == "DEMOInstance") ? Properties.Resources.Demo : value2.Any(x => x.PrivateProductCode == "VARInstance") ? Properties.Resources.VAR : Properties.Resources.None });
                            // Counts fall back to 0 when the feature is absent; the flag rows that
                            // follow count as on only when CurrentValue is exactly 1, so 2 shows
                            // false.
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Readers, Value = value2.SingleOrDefault(x => x.PrivateProductCode == "HostedReader")?.CurrentValue ?? 0 });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Cameras, Value = value2.SingleOrDefault(x => x.PrivateProductCode == "HostedCamera")?.CurrentValue ?? 0 });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Panels, Value = value2.SingleOrDefault(x => x.PrivateProductCode == "HostedBoschPanel")?.CurrentValue ?? 0 });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Shared_Instances, Value = value2.SingleOrDefault(x => x.PrivateProductCode == "SharedInstance")?.CurrentValue ?? 0 });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Badge_Printing, Value = value2.Any(x => x.PrivateProductCode == "BadgePrinting" && x.CurrentValue == 1) });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.LDAP_Integration, Value = value2.Any(x => x.PrivateProductCode == "LDAPIntegration" && x.CurrentValue == 1) });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Visitor_Management, Value = value2.Any(x => x.PrivateProductCode == "VisitorManagement" && x.CurrentValue == 1) });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Custom_Forms, Value = value2.Any(x => x.PrivateProductCode == "CustomForms" && x.CurrentValue == 1) });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Mobile_Access, Value = value2.Any(x => x.PrivateProductCode == "MobileAccess" && x.CurrentValue == 1) });
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.HTML_Access, Value = value2.Any(x => x.PrivateProductCode == "HTMLAccess" && x.CurrentValue == 1) });
                        }
                        break;
                    case nameof(LocalAreaInfo):
                        var localAreaInfo = BsonSerializer.Deserialize<LocalAreaInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = localAreaInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Air_Lock, Value = localAreaInfo.IsAirLock });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Enabled, Value = localAreaInfo.IsEnabled });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Two_Person_Rule, Value = localAreaInfo.IsMultipleOccupancy });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Log_Count_Down, Value = localAreaInfo.LogCountDown });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Log_Count_Up, Value = localAreaInfo.LogCountUp });
                        // MaximumOccupancy -1 marks unlimited: Unlimited shows true and Maximum
                        // shows 0. Any other value, including 0, shows as a limit with Unlimited
                        // false.
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Unlimited_Occupants, Value = localAreaInfo.MaximumOccupancy == -1 });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Maximum_Occupancy, Value = localAreaInfo.MaximumOccupancy != -1 ? localAreaInfo.MaximumOccupancy : 0 });
                        break;
                    case nameof(MailingAddressInfo):
                        var mailingAddressInfo = BsonSerializer.Deserialize<MailingAddressInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Street, Value = mailingAddressInfo.Street });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.City, Value = mailingAddressInfo.City });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.State_Province, Value = mailingAddressInfo.Province });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Zip_Postal_Code, Value = mailingAddressInfo.PostalCode });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Country, Value = mailingAddressInfo.Country });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Type, Value = mailingAddressInfo.Type });
                        break;
                    case nameof(MessageTemplateInfo):
                        var messageTemplateInfo = BsonSerializer.Deserialize<MessageTemplateInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = messageTemplateInfo.CommonName });
                        // The label depends on IsHtml; the value is Template in both cases.
                        if (!messageTemplateInfo.IsHtml)
                        {
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Message, Value = messageTemplateInfo.Template });
                        }
                        else
                        {
                            properties.Add(new PropertyViewModel { Property = Properties.Resources.Document, Value = messageTemplateInfo.Template });
                        }
                        break;
                    case nameof(DorveviaControllerInfo):
                        var dorveviaControllerInfo = BsonSerializer.Deserialize<DorveviaControllerInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = dorveviaControllerInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Mac_Address, Value = dorveviaControllerInfo.MacAddress });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Time_Zone, Value = dorveviaControllerInfo.TimeZone });
                        // Each active port becomes an Item whose display name is the Port
                        // resource, a space and the driver number, such as the Port label and 2
                        // for driver number 2, with its baud rate beside it.
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Active_Ports,
                            Properties = new ObservableCollection<PropertyViewModel>(dorveviaControllerInfo.ActivePorts.Select(x => new PropertyViewModel
                            {
                                Property = Properties.Resources.Item,
                                Properties = new ObservableCollection<PropertyViewModel>(new PropertyViewModel[]
                                {
                                    new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = string.Format("{0} {1}", Properties.Resources.Port, x.DriverNumber) },
                                    new PropertyViewModel { Property = Properties.Resources.Baud_Rate, Value = x.BaudRate }
                                })
                            }))
                        });
                        break;
                    case nameof(DorveviaDownstreamInfo):
                        var dorveviaDownstreamInfo = BsonSerializer.Deserialize<DorveviaDownstreamInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = dorveviaDownstreamInfo.CommonName });
                        break;
                    case nameof(DorveviaInputInfo):
                        var dorveviaInputInfo = BsonSerializer.Deserialize<DorveviaInputInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = dorveviaInputInfo.CommonName });
                        // Address shows SioIndex, here and in the output and reader cases below.
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Address, Value = dorveviaInputInfo.SioIndex });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Behaviour, Value = dorveviaInputInfo.Behaviour });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Debounce, Value = dorveviaInputInfo.Debounce });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Entry_Delay, Value = dorveviaInputInfo.EntryDelay });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Exit_Delay, Value = dorveviaInputInfo.ExitDelay });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Latch_Mode, Value = dorveviaInputInfo.LatchMode });
                        break;
                    case nameof(DorveviaOutputInfo):
                        var dorveviaOutputInfo = BsonSerializer.Deserialize<DorveviaOutputInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = dorveviaOutputInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Address, Value = dorveviaOutputInfo.SioIndex });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Activation_Time, Value = dorveviaOutputInfo.ActivationTime });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Mode, Value = dorveviaOutputInfo.Mode });
                        break;
                    case nameof(DorveviaReaderInfo):
                        var dorveviaReaderInfo = BsonSerializer.Deserialize<DorveviaReaderInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = dorveviaReaderInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Address, Value = dorveviaReaderInfo.SioIndex });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Enable_Host_Check_Before_Grant, Value = dorveviaReaderInfo.EnableHostCheckBeforeGrant });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Host_Check_Default_Is_Grant, Value = dorveviaReaderInfo.HostCheckDefaultIsGrant });
                        // The two access-method values are computed by GlobalContext from the
                        // reader snapshot.
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Online_Access_Method, Value = GlobalContext.GetOnlineAccessMethod(dorveviaReaderInfo) });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Offline_Access_Method, Value = GlobalContext.GetOfflineAccessMethod(dorveviaReaderInfo) });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Reader_Type, Value = dorveviaReaderInfo.DorveviaReaderType });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Keypad_Type, Value = dorveviaReaderInfo.DorveviaKeypadType });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Extended_Grant_Access_Time, Value = dorveviaReaderInfo.ExtendedGrantAccessTime });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Normal_Grant_Access_Time, Value = dorveviaReaderInfo.NormalGrantAccessTime });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Assume_Door_Used, Value = dorveviaReaderInfo.AssumeDoorUsed });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Two_Card_Control, Value = dorveviaReaderInfo.TwoCardControl });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Anti_Passback, Value = dorveviaReaderInfo.DorveviaAntiPassbackType });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Anti_Passback_Timeout, Value = dorveviaReaderInfo.AntiPassbackTimeout });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Door_Held_Time, Value = dorveviaReaderInfo.DoorHeldTime });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Door_Pre_Held_Time, Value = dorveviaReaderInfo.DoorPreHeldTime });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Rex_Unlock_Door, Value = dorveviaReaderInfo.RexUnlockDoor });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Record_Rex_Events, Value = dorveviaReaderInfo.RecordRexEvents });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Use_Strike_Follower, Value = dorveviaReaderInfo.UseStrikeFollower });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Strike_Follower_Delay, Value = dorveviaReaderInfo.StrikeFollowerDelay });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Strike_Follower_Pulse, Value = dorveviaReaderInfo.StrikeFollowerPulse });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Turnstile_Mode, Value = dorveviaReaderInfo.IsTurnstile });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Elevator_Type, Value = dorveviaReaderInfo.ElevatorType });
                        // Elevator downstream rows read linked names by relation, null when a link
                        // is missing.
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Elevator_Input_Downstream, Value = dorveviaReaderInfo.ObjectLinks.SingleOrDefault(x => x.Relation == "ElevatorInputDownstream")?.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Elevator_Output_Downstream, Value = dorveviaReaderInfo.ObjectLinks.SingleOrDefault(x => x.Relation == "ElevatorOutputDownstream")?.CommonName });
                        break;
                    case nameof(MetadataItem):
                        var metadataItem = BsonSerializer.Deserialize<MetadataItem>(bsonDocument);
                        // The row label is the item's Application value itself rather than a
                        // resource, and the value is Values as stored.
                        properties.Add(new PropertyViewModel { Property = metadataItem.Application, Value = metadataItem.Values });
                        break;
                    case nameof(NoteInfo):
                        var noteInfo = BsonSerializer.Deserialize<NoteInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Note, Value = noteInfo.NoteText });
                        break;
                    case nameof(NotificationActionInfo):
                        var notificationActionInfo = BsonSerializer.Deserialize<NotificationActionInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = notificationActionInfo.CommonName });
                        // Both template rows read the same MessageTemplate link and show its name
                        // only when their send flag is set, null otherwise.
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Email_Template, Value = notificationActionInfo.SendEmail ? notificationActionInfo.ObjectLinks.SingleOrDefault(x => x.Relation == "MessageTemplate")?.CommonName : null });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Send_Email, Value = notificationActionInfo.SendEmail });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.SMS_Template, Value = notificationActionInfo.SendSms ? notificationActionInfo.ObjectLinks.SingleOrDefault(x => x.Relation == "MessageTemplate")?.CommonName : null });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Send_SMS, Value = notificationActionInfo.SendSms });
                        // Recipients are the names of links with relation Person.
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Recipients,
                            Properties = new ObservableCollection<PropertyViewModel>(notificationActionInfo.ObjectLinks.Where(x => x.Relation == "Person").Select(x => new PropertyViewModel
                            {
                                Property = Properties.Resources.Item,
                                Value = x.CommonName
                            }))
                        });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Is_Enabled, Value = notificationActionInfo.IsEnabled });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Logged, Value = notificationActionInfo.Logged });
                        break;
                    case nameof(OperationRightInfo):
                        var operationRightInfo = BsonSerializer.Deserialize<OperationRightInfo>(bsonDocument);
                        // System "*" is shown as the All_Types resource; the same text labels the
                        // group row below.
                        var systemName = operationRightInfo.System == "*" ? Properties.Resources.All_Types : operationRightInfo.System;
                        var operationRightInfoObjectLink = operationRightInfo.ObjectLinks?.Where(x => x?.Relation == "Credential").Select(y => y.CommonName).FirstOrDefault();
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Type, Value = systemName });
                        // The group holds the grant type and the actions joined with commas by
                        // ActionsDeserializer.
                        properties.Add(new PropertyViewModel
                        {
                            Property = systemName, Value = null, Properties = new ObservableCollection<PropertyViewModel>(new PropertyViewModel[]
                        {
                        new PropertyViewModel { Property = Properties.Resources.Grant_Type, Value = operationRightInfo.GrantType },
                        new PropertyViewModel { Property = Properties.Resources.Permissions, Value = this.ActionsDeserializer(operationRightInfo.Actions) }
                        })
                        });
                        break;
                    case nameof(PersonInfo):
                        var personInfo = BsonSerializer.Deserialize<PersonInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = personInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.First_Name, Value = personInfo.GivenName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Last_Name, Value = personInfo.Surname });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Badge_Type, Value = personInfo.ObjectLinks.SingleOrDefault(x => x.Relation == "BadgeType")?.CommonName });
                        // Visitor classification is read from the Metadata entry for Visitor,
                        // JSON-decoded as VisitorModel, and is Normal when Metadata is null or has
                        // no such entry; Single throws if two entries match.
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Visitor_Classification, Value = personInfo.Metadata?.Any(x => x.Application == "Visitor") == true ? JsonConvert.DeserializeObject<VisitorModel>(personInfo.Metadata.Single(x => x.Application == "Visitor").Values).VisitorClassification : VisitorClassificationType.Normal });
                        // Addresses is split by runtime type with OfType into phone, email and
                        // mailing groups, so each group lists only entries of its own type.
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Phone_Numbers,
                            Properties = new ObservableCollection<PropertyViewModel>(personInfo.Addresses.OfType<PhoneInfo>().Select(x => new PropertyViewModel
                            {
                                Property = Properties.Resources.Item,
                                Properties = new ObservableCollection<PropertyViewModel>(new PropertyViewModel[]
                                {
                                    new PropertyViewModel { Property = Properties.Resources.Number, Value = x.Number },
                                    new PropertyViewModel { Property = Properties.Resources.Type, Value = x.Type }
                                })
                            }))
                        });
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Email_Addresses,
                            Properties = new ObservableCollection<PropertyViewModel>(personInfo.Addresses.OfType<EmailAddressInfo>().Select(x => new PropertyViewModel
                            {
                                Property = Properties.Resources.Item,
                                Properties = new ObservableCollection<PropertyViewModel>(new PropertyViewModel[]
                                {
                                    new PropertyViewModel { Property = Properties.Resources.Email, Value = x.MailTo },
                                    new PropertyViewModel { Property = Properties.Resources.Type, Value = x.Type }
                                })
                            }))
                        });
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Mailing_Addresses,
                            Properties = new ObservableCollection<PropertyViewModel>(personInfo.Addresses.OfType<MailingAddressInfo>().Select(x => new PropertyViewModel
                            {
                                Property = Properties.Resources.Item,
                                Properties = new ObservableCollection<PropertyViewModel>(new PropertyViewModel[]
                                {
                                    new PropertyViewModel { Property = Properties.Resources.Street, Value = x.Street },
                                    new PropertyViewModel { Property = Properties.Resources.City, Value = x.City },
                                    new PropertyViewModel { Property = Properties.Resources.State_Province, Value = x.Province },
                                    new PropertyViewModel { Property = Properties.Resources.Zip_Postal_Code, Value = x.PostalCode },
                                    new PropertyViewModel { Property = Properties.Resources.Country, Value = x.Country },
                                    new PropertyViewModel { Property = Properties.Resources.Type, Value = x.Type }
                                })
                            }))
                        });
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Access_Levels,
                            Properties = new ObservableCollection<PropertyViewModel>(personInfo.ObjectLinks.Where(x => x.Relation == "AccessLevel").Select(x => new PropertyViewModel
                            {
                                Property = Properties.Resources.Item,
                                Value = x.CommonName
                            }))
                        });
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Area_Assignments,
                            Properties = new ObservableCollection<PropertyViewModel>(personInfo.ObjectLinks.Where(x => x.Relation == "AreaAssignment").Select(x => new PropertyViewModel
                            {
                                Property = Properties.Resources.Item,
                                Value = x.CommonName
                            }))
                        });
                        // Null Notes gives an empty group rather than no row.
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Notes,
                            Properties = personInfo.Notes != null ? new ObservableCollection<PropertyViewModel>(personInfo.Notes.Select(x => new PropertyViewModel
                            {
                                Property = Properties.Resources.Item,
                                Value = x.NoteText
                            })) : new ObservableCollection<PropertyViewModel>()
                        });
                        // Each card assignment repeats the rows of the CardAssignmentInfo case,
                        // with Active again the inverse of IsDisabled.
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Card_Assignments,
                            Properties = new ObservableCollection<PropertyViewModel>(personInfo.CardAssignments.Select(x => new PropertyViewModel
                            {
                                Property = Properties.Resources.Item,
                                Properties = new ObservableCollection<PropertyViewModel>(new PropertyViewModel[]
                                {
                                    new PropertyViewModel { Property = Properties.Resources.Display_Card_Number, Value = x.DisplayCardNumber },
                                    new PropertyViewModel { Property = Properties.Resources.Encoded_Card_Number, Value = x.EncodedCardNumber },
                                    new PropertyViewModel { Property = Properties.Resources.Active_On, Value = x.ActiveOn },
                                    new PropertyViewModel { Property = Properties.Resources.Expires_On, Value = x.ExpiresOn },
                                    new PropertyViewModel { Property = Properties.Resources.Active, Value = !x.IsDisabled },
                                    new PropertyViewModel { Property = Properties.Resources.Note, Value = x.Note },
                                    new PropertyViewModel { Property = Properties.Resources.Anti_Passback_Exempt, Value = x.AntiPassbackExempt },
                                    new PropertyViewModel { Property = Properties.Resources.PIN_Exempt, Value = x.PinExempt },
                                    new PropertyViewModel { Property = Properties.Resources.Extended_Access, Value = x.ExtendedAccess },
                                    new PropertyViewModel { Property = Properties.Resources.Manager_Level, Value = x.ManagerLevel },
                                    new PropertyViewModel { Property = Properties.Resources.Max_Use_Limit, Value = x.OriginalUseCount },
                                    new PropertyViewModel { Property = Properties.Resources.Current_Use_Count, Value = x.CurrentUseCount }
                                })
                            }))
                        });
                        break;
                    case nameof(PhoneInfo):
                        var phoneInfo = BsonSerializer.Deserialize<PhoneInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Number, Value = phoneInfo.Number });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Type, Value = phoneInfo.Type });
                        break;
                    case nameof(ScheduleInfo):
                        var scheduleInfo = BsonSerializer.Deserialize<ScheduleInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = scheduleInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.One_Off_Date, Value = scheduleInfo.OneOffDate?.ToShortDateString() });
                        // Each day is ANDed with DayMask and any nonzero result is true. Times are
                        // added to new DateTime(), midnight of year 1, only to format them, so the
                        // end wraps past midnight: a 22:00 start with a 4-hour duration shows the
                        // short-time form of 02:00.
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Schedule_Durations,
                            Properties = new ObservableCollection<PropertyViewModel>(scheduleInfo.ScheduleDurations.Select(x => new PropertyViewModel
                            {
                                Property = Properties.Resources.Item,
                                Properties = new ObservableCollection<PropertyViewModel>(new PropertyViewModel[]
                                {
                                    new PropertyViewModel { Property = Properties.Resources.Sunday, Value = Convert.ToBoolean((int)ScheduleDays.Sunday & x.DayMask) },
                                    new PropertyViewModel { Property = Properties.Resources.Monday, Value = Convert.ToBoolean((int)ScheduleDays.Monday & x.DayMask) },
                                    new PropertyViewModel { Property = Properties.Resources.Tuesday, Value = Convert.ToBoolean((int)ScheduleDays.Tuesday & x.DayMask) },
                                    new PropertyViewModel { Property = Properties.Resources.Wednesday, Value = Convert.ToBoolean((int)ScheduleDays.Wednesday & x.DayMask) },
                                    new PropertyViewModel { Property = Properties.Resources.Thursday, Value = Convert.ToBoolean((int)ScheduleDays.Thursday & x.DayMask) },
                                    new PropertyViewModel { Property = Properties.Resources.Friday, Value = Convert.ToBoolean((int)ScheduleDays.Friday & x.DayMask) },
                                    new PropertyViewModel { Property = Properties.Resources.Saturday, Value = Convert.ToBoolean((int)ScheduleDays.Saturday & x.DayMask) },
                                    new PropertyViewModel { Property = Properties.Resources.Start_Time, Value = (new DateTime() + x.StartingAt).ToShortTimeString() },
                                    new PropertyViewModel { Property = Properties.Resources.End_Time, Value = (new DateTime() + x.StartingAt + x.Duration).ToShortTimeString() },
                                    new PropertyViewModel { Property = Properties.Resources.Holiday, Value = x.Holiday }
                                })
                            }))
                        });
                        break;
                    case nameof(ScheduleDurationItem):
                        var scheduleDurationItem = BsonSerializer.Deserialize<ScheduleDurationItem>(bsonDocument);
                        // Days are a name list from ConvertDayMaskToString; StartingAt and
                        // Duration are shown as raw TimeSpans, unlike in the ScheduleInfo case.
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Days, Value = this.ConvertDayMaskToString(scheduleDurationItem.DayMask) });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Starting_At, Value = scheduleDurationItem.StartingAt });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Duration, Value = scheduleDurationItem.Duration });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Holiday, Value = scheduleDurationItem.Holiday });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Holiday_Type, Value = scheduleDurationItem.HolidayExceptions });
                        break;
                    case nameof(UserInfo):
                        var userInfo = BsonSerializer.Deserialize<UserInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = userInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Username, Value = userInfo.Username });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Cannot_Change_Password, Value = userInfo.CannotChangePassword });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Locked_Out, Value = userInfo.IsLockedOut });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Must_Change_Password, Value = userInfo.MustChangePassword });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Disabled, Value = userInfo.IsDisabled });
                        // Groups are the names of links with relation MemberOf.
                        properties.Add(new PropertyViewModel
                        {
                            Property = Properties.Resources.Groups,
                            Properties = new ObservableCollection<PropertyViewModel>(userInfo.ObjectLinks.Where(x => x.Relation == "MemberOf").Select(x => new PropertyViewModel
                            {
                                Property = Properties.Resources.Item,
                                Value = x.CommonName
                            }))
                        });
                        break;
                    case nameof(VisitInfo):
                        var opVisitInfo = BsonSerializer.Deserialize<VisitInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Subject, Value = opVisitInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Location, Value = opVisitInfo.Location });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Start_Time, Value = opVisitInfo.StartingOn });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.End_Time, Value = opVisitInfo.EndingOn });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Status, Value = opVisitInfo.Status });
                        // Host may be null, which gives a null value.
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Host, Value = opVisitInfo.Host?.CommonName });
                        break;
                    case nameof(WebHookInfo):
                        var wehHookInfo = BsonSerializer.Deserialize<WebHookInfo>(bsonDocument);
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Display_Name, Value = wehHookInfo.CommonName });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Url, Value = wehHookInfo.Url });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Authentication_Method, Value = wehHookInfo.AuthenticationMethod });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Username, Value = wehHookInfo.Username });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Password, Value = wehHookInfo.Password });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Grace_Period, Value = wehHookInfo.GracePeriod });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Is_Enabled, Value = wehHookInfo.IsEnabled });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Logged, Value = wehHookInfo.Logged });
                        properties.Add(new PropertyViewModel { Property = Properties.Resources.Include_Linked_Objects, Value = wehHookInfo.IncludeLinkedObjects });
                        break;
                }

                // Added after the type rows for any snapshot whose discriminator chain holds
                // BaseInfo, even when no case matched. Tags are joined with a comma and a space;
                // null Tags gives a null value, which AddPostProperties and AddDeleteProperties
                // then leave out.
                if (_tArray.Contains("BaseInfo"))
                {
                    var baseInfo = BsonSerializer.Deserialize<BaseInfo>(bsonDocument);
                    properties.Add(new PropertyViewModel { Property = Properties.Resources.Tags, Value = baseInfo.Tags != null ? String.Join(", ", baseInfo.Tags) : null });
                }
            }
        }

        /// <summary>
        /// Builds a space-separated list of day names in Sunday-to-Saturday order from the flags
        /// set in dayMask. Each name is added with a leading space and Trim removes the first one:
        /// a mask with Monday and Friday set gives the Monday resource, one space and the Friday
        /// resource; 0 gives an empty string.
        /// </summary>
        private string ConvertDayMaskToString(int dayMask)
        {
            string days = "";

            try
            {
                if (Convert.ToBoolean((int)ScheduleDays.Sunday & dayMask))
                    days += " " + Properties.Resources.Sunday;
                if (Convert.ToBoolean((int)ScheduleDays.Monday & dayMask))
                    days += " " + Properties.Resources.Monday;
                if (Convert.ToBoolean((int)ScheduleDays.Tuesday & dayMask))
                    days += " " + Properties.Resources.Tuesday;
                if (Convert.ToBoolean((int)ScheduleDays.Wednesday & dayMask))
                    days += " " + Properties.Resources.Wednesday;
                if (Convert.ToBoolean((int)ScheduleDays.Thursday & dayMask))
                    days += " " + Properties.Resources.Thursday;
                if (Convert.ToBoolean((int)ScheduleDays.Friday & dayMask))
                    days += " " + Properties.Resources.Friday;
                if (Convert.ToBoolean((int)ScheduleDays.Saturday & dayMask))
                    days += " " + Properties.Resources.Saturday;

                return days.Trim();
            }
            catch (Exception ex)
            {
                // On failure the names gathered so far are returned untrimmed, still with their
                // leading space.
                GlobalContext.HandleException(ex, nameof(AuditLogsViewModel), nameof(ConvertDayMaskToString));
                return days;
            }
        }

        /// <summary>
        /// Moves after rows worth showing into the item's Properties: rows with children, or whose
        /// value is neither null nor an empty string, so false, 0 and whitespace are kept. Each
        /// kept row and its descendants get the #C5FFC7 background; the instances are shared with
        /// AfterProperties, not copied.
        /// </summary>
        private void AddPostProperties(ObservableCollection<PropertyViewModel> afterProperties, ObservableCollection<PropertyViewModel> properties)
        {
            foreach (var afterProperty in afterProperties)
            {
                if (afterProperty.Properties.Any() || (afterProperty.Value != null && !((afterProperty.Value is string) && (string)afterProperty.Value == "")))
                {
                    afterProperty.Background = "#C5FFC7";
                    properties.Add(afterProperty);
                    // Only the top row's background is set above, so the nested rows are set here.
                    ChangeBackground(afterProperty.Properties, "#C5FFC7");
                }
            }
        }

        /// <summary>
        /// Compares before and after rows that share a label and adds only the differences to
        /// properties. Labels found on one side only are skipped. Group rows are compared child by
        /// child; leaf rows by value.
        /// </summary>
        private void AddPutProperties(ObservableCollection<PropertyViewModel> beforeProperties, ObservableCollection<PropertyViewModel> afterProperties, ObservableCollection<PropertyViewModel> properties)
        {
            foreach (var beforeProperty in beforeProperties)
            {
                // SingleOrDefault throws when two after rows share this label, which ends the item
                // in LoadData's per-item catch.
                var afterProperty = afterProperties.SingleOrDefault(x => x.Property == beforeProperty.Property);
                if (afterProperty != null)
                {
                    // Compared as a group when either side has children, so a group that was empty
                    // before is compared against an empty list.
                    if (beforeProperty.Properties.Any() || afterProperty.Properties.Any())
                    {
                        // Each child is reduced to JSON of its label, its value and its own
                        // children's labels and values; only these two levels take part in the
                        // match. b and a are lazy and re-serialize each time they are walked, but
                        // every entry's Property is the same PropertyViewModel instance.
                        var b = beforeProperty.Properties.Select(x => new { Property = x, SerializedProperty = JsonConvert.SerializeObject(new { Key = x.Property, Value = x.Value, Children = x.Properties.Select(y => new { Key = y.Property, Value = y.Value }) }) });
                        var a = afterProperty.Properties.Select(x => new { Property = x, SerializedProperty = JsonConvert.SerializeObject(new { Key = x.Property, Value = x.Value, Children = x.Properties.Select(y => new { Key = y.Property, Value = y.Value }) }) });

                        PropertyViewModel p = null;

                        // Before children with no identical after child go under one new row
                        // labelled like the parent, with the #FCC6C6 background, made on the first
                        // such child. Example: before Access Levels {A, B} and after {B, C} give a
                        // #FCC6C6 group holding A and a #C5FFC7 group holding C, both labelled
                        // Access Levels.
                        foreach (var bp in b)
                        {
                            if (!a.Select(x => x.SerializedProperty).Contains(bp.SerializedProperty))
                            {
                                if (p == null)
                                {
                                    p = new PropertyViewModel { Property = beforeProperty.Property, Background = "#FCC6C6" };
                                    properties.Add(p);
                                }

                                bp.Property.Background = "#FCC6C6";
                                ChangeBackground(bp.Property.Properties, "#FCC6C6");
                                p.Properties.Add(bp.Property);
                            }
                        }

                        PropertyViewModel p1 = null;

                        // After children with no identical before child are gathered the same way
                        // under a #C5FFC7 row, added after the #FCC6C6 one.
                        foreach (var ap in a)
                        {
                            if (!b.Select(x => x.SerializedProperty).Contains(ap.SerializedProperty))
                            {
                                if (p1 == null)
                                {
                                    p1 = new PropertyViewModel { Property = beforeProperty.Property, Background = "#C5FFC7" };
                                    properties.Add(p1);
                                }

                                ap.Property.Background = "#C5FFC7";
                                ChangeBackground(ap.Property.Properties, "#C5FFC7");
                                p1.Properties.Add(ap.Property);
                            }
                        }
                    }
                    else
                    {
                        // object.Equals compares boxed values by value, so 5 and 5 match while 5
                        // as int and 5 as long do not, and null equals null. On a difference the
                        // before row is added first and then the after row, so they appear as a
                        // pair.
                        if (!object.Equals(beforeProperty.Value, afterProperty.Value))
                        {
                            beforeProperty.Background = "#FCC6C6";
                            afterProperty.Background = "#C5FFC7";

                            properties.Add(beforeProperty);
                            properties.Add(afterProperty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks every before value that has children or is neither null nor "" as removed (red),
        /// including nested rows.
        /// </summary>
        private void AddDeleteProperties(ObservableCollection<PropertyViewModel> beforeProperties, ObservableCollection<PropertyViewModel> properties)
        {
            foreach (var beforeProperty in beforeProperties)
            {
                if (beforeProperty.Properties.Any() || (beforeProperty.Value != null && !((beforeProperty.Value is string) && (string)beforeProperty.Value == "")))
                {
                    // The row and its nested rows are set in place; the same instances stay in
                    // BeforeProperties.
                    beforeProperty.Background = "#FCC6C6";
                    properties.Add(beforeProperty);
                    ChangeBackground(beforeProperty.Properties, "#FCC6C6");
                }
            }
        }

        private PropertyViewModel GetParentProperty(PropertyViewModel childProperty, ObservableCollection<PropertyViewModel> properties)
        {
            foreach (var property in properties)
            {
                if (property.Properties.Contains(childProperty))
                {
                    return property;
                }

                return GetParentProperty(childProperty, property.Properties);
            }

            return null;
        }

        /// <summary>
        /// Sets background on every row below properties, depth first; recursion ends at an empty
        /// collection, so every row's Properties must be non-null.
        /// </summary>
        private void ChangeBackground(ObservableCollection<PropertyViewModel> properties, string background)
        {
            foreach (var property in properties)
            {
                property.Background = background;

                ChangeBackground(property.Properties, background);
            }
        }

        /// <summary>
        /// Cancelling first makes any LoadData still awaiting its request drop the response instead
        /// of adding rows after the clear below. The old source is disposed and replaced so the
        /// next load waits on a fresh token. Clearing LoadedPages lets page 0 be requested again,
        /// and LoadData with itemCount 0 matches the now-empty list.
        /// </summary>
        public async Task Refresh()
        {
            this.CancellationTokenSource.Cancel();
            this.CancellationTokenSource.Dispose();
            this.CancellationTokenSource = new CancellationTokenSource();
            this.ItemsCollection.Clear();
            this.LoadedPages.Clear();

            await this.LoadData();
        }

        /// <summary>
        /// async void: Close returns to its caller at the first await, and base.Close runs only
        /// after the user settings, including AuditLogsFilterType, have been saved.
        /// </summary>
        public override async void Close()
        {
            await GlobalContext.SaveUserSettings();

            base.Close();
        }

        /// <summary>
        /// Joins the actions with commas and no spaces: [Read, Write] gives Read,Write, and an
        /// empty array gives an empty string.
        /// </summary>
        public string ActionsDeserializer(string[] actionArray)
        {
            string actionString = "";

            if (actionArray.Any())
            {
                actionString = String.Join(",", actionArray);
            }

            return actionString;
        }
    }
}
