/*
 * Backs a DevExpress POCO panel that lists the hardware stored in one folder, optionally with its
 * child folders, grouped into one observable collection per hardware kind. LoadHardware searches
 * the web API with a type filter and replaces whichever collections the results cover. Initialize
 * runs it once with the full filter, derives the destination flags of downstreams, and builds the
 * combined Hardware status list. After that, RefreshRequired messages trigger narrower reloads,
 * and EventMessageReceived messages update status on the dispatcher. A timer asks the server which
 * controllers, panels and gateways it reports by last ping, treats those as offline and the rest
 * as online, and Close unsubscribes and stops that timer.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using WebApiSearch = Lanmerel.Keep.WebApi.Wrapper.SearchStream;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Cursors = System.Windows.Input.Cursors;
using Lanmerel.Keep.Windows.Properties;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using DevExpress.Xpf.LayoutControl;
using static Lanmerel.Keep.WebApi.Wrapper.Extensions;
using Newtonsoft.Json;
using System.Threading.Tasks.Dataflow;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Marks the class for DevExpress POCO view model generation; Create builds it through
    /// ViewModelSource.Create, whose generated proxy adds change notification to the virtual
    /// properties and calls OnIncludeChildFoldersChanged when IncludeChildFolders changes.
    /// </summary>
    [POCOViewModel]
    public class HardwareViewModel : PanelViewModel
    {
        #region Constants

        /// <summary>
        /// Filters on the '_t' type discriminator with an $in list, in the same form as the default
        /// query in LoadHardware. LoadHardware also compares its query text to this constant to
        /// decide whether Readers, Inputs and Outputs may be emptied, so the text callers pass must
        /// match it exactly.
        /// </summary>
        public const String DownstreamPeripherals = "{'_t':{'$in':['DorveviaReader','DorveviaInput','DorveviaOutput','IsonasReader','IsonasController']}}";
        /// <summary>
        /// Reloads every reader kind at once. LoadHardware empties Readers only when the query
        /// equals this string or DownstreamPeripherals and no reader comes back.
        /// </summary>
        public const String AllReaders = "{'_t':{'$in':['DorveviaReader','IsonasReader','iStarReader', 'Reader' ,'SafrReader']}}";
        /// <summary>
        /// Loaded right after 'type:Controller' when a controller changes, so the readers,
        /// downstreams, inputs and outputs tied to controllers are refreshed in the same pass; it
        /// names no plain 'Controller' type, so Controllers itself is not touched by it.
        /// </summary>
        public const String ControllerDevices = "{'_t':{'$in':['DorveviaReader','Downstream','DorveviaInput','DorveviaOutput','IsonasReader','IsonasDownstream','SafrReader']}}";

        #endregion

        #region Properties

        /// <summary>
        /// Each Show flag is computed from its collection and raises no notification by itself;
        /// LoadHardware calls RaisePropertyChanged for it after replacing that collection.
        /// EngageReaders has no such flag.
        /// </summary>
        public virtual Boolean ShowControllers { get { return Controllers.Any(); } }
        public virtual Boolean ShowDownstreams { get { return Downstreams.Any(); } }
        public virtual Boolean ShowReaders { get { return Readers.Any(); } }
        public virtual Boolean ShowInputs { get { return Inputs.Any(); } }
        public virtual Boolean ShowOutputs { get { return Outputs.Any(); } }
        public virtual Boolean ShowPanels { get { return Panels.Any(); } }
        public virtual Boolean ShowAreas { get { return Areas.Any(); } }
        public virtual Boolean ShowPoints { get { return Points.Any(); } }
        public virtual Boolean ShowIntrusionOutputs { get { return IntrusionOutputs.Any(); } }
        public virtual Boolean ShowGateways { get { return Gateways.Any(); } }
        public virtual Boolean ShowStations { get { return Stations.Any(); } }
        public virtual DelegateCommand DefaultCommand { get; set; }
        /// <summary>
        /// Includes the folder key, so each folder gets its own panel key; Folder must be set
        /// before Key is read, as Create does.
        /// </summary>
        public override String Key { get { return nameof(HardwareViewModel) + Folder.Key; } }
        public virtual Boolean IncludeChildFolders { get; set; }
        /// <summary>
        /// Periodic last-ping check, created in the constructor and disposed in Close.
        /// </summary>
        private System.Threading.Timer CheckLastPingTimer { get; set; }
        /// <summary>
        /// LoadHardware replaces these collections wholesale rather than editing them in place, so
        /// bindings pick up the new instance through the virtual setter of the POCO proxy.
        /// </summary>
        public virtual ObservableCollection<HardwareItemViewModel> Controllers { get; set; } = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> Downstreams { get; set; } = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> Readers { get; set; } = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> Inputs { get; set; } = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> Outputs { get; set; } = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> Panels { get; set; } = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> Areas { get; set; } = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> Points { get; set; } = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> IntrusionOutputs { get; set; } = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> Gateways { get; set; } = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> Stations { get; set; } = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> EngageReaders { get; set; } = new ObservableCollection<HardwareItemViewModel>();
        public virtual List<BaseInfo> HardwareInfo { get; set; } = new List<BaseInfo>();
        public virtual ObservableCollection<IHardwareStatus> OfflineControllers { get; set; } = new ObservableCollection<IHardwareStatus>();
        /// <summary>
        /// Combined status list returned by GlobalContext.SetHardwareStatus. The timer and the
        /// event handler look items up here by hardware key, so it is rebuilt after each reload
        /// that can change the item collections.
        /// </summary>
        public virtual ObservableCollection<IHardwareStatus> Hardware { get; set; } = new ObservableCollection<IHardwareStatus>();
        /// <summary>
        /// Returns null in this class; in DevExpress POCO view models a virtual service property of
        /// this shape is overridden by the generated proxy to return the registered service.
        /// </summary>
        public virtual IDispatcherService DispatcherService { get { return null; } }

        #endregion

        #region Constructors

        /// <summary>
        /// Registers the RefreshRequired handler and starts the ping timer at construction, before
        /// Create sets Folder; both read Folder only when they fire.
        /// </summary>
        public HardwareViewModel()
        {
            // Reloads only the collections for the changed type, then rebuilds the Hardware status
            // list. The async lambda awaits each reload in turn, and any exception goes to
            // GlobalContext.HandleException instead of escaping.
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                try
                {
                    // Acts when the message is for this folder, or, with IncludeChildFolders on,
                    // when the message's folder has an 'InstanceScope' link whose linked key is
                    // this folder's key.
                    if ((x.FolderKey == Folder.Key) || (IncludeChildFolders &&
                        GlobalContext.Folders.Any(y => (y.Key == x.FolderKey) && y.ObjectLinks.Any(z => (z.Relation == "InstanceScope") && (z.LinkedObjectKey == Folder.Key)))) ||
                        ((x.FolderKey == Folder.Key) && (x.Action == "StatusChange"))) // For when hardware is deployed, when it has no parent link yet
                    {
                        // Controllers are loaded with 'type:Controller' first because LoadHardware
                        // empties Controllers only for that exact query; the ControllerDevices
                        // pass then refreshes the devices under them.
                        if ((x.ForType == typeof(ControllerInfo)) || (x.Action == "IsonasNameChange") || (x.Action == "SafrNameChange") || (x.Action == "AvailableTags"))
                        {
                            await LoadHardware("type:Controller");
                            await LoadHardware(ControllerDevices);
                        }
                        // Same pattern: 'type:Downstream' lets Downstreams be emptied once the
                        // last one is gone, and DownstreamPeripherals then refreshes readers,
                        // inputs and outputs.
                        if (x.ForType == typeof(DownstreamInfo) || x.Action == "IsonasNameChange")
                        {
                            await LoadHardware("type:Downstream");
                            await LoadHardware(DownstreamPeripherals);
                            // After downstreams reload, their Otis and ThyssenKrupp flags are
                            // reset; each flag is set only when a Dorvevia reader with that kind of
                            // destination settings links to that downstream.
                            var OtisReaders = Readers.Select(o => o.Item).OfType<DorveviaReaderInfo>().Where(r => r.DestinationReaderSettings is OtisDestinationReaderSettings);
                            var TKReaders = Readers.Select(o => o.Item).OfType<DorveviaReaderInfo>().Where(r => r.DestinationReaderSettings is ThyssenKruppDestinationReaderSettings);
                            foreach (var Downstream in Downstreams)
                            {
                                Downstream.IsOtisDestinationDownstream = OtisReaders.Any(y => y.ObjectLinks.Any(z => z.LinkedObjectKey == Downstream.Key));
                                Downstream.IsThyssenkruppDestinationDownstream = TKReaders.Any(y => y.ObjectLinks.Any(z => z.LinkedObjectKey == Downstream.Key));
                            }
                        }
                        // A reader change reloads all reader kinds, then updates only the
                        // downstream named by the message's ParentKey rather than every
                        // downstream.
                        if (x.ForType == typeof(DorveviaReaderInfo) || x.ForType == typeof(IsonasReaderInfo) || x.ForType == typeof(iStarReaderInfo) || x.ForType == typeof(SafrReaderInfo) || x.Action == "IsonasNameChange" || x.Action == "SafrNameChange" || x.Action == "AvailableTags")
                        {
                            await LoadHardware(AllReaders);

                            // SingleOrDefault throws if two downstreams share the key, and the
                            // catch below reports that. When no downstream has that key, no flag
                            // changes.
                            var OtisDownstreamParent = Downstreams.SingleOrDefault(y => y.Key == x.ParentKey);
                            // Despite the name, this holds every DorveviaReaderInfo in Readers
                            // linked to ParentKey, whatever its destination settings.
                            var AllTKDorveviaReadersInOtisParent = Readers.Where(z => z.Item.ObjectLinks.Any(q => q.LinkedObjectKey == x.ParentKey)).Select(r => r.Item).OfType<DorveviaReaderInfo>();

                            if (OtisDownstreamParent != null)
                            {
                                // Together the two if/else pairs set each flag to whether any
                                // linked reader has that settings type, writing only when the
                                // value differs. Example: Otis flag true, TK flag false, every
                                // linked reader carrying ThyssenKruppDestinationReaderSettings;
                                // the Otis flag becomes false and the TK flag true.
                                if (OtisDownstreamParent.IsOtisDestinationDownstream && !AllTKDorveviaReadersInOtisParent.Any(w => w.DestinationReaderSettings is OtisDestinationReaderSettings))
                                {
                                    OtisDownstreamParent.IsOtisDestinationDownstream = false;
                                }
                                else if (!OtisDownstreamParent.IsOtisDestinationDownstream && AllTKDorveviaReadersInOtisParent.Any(w => w.DestinationReaderSettings is OtisDestinationReaderSettings))
                                {
                                    OtisDownstreamParent.IsOtisDestinationDownstream = true;
                                }
                                if (OtisDownstreamParent.IsThyssenkruppDestinationDownstream && !AllTKDorveviaReadersInOtisParent.Any(w => w.DestinationReaderSettings is ThyssenKruppDestinationReaderSettings))
                                {
                                    OtisDownstreamParent.IsThyssenkruppDestinationDownstream = false;
                                }
                                else if (!OtisDownstreamParent.IsThyssenkruppDestinationDownstream && AllTKDorveviaReadersInOtisParent.Any(w => w.DestinationReaderSettings is ThyssenKruppDestinationReaderSettings))
                                {
                                    OtisDownstreamParent.IsThyssenkruppDestinationDownstream = true;
                                }
                            }

                        }
                        // Each single-type branch reloads one collection with a 'type:' query,
                        // which is also the exact query LoadHardware needs before it will empty
                        // that collection.
                        if (x.ForType == typeof(DorveviaInputInfo))
                        {
                            await LoadHardware("type:DorveviaInput");
                        }
                        if (x.ForType == typeof(DorveviaOutputInfo))
                        {
                            await LoadHardware("type:DorveviaOutput");
                        }
                        // A panel change reloads panels together with their areas, points and
                        // outputs; this literal must equal the one LoadHardware compares against
                        // before emptying Panels.
                        if (x.ForType == typeof(BoschPanelInfo))
                        {
                            await LoadHardware("{'_t':{'$in':['BoschPanel','BoschPoint','BoschOutput','BoschArea']}}");
                        }
                        if (x.ForType == typeof(BoschAreaInfo))
                        {
                            await LoadHardware("type:BoschArea");
                        }
                        if (x.ForType == typeof(BoschPointInfo))
                        {
                            await LoadHardware("type:BoschPoint");
                        }
                        if (x.ForType == typeof(BoschOutputInfo))
                        {
                            await LoadHardware("type:BoschOutput");
                        }
                        // Gateways and their readers reload together; the literal matches the one
                        // LoadHardware checks before emptying Gateways.
                        if (x.ForType == typeof(EngageIpGatewayInfo))
                        {
                            await LoadHardware("{'_t':{'$in':['EngageIpGateway','EngageReader']}}");
                        }
                        if (x.ForType == typeof(EngageReaderInfo))
                        {
                            await LoadHardware("type:EngageReader");
                        }
                        // Only generic items whose GenericTypeName is 'ZenitelStationInfo' trigger
                        // the Stations reload; other generic changes are ignored here.
                        if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "ZenitelStationInfo")
                        {
                            await LoadHardware("type:Generic");
                        }
                        // Lists exactly the types handled above, so the status list is rebuilt
                        // only after a type-based reload; messages matched only by Action, such as
                        // 'AvailableTags', reload collections but skip this rebuild.
                        if (x.ForType == typeof(ControllerInfo) || x.ForType == typeof(DownstreamInfo) || x.ForType == typeof(DorveviaReaderInfo) || x.ForType == typeof(IsonasReaderInfo) || x.ForType == typeof(iStarReaderInfo) || x.ForType == typeof(SafrReaderInfo) || x.ForType == typeof(DorveviaInputInfo) || x.ForType == typeof(DorveviaOutputInfo) || x.ForType == typeof(BoschPanelInfo)
                                             || x.ForType == typeof(BoschAreaInfo) || x.ForType == typeof(BoschPointInfo) || x.ForType == typeof(BoschOutputInfo) || x.ForType == typeof(EngageIpGatewayInfo)
                                             || x.ForType == typeof(EngageReaderInfo) || (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "ZenitelStationInfo"))
                        {
                            // The local variable shadows the Hardware property, hence
                            // this.Hardware on the next line.
                            var Hardware = Controllers.Concat(Downstreams).Concat(Readers).Concat(EngageReaders).Concat(Inputs).Concat(Outputs).Concat(Panels).Concat(Areas).Concat(Points)
                                .Concat(IntrusionOutputs).Concat(Gateways).Concat(Stations);
                            // Replaces the shared list that the timer and OnEventMessageReceived
                            // search.
                            this.Hardware = GlobalContext.SetHardwareStatus(Hardware, true);
                        }
                    }
                }
                catch (Exception e)
                {
                    GlobalContext.HandleException(e, nameof(HardwareViewModel), nameof(RefreshRequired));
                }
            });
            // First tick comes after CHECK_LAST_PING_INTERVAL milliseconds and then once per
            // interval. The callback runs on a thread-pool thread, so all the work, including
            // reads of the collections, is queued onto the UI dispatcher.
            CheckLastPingTimer = new System.Threading.Timer(state =>
            {
                DispatcherService.BeginInvoke(async () =>
                {
                    try
                    {
                        // Skips the server call when no panel, gateway or controller is listed.
                        if (Panels.Any() || Gateways.Any() || Controllers.Any())
                        {
                            // The interval is converted from milliseconds to seconds; with an
                            // interval of 60000 the server is asked with 60. Every returned
                            // document is treated as an offline item.
                            var hardware = (await GlobalContext.Client.GetHardwareByLastPingAsync(Folder, new String[] { "Controller", "BoschPanel", "EngageIpGateway" }, GlobalContext.CHECK_LAST_PING_INTERVAL / 1000, IncludeChildFolders));
                            //
                            //  first, get all the items that are offline and store them...
                            //  
                            var newOfflineControllers = new ObservableCollection<IHardwareStatus>();
                            // ToList materializes the server result once before the loop walks it.
                            foreach (var keepObject in hardware.ToList())
                            {
                                // Matches a returned document to a status by comparing its '_id'
                                // ObjectId string with the hardware key. No match gives null, so
                                // every branch below is skipped; two matches throw and the catch
                                // reports it.
                                var status = Hardware.SingleOrDefault(x => keepObject["_id"].AsObjectId.ToString() == x.Hardware.Key);
                                // Each branch copies the server's LastPing onto the local info
                                // before calling the GlobalContext setter, so the setter works
                                // from the server's value.
                                if ((status?.Hardware as BoschPanelInfo) is BoschPanelInfo panel)
                                {
                                    panel.LastPing = keepObject[nameof(panel.LastPing)].ToNullableUniversalTime();
                                    GlobalContext.SetPanelStatus(status, Hardware, true);
                                }
                                if ((status?.Hardware as EngageIpGatewayInfo) is EngageIpGatewayInfo gateway)
                                {
                                    gateway.LastPing = keepObject[nameof(gateway.LastPing)].ToNullableUniversalTime();
                                    GlobalContext.SetGatewayStatus(status, Hardware, true);
                                }
                                if (status?.Hardware is IsonasDownstreamInfo)
                                    GlobalContext.SetIsonasStatus(status, Hardware);
                                if (status?.Hardware is IsonasReaderInfo)
                                    GlobalContext.SetIsonasStatus(status, Hardware);
                                // A controller stores the server's LastPing, then the status
                                // setter is chosen by its concrete type; a controller of none of
                                // these types keeps only the new LastPing.
                                if ((status?.Hardware as ControllerInfo) is ControllerInfo controller)
                                {
                                    controller.LastPing = keepObject[nameof(controller.LastPing)].ToNullableUniversalTime();
                                    if (status.Hardware is IsonasRCInfo)
                                    {
                                        // An IsonasRCInfo controller also refreshes the first
                                        // downstream and first reader that link to its key;
                                        // FirstOrDefault gives null when none links.
                                        var isonasControllerKey = status.Hardware.Key;

                                        var isonasDownstream = Hardware.Where(x => x.Hardware is IsonasDownstreamInfo &&
                                                                         x.Hardware.ObjectLinks.Select(t => t.LinkedObjectKey).Contains(isonasControllerKey))
                                            .FirstOrDefault();
                                        var isonasReader = Hardware.Where(x => x.Hardware is IsonasReaderInfo &&
                                                                         x.Hardware.ObjectLinks.Select(t => t.LinkedObjectKey).Contains(isonasControllerKey))
                                            .FirstOrDefault();

                                        GlobalContext.SetIsonasStatus(status,Hardware);
                                        GlobalContext.SetIsonasStatus(isonasDownstream,Hardware);
                                        GlobalContext.SetIsonasStatus(isonasReader,Hardware);
                                    }
                                    else if (status.Hardware is iStarControllerInfo)
                                        GlobalContext.SetIstarControllerStatus(status, Hardware, false);
                                    else if (status.Hardware is SafrControllerInfo)
                                        GlobalContext.SetSafrControllerStatus(status, Hardware, false);
                                    else if (status.Hardware is KioskControllerInfo)
                                        GlobalContext.SetKioskControllerStatus(status, Hardware, true);
                                    else if (status.Hardware is DorveviaControllerInfo)
                                        GlobalContext.SetControllerStatus(status, Hardware, true);
                                }
                                // Every matched status counts as offline, even when its type had
                                // no branch above; the second loop uses this list to find items
                                // that are back online.
                                if (status?.Hardware != null)
                                    newOfflineControllers.Add(status);
                            }
                            //
                            // second, go through our list of items that we want to be checking for:
                            foreach (var controller in Controllers.Concat(Panels).Concat(Gateways).Where(x => newOfflineControllers.All(y => y.Hardware.Key != x.Hardware.Key)))
                            {
                                //if the item is now online, restore it to online status:
                                if ((controller?.Hardware as BoschPanelInfo) is BoschPanelInfo panel)
                                {
                                    // Local time stands in for a ping because the server did not
                                    // list this item as late.
                                    panel.LastPing = DateTime.UtcNow;
                                    GlobalContext.SetPanelStatus(controller, Hardware, true);
                                }
                                if ((controller?.Hardware as EngageIpGatewayInfo) is EngageIpGatewayInfo gateway)
                                {
                                    gateway.LastPing = DateTime.UtcNow;
                                    GlobalContext.SetGatewayStatus(controller, Hardware, true);
                                }
                                if ((controller?.Hardware as DorveviaControllerInfo) is DorveviaControllerInfo dorveviaController)
                                {
                                    dorveviaController.LastPing = DateTime.UtcNow;
                                    GlobalContext.SetControllerStatus(controller, Hardware, true);
                                }
                                if ((controller?.Hardware as KioskControllerInfo) is KioskControllerInfo kioskController)
                                {
                                    kioskController.LastPing = DateTime.UtcNow;
                                    GlobalContext.SetKioskControllerStatus(controller, Hardware, true);
                                }
                                // Same IsonasRCInfo handling as in the first loop: the controller,
                                // its first linked downstream and its first linked reader are all
                                // refreshed.
                                if (controller?.Hardware is IsonasRCInfo)
                                {
                                    var isonasControllerKey = controller.Hardware.Key;

                                    var isonasDownstream = Hardware.Where(x => x.Hardware is IsonasDownstreamInfo &&
                                                        x.Hardware.ObjectLinks.Select(t => t.LinkedObjectKey).Contains(isonasControllerKey))
                                        .FirstOrDefault();
                                    var isonasReader = Hardware.Where(x => x.Hardware is IsonasReaderInfo &&
                                                                     x.Hardware.ObjectLinks.Select(t => t.LinkedObjectKey).Contains(isonasControllerKey))
                                        .FirstOrDefault();

                                    GlobalContext.SetIsonasStatus(controller,Hardware);
                                    GlobalContext.SetIsonasStatus(isonasDownstream,Hardware);
                                    GlobalContext.SetIsonasStatus(isonasReader,Hardware);
                                }
                                if (controller?.Hardware is IsonasDownstreamInfo || controller?.Hardware is IsonasReaderInfo)
                                    GlobalContext.SetIsonasStatus(controller, Hardware);
                                if (controller?.Hardware is iStarControllerInfo)
                                    GlobalContext.SetIstarControllerStatus(controller, Hardware, false);
                                if (controller?.Hardware is SafrControllerInfo)
                                    GlobalContext.SetSafrControllerStatus(controller, Hardware, false);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors from the query or the status setters are reported and the timer
                        // keeps running.
                        GlobalContext.HandleException(e, nameof(HardwareViewModel), nameof(CheckLastPingTimer));
                    }
                });

            }, null, GlobalContext.CHECK_LAST_PING_INTERVAL, GlobalContext.CHECK_LAST_PING_INTERVAL);
        }

        /// <summary>
        /// Builds the POCO proxy through ViewModelSource.Create with caption and icon, then sets
        /// Folder and the host target. Returns a completed task; no loading happens here.
        /// </summary>
        public static Task<HardwareViewModel> Create(FolderInfo folder)
        {
            // The icon is a pack URI resource of this assembly.
            var viewModel = ViewModelSource.Create(() => new HardwareViewModel
            {
                Caption = Resources.Hardware,
                CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/controller.png"))
            });
            viewModel.Folder = folder;
            // Targets the host named by the base class's PanelRightHostKey.
            viewModel.TargetName = PanelRightHostKey;
            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// Called by the POCO proxy when IncludeChildFolders changes; reruns Initialize, which
        /// searches again with or without child folders.
        /// </summary>
        public async void OnIncludeChildFoldersChanged()
        {
            await Initialize();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Full load used when the panel opens and when IncludeChildFolders changes. Readers must
        /// be loaded before downstream flags are computed, and Hardware must be built before
        /// Subscribe lets status events arrive.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                await LoadHardware();
                //
                // as the onboard readers do not have networks attached to them, but can have destinations attached to them,
                // we must search all readers to see if they exist and have DestinationReaderSettings.

                var OtisReaders = Readers.Select(o => o.Item).OfType<DorveviaReaderInfo>().Where(r => r.DestinationReaderSettings is OtisDestinationReaderSettings);
                var TKReaders = Readers.Select(o => o.Item).OfType<DorveviaReaderInfo>().Where(r => r.DestinationReaderSettings is ThyssenKruppDestinationReaderSettings);

                // Sets both flags on every downstream from scratch. Example: a downstream linked
                // by one reader with OtisDestinationReaderSettings and by none with
                // ThyssenKruppDestinationReaderSettings gets IsOtisDestinationDownstream true and
                // IsThyssenkruppDestinationDownstream false.
                foreach (var Downstream in Downstreams)
                {
                    Downstream.IsOtisDestinationDownstream = OtisReaders.Any(y => y.ObjectLinks.Any(z => z.LinkedObjectKey == Downstream.Key));
                    Downstream.IsThyssenkruppDestinationDownstream = TKReaders.Any(y => y.ObjectLinks.Any(z => z.LinkedObjectKey == Downstream.Key));
                }
                var Hardware = Controllers.Concat(Downstreams).Concat(Readers).Concat(EngageReaders).Concat(Inputs).Concat(Outputs).Concat(Panels).Concat(Areas).Concat(Points)
                    .Concat(IntrusionOutputs).Concat(Gateways).Concat(Stations);
                this.Hardware = GlobalContext.SetHardwareStatus(Hardware, true);
                Subscribe();
            }
            catch (Exception e)
            {
                // A failure here includes LoadHardware rethrowing while the view model is not yet
                // initialized; the message is shown and the panel is closed.
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(e, nameof(HardwareViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        /// <summary>
        /// Searches the folder, plus child folders when IncludeChildFolders is set, and replaces
        /// each collection whose type appears in the results. A collection is emptied only when it
        /// had items, nothing of its type came back and the query is the specific one for it.
        /// Example: after the last BoschArea is deleted, 'type:BoschArea' empties Areas, but the
        /// full default query returning no areas leaves Areas as it was.
        /// </summary>
        private async Task LoadHardware(String query = null)
        {
            try
            {
                // Null means the full '_t' list of every type this panel shows.
                query = query == null ? "{'_t':{'$in':['Controller','DorveviaReader','Downstream','DorveviaInput','DorveviaOutput','BoschPanel','BoschPoint','BoschOutput','BoschArea','EngageIpGateway','EngageReader', 'IsonasReader','iStarReader','SafrReader','Generic']}}" : query;
                // A new Client is built from the global client's address and token for each
                // search; ToListAsync gathers every result before any collection is touched.
                var hardware = await WebApiSearch.Create(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Folder, query, IncludeChildFolders).ToListAsync();

                if (hardware.Any(x => x is ControllerInfo) || (Controllers.Any() && !hardware.Any(x => x is ControllerInfo) && query == "type:Controller"))
                {
                    // Only ControllerInfo items go in; the other types from the same search feed
                    // the collections below.
                    Controllers = new ObservableCollection<HardwareItemViewModel>(hardware.OfType<ControllerInfo>().Select(x => HardwareItemViewModel.Create(x)));

                    RaisePropertyChanged(nameof(ShowControllers));
                }
                if (hardware.Any(x => x is DownstreamInfo) || (Downstreams.Any() && !hardware.Any(x => x is DownstreamInfo) && query == "type:Downstream"))
                {
                    Downstreams = new ObservableCollection<HardwareItemViewModel>(hardware.OfType<DownstreamInfo>().Select(x => HardwareItemViewModel.Create(x)));

                    RaisePropertyChanged(nameof(ShowDownstreams));
                }
                // The second half empties Readers only when it has items, the search found none
                // and the query is AllReaders or DownstreamPeripherals.
                if (hardware.Any(x => (x is DorveviaReaderInfo) || (x is IsonasReaderInfo) || (x is iStarReaderInfo) || x is SafrReaderInfo) || (Readers.Any() && !hardware.Any(x => (x is DorveviaReaderInfo) || (x is IsonasReaderInfo) || (x is IsonasRCInfo) || (x is iStarReaderInfo) || x is SafrReaderInfo)
                                                                                                                               && (query == AllReaders || query == DownstreamPeripherals)))
                {
                    var foundReaders = hardware.Where(x => (x is DorveviaReaderInfo) || (x is IsonasReaderInfo) || (x is iStarReaderInfo) || x is SafrReaderInfo).Select(x => x);
                    Readers = new ObservableCollection<HardwareItemViewModel>(foundReaders.Select(x => HardwareItemViewModel.Create(x)));

                    RaisePropertyChanged(nameof(ShowReaders));
                }
                if (hardware.Any(x => x is DorveviaInputInfo) || (Inputs.Any() && !hardware.Any(x => x is DorveviaInputInfo) && (query == "type:DorveviaInput" || query == DownstreamPeripherals)))
                {
                    // Inputs linked by a 'Reader' relation are left out of the list; outputs below
                    // follow the same rule.
                    Inputs = new ObservableCollection<HardwareItemViewModel>(hardware
                        .OfType<DorveviaInputInfo>()
                        .Where(x => !x.ObjectLinks.Any(y => y.Relation == "Reader"))
                        .Select(x => HardwareItemViewModel.Create(x)));

                    RaisePropertyChanged(nameof(ShowInputs));
                }
                if (hardware.Any(x => x is DorveviaOutputInfo) || (Outputs.Any() && !hardware.Any(x => x is DorveviaOutputInfo) && (query == "type:DorveviaOutput" || query == DownstreamPeripherals)))
                {
                    Outputs = new ObservableCollection<HardwareItemViewModel>(hardware
                        .OfType<DorveviaOutputInfo>()
                        .Where(x => !x.ObjectLinks.Any(y => y.Relation == "Reader"))
                        .Select(x => HardwareItemViewModel.Create(x)));

                    RaisePropertyChanged(nameof(ShowOutputs));
                }
                if (hardware.Any(x => x is BoschPanelInfo) || (Panels.Any() && !hardware.Any(x => x is BoschPanelInfo) && query == "{'_t':{'$in':['BoschPanel','BoschPoint','BoschOutput','BoschArea']}}"))
                {
                    Panels = new ObservableCollection<HardwareItemViewModel>(hardware.OfType<BoschPanelInfo>().Select(x => HardwareItemViewModel.Create(x)));

                    RaisePropertyChanged(nameof(ShowPanels));
                }
                if (hardware.Any(x => x is BoschAreaInfo) || (Areas.Any() && !hardware.Any(x => x is BoschAreaInfo) && query == "type:BoschArea"))
                {
                    Areas = new ObservableCollection<HardwareItemViewModel>(hardware.OfType<BoschAreaInfo>().Select(x => HardwareItemViewModel.Create(x)));

                    RaisePropertyChanged(nameof(ShowAreas));
                }
                if (hardware.Any(x => x is BoschPointInfo) || (Points.Any() && !hardware.Any(x => x is BoschPointInfo) && query == "type:BoschPoint"))
                {
                    Points = new ObservableCollection<HardwareItemViewModel>(hardware.OfType<BoschPointInfo>().Select(x => HardwareItemViewModel.Create(x)));

                    RaisePropertyChanged(nameof(ShowPoints));
                }
                if (hardware.Any(x => x is BoschOutputInfo) || (IntrusionOutputs.Any() && !hardware.Any(x => x is BoschOutputInfo) && query == "type:BoschOutput"))
                {
                    IntrusionOutputs = new ObservableCollection<HardwareItemViewModel>(hardware.OfType<BoschOutputInfo>().Select(x => HardwareItemViewModel.Create(x)));

                    RaisePropertyChanged(nameof(ShowIntrusionOutputs));
                }
                if (hardware.Any(x => x is EngageIpGatewayInfo) || (Gateways.Any() && !hardware.Any(x => x is EngageIpGatewayInfo) && query == "{'_t':{'$in':['EngageIpGateway','EngageReader']}}"))
                {
                    Gateways = new ObservableCollection<HardwareItemViewModel>(hardware.OfType<EngageIpGatewayInfo>().Select(x => HardwareItemViewModel.Create(x)));

                    RaisePropertyChanged(nameof(ShowGateways));
                }
                if (hardware.Any(x => x is EngageReaderInfo) || (EngageReaders.Any() && !hardware.Any(x => x is EngageReaderInfo) && query == "type:EngageReader"))
                {
                    // EngageReaders has no Show property, so nothing is raised here; it only feeds
                    // the combined Hardware list.
                    EngageReaders = new ObservableCollection<HardwareItemViewModel>(hardware.OfType<EngageReaderInfo>().Select(x => HardwareItemViewModel.Create(x)));
                }
                if (hardware.Any(x => (x is GenericInfo) && ((x as GenericInfo).TypeName == "ZenitelStationInfo")) || (Stations.Any() && !hardware.Any(x => (x is GenericInfo) && ((x as GenericInfo).TypeName == "ZenitelStationInfo"))
                                                                                                                                    && query == "type:Generic"))
                {
                    // Only generic items with TypeName 'ZenitelStationInfo' become stations; other
                    // generic items from the search are dropped.
                    Stations = new ObservableCollection<HardwareItemViewModel>(hardware.OfType<GenericInfo>().Where(s => s.TypeName == "ZenitelStationInfo").Select(x => HardwareItemViewModel.Create(x)));

                    RaisePropertyChanged(nameof(ShowStations));
                }
            }
            catch (Exception e)
            {
                // Before IsInitialized is set the error is rethrown so Initialize can show it and
                // close the panel; afterwards it is only reported, and collections not yet reached
                // keep their old contents.
                if (!IsInitialized)
                    throw e;

                GlobalContext.HandleException(e, nameof(HardwareViewModel), nameof(LoadHardware));
            }
        }


        /// <summary>
        /// Asks each controller, panel and gateway for status by publishing a getStatus command
        /// event, one command kind per hardware family, with each family's sends awaited together
        /// before the next family starts. A failed send does not stop the others.
        /// </summary>
        public async Task Refresh()
        {
            // Shared by every continuation below; each failure overwrites it, so only the last
            // stored message is shown.
            String failed = String.Empty;
            // ContinueWith observes faults so Task.WhenAll does not throw for these sends; Handle
            // returning true marks every inner exception as handled.
            await Task.WhenAll(Controllers.Select(x => GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-getStatus" }, DateTime.UtcNow, new { }, x.Item.AsObjectLink("Controller")).ContinueWith(t =>
            {
                if (t.IsFaulted)
                    t.Exception.Handle(e => { failed = GlobalContext.HandleException(e, nameof(HardwareViewModel), nameof(Refresh)); return true; });
            })));

            await Task.WhenAll(Panels.Select(x => GlobalContext.Client.PublishEventAsync(Folder, "BoschCommands", new MonikerItem { Namespace = "BoschServiceCommands", Nickname = "bosch:command-getStatus" }, DateTime.UtcNow, new { }, x.Item.AsObjectLink("BoschPanel")).ContinueWith(t =>
            {
                if (t.IsFaulted)
                    t.Exception.Handle(e => { failed = GlobalContext.HandleException(e, nameof(HardwareViewModel), nameof(Refresh)); return true; });
            })));

            await Task.WhenAll(Gateways.Select(x => GlobalContext.Client.PublishEventAsync(Folder, "EngageServiceCommands", new MonikerItem { Namespace = "EngageServiceCommands", Nickname = "engage-command:getStatus" }, DateTime.UtcNow, new { }, x.Item.AsObjectLink("EngageGateway")).ContinueWith(t =>
            {
                if (t.IsFaulted)
                    t.Exception.Handle(e => { failed = GlobalContext.HandleException(e, nameof(HardwareViewModel), nameof(Refresh)); return true; });
            })));

            // If any controller has one of these three exact types (GetType equality, so
            // subclasses do not count), the generic getStatus command goes to every controller,
            // not just those types.
            if (Controllers.Any(x => x.Hardware.GetType() == typeof(IsonasRC04Info) || x.Hardware.GetType() == typeof(SafrReaderInfo) || x.Hardware.GetType() == typeof(SafrControllerInfo)))
                await Task.WhenAll(Controllers.Select(x => GlobalContext.Client.PublishEventAsync(Folder, "com.lanmerel.ac.commands", new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "getStatus" }, DateTime.UtcNow, new { }, x.Item.AsObjectLink("Controller")).ContinueWith(t =>
                {
                    if (t.IsFaulted)
                        t.Exception.Handle(e => { failed = GlobalContext.HandleException(e, nameof(HardwareViewModel), nameof(Refresh)); return true; });
                })));

            // Shown once at the end, only when some failure stored a non-empty message.
            if (!String.IsNullOrEmpty(failed))
                DevExpress.Xpf.Core.DXMessageBox.Show(failed, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        }

        /// <summary>
        /// Status events are taken only after Initialize has built Hardware.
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
        /// Queues the update onto the dispatcher, where the message and the current Hardware list
        /// go to GlobalContext.SetHardwareStatus. Errors both while queuing and during the update
        /// are dropped.
        /// </summary>
        private void OnEventMessageReceived(EventMessageReceived message)
        {
            try
            {
                // With no dispatcher service the message is ignored.
                DispatcherService?.BeginInvoke(() =>
                {
                    try
                    {
                        GlobalContext.SetHardwareStatus(message, Hardware);
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Filters and Sorting

        public void FilterHardware()
        {
        }

        #endregion

        /// <summary>
        /// Unsubscribes from status events and disposes the timer so no further ticks start, then
        /// lets the base class close the panel.
        /// </summary>
        public override void Close()
        {
            UnSubscribe();
            CheckLastPingTimer.Dispose();
            base.Close();
        }

    }
}
