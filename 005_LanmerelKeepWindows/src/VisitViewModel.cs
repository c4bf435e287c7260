/*
 * Edits one visit. It loads the visit and its linked visitors, hosts, building, badge type and
 * terms through GlobalContext.Client, exposes them for binding, validates on submit through
 * INotifyDataErrorInfo, and writes everything back on save. Initialize loads the item, then its
 * connected objects (only when it has a key), then the lookup lists and settings, and then picks
 * defaults or the stored selections. Saving validates, turns the local date and time fields into
 * UTC, creates attendees for new visitors, then either adds the visit and links everything or
 * updates it and reconciles the links. It then reloads the visit, notifies hosts and trims the
 * change trackers. ConnectedVisitors is state shared by loading, CreateVisitors, Saving,
 * VisitorChanged and SendPushNotification.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Collections.ObjectModel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows
{
    public partial class VisitViewModel : DocumentViewModel<VisitInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Backing field for IsSubmitting. Saving also writes it directly at its exits, which skips
        /// the setter, so visitors and bindings are not told about that reset.
        /// </summary>
        bool isSubmitting;

        /// <summary>
        /// Visitors, Hosts and CreatedVisitors start empty so the Any checks used in validation and
        /// saving work before Initialize runs. Buildings, Badges and Terms stay null until their
        /// loaders fill them.
        /// </summary>
        protected VisitViewModel(VisitInfo item) : base(item)
        {
            Visitors = new ObservableCollection<VisitorViewModel>();
            Hosts = new ObservableCollection<HostViewModel>();
            CreatedVisitors = new ObservableCollection<AttendeeInfo>();
        }

        [DevExpress.Mvvm.DataAnnotations.BindableProperty(true)]
        public override string Caption
        {
            get
            {
                // With CommonName "Board meeting", folder "HQ" and CanSave true, this gives "Board
                // meeting in HQ*". When Folder is null the null-conditional part is null, and
                // string concatenation treats it as empty.
                return (CommonName ?? Windows.Properties.Resources.New_Visit) + (Folder != null ? " in " : string.Empty) + Folder?.CommonName + (CanSave() ? "*" : string.Empty);
            }
            // The setter ignores the value because the caption is always computed from the name,
            // folder and save state.
            set { }
        }

        public virtual ObservableCollection<BuildingInfo> Buildings { get; set; }

        public virtual ObservableCollection<VisitorViewModel> Visitors { get; set; }

        public virtual ObservableCollection<HostViewModel> Hosts { get; set; }

        public virtual ObservableCollection<AttendeeInfo> CreatedVisitors { get; set; }
        
        public virtual ObservableCollection<BadgeTypeInfo> Badges { get; set; }

        public virtual ObservableCollection<MessageTemplateInfo> Terms { get; set; }

        /// <summary>
        /// Attendee records linked to the visit. LoadVisitInfo fills it for stored visits, and
        /// Initialize sets it empty for new ones. CreateVisitors adds new attendees, Saving removes
        /// deleted ones, and VisitorChanged swaps in reloaded ones.
        /// </summary>
        private ObservableCollection<AttendeeInfo> ConnectedVisitors { get; set; }

        /// <summary>
        /// Every object linked to a stored visit. Initialize reads it only on the stored-visit
        /// path, to pick the building, terms and badge type.
        /// </summary>
        private ObservableCollection<BaseInfo> ConnectedObjects { get; set; }

        public virtual VisitorManagementSettingsInfo VisitorSetting { get; set; }

        /// <summary>
        /// Visitors whose attendee creation failed in the last save. Saving uses them to decide
        /// which change trackers survive.
        /// </summary>
        private List<VisitorViewModel> FailedVisitors { get; set; }

        public virtual BuildingInfo Building { get; set; }

        public virtual BadgeTypeInfo BadgeType { get; set; }

        public virtual MessageTemplateInfo Term { get; set; }
        
        public virtual string Name
        {
            get
            {
                // Name is stored on the item under CommonName, the same value Caption shows.
                return this.GetItemProperty(() => CommonName);
            }
            set
            {
                this.SetItemProperty(() => CommonName, value);
                RaisePropertyChanged(() => Name);
            }
        }

        public virtual string Location
        {
            get
            {
                return this.GetItemProperty(() => Location);
            }
            set
            {
                this.SetItemProperty(() => Location, value);
                RaisePropertyChanged(() => Location);
            }
        }
        
        public virtual bool IsAllDay
        {
            get
            {
                return this.GetItemProperty(() => IsAllDay);
            }
            set
            {
                this.SetItemProperty(() => IsAllDay, value);
                RaisePropertyChanged(() => IsAllDay);
            }
        }

        public virtual VisitStatus Status
        {
            get
            {
                return this.GetItemProperty(() => Status);
            }
            set
            {
                this.SetItemProperty(() => Status, value);
                RaisePropertyChanged(() => Status);
            }
        }

        /// <summary>
        /// StartingOn/EndingOn hold local dates and StartingAt/EndingAt hold local times of day,
        /// edited separately. SetVisitTime joins them into StartTime and EndTime in UTC.
        /// </summary>
        public virtual DateTime StartingOn { get; set; }
        
        public virtual TimeSpan StartingAt { get; set; }
        
        public virtual DateTime EndingOn { get; set; }
        
        public virtual TimeSpan EndingAt { get; set; }

        public virtual DateTime StartTime { get; set; }

        public virtual DateTime EndTime { get; set; }

        public bool HasVisitors { get; set; }

        public bool HasHosts { get; set; }

        public bool IsIntlizingData { get; set; }

        /// <summary>
        /// Set by SetVisitTime. CreateVisitors reads it to decide whether existing attendees need
        /// their card window moved.
        /// </summary>
        public bool VisitTimeChanged { get; set; }

        /// <summary>
        /// Lets GetErrors raise the four date properties once after a date error clears, so
        /// bindings drop the shown error.
        /// </summary>
        public bool IsDateClean { get; set; }

        /// <summary>
        /// Compares local date plus time of day. For a start of 14:00 and an end of 09:00 on the
        /// same day it is true. GetErrors ignores it for all-day visits.
        /// </summary>
        public bool DateError => this.StartingOn.Date + this.StartingAt > this.EndingOn.Date + this.EndingAt;

        /// <summary>
        /// True when at least one host has a key, so a visit with only blank host rows fails this
        /// check.
        /// </summary>
        public bool HasValidHost => this.Hosts.Any(x => x.Item.Key != null);

        /// <summary>
        /// True when any host row, or its item, has no key. With hosts [A with key, blank],
        /// HasValidHost is true but this is also true, so Saving stops with the invalid-host
        /// message.
        /// </summary>
        public bool HasNullHost => this.Hosts.Any(x => x?.Item?.Key == null);

        public bool HasValidVisitor => this.Visitors.Any(x => x.Item.Key != null);

        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO proxy, which raises change
        /// notifications for the virtual properties. Folder is set on the proxy after creation, and
        /// the task is already complete when returned.
        /// </summary>
        public static Task<VisitViewModel> Create(VisitInfo visit, FolderInfo folder)
        {
            var vm = ViewModelSource.Create(() => new VisitViewModel(visit) 
            {
                CaptionImage = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("/Images/Scheduling/GroupByResource_16x16.png"),
            });

            vm.Folder = folder;

            return Task.FromResult(vm);
        }

        /// <summary>
        /// Runs validation first and returns early without writing anything when a rule fails. Any
        /// exception after that is shown in a message box and ends the save.
        /// </summary>
        public override async Task Saving()
        {
            try
            {
                // Turning submit mode on enables the submit-only rules in GetErrors and pushes the
                // flag to every visitor, so the HasErrors checks below see errors that stay hidden
                // while editing.
                this.IsSubmitting = true;

                if(this.HasErrors || this.Visitors.Any(x => x.HasErrors)) // Will trigger @INotifyDataErrorInfo 
                {
                    isSubmitting = IsDirty;
                    return;
                }

                // A visit needs at least one real host and one real visitor before anything is
                // sent to the server.
                if(!this.HasValidHost || !this.HasValidVisitor)
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show(Windows.Properties.Resources.Cannot_Save_Unless_Valid_Host_And_Visitor, Windows.Properties.Resources.Invalid_Host_And_Or_Visitor, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    return;
                }
                
                if(this.HasNullHost)
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show(Windows.Properties.Resources.Cannot_save_with_invalid_host_selected, Windows.Properties.Resources.Invalid_Host, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    return;
                }

                // Times are copied into the item only when they differ from the stored ones.
                // CreateVisitors and the card windows then read the new values from Item.
                if(this.SetVisitTime())
                {
                    this.Item.StartingOn = this.StartTime;

                    this.Item.EndingOn = this.EndTime;
                }

                // Attendees are created before the visit is added or updated. CreatedVisitors gets
                // filled here and is linked to the visit in the branches below.
                var failedVisitors = await CreateVisitors();

                // Kept on the instance so the cleanup step after linking can keep their change
                // trackers.
                FailedVisitors = failedVisitors;

                // A null Href marks a visit that is not stored yet, so it is added and then linked
                // to everything. Otherwise it is updated and its links are reconciled.
                if (Item.Href == null)
                {
                    // Item is replaced by the server's copy, so the links below point at the
                    // stored visit.
                    Item = await GlobalContext.Client.AddVisitAsync(Folder, Item);

                    foreach(var visitor in CreatedVisitors)
                    {
                        // Each new visitor is linked in both directions: the visit to the attendee
                        // as "Visitor", and the attendee to the visit as "Visit".
                        await GlobalContext.Client.AssignConnectedObjectAsync(Item, visitor, "Visitor");

                        await GlobalContext.Client.AssignConnectedObjectAsync(visitor, Item, "Visit", true);

                        if (BadgeType != null)
                        {
                            // The badge type's access levels are fetched for each visitor, and
                            // each visitor is linked to the badge type and to every one of those
                            // levels.
                            var accessLevel = await GlobalContext.Client.GetConnectedObjectsAsync(BadgeType, "AccessLevel");

                            var accessLevels = accessLevel.OfType<AccessLevelInfo>();

                            await GlobalContext.Client.AssignConnectedObjectAsync(visitor, BadgeType, "BadgeType", true);

                            foreach (var level in accessLevels)
                            {
                                await GlobalContext.Client.AssignConnectedObjectAsync(visitor, level, "AccessLevel");
                            }
                        }
                    }

                    if(this.BadgeType != null)
                    {
                        await GlobalContext.Client.AssignConnectedObjectAsync(this.Item, this.BadgeType, "BadgeType", true);
                    }

                    if(this.Building != null)
                    {
                        await GlobalContext.Client.AssignConnectedObjectAsync(this.Item, this.Building, "Building", true);
                    }

                    if(this.Term != null)
                    {
                        await GlobalContext.Client.AssignConnectedObjectAsync(this.Item, this.Term, "Terms", true);
                    }

                    // Every host row is linked as "Host" on a new visit, because there are no
                    // earlier links to compare with.
                    foreach (var host in this.Hosts)
                    {
                        await GlobalContext.Client.AssignConnectedObjectAsync(this.Item, host.Item, "Host");

                        host.IsSaved();
                    }
                }

                else
                {
                    // Set only when the badge type changed to another non-null value. In that case
                    // every connected visitor is moved to the new badge's access levels further
                    // down.
                    bool newBadge = false; // if visit badge is different need to subscribe all visitors to new type

                    await GlobalContext.Client.UpdateVisitAsync(Item);

                    // path for updating visit changes
                    foreach (var tracker in ChangeTrackers)
                    {
                        if(tracker.KeepObject is VisitorViewModel visitor && tracker.ChangeType == ChangeType.Delete)
                        {
                            // The attendee is matched through the view model's AttendeeKey. A
                            // deleted row that never got an attendee finds nothing and sends no
                            // request.
                            var attendee = ConnectedVisitors.SingleOrDefault(x => x.Key == visitor.AttendeeKey);

                            if (attendee != null)
                            {
                                await GlobalContext.Client.RemoveConnectedObjectAsync(Item, attendee, "Visitor");
                                await GlobalContext.Client.DeleteAttendeeAsync(attendee);
                                // ConnectedVisitors is rebuilt without the removed attendee, so
                                // the badge loops and push notifications below skip it.
                                ConnectedVisitors = new ObservableCollection<AttendeeInfo>(ConnectedVisitors.Where(x => x.Key != attendee.Key));
                            }
                        }

                        if(tracker.KeepObject is HostViewModel host)
                        {
                            // Host rows that never had a person chosen have no key and are
                            // skipped.
                            if (host.Item.Key == null)
                                continue;

                            // Insert links the host. Any other change type, including an update,
                            // removes the host link.
                            if(tracker.ChangeType == ChangeType.Insert)
                            {
                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, host.Item, "Host");
                                host.IsSaved();
                            }
                            else
                                await GlobalContext.Client.RemoveConnectedObjectAsync(Item, host.Item, "Host");
                        }
                    }

                    // new visitors but existing visit
                    foreach (var visitor in CreatedVisitors)
                    {
                        // New visitors on a stored visit get both links here. Their badge and
                        // access levels are handled in the badge branches below.
                        await GlobalContext.Client.AssignConnectedObjectAsync(Item, visitor, "Visitor");

                        await GlobalContext.Client.AssignConnectedObjectAsync(visitor, Item, "Visit", true);
                    }

                    // These read the links loaded with Item, not the result of UpdateVisitAsync.
                    // SingleOrDefault throws if a relation appears twice, which ends the save in
                    // the catch block.
                    var currentTermMoniker = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "Terms")?.LinkedObjectKey;
                    var currentBadgeMoniker = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "BadgeType")?.LinkedObjectKey;
                    var currentBuilding = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "Building")?.LinkedObjectKey;

                    // Cleared selection with an existing link: the link is removed. New or
                    // different key: it is assigned. Same key: nothing is sent. The terms block
                    // below follows the same three cases.
                    if (Building == null && currentBuilding != null)
                    {
                        await GlobalContext.Client.RemoveConnectedObjectAsync(Item, currentBuilding, "Building");
                    }
                    else if (Building != null && Building.Key != currentBuilding)
                    {
                        await GlobalContext.Client.AssignConnectedObjectAsync(Item, Building, "Building", true);
                    }

                    if (Term == null && currentTermMoniker != null)
                    {
                        await GlobalContext.Client.RemoveConnectedObjectAsync(Item, currentTermMoniker, "Terms");
                    }
                    else if (Term != null && Term.Key != currentTermMoniker)
                    {
                        await GlobalContext.Client.AssignConnectedObjectAsync(Item, Term, "Terms", true);
                    }

                    // Clearing the badge type removes the visit's badge link and strips every
                    // AccessLevel link from every connected visitor.
                    if (BadgeType == null)
                    {
                        if (currentBadgeMoniker != null)
                        {
                            await GlobalContext.Client.RemoveConnectedObjectAsync(Item, currentBadgeMoniker, "BadgeType");
                        }

                        foreach (var visitor in ConnectedVisitors)
                        {
                            var moniker = visitor.ObjectLinks.Where(x => x.Relation == "AccessLevel")?
                                .Select(y => y.LinkedObjectKey);

                            foreach (var item in moniker)
                            {
                                await GlobalContext.Client.RemoveConnectedObjectAsync(visitor, item, "AccessLevel");
                            }
                        }
                    }

                    else if(BadgeType.Key != currentBadgeMoniker)
                    {
                        await GlobalContext.Client.AssignConnectedObjectAsync(Item, BadgeType, "BadgeType", true);

                        newBadge = true;
                    }

                    // new badge type assign all visitors
                    if (newBadge)
                    {
                        // ConnectedVisitors already includes attendees created in this save,
                        // because CreateVisitors added them. So every visitor gets the new badge
                        // type and its levels.
                        var groups = await GlobalContext.Client.GetConnectedObjectsAsync(BadgeType, "AccessLevel");

                        var accessLevels = groups.OfType<AccessLevelInfo>().ToList();

                        foreach (var attendee in ConnectedVisitors)
                        {   
                            await GlobalContext.Client.AssignConnectedObjectAsync(attendee, BadgeType, "BadgeType", true);

                            foreach (var level in accessLevels)
                            {
                                // Skips levels the attendee is already linked to. If an attendee
                                // links L1 and the badge gives L1 and L2, only L2 is assigned.
                                if(!attendee.ObjectLinks.All(x => x.LinkedObjectKey != level.Key))
                                    continue;

                                await GlobalContext.Client.AssignConnectedObjectAsync(attendee, level, "AccessLevel");
                            }

                            // Removes AccessLevel links that the new badge does not grant. An
                            // attendee with L1 and L3 moving to a badge with L1 and L2 loses L3.
                            // This uses the ObjectLinks loaded earlier, not the links just
                            // assigned.
                            var moniker = attendee.ObjectLinks.Where(x => accessLevels.All(z => z.Key != x.LinkedObjectKey) && x.Relation == "AccessLevel")?
                                .Select(y => y.LinkedObjectKey);

                            foreach (var item in moniker)
                            {
                                await GlobalContext.Client.RemoveConnectedObjectAsync(attendee, item, "AccessLevel");
                            }
                        }
                    }

                    else
                    {
                        // The badge type is unchanged, so only attendees created in this save are
                        // given the current badge and its levels. When no badge is set, each one
                        // is skipped.
                        foreach (var attendee in CreatedVisitors)
                        {
                            if (this.BadgeType == null)
                            {
                                continue;
                            }

                            var accessLevel = await GlobalContext.Client.GetConnectedObjectsAsync(BadgeType, "AccessLevel");

                            var accessLevels = accessLevel.OfType<AccessLevelInfo>();

                            await GlobalContext.Client.AssignConnectedObjectAsync(attendee, BadgeType, "BadgeType", true);

                            foreach (var level in accessLevels)
                            {
                                await GlobalContext.Client.AssignConnectedObjectAsync(attendee, level, "AccessLevel");
                            }
                        }
                    }
                }

                // The visit is reloaded by key, so its ObjectLinks reflect this save for the next
                // comparison.
                Item = (await GlobalContext.Client.GetByIdsAsync(Item.Key)).OfType<VisitInfo>().FirstOrDefault();

                await SendPushNotification();

                // Failed visitors keep their change trackers so that the next save tries them
                // again. A rejected card was already marked through IsDuplicateCard in
                // CreateVisitors, so the view can mark it.
                if (FailedVisitors?.Any() == true)
                {
                    // Only trackers belonging to failed visitors remain. Host trackers and the
                    // trackers of visitors that saved are dropped.
                    ChangeTrackers = ChangeTrackers.Where(x => x.KeepObject is VisitorViewModel).Where(y =>
                        FailedVisitors.Any(z => z.Equals(y.KeepObject))).ToList();
                }

                else
                {
                    ChangeTrackers.Clear();
                }

                // Emptied so the next save does not link the same attendees again.
                CreatedVisitors.Clear();

                // The document stays dirty while any visitor still reports errors, for example a
                // duplicate card.
                IsDirty = Visitors.Any(x => x.HasErrors);
                
                // Other views are told to refresh this visit. The visit key is sent as both the
                // item and the parent key.
                Messenger.Default.Send(new RefreshRequired() { FolderKey = Folder.Key, ForType = typeof(VisitInfo), ItemKey = Item.Key, ParentKey = Item.Key });

            }

            catch (Exception e)
            {
                // The error is shown, and CreatedVisitors is cleared on failure as well.
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(e, "VisitViewViewModel", nameof(Saving)), Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

                CreatedVisitors.Clear();
            }

            // Writes the field directly, so the visitors' own IsSubmitting values stay as the
            // setter left them.
            isSubmitting = IsDirty;
        }

        /// <summary>
        /// Goes through visitors that have a person and are not checked out, creating an attendee
        /// for each person that has no active attendee yet. Attendees that already exist get their
        /// card window moved when the visit time changed. Returns the visitors whose creation
        /// failed with a server outcome.
        /// </summary>
        public async Task<List<VisitorViewModel>> CreateVisitors()
        {
            var failedVisitors = new List<VisitorViewModel>();

            foreach (var visitor in Visitors.Where(x => x.Item != null && x.Status != AttendeeStatus.CheckedOut))
            {
                bool visitorCreated = false;

                try
                {
                    // Only a non-checked-out attendee for the same person counts as existing. If
                    // two such attendees exist, SingleOrDefault throws and the general catch below
                    // handles it.
                    var attendee = ConnectedVisitors.SingleOrDefault(x => x.PersonKey == visitor.Item.Key && x.Status != AttendeeStatus.CheckedOut) ?? new AttendeeInfo();

                    if (attendee.Key == null)
                    {
                        // Each new attendee gets a random visit code from the server for this
                        // folder, stored as a moniker in the "Visit Code" namespace.
                        var monikerVisit = new MonikerItem()
                        {
                            Namespace = "Visit Code",

                            Nickname = (await GlobalContext.Client.GetRandomVisitCodeAsync(Folder)).ToString()
                        };

                        var monikers = new[] { monikerVisit };

                        // The attendee is created in GlobalContext.CurrentFolder. CheckedInOn is
                        // set to the current UTC time only for checked-in visitors. The card
                        // number is parsed with long.Parse, so "12345" gives 12345, and a
                        // non-numeric number throws into the general catch. The card is active
                        // from the item's start to its end.
                        attendee = await GlobalContext.Client.AddAttendeeAsync(GlobalContext.CurrentFolder, new AttendeeInfo()
                        {
                            CommonName = visitor.Item.CommonName,

                            PersonKey = visitor.Item.Key,

                            Status = visitor.Status,

                            CheckedInOn = visitor.Status == AttendeeStatus.CheckedIn ? DateTime.UtcNow : (DateTime?)null,

                            CheckedOutOn = visitor.Status == AttendeeStatus.CheckedOut ? DateTime.UtcNow : (DateTime?)null,

                            Card = string.IsNullOrEmpty(visitor.CardNumber) ? null : new CardAssignmentInfo()
                            {
                                DisplayCardNumber = visitor.CardNumber,

                                EncodedCardNumber = long.Parse(visitor.CardNumber),

                                ActiveOn = Item.StartingOn,

                                ExpiresOn = Item.EndingOn
                            },

                            Monikers = monikers
                        });

                        // The key is stored on the view model so later deletes and refreshes can
                        // find this attendee in ConnectedVisitors.
                        visitor.AttendeeKey = attendee.Key;

                        // The photo taken in NewVisitor can only be uploaded once the attendee
                        // exists.
                        if (visitor.VisitorImage != null)
                        {
                            await GlobalContext.Client.AddImageToObjectAsync(attendee, visitor.VisitorImage);
                        }
                        
                        visitorCreated = true;
                    }

                    else if (VisitTimeChanged)
                    {
                        // Only enabled cards that have not expired get the new window. A card that
                        // expired earlier is left untouched.
                        if (attendee?.Card?.IsDisabled == false && attendee?.Card?.ExpiresOn > DateTime.UtcNow)
                        {
                            attendee.Card.ActiveOn = Item.StartingOn;

                            attendee.Card.ExpiresOn = Item.EndingOn;

                            // The status ends up as the visitor's status in both cases.
                            attendee.Status = attendee.Status == visitor.Status ? attendee.Status : visitor.Status;

                            await GlobalContext.Client.UpdateAttendeeAsync(attendee);
                        }
                    }

                    // Only newly created attendees are marked saved and added to
                    // ConnectedVisitors, for notifications and badge loops, and to
                    // CreatedVisitors, for linking in Saving.
                    if (visitorCreated)
                    {
                        visitor.IsSaved();

                        ConnectedVisitors.Add(attendee);

                        CreatedVisitors.Add(attendee);
                    }

                    // The visitor's card number is overwritten with whatever IsCardExpired returns
                    // for the attendee's card, for new and existing attendees alike.
                    visitor.CardNumber = visitor.IsCardExpired(attendee?.Card);
                }

                catch (FailedOutcomeException e)
                {
                    // A JSON response with the message "Card is already assigned" shows the card
                    // message. Other failed outcomes show the general error. Either way the
                    // visitor is marked as failed.
                    if (GlobalContext.IsValidJson(e.ResponseString) && 
                        JsonConvert.DeserializeAnonymousType(e.ResponseString, new { code = "", Message = "" }).Message.Equals("Card is already assigned"))
                    {
                        DevExpress.Xpf.Core.DXMessageBox.Show(Properties.Resources.Card_Already_Assigned, Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

                        visitor.IsDuplicateCard = visitor.CardNumber;

                        failedVisitors.Add(visitor);
                    }
                    else
                    {
                        GlobalContext.DisplayError("VisitViewViewModel", nameof(Saving), e);

                        failedVisitors.Add(visitor);
                    }
                }

                catch (Exception e)
                {
                    // Other exceptions are shown, but the visitor is not added to the failed list,
                    // so its change tracker is not kept after the save.
                    DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(e, "VisitViewViewModel", nameof(Saving)), Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            }

            return failedVisitors;
        }

        /// <summary>
        /// With IsAllDay, the start is midnight and the end is 23:59:59 on StartingOn, and EndingOn
        /// is ignored. Otherwise each end takes its own date and time of day. Seconds are the
        /// finest unit, and the built values have unspecified kind, so ToUniversalTime treats them
        /// as local. The result is both returned and stored in VisitTimeChanged.
        /// </summary>
        public bool SetVisitTime()
        {
            var time = IsAllDay
                ? new DateTime(StartingOn.Year, StartingOn.Month, StartingOn.Day, 0, 0, 0)
                : new DateTime(StartingOn.Year, StartingOn.Month, StartingOn.Day, StartingAt.Hours, StartingAt.Minutes,
                    StartingAt.Seconds);

            StartTime = time.ToUniversalTime();

            var endTime = IsAllDay
                ? new DateTime(StartingOn.Year, StartingOn.Month, StartingOn.Day, 23, 59, 59)
                : new DateTime(EndingOn.Year, EndingOn.Month, EndingOn.Day, EndingAt.Hours, EndingAt.Minutes, EndingAt.Seconds);

            EndTime = endTime.ToUniversalTime();

            return VisitTimeChanged = Item.StartingOn != StartTime || Item.EndingOn != EndTime;
        }

        /// <summary>
        /// Called from OnRefreshRequired when an attendee of this visit changes. It fetches the
        /// attendee under the new key and swaps it into ConnectedVisitors and into a fresh
        /// VisitorViewModel in Visitors.
        /// </summary>
        public async Task VisitorChanged(string oldVisitor, string newVisitor)
        {
            var selectedObject = (await GlobalContext.Client.GetByIdsAsync(newVisitor)).OfType<AttendeeInfo>()
                .FirstOrDefault();

            if (!oldVisitor.Equals(newVisitor))
            {
                // When the keys differ, nothing changes unless some visitor row holds the old
                // attendee key.
                var updatedVisitor = Visitors.SingleOrDefault(x => x.AttendeeKey == oldVisitor)?.Item;

                if (updatedVisitor != null)
                {
                    ConnectedVisitors = new ObservableCollection<AttendeeInfo>(
                        ConnectedVisitors.ReplaceItem(x => x.Key.Equals(oldVisitor), selectedObject));

                    Visitors = new ObservableCollection<VisitorViewModel>(Visitors.ReplaceItem(x => x.AttendeeKey.Equals(oldVisitor),
                        new VisitorViewModel(false, updatedVisitor, selectedObject)));

                    // Visitors is a new collection here, so it has to be passed to
                    // AddCollectionChangedEventHandler again, as Initialize does for the original
                    // one.
                    AddCollectionChangedEventHandler(Visitors);
                }
                
                return;
            }

            // Same key: the row is rebuilt from the reloaded attendee with the same person.
            ConnectedVisitors.ReplaceItem(x => x.Key == oldVisitor, selectedObject);

            var person = Visitors.SingleOrDefault(x => x.AttendeeKey == oldVisitor)?.Item;

            Visitors = new ObservableCollection<VisitorViewModel>(Visitors.ReplaceItem(x => x.AttendeeKey == oldVisitor,
                new VisitorViewModel(false, person, selectedObject)));

            AddCollectionChangedEventHandler(Visitors);
        }

        /// <summary>
        /// Runs after every successful save over all checked-in attendees in ConnectedVisitors,
        /// asking GlobalContext to notify the hosts about each one.
        /// </summary>
        public async Task SendPushNotification()
        {
            var attendees =
                ConnectedVisitors.Where(x => x.Status == AttendeeStatus.CheckedIn)
                    .Distinct();

            var notificationObject = VisitorSetting?
                .ObjectLinks.SingleOrDefault(x => x.Relation == "DefaultHostNotificationMessage");

            foreach (var attendee in attendees)
            {
                await GlobalContext.NotifyHostOfAttendeeCheckIn(Folder, attendee, Item, VisitorSetting);
            }
        }

        /// <summary>
        /// LoadItem runs first because the later steps branch on Item.Key. Badges and Terms must be
        /// loaded before defaults are matched against them. Each loader rethrows while
        /// IsInitialized is false, so a failure here propagates out of Initialize.
        /// </summary>
        protected override async Task Initialize()
        {
            await LoadItem();

            if (Item.Key != null)
            {
                await LoadVisitInfo();
            }

            await LoadBuilding();

            await LoadBadges();

            await LoadSettings();

            await LoadTerms();

            if (Item.Key == null)
            {
                // A new visit has no linked attendees, but CreateVisitors still needs a collection
                // to search and add to.
                ConnectedVisitors = new ObservableCollection<AttendeeInfo>();

                // Only New
                
                Status = VisitStatus.Scheduled;

                if (VisitorSetting != null)
                {
                    // Default badge type and terms come from the settings' links, matched by key
                    // against the loaded lists. If no list entry matches, the selection stays
                    // null.
                    if (VisitorSetting.ObjectLinks.Any(x => x.Relation == "DefaultVisitorBadgeType"))
                    {
                        BadgeType = Badges.SingleOrDefault(x => x.Key == VisitorSetting.ObjectLinks.SingleOrDefault(y => y.Relation == "DefaultVisitorBadgeType").LinkedObjectKey);
                    }

                    if (VisitorSetting.ObjectLinks.Any(x => x.Relation == "DefaultVisitorTerms"))
                    {
                        Term = Terms.SingleOrDefault(x => x.Key == VisitorSetting.ObjectLinks.SingleOrDefault(y => y.Relation == "DefaultVisitorTerms").LinkedObjectKey);
                    }
                }
            }

            else
            {
                // Stored times are UTC. The date and time of day are shown in local time, and
                // default dates are left untouched.
                if(Item.StartingOn != default(DateTime))
                {
                    // Stored times are converted to local time before splitting. A stored 13:00
                    // UTC in a UTC+2 zone shows as 15:00.
                    StartingOn = Item.StartingOn.ToLocalTime().Date;

                    StartingAt = Item.StartingOn.ToLocalTime().TimeOfDay;
                }

                if(Item.EndingOn != default(DateTime))
                {
                    EndingOn = Item.EndingOn.ToLocalTime().Date;

                    EndingAt = Item.EndingOn.ToLocalTime().TimeOfDay;
                }

                if (ConnectedObjects.Any(x => x is BuildingInfo))
                {
                    var visitBuilding = ConnectedObjects.FirstOrDefault(x => x is BuildingInfo) as BuildingInfo;

                    // The building is picked from Buildings by key, so the selection is the list's
                    // own instance and not the connected copy.
                    Building = Buildings.SingleOrDefault(x => x.Key == visitBuilding.Key);
                }
                                
                SetTerms(ConnectedObjects);

                SetBadge(ConnectedObjects);

                // The flags and change notifications are only raised when the loaded collections
                // are non-empty.
                if (Visitors.Any())
                {
                    HasVisitors = Visitors.Any();
                    RaisePropertyChanged(() => HasVisitors);
                    RaisePropertyChanged(() => Visitors);
                }

                if (Hosts.Any())
                {
                    HasHosts = Hosts.Any();
                    RaisePropertyChanged(() => HasHosts);
                    RaisePropertyChanged(() => Hosts);
                }
            }

            // The handlers are attached after loading, and IsDirty is then reset, so the initial
            // load does not leave the document marked as changed.
            AddCollectionChangedEventHandler(Visitors);

            AddCollectionChangedEventHandler(Hosts);
            
            IsDirty = false;
        }

        /// <summary>
        /// Takes the first MessageTemplateInfo among the connected objects and selects the entry in
        /// Terms with the same key, or null if there is none. Without a template, Term is left as
        /// it is.
        /// </summary>
        public void SetTerms(IEnumerable<BaseInfo> conectedObjects)
        {
            if (conectedObjects.Any(x => x is MessageTemplateInfo))
            {
                var visitTerm = conectedObjects.FirstOrDefault(x => x is MessageTemplateInfo) as MessageTemplateInfo;

                Term = Terms.SingleOrDefault(x => x.Key == visitTerm.Key);
            }
        }

        /// <summary>
        /// Works like SetTerms, for the first BadgeTypeInfo against Badges.
        /// </summary>
        public void SetBadge(IEnumerable<BaseInfo> conectedObjects)
        {
            if (conectedObjects.Any(x => x is BadgeTypeInfo))
            {
                var visitBadge = conectedObjects.FirstOrDefault(x => x is BadgeTypeInfo) as BadgeTypeInfo;

                BadgeType = Badges.SingleOrDefault(x => x.Key == visitBadge.Key);
            }
        }

        /// <summary>
        /// Closes only when CanClose allows it.
        /// </summary>
        public void Cancel()
        {
            if (CanClose())
            {
                Close();
            }
        }

        /// <summary>
        /// Without a Folder, Buildings stays null. Like the other loaders, it rethrows during
        /// initialization and only passes the exception to HandleException afterwards, ignoring its
        /// result.
        /// </summary>
        public async Task LoadBuilding()
        {
            try
            {
                if (Folder != null)
                {
                    Buildings = new ObservableCollection<BuildingInfo>((await GlobalContext.Client.GetBuildingsAsync(Folder)).OrderBy(x => x.CommonName));
                }
            }

            catch (Exception e)
            {
                if (!IsInitialized)
                    throw;

                GlobalContext.HandleException(e, nameof(VisitViewModel), nameof(LoadBuilding));
            }
        }

        public async Task LoadBadges()
        {
            try
            {
                // Badge types are sorted by name for display.
                Badges =
                    new ObservableCollection<BadgeTypeInfo>(
                        (await GlobalContext.Client.GetBadgeTypesAsync(Folder)).OrderBy(x => x.CommonName));
            }

            catch (Exception e)
            {
                if (!IsInitialized)
                    throw;

                GlobalContext.HandleException(e, nameof(VisitViewModel), nameof(LoadBadges));
            }
        }

        public async Task LoadTerms()
        {
            try
            {
                Terms = new ObservableCollection<MessageTemplateInfo>((await GlobalContext.Client.GetMessageTemplatesAsync(Folder)).OrderBy(x => x.CommonName));
            }

            catch (Exception e)
            {
                if (!IsInitialized)
                    throw;

                GlobalContext.HandleException(e, nameof(VisitViewModel), nameof(LoadTerms));
            }
        }

        public async Task LoadSettings()
        {
            try
            {
                var settings = await GlobalContext.Client.GetVisitorManagementSettingsInfoAsync(Folder);

                // Only the first settings record returned for the folder is used. A null result
                // leaves VisitorSetting null.
                VisitorSetting = settings != null ? settings.FirstOrDefault() : null;
            }

            catch (Exception e)
            {
                if (!IsInitialized)
                    throw;

                GlobalContext.HandleException(e, nameof(VisitViewModel), nameof(LoadSettings));
            }
        }

        /// <summary>
        /// Splits the visit's connected objects: attendees become ConnectedVisitors and persons
        /// become Hosts. The visitors' persons come from one GetByIdsAsync call over distinct
        /// PersonKeys, and each attendee is paired with its person. Visitors is replaced only when
        /// attendees exist, and both lists are ordered by name.
        /// </summary>
        public async Task LoadVisitInfo()
        {
            try
            {
                var allConnectedObjects = await GlobalContext.Client.GetConnectedObjectsAsync(Item);

                ConnectedObjects = new ObservableCollection<BaseInfo>(allConnectedObjects);

                ConnectedVisitors = new ObservableCollection<AttendeeInfo>(ConnectedObjects.Where(x => x is AttendeeInfo).OfType<AttendeeInfo>());

                if (ConnectedVisitors.Any())
                {
                    var people = (await GlobalContext.Client.GetByIdsAsync(ConnectedVisitors.Select(x => x.PersonKey).Distinct().ToArray())).OfType<PersonInfo>();

                    Visitors = new ObservableCollection<VisitorViewModel>(ConnectedVisitors.Select(y => new VisitorViewModel(false, people.SingleOrDefault(x => x.Key == y.PersonKey), y)).OrderBy(x => x.Item.CommonName));
                }

                Hosts = new ObservableCollection<HostViewModel>(ConnectedObjects.Where(x => x is PersonInfo).OfType<PersonInfo>().Select(y => new HostViewModel(false, y)).OrderBy(x => x.Item.CommonName));
            }

            catch (Exception e)
            {
                if (!IsInitialized)
                    throw;

                GlobalContext.HandleException(e, nameof(VisitViewModel), nameof(LoadVisitInfo));
            }
        }

        public void AddVisitor()
        {
            // Adds an empty row for picking an existing person. The true argument is also passed
            // for rows added here and in NewVisitor, while false is used for rows built from
            // stored data.
            Visitors.Add(new VisitorViewModel(true, new PersonInfo(), null));

            HasVisitors = Visitors.Any();

            RaisePropertyChanged(() => HasVisitors);
        }

        public void AddHost()
        {
            // Adds an empty host row to be filled in the view.
            Hosts.Add(new HostViewModel(true, new PersonInfo()));

            HasHosts = Hosts.Any();

            RaisePropertyChanged(() => HasHosts);

            RaisePropertyChanged(() => Hosts);
        }

        /// <summary>
        /// A null argument is ignored. Removing a row changes the collection, which the handler set
        /// up in Initialize observes.
        /// </summary>
        public void DeleteVisitor(VisitorViewModel Visitor)
        {
            if(Visitor != null)
            {
                Visitors.Remove(Visitor);

                HasVisitors = Visitors.Any();

                RaisePropertyChanged(() => HasVisitors);

                RaisePropertyChanged(() => Visitors);
            }
        }

        /// <summary>
        /// Unlike DeleteVisitor, there is no null check.
        /// </summary>
        public void DeleteHost(HostViewModel host)
        {
            Hosts.Remove(host);

            HasHosts = Hosts.Any();

            RaisePropertyChanged(() => HasHosts);

            RaisePropertyChanged(() => Hosts);
        }

        /// <summary>
        /// Opens the create-visitor dialog and adds a row only on OK. The ID photo is kept in
        /// VisitorImage until CreateVisitors uploads it.
        /// </summary>
        public async Task NewVisitor()
        {
            try
            {
                var visitor = await CreateVisitorViewModel.ShowDialog(new AttendeeInfo(), Folder);

                if(visitor.ButtonResult == MessageBoxResult.OK)
                {
                    Visitors.Add(new VisitorViewModel(true, visitor.Person, null)
                    {
                        VisitorImage = visitor.VisitorIdPhoto
                    });

                    HasVisitors = Visitors.Any();

                    RaisePropertyChanged(() => HasVisitors);

                    RaisePropertyChanged(() => Visitors);
                }
            }

            catch (Exception e)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(e, nameof(VisitViewModel),
                        nameof(NewVisitor)), Windows.Properties.Resources.Error, MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// async void, so exceptions are not observed by any caller. Settings for this folder are
        /// reloaded. An attendee change under this visit is applied through VisitorChanged, with
        /// Action used as the old attendee key, and the document is then marked clean.
        /// </summary>
        async void OnRefreshRequired(RefreshRequired x)
        {
            if (x.FolderKey == Folder.Key && x.ForType == typeof(VisitorManagementSettingsInfo))
            {
                await LoadSettings();
            }

            if (x.FolderKey == Folder.Key && x.ForType == typeof(AttendeeInfo) && x.ParentKey == Item.Key)
            {
                await VisitorChanged(x.Action, x.ItemKey);

                IsDirty = false;
            }
        }

        /// <summary>
        /// Defers entirely to the base, and Caption's trailing asterisk follows it.
        /// </summary>
        public override bool CanSave()
        {
            return base.CanSave();
        }
        
        /// <summary>
        /// The setter pushes the flag to every visitor and raises Hosts, Name and the four date
        /// properties, so bound controls query GetErrors again with the new mode.
        /// </summary>
        public bool IsSubmitting
        {
            get
            {
                return isSubmitting;
            }
            set
            {
                isSubmitting = value;

                foreach (var vm in Visitors)
                {
                    vm.IsSubmitting = value;
                }

                RaisePropertyChanged(() => Hosts);
                RaisePropertyChanged(() => Name);
                RaiseDateTimeError();
            }
        }

        public void RaiseDateTimeError()
        {
            RaisePropertyChanged(() => StartingOn);
            RaisePropertyChanged(() => StartingAt);
            RaisePropertyChanged(() => EndingOn);
            RaisePropertyChanged(() => EndingAt);
        }

        /// <summary>
        /// GetErrors(null) runs every rule and returns null only when none fails.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return (GetErrors(null) != null);
            }
        }
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        void RaiseErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Both rules apply only while IsSubmitting, and the date rule also skips all-day visits. A
        /// null property name checks everything and returns the first error found.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(Name))
            {
                if (IsSubmitting && String.IsNullOrEmpty(Name))
                {
                    return new[] { Windows.Properties.Resources.Visit_Name_Error };
                }
            }
            if (propertyName == null || propertyName == nameof(StartingOn) || propertyName == nameof(EndingOn) || propertyName == nameof(StartingAt) || propertyName == nameof(EndingAt))
            {
                if (IsSubmitting && !IsAllDay && DateError)
                {
                    // Recording the error lets the next clean check raise the date properties
                    // once.
                    IsDateClean = false;

                    return new[] {Windows.Properties.Resources.Start_date_cannot_be_greater_than_end_date };
                }

                // After a date error has cleared, the four date properties are raised once, then
                // the flag stops further raises. That keeps the notification from re-entering this
                // method without end.
                if (!IsDateClean)
                {
                    IsDateClean = true;

                    RaiseDateTimeError();
                }
            }

            return null;
        }

        /// <summary>
        /// A change to CommonName also refreshes Caption, which is built from it.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);
            if (e.PropertyName == nameof(CommonName))
            {
                RaisePropertiesChanged(nameof(Caption));
            }
        }
    }
}
