/*
 * Drives a modeless window that asks a panel to report its configuration and compares the reported
 * doors, users, authorities, areas, points and outputs with the ones already assigned to the panel
 * view model. After creation, Initialize registers for event messages and publishes an import
 * command. A five-second timer then closes the window with a notice if no start event for this
 * panel has arrived. When the finished event for this panel arrives, its BSON payload becomes six
 * collections of item view models, each entry marked Synced, NotMonitored, NeedsUpdate or Missing,
 * and the handler unregisters. SyncAll and Sync then apply those differences to the panel's
 * assigned lists and recompute the per-category and overall sync state shown in the window.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Dorvevia.Actions;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// View model behind the import window. ShowDialog builds it through ViewModelSource.Create,
    /// whose generated subclass raises change notification for the public virtual properties below.
    /// </summary>
    public class IntrusionImportViewModel : PanelViewModel
    {
        #region Collections

        /// <summary>
        /// One list per category, filled once by the finished-import handler: first the entries the
        /// panel reported, in payload order, then placeholders for assigned entries the panel did
        /// not report. Each entry's Index is the panel index used to pair it with the matching
        /// assigned list on IntrusionPanel.
        /// </summary>
        public virtual ObservableCollection<IntrusionImportItemViewModel> Doors { get; set; } = new ObservableCollection<IntrusionImportItemViewModel>();
        public virtual ObservableCollection<IntrusionImportItemViewModel> Users { get; set; } = new ObservableCollection<IntrusionImportItemViewModel>();
        public virtual ObservableCollection<IntrusionImportItemViewModel> Authorities { get; set; } = new ObservableCollection<IntrusionImportItemViewModel>();
        public virtual ObservableCollection<IntrusionImportItemViewModel> Areas { get; set; } = new ObservableCollection<IntrusionImportItemViewModel>();
        public virtual ObservableCollection<IntrusionImportItemViewModel> Points { get; set; } = new ObservableCollection<IntrusionImportItemViewModel>();
        public virtual ObservableCollection<IntrusionImportItemViewModel> Outputs { get; set; } = new ObservableCollection<IntrusionImportItemViewModel>();

        #endregion Collections
        #region Properties
        /// <summary>
        /// Set when the start event for this panel is handled. The timeout tick in StartImport only
        /// reads it, and nothing resets it.
        /// </summary>
        private bool ImportStarted;

        /// <summary>
        /// Window created in ShowDialog. StartImport's timeout activates and closes it.
        /// </summary>
        public IntrusionImportView IntrusionImportView { get; set; }

        /// <summary>
        /// Supplies the panel key used to filter incoming events, and owns the assigned lists that
        /// the comparison reads and the sync methods change.
        /// </summary>
        public IntrusionPanelViewModel IntrusionPanel { get; set; }

        /// <summary>
        /// Returns null here, but with the POCO proxy from ViewModelSource.Create a virtual service
        /// property can be supplied from the view's services. When no service is found, the
        /// null-conditional call in OnEventMessageReceived drops the message unhandled.
        /// </summary>
        protected virtual IDispatcherService DispatcherService
        {
            get { return null; }
        }

        /// <summary>
        /// Per-category summary: Synced only when every entry in the matching collection is Synced,
        /// otherwise NotSynced. An empty collection counts as Synced, because All returns true when
        /// there are no items. SyncAll sets each of these straight to Synced.
        /// </summary>
        public virtual IntrusionSyncType DoorSyncType { get; set; }
        public virtual IntrusionSyncType UserSyncType { get; set; }
        public virtual IntrusionSyncType AuthoritySyncType { get; set; }
        public virtual IntrusionSyncType AreaSyncType { get; set; }
        public virtual IntrusionSyncType PointSyncType { get; set; }
        public virtual IntrusionSyncType OutputSyncType { get; set; }


        /// <summary>
        /// Computed from the six category states, so the proxy cannot see it change. Every method
        /// that changes those states raises PropertyChanged for it explicitly at the end.
        /// </summary>
        public virtual bool IsSynced
        {
            get { return DoorSyncType == IntrusionSyncType.Synced && UserSyncType == IntrusionSyncType.Synced && AuthoritySyncType == IntrusionSyncType.Synced && AreaSyncType == IntrusionSyncType.Synced && PointSyncType == IntrusionSyncType.Synced && OutputSyncType == IntrusionSyncType.Synced; }
        }

        /// <summary>
        /// Starts true and is cleared only after a finished-import event has been processed to the
        /// end. If the timeout closes the window first, it stays true.
        /// </summary>
        public virtual bool ShowLoading { get; set; } = true;
        #endregion Properties
        #region Static Methods

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="intrusionPanel">The intrusion panel.</param>
        /// <returns>IntrusionImportViewModel.</returns>
        public static IntrusionImportViewModel ShowDialog(FolderInfo folder, IntrusionPanelViewModel intrusionPanel)
        {
            // Creates the POCO proxy, so the virtual property setters used below raise change
            // notification.
            var vm = ViewModelSource.Create(() => new IntrusionImportViewModel());
            vm.Folder = folder;
            vm.IntrusionPanel = intrusionPanel;
            // Owned by the main window so it stays above it. Show returns at once, so the window
            // is modeless and the caller gets the view model while the window is still open.
            vm.IntrusionImportView = new IntrusionImportView { Owner = (Window)GlobalContext.MainView };
            vm.IntrusionImportView.DataContext = vm;
            vm.IntrusionImportView.Show();
            return vm;
        }

        #endregion
        #region Initialization and Disposal

        /// <summary>
        /// Registers for messages before publishing the import command, so a start or finished
        /// event that arrives quickly is not missed. Awaiting StartImport covers only the publish
        /// and the timer start, not the import itself.
        /// </summary>
        protected async override Task Initialize()
        {
            Subscribe();
            await StartImport();

        }

        private void Subscribe()
        {
            // Default messenger registration keyed on this instance. OnEventMessageReceived
            // receives every EventMessageReceived and filters by event type and panel key itself.
            Messenger.Default.Register<EventMessageReceived>(this, OnEventMessageReceived);
        }

        /// <summary>
        /// Removes the EventMessageReceived registration for this instance. The finished handler
        /// calls it once the collections are built, so a repeated finished event cannot add the
        /// entries a second time.
        /// </summary>
        public void UnSubscribe()
        {
            Messenger.Default.Unregister<EventMessageReceived>(this);
        }

        private async Task StartImport()
        {
            // Publishes the import command with an empty data object, a UTC timestamp and a single
            // object link to the panel item. The reply comes later as start and finished events
            // through the messenger, not as the result of this call.
            await GlobalContext.Client.PublishEventAsync(Folder, "BoschCommands", new MonikerItem { Namespace = "BoschServiceCommands", Nickname = "bosch:command-import" }, DateTime.UtcNow, new
            {
            }, new[]
            {
                IntrusionPanel.Item.AsObjectLink("BoschPanel")
            });
            // A DispatcherTimer ticks on the dispatcher of the thread that created it, so the tick
            // handler can work with the window directly.
            var timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 5);
            timer.Tick += (sender, e) =>
            {
                // Stopped on the first tick, so the check runs only once, five seconds after the
                // command was published.
                timer.Stop();
                // Only the start event matters here: once it has arrived, the window stays open
                // however long the finished event takes.
                if (!ImportStarted)
                {
                    // Brings the import window to the front before the modal message box, then
                    // closes the window after the user confirms.
                    IntrusionImportView.Activate();
                    DXMessageBox.Show(Properties.Resources.No_response_from_Bosch_panel_please_verify_your_panel_is_online, Properties.Resources.Import_Configuration, MessageBoxButton.OK, MessageBoxImage.Information);
                    IntrusionImportView.Close();
                }
            };


            timer.Start();

        }
        /// <summary>
        /// Handles both reply events for this panel. The work is queued through the dispatcher
        /// service so the collections bound to the window change on the dispatcher's thread.
        /// </summary>
        private void OnEventMessageReceived(EventMessageReceived message)
        {

            DispatcherService?.BeginInvoke(() =>
           {
               // Any exception while matching or parsing is caught below and discarded. Examples
               // are a non-numeric key reaching int.Parse, an unexpected value type in a cast, or
               // two assigned entries with the same Index making SingleOrDefault throw. The
               // collections are then left partly filled, ShowLoading stays true and the
               // registration stays in place.
               try
               {
                   // The global event type may be null; in that case this branch never matches.
                   if (GlobalContext.BoschStartImportEventType != null && GlobalContext.BoschStartImportEventType.Key == message.Data.EventTypeKey)
                   {
                       // An event counts only when one of its object links points at this panel's
                       // key, so imports for other panels are ignored.
                       if (message.Data.ObjectLinks.Select(x => x.LinkedObjectKey).Contains(IntrusionPanel.Key))
                       {
                           ImportStarted = true;
                       }
                   }
                   if (GlobalContext.BoschFinsihedImportEventType != null && GlobalContext.BoschFinsihedImportEventType.Key == message.Data.EventTypeKey)
                   {

                       if (message.Data.ObjectLinks.Select(x => x.LinkedObjectKey).Contains(IntrusionPanel.Key))
                       {
                           // Decodes the base64 BSON payload into an ExpandoObject. Enumerating it
                           // yields key/value pairs, and each category sits under its own key as
                           // an ExpandoObject that maps index strings to values.
                           var data = ObjectPersistence.BsonBase64To<ExpandoObject>(message.Data.EventDataBsonBase64);
                           // Reported doors map an index string to a name. A door whose index is
                           // also assigned on the panel view model is Synced, otherwise
                           // NotMonitored; names are not compared.
                           foreach (var door in data.Where(x => x.Key == "BoschDoors").Select(x => x.Value).OfType<ExpandoObject>().SelectMany(x => x))
                           {
                               var itemToAdd = new BoschDoorInfo()
                               {
                                   CommonName = (string)door.Value,
                                   Index = int.Parse(door.Key)
                               };
                               var vm = IntrusionImportItemViewModel.Create(itemToAdd);
                               var existing = IntrusionPanel.AssignedDoors.SingleOrDefault(x => x.Index == int.Parse(door.Key));
                               vm.IntrusionSyncType = existing == null ? IntrusionSyncType.NotMonitored : IntrusionSyncType.Synced;
                               Doors.Add(vm);
                           }
                           // Assigned doors whose Index the panel did not report become Missing
                           // placeholders. Example: the panel reports 1 and 2 and the assigned
                           // doors are 2 and 5, so door 1 is NotMonitored, 2 is Synced, 5 is
                           // Missing and DoorSyncType becomes NotSynced.
                           foreach (DoorItemViewModel assignedDoor in IntrusionPanel.AssignedDoors.Where(x => !Doors.Select(y => y.Index).Contains(x.Index)))
                           {
                               var itemToAdd = new BoschDoorInfo()
                               {
                                   CommonName = assignedDoor.CommonName,
                                   Index = assignedDoor.Index
                               };
                               var vm = IntrusionImportItemViewModel.Create(itemToAdd);
                               vm.IntrusionSyncType = IntrusionSyncType.Missing;
                               Doors.Add(vm);
                           }
                           DoorSyncType = Doors.All(x => x.IntrusionSyncType == IntrusionSyncType.Synced) ? IntrusionSyncType.Synced : IntrusionSyncType.NotSynced;
                           // Each reported user value is a nested dictionary holding UserName,
                           // PassCode and UserWindowGroup, and UserName also serves as the display
                           // name. Convert.ToInt32 accepts whichever numeric type the BSON
                           // decoding produced.
                           foreach (var user in data.Where(x => x.Key == "BoschUsers").Select(x => x.Value).OfType<ExpandoObject>().SelectMany(x => x))
                           {
                               var itemToAdd = new BoschUserInfo()
                               {
                                   CommonName = (string)((IDictionary<string, object>)user.Value)["UserName"],
                                   Index = int.Parse(user.Key),
                                   UserName = (string)((IDictionary<string, object>)user.Value)["UserName"],
                                   PassCode = (string)((IDictionary<string, object>)user.Value)["PassCode"],
                                   UserWindowGroup = Convert.ToInt32(((IDictionary<string, object>)user.Value)["UserWindowGroup"])
                               };
                               var vm = IntrusionImportItemViewModel.Create(itemToAdd);
                               var existing = IntrusionPanel.AssignedUsers.SingleOrDefault(x => x.Index == int.Parse(user.Key));
                               // An assigned user with the same Index is Synced only when
                               // UserName, PassCode and UserWindowGroup all match the reported
                               // values. Any difference gives NeedsUpdate, and no assigned user
                               // gives NotMonitored.
                               vm.IntrusionSyncType = existing == null ? IntrusionSyncType.NotMonitored : existing.UserName == (string)((IDictionary<string, object>)user.Value)["UserName"] && existing.PassCode == (string)((IDictionary<string, object>)user.Value)["PassCode"] && existing.UserWindowGroup == Convert.ToInt32(((IDictionary<string, object>)user.Value)["UserWindowGroup"]) ? IntrusionSyncType.Synced : IntrusionSyncType.NeedsUpdate;

                               Users.Add(vm);
                           }

                           // Missing user placeholders carry only the name and Index, so their
                           // other fields keep their defaults.
                           foreach (UserItemViewModel assignedUser in IntrusionPanel.AssignedUsers.Where(x => !Users.Select(y => y.Index).Contains(x.Index)))
                           {
                               var itemToAdd = new BoschUserInfo()
                               {
                                   CommonName = assignedUser.CommonName,
                                   Index = assignedUser.Index
                               };
                               var vm = IntrusionImportItemViewModel.Create(itemToAdd);
                               vm.IntrusionSyncType = IntrusionSyncType.Missing;
                               Users.Add(vm);
                           }
                           UserSyncType = Users.All(x => x.IntrusionSyncType == IntrusionSyncType.Synced) ? IntrusionSyncType.Synced : IntrusionSyncType.NotSynced;
                           // Each reported authority value is a list whose string elements are the
                           // authority entries; OfType drops any non-string elements. The display
                           // name is a resource text followed by the index, so index 3 gives that
                           // text plus " 3".
                           foreach (var authority in data.Where(x => x.Key == "BoschAuthorities").Select(x => x.Value).OfType<ExpandoObject>().SelectMany(x => x))
                           {
                               var itemToAdd = new BoschAuthorityLevelInfo()
                               {
                                   CommonName = $"{Properties.Resources.Authority} {int.Parse(authority.Key)}",
                                   Index = int.Parse(authority.Key),
                                   Authorities = ((List<dynamic>)authority.Value).OfType<string>().ToArray()
                               };
                               var vm = IntrusionImportItemViewModel.Create(itemToAdd);
                               var existing = IntrusionPanel.AssignedAuthorities.SingleOrDefault(x => x.Index == int.Parse(authority.Key));
                               // SequenceEqual is order-sensitive, so the same entries in a
                               // different order still give NeedsUpdate.
                               vm.IntrusionSyncType = existing == null ? IntrusionSyncType.NotMonitored : existing.Authorities.SequenceEqual(((List<dynamic>)authority.Value).OfType<string>().ToArray()) ? IntrusionSyncType.Synced : IntrusionSyncType.NeedsUpdate;

                               Authorities.Add(vm);
                           }

                           foreach (AuthorityItemViewModel assignedAuthority in IntrusionPanel.AssignedAuthorities.Where(x => !Authorities.Select(y => y.Index).Contains(x.Index)))
                           {
                               var itemToAdd = new BoschAuthorityLevelInfo()
                               {
                                   CommonName = assignedAuthority.CommonName,
                                   Index = assignedAuthority.Index
                               };
                               var vm = IntrusionImportItemViewModel.Create(itemToAdd);
                               vm.IntrusionSyncType = IntrusionSyncType.Missing;
                               Authorities.Add(vm);
                           }
                           AuthoritySyncType = Authorities.All(x => x.IntrusionSyncType == IntrusionSyncType.Synced) ? IntrusionSyncType.Synced : IntrusionSyncType.NotSynced;
                           // Areas, points and outputs follow the door pattern: name-only values,
                           // matched by Index alone, and Missing placeholders for assigned entries
                           // the panel did not report.
                           foreach (var area in data.Where(x => x.Key == "BoschAreas").Select(x => x.Value).OfType<ExpandoObject>().SelectMany(x => x))
                           {
                               var itemToAdd = new BoschAreaInfo()
                               {
                                   CommonName = (string)area.Value,
                                   Index = int.Parse(area.Key)
                               };
                               var vm = IntrusionImportItemViewModel.Create(itemToAdd);
                               var existing = IntrusionPanel.AssignedAreas.SingleOrDefault(x => x.Index == int.Parse(area.Key));
                               vm.IntrusionSyncType = existing == null ? IntrusionSyncType.NotMonitored : IntrusionSyncType.Synced;
                               Areas.Add(vm);
                           }
                           foreach (AreaItemViewModel assignedArea in IntrusionPanel.AssignedAreas.Where(x => !Areas.Select(y => y.Index).Contains(x.Index)))
                           {
                               var itemToAdd = new BoschAreaInfo()
                               {
                                   CommonName = assignedArea.CommonName,
                                   Index = assignedArea.Index
                               };
                               var vm = IntrusionImportItemViewModel.Create(itemToAdd);
                               vm.IntrusionSyncType = IntrusionSyncType.Missing;
                               Areas.Add(vm);
                           }
                           AreaSyncType = Areas.All(x => x.IntrusionSyncType == IntrusionSyncType.Synced) ? IntrusionSyncType.Synced : IntrusionSyncType.NotSynced;
                           foreach (var point in data.Where(x => x.Key == "BoschPoints").Select(x => x.Value).OfType<ExpandoObject>().SelectMany(x => x))
                           {
                               var itemToAdd = new BoschPointInfo()
                               {
                                   CommonName = (string)point.Value,
                                   Index = int.Parse(point.Key)
                               };
                               var vm = IntrusionImportItemViewModel.Create(itemToAdd);
                               var existing = IntrusionPanel.AssignedPoints.SingleOrDefault(x => x.Index == int.Parse(point.Key));
                               vm.IntrusionSyncType = existing == null ? IntrusionSyncType.NotMonitored : IntrusionSyncType.Synced;
                               Points.Add(vm);
                           }
                           foreach (PointItemViewModel assignedPoint in IntrusionPanel.AssignedPoints.Where(x => !Points.Select(y => y.Index).Contains(x.Index)))
                           {
                               var itemToAdd = new BoschPointInfo()
                               {
                                   CommonName = assignedPoint.CommonName,
                                   Index = assignedPoint.Index
                               };
                               var vm = IntrusionImportItemViewModel.Create(itemToAdd);
                               vm.IntrusionSyncType = IntrusionSyncType.Missing;
                               Points.Add(vm);
                           }
                           PointSyncType = Points.All(x => x.IntrusionSyncType == IntrusionSyncType.Synced) ? IntrusionSyncType.Synced : IntrusionSyncType.NotSynced;
                           foreach (var output in data.Where(x => x.Key == "BoschOutputs").Select(x => x.Value).OfType<ExpandoObject>().SelectMany(x => x))
                           {
                               var itemToAdd = new BoschOutputInfo()
                               {
                                   CommonName = (string)output.Value,
                                   Index = int.Parse(output.Key)
                               };
                               var vm = IntrusionImportItemViewModel.Create(itemToAdd);
                               var existing = IntrusionPanel.AssignedOutputs.SingleOrDefault(x => x.Index == int.Parse(output.Key));
                               vm.IntrusionSyncType = existing == null ? IntrusionSyncType.NotMonitored : IntrusionSyncType.Synced;
                               Outputs.Add(vm);
                           }
                           foreach (OutputItemViewModel assignedOutput in IntrusionPanel.AssignedOutputs.Where(x => !Outputs.Select(y => y.Index).Contains(x.Index)))
                           {
                               var itemToAdd = new BoschOutputInfo()
                               {
                                   CommonName = assignedOutput.CommonName,
                                   Index = assignedOutput.Index
                               };
                               var vm = IntrusionImportItemViewModel.Create(itemToAdd);
                               vm.IntrusionSyncType = IntrusionSyncType.Missing;
                               Outputs.Add(vm);
                           }
                           OutputSyncType = Outputs.All(x => x.IntrusionSyncType == IntrusionSyncType.Synced) ? IntrusionSyncType.Synced : IntrusionSyncType.NotSynced;
                           // IsSynced has no setter, so its change is raised explicitly after all
                           // six category states are set.
                           RaisePropertyChanged(() => IsSynced);
                           // Clearing ShowLoading and unsubscribing happen only after every
                           // category is built, so an exception earlier skips both.
                           ShowLoading = false;
                           UnSubscribe();
                       }
                   }
               }
               catch
               {
               }
           });

        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Applies every listed difference in one pass, category by category. NotMonitored entries
        /// are added to the panel's assigned list as new item view models. NeedsUpdate entries
        /// (users and authorities only) copy the reported values onto the assigned item. Missing
        /// entries are removed from both the assigned list and this list. Every remaining entry and
        /// each category is then marked Synced.
        /// </summary>
        public void SyncAll()
        {
            // Iterates a snapshot, because the Missing branch removes from Doors and changing an
            // ObservableCollection while enumerating it throws.
            foreach (var door in Doors.ToList())
            {
                if (door.IntrusionSyncType == IntrusionSyncType.NotMonitored)
                {
                    IntrusionPanel.AssignedDoors.Add(new DoorItemViewModel((BoschDoorInfo)door.Item));
                }
                if (door.IntrusionSyncType == IntrusionSyncType.Missing)
                {
                    var existing = IntrusionPanel.AssignedDoors.SingleOrDefault(x => x.Index == door.Index);
                    // If no assigned door has that Index any more, the placeholder stays in the
                    // list and is only marked Synced.
                    if (existing != null)
                    {
                        IntrusionPanel.AssignedDoors.Remove(existing);
                        Doors.Remove(door);
                    }
                }
                door.IntrusionSyncType = IntrusionSyncType.Synced;
            }
            DoorSyncType = IntrusionSyncType.Synced;
            // Captured before the loop, because the loop resets every user to Synced and the
            // NeedsUpdate state would be lost.
            var userNeedsUpdate = Users.Any(x => x.IntrusionSyncType == IntrusionSyncType.NeedsUpdate);
            foreach (var user in Users.ToList())
            {
                if (user.IntrusionSyncType == IntrusionSyncType.NotMonitored)
                {
                    IntrusionPanel.AssignedUsers.Add(new UserItemViewModel((BoschUserInfo)user.Item));
                }
                if (user.IntrusionSyncType == IntrusionSyncType.NeedsUpdate)
                {
                    var existing = IntrusionPanel.AssignedUsers.SingleOrDefault(x => x.Index == user.Index);
                    if (existing != null)
                    {
                        // The assigned user takes all four reported fields, so its display name
                        // follows the reported UserName.
                        existing.CommonName = ((BoschUserInfo)user.Item).CommonName;
                        existing.UserName = ((BoschUserInfo)user.Item).UserName;
                        existing.PassCode = ((BoschUserInfo)user.Item).PassCode;
                        existing.UserWindowGroup = ((BoschUserInfo)user.Item).UserWindowGroup;
                    }
                }

                if (user.IntrusionSyncType == IntrusionSyncType.Missing)
                {
                    var existing = IntrusionPanel.AssignedUsers.SingleOrDefault(x => x.Index == user.Index);
                    if (existing != null)
                    {
                        IntrusionPanel.AssignedUsers.Remove(existing);
                        Users.Remove(user);
                    }
                }
                user.IntrusionSyncType = IntrusionSyncType.Synced;
            }
            UserSyncType = IntrusionSyncType.Synced;
            // Raises the panel's user flag when at least one user needed an update, even if no
            // matching assigned user was found to change.
            if (userNeedsUpdate)
            {
                IntrusionPanel.UserNeedsUpdate = true;
            }

            // Authorities have the same NeedsUpdate branch as users. The areas, points and outputs
            // loops below have only the add and remove branches.
            foreach (var authority in Authorities.ToList())
            {
                if (authority.IntrusionSyncType == IntrusionSyncType.NotMonitored)
                {
                    IntrusionPanel.AssignedAuthorities.Add(new AuthorityItemViewModel((BoschAuthorityLevelInfo)authority.Item));
                }
                if (authority.IntrusionSyncType == IntrusionSyncType.NeedsUpdate)
                {
                    var existing = IntrusionPanel.AssignedAuthorities.SingleOrDefault(x => x.Index == authority.Index);
                    if (existing != null)
                    {
                        // Only the authority entries are replaced; the assigned item's display
                        // name stays as it was.
                        existing.Authorities = ((BoschAuthorityLevelInfo)authority.Item).Authorities;
                    }
                }
                if (authority.IntrusionSyncType == IntrusionSyncType.Missing)
                {
                    var existing = IntrusionPanel.AssignedAuthorities.SingleOrDefault(x => x.Index == authority.Index);
                    if (existing != null)
                    {
                        IntrusionPanel.AssignedAuthorities.Remove(existing);
                        Authorities.Remove(authority);
                    }
                }
                authority.IntrusionSyncType = IntrusionSyncType.Synced;
            }
            AuthoritySyncType = IntrusionSyncType.Synced;
            foreach (var area in Areas.ToList())
            {
                if (area.IntrusionSyncType == IntrusionSyncType.NotMonitored)
                {
                    IntrusionPanel.AssignedAreas.Add(new AreaItemViewModel((BoschAreaInfo)area.Item));
                }
                if (area.IntrusionSyncType == IntrusionSyncType.Missing)
                {
                    var existing = IntrusionPanel.AssignedAreas.SingleOrDefault(x => x.Index == area.Index);
                    if (existing != null)
                    {
                        IntrusionPanel.AssignedAreas.Remove(existing);
                        Areas.Remove(area);
                    }
                }
                area.IntrusionSyncType = IntrusionSyncType.Synced;
            }
            AreaSyncType = IntrusionSyncType.Synced;
            foreach (var point in Points.ToList())
            {
                if (point.IntrusionSyncType == IntrusionSyncType.NotMonitored)
                {
                    IntrusionPanel.AssignedPoints.Add(new PointItemViewModel((BoschPointInfo)point.Item));
                }
                if (point.IntrusionSyncType == IntrusionSyncType.Missing)
                {
                    var existing = IntrusionPanel.AssignedPoints.SingleOrDefault(x => x.Index == point.Index);
                    if (existing != null)
                    {
                        IntrusionPanel.AssignedPoints.Remove(existing);
                        Points.Remove(point);
                    }
                }
                point.IntrusionSyncType = IntrusionSyncType.Synced;
            }
            PointSyncType = IntrusionSyncType.Synced;
            foreach (var output in Outputs.ToList())
            {
                if (output.IntrusionSyncType == IntrusionSyncType.NotMonitored)
                {
                    IntrusionPanel.AssignedOutputs.Add(new OutputItemViewModel((BoschOutputInfo)output.Item));
                }
                if (output.IntrusionSyncType == IntrusionSyncType.Missing)
                {
                    var existing = IntrusionPanel.AssignedOutputs.SingleOrDefault(x => x.Index == output.Index);
                    if (existing != null)
                    {
                        IntrusionPanel.AssignedOutputs.Remove(existing);
                        Outputs.Remove(output);
                    }
                }
                output.IntrusionSyncType = IntrusionSyncType.Synced;
            }
            OutputSyncType = IntrusionSyncType.Synced;
            // Raised once at the end, because IsSynced is computed from the six states set above.
            RaisePropertyChanged(() => IsSynced);
        }

        /// <summary>
        /// Applies one entry's difference, choosing the category from the runtime type of its Item,
        /// with the same actions SyncAll uses for that category. The category state is then
        /// recomputed from the whole collection, so it turns Synced only when the last unsynced
        /// entry of that category has been handled.
        /// </summary>
        public void Sync(IntrusionImportItemViewModel intrusionImportItem)
        {
            if (intrusionImportItem.Item is BoschDoorInfo)
            {
                if (intrusionImportItem.IntrusionSyncType == IntrusionSyncType.NotMonitored)
                {
                    IntrusionPanel.AssignedDoors.Add(new DoorItemViewModel((BoschDoorInfo)intrusionImportItem.Item));

                }
                if (intrusionImportItem.IntrusionSyncType == IntrusionSyncType.Missing)
                {
                    var existing = IntrusionPanel.AssignedDoors.SingleOrDefault(x => x.Index == intrusionImportItem.Index);
                    if (existing != null)
                    {
                        IntrusionPanel.AssignedDoors.Remove(existing);
                        // The entry is removed from Doors only when a matching assigned door
                        // exists. Otherwise it stays and is marked Synced below.
                        Doors.Remove(intrusionImportItem);
                    }
                }
                intrusionImportItem.IntrusionSyncType = IntrusionSyncType.Synced;
                // Example: if Doors holds one NotMonitored and one Synced entry, syncing the first
                // makes All true and DoorSyncType becomes Synced.
                DoorSyncType = Doors.All(x => x.IntrusionSyncType == IntrusionSyncType.Synced) ? IntrusionSyncType.Synced : IntrusionSyncType.NotSynced;
            }
            if (intrusionImportItem.Item is BoschUserInfo)
            {
                if (intrusionImportItem.IntrusionSyncType == IntrusionSyncType.NotMonitored)
                {
                    IntrusionPanel.AssignedUsers.Add(new UserItemViewModel((BoschUserInfo)intrusionImportItem.Item));

                }
                if (intrusionImportItem.IntrusionSyncType == IntrusionSyncType.NeedsUpdate)
                {
                    var existing = IntrusionPanel.AssignedUsers.SingleOrDefault(x => x.Index == intrusionImportItem.Index);
                    if (existing != null)
                    {
                        existing.CommonName = ((BoschUserInfo)intrusionImportItem.Item).CommonName;
                        existing.UserName = ((BoschUserInfo)intrusionImportItem.Item).UserName;
                        existing.PassCode = ((BoschUserInfo)intrusionImportItem.Item).PassCode;
                        existing.UserWindowGroup = ((BoschUserInfo)intrusionImportItem.Item).UserWindowGroup;
                        // Unlike SyncAll, this raises the user flag only when a matching assigned
                        // user was actually updated.
                        IntrusionPanel.UserNeedsUpdate = true;
                    }

                }
                if (intrusionImportItem.IntrusionSyncType == IntrusionSyncType.Missing)
                {
                    var existing = IntrusionPanel.AssignedUsers.SingleOrDefault(x => x.Index == intrusionImportItem.Index);
                    if (existing != null)
                    {
                        IntrusionPanel.AssignedUsers.Remove(existing);
                        Users.Remove(intrusionImportItem);
                    }
                }
                intrusionImportItem.IntrusionSyncType = IntrusionSyncType.Synced;
                UserSyncType = Users.All(x => x.IntrusionSyncType == IntrusionSyncType.Synced) ? IntrusionSyncType.Synced : IntrusionSyncType.NotSynced;
            }
            if (intrusionImportItem.Item is BoschAuthorityLevelInfo)
            {
                if (intrusionImportItem.IntrusionSyncType == IntrusionSyncType.NotMonitored)
                {
                    IntrusionPanel.AssignedAuthorities.Add(new AuthorityItemViewModel((BoschAuthorityLevelInfo)intrusionImportItem.Item));
                }
                if (intrusionImportItem.IntrusionSyncType == IntrusionSyncType.NeedsUpdate)
                {
                    var existing = IntrusionPanel.AssignedAuthorities.SingleOrDefault(x => x.Index == intrusionImportItem.Index);
                    if (existing != null)
                    {
                        existing.Authorities = ((BoschAuthorityLevelInfo)intrusionImportItem.Item).Authorities;
                    }
                }
                if (intrusionImportItem.IntrusionSyncType == IntrusionSyncType.Missing)
                {
                    var existing = IntrusionPanel.AssignedAuthorities.SingleOrDefault(x => x.Index == intrusionImportItem.Index);
                    if (existing != null)
                    {
                        IntrusionPanel.AssignedAuthorities.Remove(existing);
                        Authorities.Remove(intrusionImportItem);
                    }
                }
                intrusionImportItem.IntrusionSyncType = IntrusionSyncType.Synced;
                AuthoritySyncType = Authorities.All(x => x.IntrusionSyncType == IntrusionSyncType.Synced) ? IntrusionSyncType.Synced : IntrusionSyncType.NotSynced;
            }
            if (intrusionImportItem.Item is BoschAreaInfo)
            {
                if (intrusionImportItem.IntrusionSyncType == IntrusionSyncType.NotMonitored)
                {
                    IntrusionPanel.AssignedAreas.Add(new AreaItemViewModel((BoschAreaInfo)intrusionImportItem.Item));
                }
                if (intrusionImportItem.IntrusionSyncType == IntrusionSyncType.Missing)
                {
                    var existing = IntrusionPanel.AssignedAreas.SingleOrDefault(x => x.Index == intrusionImportItem.Index);
                    if (existing != null)
                    {
                        IntrusionPanel.AssignedAreas.Remove(existing);
                        Areas.Remove(intrusionImportItem);
                    }
                }
                intrusionImportItem.IntrusionSyncType = IntrusionSyncType.Synced;
                AreaSyncType = Areas.All(x => x.IntrusionSyncType == IntrusionSyncType.Synced) ? IntrusionSyncType.Synced : IntrusionSyncType.NotSynced;
            }
            if (intrusionImportItem.Item is BoschPointInfo)
            {
                if (intrusionImportItem.IntrusionSyncType == IntrusionSyncType.NotMonitored)
                {
                    IntrusionPanel.AssignedPoints.Add(new PointItemViewModel((BoschPointInfo)intrusionImportItem.Item));
                }
                if (intrusionImportItem.IntrusionSyncType == IntrusionSyncType.Missing)
                {
                    var existing = IntrusionPanel.AssignedPoints.SingleOrDefault(x => x.Index == intrusionImportItem.Index);
                    if (existing != null)
                    {
                        IntrusionPanel.AssignedPoints.Remove(existing);
                        Points.Remove(intrusionImportItem);
                    }
                }
                intrusionImportItem.IntrusionSyncType = IntrusionSyncType.Synced;
                PointSyncType = Points.All(x => x.IntrusionSyncType == IntrusionSyncType.Synced) ? IntrusionSyncType.Synced : IntrusionSyncType.NotSynced;
            }
            if (intrusionImportItem.Item is BoschOutputInfo)
            {
                if (intrusionImportItem.IntrusionSyncType == IntrusionSyncType.NotMonitored)
                {
                    IntrusionPanel.AssignedOutputs.Add(new OutputItemViewModel((BoschOutputInfo)intrusionImportItem.Item));
                }
                if (intrusionImportItem.IntrusionSyncType == IntrusionSyncType.Missing)
                {
                    var existing = IntrusionPanel.AssignedOutputs.SingleOrDefault(x => x.Index == intrusionImportItem.Index);
                    if (existing != null)
                    {
                        IntrusionPanel.AssignedOutputs.Remove(existing);
                        Outputs.Remove(intrusionImportItem);
                    }
                }
                intrusionImportItem.IntrusionSyncType = IntrusionSyncType.Synced;
                OutputSyncType = Outputs.All(x => x.IntrusionSyncType == IntrusionSyncType.Synced) ? IntrusionSyncType.Synced : IntrusionSyncType.NotSynced;
            }
            // Raised on every call, since any branch above may have changed a category state.
            RaisePropertyChanged(() => IsSynced);
        }
        #endregion
    }
}
