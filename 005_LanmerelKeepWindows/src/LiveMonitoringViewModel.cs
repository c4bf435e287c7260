/*
 * Keeps a live list of event messages for one folder, optionally narrowed to chosen event sources,
 * and gives each entry its property tree, floorplan and camera shortcuts, alarm priorities, folder
 * name and alarm sound. Initialize loads the lookup data in parallel (alarm priority defaults,
 * camera and view links on hardware, alarm definitions, sound effects, floorplans, floorplan
 * hardware items, folders) and only then calls LoadData for the first page of stored events. Live
 * EventMessageReceived messages are registered in Create, filtered on the dispatcher and prepared
 * from the same cached lookups. RefreshRequired messages reload just the affected lookup and
 * rebuild the matching shortcuts on every listed event. Sounds run through a single ActionBlock so
 * they play one after another, and Close unregisters the live feed.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Threading.Tasks.Dataflow;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.RichEdit;
using System.Diagnostics;
using System.Media;
using FastMember;
using DevExpress.Xpf.Ribbon;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Its ItemsCollection is the list the view shows, filled first by LoadData and then grown by
    /// OnEventMessageReceived.
    /// </summary>
    public class LiveMonitoringViewModel : ListViewModel<EventMessageViewModel>
    {
        /// <summary>
        /// Page size for the single LoadData request at offset 0, so at most 50 stored events are
        /// shown at start; live events then add to the list up to the 10000 cap in
        /// OnEventMessageReceived.
        /// </summary>
        private const int PAGE_SIZE = 50;

        public virtual ObservableCollection<EventMessageViewModel> EventMessages { get; set; }
        /// <summary>
        /// Set to the smallest priority among AlarmPriorityDefaults on the first load (defaults 3,
        /// 1 and 2 give 1, and none give 0), and afterwards changed here only by SetPriority.
        /// </summary>
        public virtual int Priority { get; set; }
        public virtual ObservableCollection<AlarmPriorityDefaultItemViewModel> AlarmPriorityDefaults { get; set; } = new ObservableCollection<AlarmPriorityDefaultItemViewModel>();
        public virtual ObservableCollection<SoundEffectItemViewModel> SoundEffects { get; set; } = new ObservableCollection<SoundEffectItemViewModel>();
        /// <summary>
        /// Cache read by PlaySoundEffect; definitions found outside Folder are appended to it when
        /// IncludeChildFolders is on.
        /// </summary>
        private ObservableCollection<AlarmDefinitionInfo> AlarmDefinitions { get; set; } = new ObservableCollection<AlarmDefinitionInfo>();
        /// <summary>
        /// One document per hardware object and Camera or View link, holding the object's _id and a
        /// single ObjectLinks subdocument because the pipeline unwinds the array.
        /// </summary>
        private IEnumerable<BsonDocument> CameraObjectLinksOnHardware;
        /// <summary>
        /// Selected event sources; null or empty means every source. Read by Key, GetCaption, the
        /// forKeys filter in LoadData and the live filter.
        /// </summary>
        private BaseInfo[] KeepObjects { get; set; }
        public virtual bool IncludeChildFolders { get; set; }
        public virtual bool ShowAlarmsOnly { get; set; }
        /// <summary>
        /// Starts empty so HasFloorplan is false before loading, and stays empty when the user
        /// lacks Floorplan read permission.
        /// </summary>
        private IEnumerable<FloorplanInfo> Floorplans { get; set; } = new FloorplanInfo[] { };
        public virtual bool HasFloorplan => Floorplans?.Any() == true;
        /// <summary>
        /// Each item ties a hardware object (Relation "Hardware") to a floorplan (Relation
        /// "Floorplan"); InitializeFloorplanButton joins events to Floorplans through it.
        /// </summary>
        private IEnumerable<FloorplanHardwareItemInfo> FloorplanHardwareItems { get; set; }

        /// <summary>
        /// Folders used to resolve FolderCommonName; a live event whose folder is not found here
        /// and cannot be fetched is not added.
        /// </summary>
        public virtual ObservableCollection<FolderInfo> Folders { get; set; }

        /// <summary>
        /// Appends the key of every selected source with no separator, so two monitors on the same
        /// folder with different sources get different keys; null KeepObjects leaves the base key.
        /// </summary>
        public override string Key
        {
            get
            {
                var s = base.Key;

                if (KeepObjects != null)
                    s += string.Join(string.Empty, KeepObjects.Select(x => x.Key));

                return s;
            }
        }

        /// <summary>
        /// Sets up the sound queue and the RefreshRequired handler; the live event feed is
        /// registered separately by Create through Subscribe.
        /// </summary>
        public LiveMonitoringViewModel()
        {
            // An ActionBlock by default handles one message at a time in posting order, so sound
            // effects never overlap.
            PlaySoundEffectActionBlock = new ActionBlock<EventMessageReceived>(async m => await PlaySoundEffect(m));

            // Any exception in this handler is swallowed, so a failed refresh leaves the previous
            // lookup data in place.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                try
                {
                    // The folder lookup runs only when the key does not match directly and child
                    // folders are included; it accepts only folders whose InFolderKey is Folder
                    // itself, and a null result compares false.
                    if (x.FolderKey == Folder.Key || (IncludeChildFolders && (await GlobalContext.Client.GetByHrefAsync<FolderInfo>("/api/f/" + x.FolderKey))?.InFolderKey == Folder.Key))
                    {
                        // LoadAlarmPriorityDefaults replaces the collection object, so every
                        // listed event is handed the new reference rather than keeping the old
                        // one.
                        if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "AlarmPriorityDefault")
                        {
                            await LoadAlarmPriorityDefaults();

                            foreach (var eventMessage in ItemsCollection)
                                eventMessage.AlarmPriorityDefaults = AlarmPriorityDefaults;
                        }

                        // Only the cache used for sound lookups changes; the listed events are not
                        // touched.
                        if (x.ForType == typeof(AlarmDefinitionInfo))
                            await LoadAlarmDefinitions();

                        if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "SoundEffect")
                            await LoadSoundEffects();

                        // A change to a camera, a view or any of the listed hardware types can
                        // change which camera and view links exist, so the aggregation reruns and
                        // every event's camera items are rebuilt.
                        if (x.ForType == typeof(CameraInfo) ||
                            (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "View") ||
                            x.ForType == typeof(DorveviaReaderInfo) ||
                            x.ForType == typeof(DorveviaInputInfo) ||
                            x.ForType == typeof(DorveviaOutputInfo) ||
                            x.ForType == typeof(BoschPanelInfo) ||
                            x.ForType == typeof(EngageReaderInfo) ||
                            (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "ZenitelStationInfo"))
                        {
                            await LoadCameraObjectLinksOnHardware();

                            foreach (var eventMessage in ItemsCollection)
                            {
                                InitializeCameraButton(eventMessage);
                            }
                        }

                        if (x.ForType == typeof(FloorplanInfo))
                        {
                            // Both lookups are awaited together because InitializeFloorplanButton
                            // needs floorplans and hardware items at the same time.
                            await Task.WhenAll(LoadFloorplans(),
                                LoadFloorplanHardwareItems());

                            foreach (var eventMessage in ItemsCollection)
                            {
                                InitializeFloorplanButton(eventMessage);
                            }
                        }

                        // For event data only the acknowledgements are reloaded from the event's
                        // Href; an event not in the list is ignored.
                        if (x.ForType == typeof(EventMessageData))
                        {
                            var viewModel = ItemsCollection.SingleOrDefault(y => y.Item.Key == x.ItemKey);

                            if (viewModel != null)
                                viewModel.AlarmAcknowledgements = (await GlobalContext.Client.GetByHrefAsync<EventMessageData>(viewModel.Item.Href)).AlarmAcknowledgements;
                        }
                    }
                }
                catch (Exception e)
                {
                    // ignored
                }
            });
        }

        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO proxy that raises change notifications
        /// for the virtual properties. KeepObjects must be set before GetCaption reads it.
        /// Subscribe runs here, so live messages can arrive before Initialize has loaded the
        /// lookups.
        /// </summary>
        public static Task<LiveMonitoringViewModel> Create(FolderInfo folder, BaseInfo[] keepObjects = null)
        {
            var viewModel = ViewModelSource.Create(() => new LiveMonitoringViewModel());
            viewModel.Folder = folder;
            viewModel.KeepObjects = keepObjects;
            viewModel.Caption = viewModel.GetCaption();
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Find/Find_16x16.png");
            viewModel.Subscribe();
            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// Any loader that fails while IsInitialized is false rethrows, so a single failure shows
        /// an error box and closes the view. LoadData runs only after all lookups finish because it
        /// reads Folders, AlarmPriorityDefaults and the shortcut data.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                await Task.WhenAll(LoadAlarmPriorityDefaults(),
                    LoadCameraObjectLinksOnHardware(),
                    LoadAlarmDefinitions(),
                    LoadSoundEffects(),
                    LoadFloorplans(),
                    LoadFloorplanHardwareItems(),
                    LoadFolders());

                // LoadData reports its own exceptions and does not rethrow, so a failure there
                // leaves the view open with no stored events.
                await LoadData();
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(LiveMonitoringViewModel), nameof(Initialize)),
                    Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);

                Close();
            }
        }

        /// <summary>
        /// Same error rule as the other loaders: before initialization the exception is rethrown to
        /// Initialize; afterwards it is only reported and the old list is kept.
        /// </summary>
        private async Task LoadAlarmDefinitions()
        {
            try
            {
                var alarmDefinitions = await GlobalContext.Client.GetAlarmDefinitionsAsync(Folder);
                AlarmDefinitions = new ObservableCollection<AlarmDefinitionInfo>(alarmDefinitions);
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                    throw e;

                GlobalContext.HandleException(e, nameof(LiveMonitoringViewModel), nameof(LoadAlarmDefinitions));
            }
        }

        /// <summary>
        /// Pipeline: keep documents whose _t is one of the listed hardware or Generic types, unwind
        /// ObjectLinks into one document per link, keep Camera and View relations, and project _id
        /// and ObjectLinks. For example, a reader with two camera links and one other link yields
        /// two documents.
        /// </summary>
        public async Task LoadCameraObjectLinksOnHardware()
        {
            try
            {
                CameraObjectLinksOnHardware = await GlobalContext.Client.AggregateAsync(Folder, "KeepObjects", new BsonDocument[]
                {
                    new BsonDocument
                    {
                        {
                            "$match",
                            new BsonDocument
                            {
                                {
                                    "$or",
                                    new BsonArray
                                    {
                                        new BsonDocument {{"_t", "DorveviaReader"}},
                                        new BsonDocument {{"_t", "DorveviaInput"}},
                                        new BsonDocument {{"_t", "DorveviaOutput"}},
                                        new BsonDocument {{"_t", "BoschArea"}},
                                        new BsonDocument {{"_t", "BoschPoint"}},
                                        new BsonDocument {{"_t", "BoschOutput"}},
                                        new BsonDocument {{"_t", "EngageReader"}},
                                        new BsonDocument {{"_t", "Generic"}}
                                    }
                                }
                            }
                        }
                    },
                    new BsonDocument
                    {
                        {
                            "$unwind", "$ObjectLinks"
                        }
                    },
                    new BsonDocument
                    {
                        {
                            "$match",
                            new BsonDocument
                            {
                                {
                                    "$or",
                                    new BsonArray
                                    {
                                        new BsonDocument {{"ObjectLinks.Relation", "Camera"}},
                                        new BsonDocument {{"ObjectLinks.Relation", "View"}}
                                    }
                                }
                            }
                        }
                    },
                    new BsonDocument
                    {
                        {
                            "$project", new BsonDocument
                            {
                                {
                                    "_id", 1
                                },
                                {
                                    "ObjectLinks", 1
                                }
                            }
                        }
                    }
                }, 60, false);
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                    throw e;

                GlobalContext.HandleException(e, nameof(LiveMonitoringViewModel), nameof(LoadCameraObjectLinksOnHardware));
            }
        }

        /// <summary>
        /// Without Generic read permission SoundEffects stays as it was, and PlaySoundEffect
        /// fetches each sound from its alarm definition when needed.
        /// </summary>
        private async Task LoadSoundEffects()
        {
            try
            {
                if (GlobalContext.HasReadPermission("Generic"))
                {
                    var soundEffects = await GlobalContext.Client.GetGenericsAsync(Folder, "SoundEffect");
                    SoundEffects = new ObservableCollection<SoundEffectItemViewModel>(soundEffects.Select(x => SoundEffectItemViewModel.Create(x)));
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                    throw e;

                GlobalContext.HandleException(e, nameof(LiveMonitoringViewModel), nameof(LoadSoundEffects));
            }
        }

        /// <summary>
        /// Priority is set only before initialization, so a later refresh of the defaults does not
        /// overwrite a priority the user picked.
        /// </summary>
        private async Task LoadAlarmPriorityDefaults()
        {
            try
            {
                AlarmPriorityDefaults = await GlobalContext.GetAlarmPriorityDefaults(Folder);

                if (!IsInitialized)
                    Priority = AlarmPriorityDefaults.Select(x => x.Priority).OrderBy(x => x).FirstOrDefault();
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                    throw e;

                GlobalContext.HandleException(e, nameof(LiveMonitoringViewModel), nameof(LoadAlarmPriorityDefaults));
            }
        }

        /// <summary>
        /// Without Floorplan read permission the previous Floorplans value, empty at first, is
        /// kept.
        /// </summary>
        public async Task LoadFloorplans()
        {
            try
            {
                if (GlobalContext.HasReadPermission("Floorplan"))
                    Floorplans = await GlobalContext.Client.GetFloorplansAsync(Folder);
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                    throw e;

                GlobalContext.HandleException(e, nameof(LiveMonitoringViewModel), nameof(LoadFloorplans));
            }
        }

        /// <summary>
        /// One search with page size 1000; results beyond that page are not requested.
        /// </summary>
        public async Task LoadFloorplanHardwareItems()
        {
            try
            {
                var floorplanHardwareItems = await GlobalContext.Client.SearchAsync(Folder, "type:FloorplanHardwareItem", pageSize: 1000);
                FloorplanHardwareItems = floorplanHardwareItems.OfType<FloorplanHardwareItemInfo>();
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                    throw e;

                GlobalContext.HandleException(e, nameof(LiveMonitoringViewModel), nameof(LoadFloorplanHardwareItems));
            }
        }

        /// <summary>
        /// Searches from GlobalContext.CurrentFolder with child folders, not from Folder, and
        /// appends CurrentFolder itself so events stored directly in it also resolve a folder name.
        /// </summary>
        private async Task LoadFolders()
        {
            try
            {
                var folders = await GlobalContext.Client.SearchAsync(GlobalContext.CurrentFolder, "type:Folder", pageSize: 5000, includeChildFolders: true);

                Folders = new ObservableCollection<FolderInfo>(folders.OfType<FolderInfo>().Concat(new[] { GlobalContext.CurrentFolder }));
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                    throw e;

                GlobalContext.HandleException(e, nameof(LiveMonitoringViewModel), nameof(LoadFolders));
            }
        }

        /// <summary>
        /// Requests one page from offset 0, passing forKeys as null when no sources are selected.
        /// The query is an $and with one $ne clause on ObjectLinks.LinkedObjectId for each
        /// configured hardware-status event type, so those events are left out; each clause is
        /// added only when its type is set.
        /// </summary>
        public async Task LoadData()
        {
            try
            {
                var eventMessages = new ObservableCollection<EventMessageViewModel>((await GlobalContext.Client.GetEventsAsync(Folder, 0, PAGE_SIZE, false, false, false, false, forKeys: KeepObjects?.Select(x => x.Key).ToArray(),
                query: "{ $and : [ " + (GlobalContext.HardwareStatusChangedEventType != null ? $@"{{ 'ObjectLinks.LinkedObjectId' : {{ $ne: ObjectId('{GlobalContext.HardwareStatusChangedEventType.Key}') }} }}," : string.Empty) + 
                (GlobalContext.BoschHardwareStatusChangedEventType != null ? $@"{{ 'ObjectLinks.LinkedObjectId' : {{ $ne : ObjectId('{GlobalContext.BoschHardwareStatusChangedEventType.Key}') }} }}," : string.Empty) +
                (GlobalContext.EngageHardwareStatusChangedEventType != null ? $@"{{ 'ObjectLinks.LinkedObjectId' : {{ $ne : ObjectId('{GlobalContext.EngageHardwareStatusChangedEventType.Key}') }} }}," : string.Empty) + $@"] }}")).Select(x => EventMessageViewModel.Create(x)));

                // Stored events get the same preparation as live ones: property tree, floorplan
                // and camera items, and priority defaults.
                foreach (var eventMessage in eventMessages)
                {
                    InitializeProperties(eventMessage.Properties, nameof(EventMessageViewModel.EventData), eventMessage.EventData);
                    InitializeFloorplanButton(eventMessage);
                    InitializeCameraButton(eventMessage);
                    eventMessage.AlarmPriorityDefaults = AlarmPriorityDefaults;
                    // When no folder matches, the name stays null, but unlike the live path the
                    // event is still added.
                    eventMessage.FolderCommonName = Folders.FirstOrDefault(x => x.Key == eventMessage.InFolderKey)?.CommonName;

                }

                ItemsCollection.AddRange(eventMessages);
            }
            catch (Exception e)
            {
                GlobalContext.HandleException(e, nameof(LiveMonitoringViewModel), nameof(Initialize));
            }
        }

        /// <summary>
        /// Registered by Create and removed by Close through UnSubscribe.
        /// </summary>
        private void Subscribe()
        {
            Messenger.Default.Register<EventMessageReceived>(this, OnEventMessageReceived);
        }

        private void UnSubscribe()
        {
            Messenger.Default.Unregister<EventMessageReceived>(this);
        }

        /// <summary>
        /// Work is queued on the dispatcher because ItemsCollection feeds the UI; if
        /// DispatcherService is null the message is dropped.
        /// </summary>
        private void OnEventMessageReceived(EventMessageReceived message)
        {
            try
            {
                if (DispatcherService != null)
                {
                    DispatcherService.BeginInvoke(async () =>
                    {
                        try
                        {
                            // With ShowAlarmsOnly set, only events that require acknowledgement go
                            // on.
                            if (!ShowAlarmsOnly
                                || (ShowAlarmsOnly && message.Data.RequiresAcknowledgement))
                            {
                                // Live events pass this filter only if they match the selected
                                // sources when any are set, lie in this folder or have a
                                // ParentFolder link to it, and are not hardware-status events. Each
                                // hardware-status check is skipped when that event type is not
                                // configured.
                                if ((KeepObjects?.Any() != true || message.Data.ObjectLinks.Any(x => KeepObjects.Select(y => y.Key).Contains(x.LinkedObjectKey)))
                                    && (message.Data.InFolderKey == Folder.Key
                                        || (IncludeChildFolders && message.Data.ObjectLinks.Any(x => x.Relation == "ParentFolder" && x.LinkedObjectKey == Folder.Key)))
                                    && (GlobalContext.HardwareStatusChangedEventType == null || GlobalContext.HardwareStatusChangedEventType.Key != message.Data.EventTypeKey)
                                    && (GlobalContext.BoschHardwareStatusChangedEventType == null || GlobalContext.BoschHardwareStatusChangedEventType.Key != message.Data.EventTypeKey)
                                    && (GlobalContext.EngageHardwareStatusChangedEventType == null || GlobalContext.EngageHardwareStatusChangedEventType.Key != message.Data.EventTypeKey))
                                {
                                    // At 10000 entries the earliest entry that needs no
                                    // acknowledgement is removed first. If every entry needs
                                    // acknowledgement, First throws, the catch below reports it,
                                    // and the new event is not added.
                                    if (ItemsCollection.Count() >= 10000)
                                        ItemsCollection.Remove(ItemsCollection.First(x => !x.RequiresAcknowledgement));

                                    // Queued before the folder check below, so a sound is
                                    // requested for every event that passes the filters, even one
                                    // that is later not added.
                                    PlaySoundEffectActionBlock.Post(message);

                                    var eventItemViewModel = EventMessageViewModel.Create(message.Data);
                                    InitializeProperties(eventItemViewModel.Properties, nameof(EventMessageViewModel.EventData), eventItemViewModel.EventData);
                                    InitializeFloorplanButton(eventItemViewModel);
                                    InitializeCameraButton(eventItemViewModel);
                                    eventItemViewModel.AlarmPriorityDefaults = AlarmPriorityDefaults;

                                    // An unknown folder is fetched only for events with a
                                    // PublishingInstance link, and it is cached in Folders so
                                    // later events from that folder resolve without another fetch.
                                    if (!Folders.Any(x => x.Key == eventItemViewModel.InFolderKey) 
                                        && eventItemViewModel.ObjectLinks.SingleOrDefault(x => x.Relation == "PublishingInstance") != null
                                        && (await GlobalContext.Client.GetByIdsAsync(new[] { eventItemViewModel.InFolderKey })).FirstOrDefault() is FolderInfo folder)
                                    {
                                        Folders.Add(folder);
                                    }

                                    eventItemViewModel.FolderCommonName = Folders.FirstOrDefault(x => x.Key == eventItemViewModel.InFolderKey)?.CommonName;

                                    // Events whose folder name could not be resolved are not
                                    // shown.
                                    if (eventItemViewModel.FolderCommonName != null)
                                        ItemsCollection.Add(eventItemViewModel);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            GlobalContext.HandleException(ex, nameof(LiveMonitoringViewModel), nameof(OnEventMessageReceived));
                        }
                    });

                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Created in the constructor; OnEventMessageReceived posts to it and PlaySoundEffect
        /// consumes it.
        /// </summary>
        private ActionBlock<EventMessageReceived> PlaySoundEffectActionBlock { get; set; }

        /// <summary>
        /// For each PublishingAlarmDefinition link on the event: find the definition, follow its
        /// SoundEffect link, find or fetch that sound, load its audio bytes once and play them.
        /// Each link has its own try block, so a failure on one link does not stop the others.
        /// </summary>
        private async Task PlaySoundEffect(EventMessageReceived message)
        {
            foreach (var alarmDefinitionLink in message.Data.ObjectLinks.Where(x => x.Relation == "PublishingAlarmDefinition"))
            {
                try
                {
                    var alarmDefinition = AlarmDefinitions.SingleOrDefault(x => x.Key == alarmDefinitionLink.LinkedObjectKey);

                    // Definitions are fetched by id only in child-folder mode; otherwise an alarm
                    // whose definition is not in Folder's cache plays no sound.
                    if (alarmDefinition == null && IncludeChildFolders)
                    {
                        if ((await GlobalContext.Client.GetByIdsAsync(new[] {alarmDefinitionLink.LinkedObjectKey}))
                            .SingleOrDefault(x => x.Key == alarmDefinitionLink.LinkedObjectKey) is
                            AlarmDefinitionInfo item)
                        {
                            AlarmDefinitions.Add(item);
                            alarmDefinition = item;
                        }
                    }

                    if (alarmDefinition != null)
                    {
                        var soundEffectLink = alarmDefinition.ObjectLinks.SingleOrDefault(x => x.Relation == "SoundEffect");

                        if (soundEffectLink != null)
                        {
                            var soundEffect = SoundEffects.SingleOrDefault(x => x.Key == soundEffectLink.LinkedObjectKey);

                            if (soundEffect == null)
                            {
                                // A sound not yet cached is taken from the definition's connected
                                // SoundEffect objects and added to SoundEffects for later events.
                                if ((await GlobalContext.Client.GetConnectedObjectsAsync(alarmDefinition, "SoundEffect")).FirstOrDefault() is
                                    GenericInfo genericInfo)
                                {
                                    var soundEffectItemViewModel = SoundEffectItemViewModel.Create(genericInfo);
                                    SoundEffects.Add(soundEffectItemViewModel);
                                    soundEffect = soundEffectItemViewModel;
                                }
                            }

                            if (soundEffect != null)
                            {
                                // Audio bytes are fetched once and kept on the sound view model,
                                // so later plays of the same sound reuse them.
                                if (soundEffect.Data == null)
                                    soundEffect.Data = (await GlobalContext.Client.GetImageByCategoryAsync(soundEffect.Item, "SoundEffect"))
                                        .Image;

                                using (var ms = new MemoryStream(soundEffect.Data))
                                {
                                    using (var player = new System.Media.SoundPlayer(ms))
                                    {
                                        // PlaySync blocks until the sound ends; with the block's
                                        // one-at-a-time handling, queued sounds play back to back.
                                        player.PlaySync();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Builds a PropertyViewModel tree from the event's dynamic data, with dotted paths such as
        /// "EventData.Door.Name". OrderByDescending on a bool puts nested objects (true) before
        /// plain values (false).
        /// </summary>
        private void InitializeProperties(ObservableCollection<PropertyViewModel> properties, string path, ExpandoObject expandoObject)
        {
            if (expandoObject != null)
            {
                foreach (var kv in expandoObject.OrderByDescending(x => x.Value is ExpandoObject))
                {
                    PropertyViewModel viewModel = null;

                    // Lists whose elements are all strings become one joined value, so ["A","B"]
                    // shows "A, B"; an empty list passes All and shows an empty string.
                    if (kv.Value is IEnumerable<object> && ((IEnumerable<object>) kv.Value).All(x => x is string))
                    {
                        viewModel = new PropertyViewModel
                        {
                            Property = kv.Key.AddSpacesToSentence(true), Path = $"{path}.{kv.Key}", Value = string.Join(", ", ((IEnumerable<object>)kv.Value).Select(x => (string)x))
                        };
                    }
                    else if (kv.Value is DateTime)
                    {
                        ((IDictionary<string, object>)expandoObject)[kv.Key] = ((DateTime) kv.Value).ToUniversalTime();

                        viewModel = new PropertyViewModel
                        {
                            Property = kv.Key.AddSpacesToSentence(true), Path = $"{path}.{kv.Key}", Value = ((DateTime) kv.Value).ToUniversalTime()
                        };
                    }
                    else
                        viewModel = new PropertyViewModel
                        {
                            Property = kv.Key.AddSpacesToSentence(true), Path = $"{path}.{kv.Key}", Value = kv.Value
                        };

                    properties.Add(viewModel);

                    // Nested objects recurse into the child's Properties with the extended path,
                    // so the tree mirrors the data's nesting.
                    if (kv.Value is ExpandoObject)
                        InitializeProperties(viewModel.Properties, $"{path}.{kv.Key}", (ExpandoObject) kv.Value);
                }
            }
        }

        /// <summary>
        /// Adds one menu item per floorplan hardware item whose Hardware link matches any object
        /// linked from the event, so a floorplan holding two linked objects appears twice. Any
        /// exception leaves FloorplanBarItems as it was, including when FloorplanHardwareItems has
        /// not been loaded yet.
        /// </summary>
        private void InitializeFloorplanButton(EventMessageViewModel eventMessage)
        {
            try
            {
                var barItems = new List<BarItem>();

                foreach (var floorplanHardwareItem in FloorplanHardwareItems.Where(x => eventMessage.ObjectLinks.Any(y => y.LinkedObjectKey == x.ObjectLinks.SingleOrDefault(z => z.Relation == "Hardware")?.LinkedObjectKey)))
                {
                    var floorplan = Floorplans.SingleOrDefault(x =>
                        x.Key == floorplanHardwareItem.ObjectLinks.SingleOrDefault(y => y.Relation == "Floorplan")?.LinkedObjectKey);

                    if (floorplan != null)
                    {
                        barItems.Add(new BarItem
                        {
                            Glyph = DXImageHelper.GetImageSource("/Images/Maps/Map_16x16.png"),
                            Content = floorplan.CommonName,
                            Command = new DelegateCommand(() =>
                            {
                                // The document key combines the view model name and the floorplan
                                // key, and the factory builds the floorplan view only when the
                                // request is handled.
                                Messenger.Default.Send(new ShowDocumentRequest
                                {
                                    Key = nameof(ViewFloorplanViewModel) + floorplan.Key, ViewModelFactory = async () => await ViewFloorplanViewModel.Create(Folder, floorplan)
                                });
                            })
                        });
                    }
                }

                eventMessage.FloorplanBarItems = barItems;
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        /// <summary>
        /// Matches each aggregated link document whose _id string equals a key linked from the
        /// event, and adds one item per link with a camera or view glyph chosen by Relation. If the
        /// aggregation has not been loaded, the exception is swallowed and CameraBarItems is left
        /// as it was.
        /// </summary>
        private void InitializeCameraButton(EventMessageViewModel eventMessage)
        {
            try
            {
                var barItems = new List<BarItem>();

                foreach (var cameraObjectLink in CameraObjectLinksOnHardware.Where(x => eventMessage.ObjectLinks.Any(y => y.LinkedObjectKey == x["_id"].ToString())))
                {
                    barItems.Add(new BarItem
                    {
                        Glyph = ((BsonDocument)cameraObjectLink["ObjectLinks"])["Relation"].ToString() == "Camera" ? new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/camera.png")) : new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/view.png")),
                        Content = ((BsonDocument)cameraObjectLink["ObjectLinks"])["CommonName"]?.ToString(),
                        Command = new DelegateCommand(() =>
                        {
                            // The link's LinkedObjectId, meaning the camera or view itself rather
                            // than the hardware object, is what VideoPlayer loads.
                            VideoPlayer(eventMessage, ((BsonDocument)cameraObjectLink["ObjectLinks"])["LinkedObjectId"].ToString());
                        })
                    });
                }

                eventMessage.CameraBarItems = barItems;
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        /// <summary>
        /// Examples: one source named "Door 1" gives the Live_Monitoring text plus " For Door 1";
        /// three sources give " For 3 Items"; none gives the plain title.
        /// </summary>
        public string GetCaption()
        {
            return Properties.Resources.Live_Monitoring +
                   (KeepObjects?.Length == 1 ? $" {Properties.Resources.For} {KeepObjects[0].CommonName}" : KeepObjects?.Length > 1 ? $" {Properties.Resources.For} {KeepObjects.Length} {Properties.Resources.Items}" : string.Empty);
        }

        public void SetPriority(AlarmPriorityDefaultItemViewModel alarmPriorityDefault)
        {
            Priority = alarmPriorityDefault.Priority;
        }

        /// <summary>
        /// Loads the linked camera or view by id. Cameras of the checked plugin with a URL open
        /// externally; otherwise the shared player is shown if needed and set to play back around
        /// the event. Errors are reported, not rethrown.
        /// </summary>
        public async void VideoPlayer(EventMessageViewModel eventMessage, string sourceKey)
        {
            try
            {


            var item = (await GlobalContext.Client.GetByIdsAsync(new[] { sourceKey })).SingleOrDefault();

            if (item != null)
            {

                if (item is CameraInfo cameraInfo && cameraInfo.PluginId == "YourSix")
                {
                    var url = GlobalContext.GetUrl(cameraInfo);

                    if (url != null)
                    {
                        // The timestamp is the event time cut to whole seconds minus the camera's
                        // pre-event seconds, sent as Unix seconds; for example 10:00:05.750 with
                        // 10 pre-event seconds gives 09:59:55.
                        Process.Start(url +
                                      $"&timestamp={new DateTimeOffset((eventMessage.OccurredOnLocal - TimeSpan.FromMilliseconds(eventMessage.OccurredOnLocal.Millisecond)).AddSeconds(-cameraInfo.PreEventDeafult)).ToUnixTimeSeconds()}");
                        return;
                    }
                }
                if (GlobalContext.VideoPlayer == null)
                {
                    // The player is kept in GlobalContext, so all monitors share one window; if
                    // ShowDialog returns null, nothing more happens.
                    GlobalContext.VideoPlayer = VideoPlayerViewModel.ShowDialog(Folder, eventMessage);
                }

                if (GlobalContext.VideoPlayer != null)
                {
                    // Any item that is not a CameraInfo is treated as a view and cast to
                    // GenericInfo for its defaults.
                    var preEventSeconds = item is CameraInfo
                        ? ((CameraInfo)item).PreEventDeafult
                        : new ViewItemViewModel((GenericInfo)item).PreEventDefault;

                    var postEventSeconds = item is CameraInfo
                        ? ((CameraInfo)item).PostEventDefault
                        : new ViewItemViewModel((GenericInfo)item).PostEventDefault;

                    GlobalContext.VideoPlayer.IsPlayback = true;
                    // Example: an event at 10:00:05.750 with 10 pre-event and 20 post-event
                    // seconds gives Start 09:59:55.000, End 10:00:25.999 and Total (int)30.999 =
                    // 30.
                    GlobalContext.VideoPlayer.Start =
                        (eventMessage.OccurredOnLocal - TimeSpan.FromMilliseconds(eventMessage.OccurredOnLocal.Millisecond))
                        .AddSeconds(-preEventSeconds);
                    GlobalContext.VideoPlayer.End =
                        (eventMessage.OccurredOnLocal - TimeSpan.FromMilliseconds(eventMessage.OccurredOnLocal.Millisecond))
                        .AddMilliseconds(999).AddSeconds(postEventSeconds);
                    GlobalContext.VideoPlayer.Total = (int)GlobalContext.VideoPlayer.End.Value
                        .Subtract(GlobalContext.VideoPlayer.Start.Value).TotalSeconds;
                    GlobalContext.VideoPlayer.EventMessage = eventMessage;

                    // The camera is set and awaited before Playback starts.
                    await GlobalContext.VideoPlayer.SetCamera(item);

                    GlobalContext.VideoPlayer?.Playback(true);

                    

                }
            }
            }
            catch (Exception e)
            {
                GlobalContext.HandleException(e, nameof(LiveMonitoringViewModel), nameof(VideoPlayer));
            }
        }

        /// <summary>
        /// On Ok, replaces the sources (dropping null items), which also changes Key and the live
        /// filter, refreshes the caption and clears closed entries; stored events are not reloaded.
        /// </summary>
        public void EventSources()
        {
            var viewModel = EventSourcesViewModel.ShowDialog(KeepObjects, Properties.Resources.Live_Monitor_will_only_show_events_for_selected_sources);

            if (viewModel.ButtonResult == PromptButtons.Ok)
            {
                KeepObjects = viewModel.AssignedEventSources.Select(x => x.Item).Where(x => x != null)
                    .ToArray();
                Caption = GetCaption();

                Clear();
            }
        }

        public void Clear()
        {
            // Keeps only entries whose Status is set and not "Closed", so open alarms survive a
            // source change.
            ItemsCollection.RemoveAll(x => x.Status == null || x.Status == "Closed");
        }

        /// <summary>
        /// Accepts a selection only when it holds at most one distinct EventTypeKey; items that are
        /// not EventMessageViewModel are ignored. The details document key uses Folder.Key, so it
        /// is tied to the folder rather than to the selection.
        /// </summary>
        public void BulkAcknowledge(IList eventMessages)
        {
            if (eventMessages.OfType<EventMessageViewModel>().GroupBy(x => x.EventTypeKey).Count() > 1)
            {
                DXMessageBox.Show(Properties.Resources.Bulk_Open_works_with_events_of_the_same_type_Please_select_different_events_and_try_again,
                    Properties.Resources.Bulk_Open, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            

            Messenger.Default.Send(new ShowDocumentRequest{Key = nameof(EventDetailsViewModel) + Folder.Key, 
                ViewModelFactory = async () => await EventDetailsViewModel.Create(
                    Folder, eventMessages.OfType<EventMessageViewModel>(), null)});
        }

        /// <summary>
        /// Unregisters the live feed first, so no further events are queued for this closing view.
        /// </summary>
        public override void Close()
        {
            UnSubscribe();

            base.Close();
        }
    }
}
