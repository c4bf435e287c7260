/*
 * Builds and fills the editor document for one access-control reader. Create picks or makes the
 * reader item, gives unsaved readers default timings and sets the master, alternate and slave
 * flags before Initialize runs. Initialize reads the downstream's hardware mapping and then loads
 * data in two parallel waves; the second wave needs the Controller and Item that the first wave
 * sets. It then normalizes a few settings, adds mapped peripherals to new primary readers, wires
 * change tracking and clears IsDirty. Most loaders rethrow while initialization is still running,
 * so Initialize's catch reports the error and closes the document; a few only log.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public partial class ReaderViewModel : DocumentViewModel<DorveviaReaderInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Returns an already completed task, because all the work here is synchronous. Readers
        /// that are not yet saved get default grant, held-door and strike settings, and the flags
        /// that decide which loaders run later are set here.
        /// </summary>
        public static Task<ReaderViewModel> Create(FolderInfo folder, DorveviaDownstreamInfo downstream, DorveviaReaderInfo reader, DorveviaReaderInfo masterReader, Type readerType = null, Tab selectedTab = Tab.Default)
        {
            var vm = ViewModelSource.Create(() => new ReaderViewModel(SelectReader(reader, downstream, readerType)));
            // A null Key marks a reader that has not been saved, so only new readers get these
            // defaults and an existing reader keeps its stored values.
            if (vm.Item.Key == null)
            {
                vm.Item.NormalGrantAccessTime = 6;
                vm.Item.ExtendedGrantAccessTime = 18;
                vm.Item.DoorHeldTime = 30;
                vm.Item.OfflineAccessMethod = DorveviaReaderAccessMethods.InvalidList;
                vm.Item.StrikeMode = (int)StrikeMode.OneShot;
                vm.Item.NumberOfFloors = 0;
            }
            vm.Caption = vm.CommonName ?? Resources.New_Reader;
            vm.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/reader.png"));
            vm.Folder = folder;
            vm.Downstream = downstream;
            vm.MasterReader = masterReader;
            // Alternate only when a master is given and an existing reader carries the
            // AlternativeReader flag; a new reader created under a master is therefore not an
            // alternate.
            vm.IsAlternateReader = masterReader != null && reader != null && reader.AlternativeReader;
            // Slave when a master is given, or when an existing non-alternative reader has an
            // object link with relation "Reader"; a null ObjectLinks list counts as no link.
            vm.IsSlaveReader = masterReader != null || (reader != null && !reader.AlternativeReader && (reader.ObjectLinks?.Any(x => x.Relation == "Reader") ?? false));
            vm.SelectedTab = selectedTab;
            // On a Rim2E downstream the reader takes the address two above its master, e.g. a
            // master at SioIndex 1 gives this reader SioIndex 3.
            if (downstream is Rim2EInfo && masterReader != null)
                vm.Item.SioIndex = masterReader.SioIndex + 2;
            return Task.FromResult(vm);
        }

        /// <summary>
        /// An existing reader is always returned as it is. For a new one, an explicit OSDP or LE
        /// readerType wins, and otherwise the downstream's type picks the reader class.
        /// </summary>
        private static DorveviaReaderInfo SelectReader(DorveviaReaderInfo reader, DorveviaDownstreamInfo downstream, Type readerType)
        {
            if (reader != null)
                return reader;
            if (readerType == typeof(OsdpReaderInfo))
                return new OsdpReaderInfo {
                        UseDefaultParameters = true
                    }
                ;
            if (readerType == typeof(LeReaderInfo))
                return new LeReaderInfo();
            // Matched by type name, so every Aperio hub generation maps to the same reader kind
            // and any unlisted downstream falls back to a plain Dorvevia reader.
            switch (downstream.GetType().Name)
            {
                case "Pim400Info": return new Ad400ReaderInfo();
                case "Ad300_RsdInfo": return new Ad300ReaderInfo();
                case "NdeGatewayInfo": return new NdeReaderInfo();
                case "AperioHubInfo": return new AperioReaderInfo();
                case "AperioHub40Info": return new AperioReaderInfo();
                case "AperioHubGen5Info": return new AperioReaderInfo();
                default: return new DorveviaReaderInfo();
            }
        }

        /// <summary>
        /// LoadConversionTypes runs first and synchronously, because it only needs the Item set by
        /// Create.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                var mapping = GlobalContext.GetHardwareMappingForDownstream(Downstream);
                MaxReaders = mapping.MaxReaders;
                // A null mapping list becomes an empty array, so the Where in
                // ConfigureReaderMappings never runs over null.
                ReaderMappings = mapping.ReaderMappings ?? new HardwareMappingItemModel[0];

                LoadConversionTypes();
                await Task.WhenAll(LoadItem(), LoadCustomForms(), LoadController(), LoadHgEventTriggers(), LoadAlwaysSchedule(), LoadInstanceSettings());
                // Runs after the first wave, because LoadLocalAreas,
                // LoadDownstreamsForAlternateReader and LoadConnectedReaders read the Controller
                // that LoadController sets.
                await Task.WhenAll(LoadRex(), LoadContact(), LoadStrike(), LoadSlaveReader(), LoadAlternateReader(), LoadLocalAreas(), LoadSchedules(), LoadDefaultHgProcedure(), LoadReaderModes(), LoadUsedAddresses(), LoadDownstreamsForController(), LoadDownstreamsForAlternateReader(), LoadElevatorAccessLevels(), LoadAssignedCameras(), LoadCameras(), LoadAssignedViews(), LoadConnectedReaders(), LoadViews(),LoadLockID());

                // With the strike follower off, its delay and pulse are cleared so no stale values
                // stay with the reader.
                if (!UseStrikeFollower)
                {
                    StrikeFollowerDelay = null;
                    StrikeFollowerPulse = null;
                }

                // Only InvalidList, AllowGrantAccessOfflineOnly and AllowAllOffline are kept;
                // every other offline method is reset to Denial.
                if (OfflineAccessMethod != DorveviaReaderAccessMethods.InvalidList && OfflineAccessMethod != DorveviaReaderAccessMethods.AllowGrantAccessOfflineOnly && OfflineAccessMethod != DorveviaReaderAccessMethods.AllowAllOffline)
                    OfflineAccessMethod = DorveviaReaderAccessMethods.Denial;

                // Waits until both waves are done, so an existing reader has its real peripherals
                // before any mapped ones are considered.
                await ConfigureReaderMappings();

                GlobalContext.SetCustomFormData(this.Item, this.CustomFormItems);

                this.AddCollectionChangedEventHandler(this.ReaderModes);
                
                this.AddCollectionChangedEventHandler(this.AssignedCameras);
                this.AddCollectionChangedEventHandler(this.AssignedViews);
                RaisePropertyChanged(() => CanAssignElevatorFloors);
                RaisePropertyChanged(() => IsAssignElevatorFloorsEnable);
                RaisePropertyChanged(() => IsAlternateReaderAdded);
                //default to Elevator type if m52 and no objectId
                DorveviaReaderType = IsM5_2K && Item.Key == null ? DorveviaReaderTypes.TypeElevatorController : DorveviaReaderType;
                
                // Cleared after all the property setting above, so loading alone does not leave
                // the document marked as modified.
                IsDirty = false;

                // Only for a new primary reader: if ConfigureReaderMappings could not add REX,
                // contact or strike, the user is told which ones are missing.
                if (!IsSlaveReader && !AlternativeReader && Key == null && (Rex == null || Contact == null || Strike == null))
                {
                    // The leading empty string makes the join put "\n-" before each name, e.g.
                    // with REX and Strike missing the list reads "\n-REX\n-Strike".
                    var badPeripherals = new[] { "", Rex == null ? Resources.REX : null, Contact == null ? Resources.Contact : null, Strike == null ? Resources.Strike : null }.Where(x => x != null);
                    DXMessageBox.Show(Resources.The_following_peripherals_have_not_be_added_because_their_addresses_are_already_in_use + "\n" + string.Join("\n-", badPeripherals), Resources.Reader, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                if (Item.AlternativeReader)
                {
                    // An alternative reader is handled as a slave from here on; the property
                    // change is raised next so bindings pick up the new value.
                    IsSlaveReader = true;
                }

                RaisePropertyChanged(() => IsSlaveReader);

            }
            catch (Exception ex)
            {
                // The handled error message is shown and the document closes, so a reader that
                // failed to load cannot be edited.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        private async Task LoadLockID()
        {
            try
            {
                // Lock IDs are read only for saved Aperio readers on an AperioHub40 downstream; a
                // missing metadata entry leaves LockID unchanged.
                if (Item.Key != null && Item is AperioReaderInfo && Downstream is AperioHub40Info)
                {
                    var lockIdMeta = await GlobalContext.Client.GetMetadataAsync<Aperiohub40LockIDMeta>(Item, "LockID");
                    if (lockIdMeta != null)
                        LockID = lockIdMeta.LockIDValue;
                }
            }
            catch (Exception error)

            {
                GlobalContext.HandleException(error, nameof(ReaderViewModel), nameof(LoadLockID));
            }
        }

        /// <summary>
        /// Each flag is true unless the item already is that reader kind, so the current kind is
        /// not offered as a conversion target.
        /// </summary>
        private void LoadConversionTypes()
        {
            try
            {
                CanConvertToAd300 = (Item as Ad300ReaderInfo) == null;
                CanConvertToAd400 = (Item as Ad400ReaderInfo) == null;
                CanConvertToAperio = !IsReaderTypeAperio;
                CanConvertToLe = !IsLeReader;
                // Uses an exact type test, so every derived reader class can still convert to the
                // plain Dorvevia reader.
                CanConvertToDorvevia = Item.GetType() != typeof(DorveviaReaderInfo);
                CanConvertToNde = (Item as NdeReaderInfo) == null;
                CanConvertToOsdp = !IsOsdpReader;
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(LoadConversionTypes));
            }
        }

        /// <summary>
        /// Works only for new primary readers. Every mapping whose ReaderAddress equals this
        /// reader's SioIndex adds its peripheral, and unknown peripheral types are ignored.
        /// Example: SioIndex 2 with mappings "REX" and "Strike" at address 2 runs AddRex and
        /// AddStrike at the same time.
        /// </summary>
        public async Task ConfigureReaderMappings()
        {
            if (AlternativeReader || IsSlaveReader || Item.Key != null)
                return;

            var tasks = new List<Task>();
            foreach (var map in ReaderMappings.Where(x => x.ReaderAddress == SioIndex))
            {
                switch (map.PeripheralType)
                {
                    case "Door Contact":
                        tasks.Add(AddContact());
                        break;
                    case "REX":
                        tasks.Add(AddRex());
                        break;
                    case "Strike":
                        tasks.Add(AddStrike());
                        break;
                }
            }
            await Task.WhenAll(tasks);
        }

        private async Task LoadCustomForms()
        {
            try
            {
                // Without read permission on generics, custom forms stay unloaded and
                // HasCustomForm keeps its current value.
                if (!GlobalContext.HasReadPermission("Generic"))
                    return;
                var newItems = (await GlobalContext.Client.GetGenericsAsync(this.Folder, "CustomForm")).Select(x => CustomFormItemViewModel.Create(x)).Where(x => x.Editor == Editor.Reader).ToList();
                // On a reload, each new form takes back the CustomData of the earlier form with
                // the same ApplicationName, so values the user typed are kept.
                if (CustomFormItems != null)
                {
                    foreach (var customFormItem in newItems)
                    {
                        customFormItem.CustomData = CustomFormItems.SingleOrDefault(x => x.ApplicationName == customFormItem.ApplicationName)?.CustomData ?? new ExpandoObject();
                    }
                }
                CustomFormItems = newItems;
                HasCustomForm = CustomFormItems.Any();
                foreach (var customFormItem in CustomFormItems)
                {
                    ((INotifyPropertyChanged)customFormItem.CustomData).PropertyChanged += (sender, e) =>
                    {
                        // Changes made while the document is still loading do not set
                        // IsCustomFormDirty.
                        if (this.IsInitialized)
                            IsCustomFormDirty = true;
                    };
                }
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(LoadCustomForms));
            }
        }

        private async Task LoadController()
        {
            try
            {
                // A new reader has no ControllerHref yet, so the controller's href is the
                // downstream's href cut just before "/downstream", e.g.
                // "controllers/5/downstream/2" becomes "controllers/5".
                var controllerHref = Item.Key != null ? Item.ControllerHref : Downstream.Href.Substring(0, Downstream.Href.IndexOf("/downstream"));
                Controller = await GlobalContext.Client.GetByHrefAsync<ControllerInfo>(controllerHref);
            }
            catch (Exception ex)
            {
                // A missing controller is not an error and leaves Controller unset. Other failures
                // are rethrown during initialization so Initialize handles them, and later they
                // are only logged.
                if (ex is FailedOutcomeException fe && fe.HttpStatus == HttpStatusCode.NotFound)
                    return;
                if (!IsInitialized)
                    throw;
                GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(LoadController));
            }
        }

        private async Task LoadRex()
        {
            try
            {
                // Only saved primary readers fetch a stored REX; for new readers
                // ConfigureReaderMappings adds it.
                if (AlternativeReader || Item.Key == null)
                    return;
                Rex = await InputViewModel.Create(this.Folder, Item, ReaderPeripheralTypes.Rex, (DorveviaInputInfo)await GlobalContext.Client.GetPeripheralOfReaderAsync(this.Item, ReaderPeripheralTypes.Rex), Downstream);
                // Waits for the input model to finish loading before this loader completes, so
                // Initialize's checks see a fully loaded REX.
                await Rex.Loaded();
            }
            catch (Exception ex)
            {
                if (ex is FailedOutcomeException fe && fe.HttpStatus == HttpStatusCode.NotFound)
                    return;
                if (!IsInitialized)
                    throw;
                GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(LoadRex));
            }
        }

        private async Task LoadContact()
        {
            try
            {
                // Same rule as LoadRex: new or alternative readers skip the server lookup.
                if (AlternativeReader || Item.Key == null)
                    return;
                Contact = await InputViewModel.Create(this.Folder, Item, ReaderPeripheralTypes.Contact, (DorveviaInputInfo)await GlobalContext.Client.GetPeripheralOfReaderAsync(this.Item, ReaderPeripheralTypes.Contact), Downstream);
                await Contact.Loaded();
            }
            catch (Exception ex)
            {
                if (ex is FailedOutcomeException fe && fe.HttpStatus == HttpStatusCode.NotFound)
                    return;
                if (!IsInitialized)
                    throw;
                GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(LoadContact));
            }
        }

        private async Task LoadStrike()
        {
            try
            {
                // Same rule as LoadRex, but the strike is an output, so its peripheral is cast to
                // DorveviaOutputInfo.
                if (AlternativeReader || Item.Key == null)
                    return;
                Strike = await OutputViewModel.Create(this.Folder, Item, ReaderPeripheralTypes.Strike, (DorveviaOutputInfo)await GlobalContext.Client.GetPeripheralOfReaderAsync(this.Item, ReaderPeripheralTypes.Strike), Downstream);
                await Strike.Loaded();
            }
            catch (Exception ex)
            {
                if (ex is FailedOutcomeException fe && fe.HttpStatus == HttpStatusCode.NotFound)
                    return;
                if (!IsInitialized)
                    throw;
                GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(LoadStrike));
            }
        }

        private async Task LoadSlaveReader()
        {
            try
            {
                if (Item.Key != null)
                {
                    var objects = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Slave");
                    // SingleOrDefault throws if more than one slave is linked, and that error
                    // reaches Initialize during the first load.
                    SlaveReader = objects.OfType<DorveviaReaderInfo>().SingleOrDefault();
                }

                // Raised even for new readers, so bindings on SlaveReader and IsSlaveReaderAdded
                // refresh either way.
                RaisePropertyChanged(() => SlaveReader);
                RaisePropertyChanged(() => IsSlaveReaderAdded);
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw;
                GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(LoadSlaveReader));
            }
        }

        private async Task LoadDownstreamsForAlternateReader()
        {
            try
            {
                // Needs the Controller from the first wave; the list keeps only downstreams that
                // still have a free reader address.
                Downstreams = await GlobalContext.Client.GetDownstreamForControllerAsync(Controller);
                IEnumerable<DownstreamInfo> tepmDownstreams = Downstreams;
                if (Downstreams != null)
                {
                    foreach (var downstream in Downstreams)
                    {
                        if (!(await DownstreamHasAvailableAddress((DorveviaDownstreamInfo)downstream)))
                        {
                            // Adds one more lazy filter for each downstream without a free
                            // address; the chain is applied when Downstreams is enumerated.
                            tepmDownstreams = tepmDownstreams.Where(x => x != downstream).Select(y => y);
                        }
                    }
                    Downstreams = tepmDownstreams;
                }
                RaisePropertyChanged(() => IsAlternateReaderAdded);
            }
            catch (Exception error)
            {
                GlobalContext.HandleException(error, nameof(ReaderViewModel), nameof(LoadDownstreamsForAlternateReader));
            }
        }

        private async Task LoadAlternateReader()
        {
            try
            {
                // Only a saved primary reader can own a secondary reader, and the server is
                // queried only when such a link exists.
                if (Item.Key != null && !Item.AlternativeReader)
                {
                    if (Item.ObjectLinks.Any(x => x.Relation == "Secondary Reader"))
                    {
                        AlternateReader = (await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Secondary Reader"))?.OfType<DorveviaReaderInfo>()?.SingleOrDefault();
                    }
                }
            }
            catch (Exception error)
            {
                GlobalContext.HandleException(error, nameof(ReaderViewModel), nameof(LoadAlternateReader));
            }
        }

        private async Task LoadConnectedReaders()
        {
            // Matches other Dorvevia readers that have Otis destination settings and are linked to
            // the same controller.
            var matchQuery = new BsonDocument("$match", new BsonDocument { { "_t", "DorveviaReader" },{"DestinationReaderSettings._t","OtisDestinationReaderSettings"},{ "ObjectLinks.LinkedObjectId", MongoDB.Bson.ObjectId.Parse(Controller.Key) } });

            if (Key != null)
            {
                // Leaves this reader out of the results when it is already saved.
                matchQuery["$match"]["_id"] = new BsonDocument("$ne", MongoDB.Bson.ObjectId.Parse(Key));
            }
            // Returns only the destination settings and id, which is all the IP collection below
            // reads.
            var projectQuery = new BsonDocument("$project", new BsonDocument { { "DestinationReaderSettings", 1 }, { "_id", 1 } });

            try

            {
                var results = await GlobalContext.Client.AggregateAsync(Folder, "KeepObjects", new[] { matchQuery, projectQuery }, queryTimeout: 60, useReadAssist: false);
                ConnectedReadersIp = new ObservableCollection<string>();
                foreach (var doc in results)
                {
                    if (doc.Contains("DestinationReaderSettings"))
                    {
                        // Collects each matched reader's destination IP address; documents without
                        // destination settings are skipped.
                        ConnectedReadersIp.Add(doc["DestinationReaderSettings"]["DecIpAddress"].AsString);
                    }
                }
            }
            catch
            {

            }

        }

		private async Task LoadLocalAreas()
        {
            try
            {
                if (!GlobalContext.HasReadPermission("LocalArea"))
                    return;

                // Needs the Controller from the first wave; each local area is wrapped in its own
                // view model for binding.
                var areas = await GlobalContext.Client.GetLocalAreasForControllerAsync(Controller);
                this.LocalAreas = new ObservableCollection<BaseViewModel<LocalAreaInfo>>(areas.Select(x => new BaseViewModel<LocalAreaInfo>(x)));

                // The assigned To and From areas are worked out only during the first load, so a
                // later reload keeps the keys already chosen.
                if (!IsInitialized)
                {
                    this.AssignedToAreaKey = GetAssignedArea("To")?.Key;
                    this.AssignedFromAreaKey = GetAssignedArea("From")?.Key;
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw;
                GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(LoadLocalAreas));
            }
        }
    }
}
