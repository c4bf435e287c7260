/*
 * Backs a DevExpress MVVM document window that creates or edits one downstream device attached to
 * a controller. The static Create methods build a POCO proxy through ViewModelSource and run the
 * private Initialize, which must come first because it sets Folder, Controller and Type. The async
 * Initialize override then loads the item, the peripherals that decide which reader, input and
 * output slots are free, the sibling downstreams and the port definition. Saving checks MAC
 * uniqueness, turns on IsSubmitting so GetErrors starts reporting, and then adds or updates the
 * downstream and its next-input and next-output links. It then broadcasts RefreshRequired, which
 * the constructor's Messenger handler in other instances reacts to.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using FastMember;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Validation goes through INotifyDataErrorInfo, with GetErrors as the only error source. It
    /// reports nothing until Saving sets IsSubmitting, so a new window opens without red fields.
    /// </summary>
    public class DownstreamViewModel : DocumentViewModel<DorveviaDownstreamInfo>, System.ComponentModel.INotifyDataErrorInfo
    {
        /// <summary>
        /// Backing field for IsSubmitting. It is false from construction until Saving sets it, and
        /// nothing shown resets it, so after the first save attempt errors keep showing as fields
        /// change.
        /// </summary>
        private bool isSubmitting;

        /// <summary>
        /// Parent controller. Its key filters Messenger traffic and tags every RefreshRequired
        /// sent. IsOtisConfigured and Saving cast it to DorveviaControllerInfo.
        /// </summary>
        public ControllerInfo Controller { get; set; }

        /// <summary>
        /// May be null when passed to Create. In that case LoadCommunicationPortDefinitions looks
        /// it up by the item's DriverNumber. Its DriverNumber becomes the active port on the first
        /// save.
        /// </summary>
        public CommunicationPortDefinitionItem CommunicationPortDefinition { get; set; }

        /// <summary>
        /// Stored on the item rather than the view model. Initialize overwrites it from the port
        /// definition whenever one is supplied.
        /// </summary>
        public int DriverNumber { get => GetItemProperty(() => DriverNumber); set => SetItemProperty(() => DriverNumber, value, null); }

        /// <summary>
        /// Unlike its neighbours, this is a plain auto-property and is not read from or written to
        /// the item.
        /// </summary>
        public int SioNumber { get; set; }

        public int PanelAddress { get => GetItemProperty(() => PanelAddress); set => SetItemProperty(() => PanelAddress, value, null); }

        public int TargetBaudRate { get => GetItemProperty(() => TargetBaudRate); set => SetItemProperty(() => TargetBaudRate, value, null); }

        public string Version { get => GetItemProperty(() => Version); set => SetItemProperty(() => Version, value, null); }

        public string MacAddress 
        { 
            // For any type outside these four the getter returns null. Bindings and GetErrors then
            // see no MAC address, while the setter still writes to the item.
            get => (Item is Mr51EInfo || Item is Ac_1Info || Item is Ac_1PInfo || Item is Rim2EInfo) ? GetItemProperty(() => MacAddress) : null; 
            set => SetItemProperty(() => MacAddress, value, null); 
        }

        public string IpAddress 
        { 
            // Returns null for every type except the five listed. GetErrors' IP check only applies
            // to types for which this can return a value.
            get => (Item is AperioHub40Info || Item is Mr51EInfo || Item is FnNl4Info || Item is KoneInfo || Item is Rim2EInfo) ? GetItemProperty(() => IpAddress) : null; 
            set => SetItemProperty(() => IpAddress, value, null); 
        }

        public string HostName 
        { 
            // Only the two types that support addressing modes expose a host name; all others read
            // null.
            get => (Item is Mr51EInfo || Item is Rim2EInfo) ? GetItemProperty(() => HostName) : null; 
            set => SetItemProperty(() => HostName, value, null); 
        }

        public string Username 
        { 
            // Username and Password are only meaningful for FnNl4Info and read null for every
            // other type.
            get => (Item is FnNl4Info) ? GetItemProperty(() => Username) : null; 
            set => SetItemProperty(() => Username, value, null); 
        }

        public string Password 
        { 
            get => (Item is FnNl4Info) ? GetItemProperty(() => Password) : null; 
            set => SetItemProperty(() => Password, value, null); 
        }

        public AddressingModes AddressingMode 
        { 
            // Types other than Mr51EInfo and Rim2EInfo read default(AddressingModes). That default
            // still drives the enablement flags and the DHCP branch in GetErrors.
            get => (Item is Mr51EInfo || Item is Rim2EInfo) ? GetItemProperty(() => AddressingMode) : default;
            set 
            {
                SetItemProperty(() => AddressingMode, value, null); 
                // Called after the write so the enablement flags and IpAddress are re-read with
                // the new mode.
                OnAddressingModeChanged();
            }
        }

        /// <summary>
        /// String form of AddressingMode for a text-based picker. The getter spaces out the enum
        /// name with AddSpacesToSentence.
        /// </summary>
        public string AddressingBox
        {
            get
            {
                return AddressingMode.ToString().AddSpacesToSentence(true);
            }

            set
            {
                // Removing the spaces turns the displayed text back into the bare enum name for
                // comparison. Only DHCP and Static are recognised, and any other text leaves the
                // mode unchanged.
                value = value.Replace(" ", "");
                if (value.Equals(AddressingModes.DHCP.ToString()))
                {
                    AddressingMode = AddressingModes.DHCP;
                }
                else if (value.Equals(AddressingModes.Static.ToString()))
                {
                    AddressingMode = AddressingModes.Static;
                }
            }
        }

        public ObservableCollection<string> Rim2eModes
        {
            // Builds a new collection on every read from _Rim2eModes. Changes made to the returned
            // collection are lost, and StaticRotary is never offered.
            get => new ObservableCollection<string>(_Rim2eModes.Select(x => x.ToString().AddSpacesToSentence(true)));
        }

        public ObservableCollection<AddressingModes> _Rim2eModes { get; set; } = new ObservableCollection<AddressingModes>()
        {
            AddressingModes.DHCP,
            AddressingModes.Static
        };

        /// <summary>
        /// Raises the three enablement flags and IpAddress, whose values depend on AddressingMode.
        /// MacAddress and HostName are not re-raised here.
        /// </summary>
        public void OnAddressingModeChanged()
        {
            RaisePropertyChanged(() => IsMacAddressEnabled);
            RaisePropertyChanged(() => IsIpAddressEnabled);
            RaisePropertyChanged(() => IsHostNameEnabled);
            RaisePropertyChanged(() => IpAddress);
        }

        /// <summary>
        /// These flags compare exact runtime types, so a subclass of Mr51EInfo, for example, would
        /// not match. The `is` tests used elsewhere would match it.
        /// </summary>
        public bool IsMr51E => Item.GetType() == typeof(Mr51EInfo);

        public bool IsRim2e => Item.GetType() == typeof(Rim2EInfo);

        public bool IsAperiohub40 => Item.GetType() == typeof(AperioHub40Info);

        /// <summary>
        /// True for either of the two types whose MAC, IP and host-name fields depend on
        /// AddressingMode.
        /// </summary>
        public bool IsRimEClass => Item.GetType() == typeof(Rim2EInfo) || Item.GetType() == typeof(Mr51EInfo);

        /// <summary>
        /// Groups both AC-1 variants. ValidateMacAddress and GetErrors treat them as one family for
        /// MAC checks.
        /// </summary>
        public bool IsAc1 => Item.GetType() == typeof(Ac_1Info) || Item.GetType() == typeof(Ac_1PInfo);

        public bool IsFnNl4 => Item.GetType() == typeof(FnNl4Info);

        /// <summary>
        /// Virtual so the ViewModelSource proxy raises change notifications. IsOtisConfigured
        /// recomputes it, and ShowElevatorDropdowns with it.
        /// </summary>
        public virtual bool HasDecIPReaders { get; set; }

        public virtual bool ShowElevatorDropdowns { get; set; }

        /// <summary>
        /// A public field, not a property. IsOtisConfigured replaces the whole collection, and that
        /// reassignment raises no change notification.
        /// </summary>
        public ObservableCollection<DorveviaReaderInfo> Readers = new ObservableCollection<DorveviaReaderInfo>();

        /// <summary>
        /// The MAC field is editable in StaticRotary and DHCP modes. In Static mode only the IP
        /// address is editable.
        /// </summary>
        public bool IsMacAddressEnabled => AddressingMode == AddressingModes.StaticRotary || AddressingMode == AddressingModes.DHCP;

        /// <summary>
        /// FnNl4Info and KoneInfo always get an editable IP address, whatever AddressingMode reads.
        /// </summary>
        public bool IsIpAddressEnabled => AddressingMode == AddressingModes.StaticRotary || AddressingMode == AddressingModes.Static || Item is FnNl4Info || Item is KoneInfo;

        /// <summary>
        /// The host name is only editable under DHCP, which is also the only mode where GetErrors
        /// accepts a host name in place of a MAC address.
        /// </summary>
        public bool IsHostNameEnabled => AddressingMode == AddressingModes.DHCP;

        /// <summary>
        /// True for every type not in this list and false for the listed types. It depends only on
        /// the item's type. LoadUsedAddresses still raises it after replacing Peripherals.
        /// </summary>
        public bool IsOsdpReaderHidden => !(Item is Pim400Info) && !(Item is Ad300_RsdInfo) && !(Item is NdeGatewayInfo) && !(Item is AperioHubInfo) && !(Item is AperioHub40Info)
                    && !(Item is AperioHubGen5Info) && !(Item is FnNl4Info) && !(Item is MS_R8SInfo) && !(Item is MS_I8SInfo) && !(Item is Pw6K1OutInfo) && !(Item is Pw6K1InInfo)
                    && !(Item is FnM510InInfo) && !(Item is Mr16OutInfo) && !(Item is Mr16InInfo) && !(Item is FnM516DoInfo) && !(Item is FnM516DorInfo);

        /// <summary>
        /// Same pattern as IsOsdpReaderHidden, with its own list. Rim2EInfo is in this list but not
        /// in the OSDP one.
        /// </summary>
        public bool IsReaderHidden => !(Item is NdeGatewayInfo) && !(Item is FnNl4Info) && !(Item is MS_R8SInfo) && !(Item is MS_I8SInfo) && !(Item is Pw6K1OutInfo) && !(Item is Pw6K1InInfo)
                    && !(Item is FnM510InInfo) && !(Item is Mr16OutInfo) && !(Item is Mr16InInfo) && !(Item is FnM516DoInfo) && !(Item is FnM516DorInfo) && !(Item is Rim2EInfo);

        /// <summary>
        /// Returns false only for an Mr52Info whose Version starts with "3", for which IsSeries3
        /// holds, and which has at least one OsdpReaderInfo among its peripheral readers. Example:
        /// a version-3 series-3 unit with one OSDP reader gives false. With no readers, or only
        /// non-OSDP readers, it gives true. It relies on Peripherals having been loaded by
        /// LoadUsedAddresses.
        /// </summary>
        public bool Mr52IsReaderHidden()
        {
            if (Item is Mr52Info mr52)
            {
                if (mr52.Version == null || !mr52.Version.StartsWith("3"))
                {
                    return true;
                }
                if (GlobalContext.IsSeries3(mr52))
                {
                    IEnumerable<PeripheralInfo> results = Peripherals.Where(x => x is DorveviaReaderInfo);
                    if (!results.Any())
                    {
                        return true;
                    }

                    return !results.Any(x => x is OsdpReaderInfo);
                }
            }

            return true;
        }

        /// <summary>
        /// Applies the same version and series gates as Mr52IsReaderHidden, then checks readers in
        /// order.
        /// </summary>
        public bool Mr52IsOSDPReaderHidden()
        {
            if (Item is Mr52Info mr52)
            {
                if (mr52.Version == null || !mr52.Version.StartsWith("3"))
                {
                    return true;
                }
                if (GlobalContext.IsSeries3(mr52))
                {
                    IEnumerable<PeripheralInfo> peripheralResults = Peripherals.Where(x => x is DorveviaReaderInfo);
                    // Counts reader entries, not distinct slots, whose SioIndex is 0 or 1. Readers
                    // whose key equals the downstream's key are skipped. Two or more entries force
                    // false. Example: readers at SioIndex 0 and 1 give false, and so do two
                    // readers both at 0.
                    if (peripheralResults.OfType<DorveviaReaderInfo>().Where(x => x.Key != Item.Key).Select(x => x.SioIndex).Where(x => x == 0 || x == 1).Count() >= 2)
                    {
                        return false;
                    }

                    if (!peripheralResults.Any())
                    {
                        return true;
                    }

                    // Reached with fewer than two readers on slots 0 and 1. It returns false only
                    // if every reader is an OsdpReaderInfo; one other reader makes it true.
                    return !peripheralResults.Any(x => !(x is OsdpReaderInfo));
                }
            }

            return true;
        }

        /// <summary>
        /// True for the on-board types and the network-attached types listed. It is a pure type
        /// test that does not depend on any loaded data.
        /// </summary>
        public bool IsOnBoard => Item is Ep1501OnBoardInfo || Item is Ep1502OnBoardInfo || Item is Ep4502OnBoardInfo || Item is Lp1501OnBoardInfo || Item is Lp3202OnBoardInfo || Item is Lp4502OnBoardInfo
            || Item is Mr51EInfo || Item is Rim2EInfo || Item is FnNl4Info || Item is Ac_1Info || Item is Ac_1PInfo || Item is KoneInfo || Item is Pro42IcOnBoardInfo
            || Item is Mp1501OnBoardInfo || Item is Mp1502OnBoardInfo || Item is Mp4502OnBoardInfo;

        public bool IsNdeGateway => Item is NdeGatewayInfo;

        /// <summary>
        /// Type-only test that marks the listed types as not firmware-updateable. FnNl4Info is
        /// tested twice, which does not change the result.
        /// </summary>
        public bool IsNotUpdateable => Item is FnNl4Info || Item is NdeGatewayInfo || Item is Ep1501OnBoardInfo || Item is Ep1502OnBoardInfo || Item is Ep4502OnBoardInfo 
            || Item is Lp1501OnBoardInfo || Item is Lp3202OnBoardInfo || Item is Lp4502OnBoardInfo || Item is FnNl4Info || Item is Ac_1Info || Item is Ac_1PInfo || Item is KoneInfo;

        /// <summary>
        /// Replaced by LoadUsedAddresses. It stays empty for an unsaved item, so the Mr52 helpers
        /// return true until the first load.
        /// </summary>
        public List<PeripheralInfo> Peripherals { get; set; } = new List<PeripheralInfo>();

        /// <summary>
        /// Only KoneInfo exposes a port; other types read 0. The async Initialize gives a new
        /// KoneInfo 2005.
        /// </summary>
        public int Port { get => Item is KoneInfo ? GetItemProperty(() => Port) : default; set => SetItemProperty(() => Port, value, null); }

        public bool IsKone => Item is KoneInfo;

        /// <summary>
        /// Builds a FastMember accessor for the item's runtime type, not DorveviaDownstreamInfo, so
        /// members declared only on the concrete subclass can be reached by name.
        /// </summary>
        protected override TypeAccessor Accessor { get => TypeAccessor.Create(Item.GetType()); }

        /// <summary>
        /// Set once by the private Initialize. TypeName reads its Name, so Initialize must run
        /// before TypeName is bound.
        /// </summary>
        private Type Type { get; set; }

        /// <summary>
        /// Maps known type names to display labels. The setter discards any written value.
        /// </summary>
        public string TypeName
        {
            get
            {
                switch (Type.Name)
                {
                    case "Ep1501OnBoardInfo": return "FN-C1501 (On-Board)";
                    case "Ep1502OnBoardInfo": return "FN-C3202 (On-Board)";
                    case "Ep4502OnBoardInfo": return "FN-C4502 (On-Board)";
                    case "Lp1501OnBoardInfo": return "FN-LP1501 (On-Board)";
                    case "Lp3202OnBoardInfo": return "FN-LP3202 (On-Board)";
                    case "Lp4502OnBoardInfo": return "FN-LP4502 (On-Board)";
                    case "Mr50Info": return "FN-RIM1 (MR50)";
                    case "Mr52Info": return "FN-RIM2 (MR52)";
                    case "Mr16InInfo": return "FN-16IN (MR16in)";
                    case "Mr16OutInfo": return "FN-16OUT (MR16out)";
                    case "Pim400Info": return "FN-PIM400 (PIM400)";
                    case "Ad300_RsdInfo": return "FN-AD300-RSD (Schlage AD300)";
                    case "NdeGatewayInfo": return "FN-GWE (ENGAGE Gateway)";
                    case "AperioHubInfo": return "FN-AH30R12 (Aperio 1:8 Hub)";
                    case "AperioHubGen5Info": return "FN-AH30R12 (Aperio 1:16 Hub)";
                    case "AperioHub40Info": return "FN-AH40 (Aperio 40 Hub)";
                    case "Mr51EInfo": return "FN-RIM1e (MR51e)";
                    case "Rim2EInfo": return "FN-RIM2e (MR62e)";
                    case "FnM510InInfo": return "FN-M5-10IN";
                    case "FnM516DoInfo": return "FN-M5-16DO";
                    case "FnM516DorInfo": return "FN-M5-16DOR";
                    case "FnM5_2KInfo": return "FN-M5-2K";
                    case "FnM52RpInfo": return "FN-M5-2RP";
                    case "FnM52SrpInfo": return "FN-M5-2SRP";
                    case "FnM58RpInfo": return "FN-M5-8RP";
                    case "Pw5K1R1Info": return "Dorvevia - PW5K1R1";
                    case "Pw6K1InInfo": return "Dorvevia - PW6K1IN";
                    case "Pw6K1OutInfo": return "Dorvevia - PW6K1OUT";
                    case "Pw6K1R2Info": return "Dorvevia - PW6K1R2";
                    case "Pro32R1Info": return "Dorvevia - PRO32R1";
                    case "Pro32InInfo": return "Dorvevia - PRO32IN";
                    case "Pro32OutInfo": return "Dorvevia - PRO32OUT";
                    case "Pro32R2Info": return "Dorvevia - PRO32R2";
                    case "Pro42R2Info": return "Dorvevia - PRO42R2";
                    case "Pro42IcOnBoardInfo": return "Dorvevia - PRO42IC (On-Board)";
                    case "Ac_1PInfo": return "AC-1P";
                    case "Ac_1Info": return "AC-1";
                    case "MS_ACSInfo": return "FN-MS-ACS (MS-ACS)";
                    case "MS_I8SInfo": return "FN-MS-I8S (MS-I8S)";
                    case "MS_R8SInfo": return "FN-MS-R8S (MS-R8S)";
                    case "FnNl4Info": return "FN-NL4";
                    case "KoneInfo": return "Kone KGC";
                    case "VrinxInfo": return "VRINX Panel";
                    case "Mp1501OnBoardInfo": return "MP1501 (On-Board)";
                    case "Mp1502OnBoardInfo": return "MP1502 (On-Board)";
                    case "Mp4502OnBoardInfo": return "MP4502 (On-Board)";
                    default:
                        // Fallback for unlisted types: drops "Info" from the runtime type name and
                        // spaces out the remainder with AddSpacesToSentence.
                        return Item.GetType().Name.Replace("Info", string.Empty).AddSpacesToSentence(true);
                }
            }
            set { }
        }

        public string CommPort
        {
            // Null until a port definition is known. LoadCommunicationPortDefinitions raises this
            // property after filling it in. Writes are ignored.
            get => CommunicationPortDefinition?.CommonName;
            set { }
        }

        /// <summary>
        /// Filled by LoadButtons with one entry per reader, each wired to open that reader's
        /// window.
        /// </summary>
        public virtual ObservableCollection<BarItem> ViewReaderBarItems { get; set; } = new ObservableCollection<BarItem>();

        /// <summary>
        /// A null key means the downstream has not been saved yet. The firmware and
        /// slot-availability flags below all depend on this.
        /// </summary>
        public virtual bool IsDownstreamAdded => Item.Key != null;

        public virtual bool IsUpdateFirmwareEnabled => IsDownstreamAdded;

        public virtual bool IsViewReaderBarItemsAdded => IsDownstreamAdded && ViewReaderBarItems != null && ViewReaderBarItems.Any();

        /// <summary>
        /// The stored value is ANDed with IsDownstreamAdded. An unsaved downstream therefore reads
        /// false even if true was set. Example: set to true while Key is null and it still reads
        /// false.
        /// </summary>
        public virtual bool HasAvailableReaderAddress { get => GetProperty(() => HasAvailableReaderAddress) && IsDownstreamAdded; set => SetProperty(() => HasAvailableReaderAddress, value); }

        public virtual bool HasAvailableInputAddress { get => GetProperty(() => HasAvailableInputAddress) && IsDownstreamAdded; set => SetProperty(() => HasAvailableInputAddress, value); }

        public virtual bool HasAvailableOutputAddress { get => GetProperty(() => HasAvailableOutputAddress) && IsDownstreamAdded; set => SetProperty(() => HasAvailableOutputAddress, value); }

        private ObservableCollection<int> UsedAddresses { get; set; } = new ObservableCollection<int>();

        public virtual ObservableCollection<int> AvailableAddresses { get; set; } = new ObservableCollection<int>();

        /// <summary>
        /// Other downstreams on the same controller, excluding this one. Saving resolves the
        /// assigned next-input and next-output keys against this list.
        /// </summary>
        public virtual ObservableCollection<DorveviaDownstreamInfo> DownstreamsForController { get; set; } = new ObservableCollection<DorveviaDownstreamInfo>();

        /// <summary>
        /// Starts true and is changed only by ValidateMacAddress. GetErrors reads it to report a
        /// duplicate MAC address.
        /// </summary>
        private bool IsMacAddressAvailable { get; set; } = true;

        /// <summary>
        /// Key of the downstream chosen as the next input link. On first load it is seeded from the
        /// item's NextInputDownstream link. Saving adds a link when it is set and removes the
        /// existing link when it is null.
        /// </summary>
        public virtual string AssignedNextElevatorDownstreamInputKey { get; set; }

        public virtual string AssignedNextElevatorDownstreamOutputKey { get; set; }

        /// <summary>
        /// The handler reads Controller, Folder and Item, which the private Initialize sets right
        /// after construction. The four tests are independent, so one message can trigger several
        /// reloads.
        /// </summary>
        protected DownstreamViewModel(DorveviaDownstreamInfo item) : base(item)
        {
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                // When the parent controller is deleted, this window closes without saving.
                if (x.ItemKey == Controller.Key && x.Action == "Delete")
                {
                    CloseWithoutSaving();
                }
                if (x.ItemKey == Item.Key && x.Action == "LoadUsedAddresses")
                {
                    await LoadUsedAddresses();
                }
                // A downstream saved or deleted under the same controller and folder refreshes the
                // sibling list used for link choices. Saving and Delete in other instances send
                // exactly this shape.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(DownstreamInfo) && x.ParentKey == Controller.Key)
                {
                    await LoadDownstreamsForController();
                }
                // A reader change under this downstream recomputes the reader-based elevator
                // flags.
                if (x.ForType == typeof(DorveviaReaderInfo) && x.ParentKey == Item.Key)
                {
                    await IsOtisConfigured();
                }
            });
        }

        /// <summary>
        /// Creates a blank item of downstreamType with Activator. The type needs a parameterless
        /// constructor and must derive from DorveviaDownstreamInfo, or the cast throws. No async
        /// work happens here; the returned task is already complete.
        /// </summary>
        public static Task<DownstreamViewModel> Create(FolderInfo folder, ControllerInfo controller, CommunicationPortDefinitionItem communicationPortDefinition, Type downstreamType)
        {
            var instance = ViewModelSource.Create(() => new DownstreamViewModel((DorveviaDownstreamInfo)Activator.CreateInstance(downstreamType)));
            instance.Initialize(folder, controller, communicationPortDefinition, downstreamType);
            return Task.FromResult(instance);
        }

        /// <summary>
        /// Wraps an existing downstream. The type for TypeName is taken from the item itself.
        /// </summary>
        public static Task<DownstreamViewModel> Create(FolderInfo folder, ControllerInfo controller, CommunicationPortDefinitionItem communicationPortDefinition, DorveviaDownstreamInfo downstream)
        {
            var instance = ViewModelSource.Create(() => new DownstreamViewModel(downstream));
            instance.Initialize(folder, controller, communicationPortDefinition, instance.Item.GetType());
            return Task.FromResult(instance);
        }

        /// <summary>
        /// Sets the fields the Messenger handler and the async loaders rely on. Create calls it
        /// before the async Initialize runs.
        /// </summary>
        private void Initialize(FolderInfo folder, ControllerInfo controller, CommunicationPortDefinitionItem communicationPortDefinition, Type type)
        {
            // CommonName comes from the item, so a blank new item shows the New_Downstream caption
            // until a name is typed.
            Caption = CommonName ?? Resources.New_Downstream;
            CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png"));

            Folder = folder;
            Controller = controller;
            CommunicationPortDefinition = communicationPortDefinition;
            Type = type;

            // Every Rim2EInfo, new or existing, gets DHCP here. The value is written straight to
            // the item, so no change notification is raised.
            if (IsRim2e)
            {
                ((Rim2EInfo)Item).AddressingMode = AddressingModes.DHCP;
            }
            // Without a supplied definition the item keeps its own DriverNumber.
            // LoadCommunicationPortDefinitions then matches on it.
            if(CommunicationPortDefinition != null)
            {
                DriverNumber = CommunicationPortDefinition.DriverNumber;
            }
        }

        /// <summary>
        /// The four loads run concurrently. While the window is not yet initialised each loader
        /// rethrows its error, so any failure lands in this catch, shows a message and closes the
        /// window.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                await Task.WhenAll(LoadItem(), LoadUsedAddresses(), LoadDownstreamsForController(), LoadCommunicationPortDefinitions());

                // The OTIS flags need the downstream's peripherals, which only exist once it has a
                // key.
                if (!string.IsNullOrEmpty(Item?.Key))
                {
                    await IsOtisConfigured();
                }

                // A new KoneInfo gets 2005 as its initial port.
                if (string.IsNullOrEmpty(Item?.Key) && Item is KoneInfo)
                {
                    Port = 2005;
                }

                // Reset last so that values written during loading, including the default port, do
                // not leave the window marked as changed.
                IsDirty = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(DownstreamViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                Close();
            }
        }
        
        /// <summary>
        /// Fetches the peripherals separately from LoadUsedAddresses. Errors are only passed to
        /// HandleException, so the flags keep their previous values on failure.
        /// </summary>
        private async Task IsOtisConfigured()
        {
            try
            {
                var results = await GlobalContext.Client.GetPeripheralsForDownstreamAsync(Item);
                // Replaces the field wholesale with just the reader peripherals.
                Readers = new ObservableCollection<DorveviaReaderInfo>(results.OfType<DorveviaReaderInfo>());

                // The cast assumes the controller is a DorveviaControllerInfo. Elevator dropdowns
                // show only when no reader has a DEC IP address, and never for FN-NL4.
                HasDecIPReaders = ((DorveviaControllerInfo)Controller).DestinationDispatchSettings != null && 
                                  Readers.Where(y => y.DestinationReaderSettings is OtisDestinationReaderSettings).Any(x => ((OtisDestinationReaderSettings)x.DestinationReaderSettings).DecIpAddress != null);
                ShowElevatorDropdowns = !HasDecIPReaders && !IsFnNl4;
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(DownstreamViewModel), nameof(IsOtisConfigured));
            }
        }

        /// <summary>
        /// Changes to the properties named here are not passed to the base handler, while every
        /// other property change is. Nearly all of these names are derived UI flags or loaded
        /// lists, not fields of the downstream.
        /// </summary>
        protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(IsViewReaderBarItemsAdded) && e.PropertyName != nameof(IsDownstreamAdded) && e.PropertyName != nameof(IsUpdateFirmwareEnabled)
                && e.PropertyName != nameof(HasAvailableReaderAddress) && e.PropertyName != nameof(HasAvailableInputAddress) && e.PropertyName != nameof(IsOsdpReaderHidden)
                && e.PropertyName != nameof(IsReaderHidden) && e.PropertyName != nameof(UsedAddresses) && e.PropertyName != nameof(AvailableAddresses)
                && e.PropertyName != nameof(Peripherals) && e.PropertyName != nameof(Peripherals) && e.PropertyName != nameof(DownstreamsForController)
                && e.PropertyName != nameof(HasDecIPReaders) && e.PropertyName != nameof(ShowElevatorDropdowns) && e.PropertyName != nameof(Readers)
                && e.PropertyName != nameof(IsOsdpReaderHidden) && e.PropertyName != nameof(HasAvailableOutputAddress))
            {
                base.OnPropertyChanged(sender, e);
            }

            if (e.PropertyName == nameof(CommonName))
            {
                // Keeps the tab caption in step with the name, falling back to New_Downstream when
                // the name is blank or whitespace.
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_Downstream;
            }
        }

        /// <summary>
        /// Searches the folder for downstreams of the same family and marks the MAC address as
        /// taken if another key already uses it. The comparison is exact string equality. Example:
        /// another Rim2EInfo with an identical MacAddress and a different key sets
        /// IsMacAddressAvailable to false.
        /// </summary>
        private async Task ValidateMacAddress()
        {
            // An empty MAC address skips the search and leaves IsMacAddressAvailable unchanged.
            // GetErrors reports the empty value as a format error instead.
            if (IsMr51E && !string.IsNullOrEmpty(MacAddress))
            {
                var downstreams = (await GlobalContext.Client.SearchAsync(Folder, "type:Downstream")).OfType<Mr51EInfo>();
                IsMacAddressAvailable = !downstreams.Any(x => x.MacAddress == MacAddress && x.Key != Key);
            }

            if (IsRim2e && !string.IsNullOrEmpty(MacAddress))
            {
                var downstreams = (await GlobalContext.Client.SearchAsync(Folder, "type:Downstream")).OfType<Rim2EInfo>();
                IsMacAddressAvailable = !downstreams.Any(x => x.MacAddress == MacAddress && x.Key != Key);
            } 
            else if (IsAc1)
            {
                var g1Downstreams = (await GlobalContext.Client.SearchAsync(Folder, "type:Downstream")).OfType<Ac_1Info>();
                IsMacAddressAvailable = !g1Downstreams.Any(x => x.MacAddress == MacAddress && x.Key != Key);

                if (IsMacAddressAvailable)
                {
                    var g2Downstreams = (await GlobalContext.Client.SearchAsync(Folder, "type:Downstream")).OfType<Ac_1PInfo>();
                    IsMacAddressAvailable = !g2Downstreams.Any(x => x.MacAddress == MacAddress && x.Key != Key);
                }
            }
        }

        /// <summary>
        /// Rebuilds the reader buttons from a fresh peripheral fetch and then raises
        /// IsViewReaderBarItemsAdded. It only does this for a saved item.
        /// </summary>
        private async Task LoadButtons()
        {
            try
            {
                if (Item.Key != null)
                {
                    ViewReaderBarItems.Clear();
                    foreach (DorveviaReaderInfo reader in (await GlobalContext.Client.GetPeripheralsForDownstreamAsync(Item)).OfType<DorveviaReaderInfo>())
                    {
                        ViewReaderBarItems.Add(new BarItem()
                        {
                            Content = reader.CommonName,
                            Glyph = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/reader.png")),
                            Command = new DelegateCommand(() => { ViewReader(reader); })
                        });
                    }
                    RaisePropertyChanged(() => IsViewReaderBarItemsAdded);
                }
            }
            catch (Exception ex)
            {
                // Before initialization the error propagates to the async Initialize, which shows
                // it and closes the window. Afterwards it is only passed to HandleException.
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(DownstreamViewModel), nameof(LoadButtons));
            }
        }

        /// <summary>
        /// Recomputes which reader, input and output slots are free from the saved downstream's
        /// peripherals. Each flag is true when any index in 0 to Max minus 1 is unused.
        /// </summary>
        private async Task LoadUsedAddresses()
        {
            try
            {
                if (Item.Key != null)
                {
                    Peripherals = (await GlobalContext.Client.GetPeripheralsForDownstreamAsync(Item)).ToList();
                    // Finds the first reader key linked as "Slave" and the first linked as
                    // "Secondary Reader". Readers with those keys do not count as occupying a slot
                    // in the general reader check below.
                    string secondaryReaderKey = Peripherals.OfType<DorveviaReaderInfo>().Where(x => x.ObjectLinks.Any(y => y.Relation == "Slave")).Select(a => a.ObjectLinks.FirstOrDefault(b => b.Relation == "Slave").LinkedObjectKey).FirstOrDefault();
                    string alternateReaderKey = Peripherals.OfType<DorveviaReaderInfo>().Where(x => x.ObjectLinks.Any(y => y.Relation == "Secondary Reader")).Select(a => a.ObjectLinks.FirstOrDefault(b => b.Relation == "Secondary Reader").LinkedObjectKey).FirstOrDefault();
                    RaisePropertiesChanged(nameof(IsOsdpReaderHidden), nameof(IsReaderHidden));

                    HardwareMappingModel hardwaremap = GlobalContext.GetHardwareMappingForDownstream(Item);
                    // Example: MaxReaders 2 and readers at SioIndex 0 and 1, where the reader at 1
                    // is another reader's Slave target. Index 1 then counts as free, so the result
                    // is true.
                    HasAvailableReaderAddress = Enumerable.Range(0, hardwaremap.MaxReaders).Except(Peripherals.OfType<DorveviaReaderInfo>().Where(y => y.Key != secondaryReaderKey && y.Key != alternateReaderKey).Select(x => x.SioIndex)).Any();
                    HasAvailableInputAddress = Enumerable.Range(0, hardwaremap.MaxInputs).Except(Peripherals.OfType<DorveviaInputInfo>().Select(x => x.SioIndex)).Any();
                    HasAvailableOutputAddress = Enumerable.Range(0, hardwaremap.MaxOutputs).Except(Peripherals.OfType<DorveviaOutputInfo>().Select(x => x.SioIndex)).Any();

                    // Type-specific rules replace the general result and add fixed reserved
                    // indices. These recalculations do not exclude the linked readers.
                    if (Item is AperioHubInfo || Item is AperioHub40Info || Item is AperioHubGen5Info)
                    {
                        // Input indices 2, 5, 8 and so on up to 23 are never offered on the hub
                        // types, even when empty.
                        HasAvailableInputAddress = Enumerable.Range(0, hardwaremap.MaxInputs).Except(Peripherals.OfType<DorveviaInputInfo>().Select(x => x.SioIndex)).Except(new int[] { 2, 5, 8, 11, 14, 17, 20, 23 }).Any();
                    }
                    else if (Item is Ep1501OnBoardInfo)
                    {
                        HasAvailableReaderAddress = Enumerable.Range(0, hardwaremap.MaxReaders).Except(Peripherals.OfType<DorveviaReaderInfo>().Select(x => x.SioIndex)).Except(new int[] { 1 }).Any();
                    }
                    else if (Item is Rim2EInfo)
                    {
                        // Example: MaxReaders 4 with readers at 0 and 1. Removing the used {0,1}
                        // and the reserved {2,3} leaves nothing, so the result is false.
                        HasAvailableReaderAddress = Enumerable.Range(0, hardwaremap.MaxReaders).Except(Peripherals.OfType<DorveviaReaderInfo>().Select(x => x.SioIndex)).Except(new int[] { 2, 3 }).Any();
                    }
                    else if (Item is Mr52Info mr52 && GlobalContext.IsSeries3(mr52) || Item is Pro42R2Info)
                    {
                        HasAvailableReaderAddress = Enumerable.Range(0, hardwaremap.MaxReaders).Except(Peripherals.OfType<DorveviaReaderInfo>().Select(x => x.SioIndex)).Except(new int[] { 2, 3 }).Any();
                    }
                    // Raised explicitly because the availability getters also depend on
                    // IsDownstreamAdded, which changes after a first save.
                    RefreshProperties();
                }
            }
            catch (Exception ex)
            {
                // Same pattern as in LoadButtons: rethrown while initializing, otherwise only
                // handled.
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(DownstreamViewModel), nameof(LoadUsedAddresses));
            }
        }

        /// <summary>
        /// Loads the sibling downstreams. On the first load only, it also seeds the assigned link
        /// keys from the item's ObjectLinks.
        /// </summary>
        private async Task LoadDownstreamsForController()
        {
            try
            {
                IEnumerable<DownstreamInfo> downstreams = await GlobalContext.Client.GetDownstreamForControllerAsync(Controller);
                // The current item is excluded by key, so a downstream cannot be offered as its
                // own next link.
                DownstreamsForController = new ObservableCollection<DorveviaDownstreamInfo>(downstreams.Where(x => x.Key != Item.Key).OfType<DorveviaDownstreamInfo>());

                // Limiting this to the first load keeps reloads triggered by later messages from
                // overwriting links the user has picked but not yet saved.
                if (!IsInitialized && Item.ObjectLinks != null)
                {
                    // SingleOrDefault throws if two links share the relation. Before
                    // initialization that error aborts opening the window.
                    ObjectLinkItem objectLinkInput = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "NextInputDownstream");
                    if(objectLinkInput != null)
                    {
                        AssignedNextElevatorDownstreamInputKey = objectLinkInput.LinkedObjectKey;
                    }

                    ObjectLinkItem objectLinkOutput = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "NextOutputDownstream");
                    if(objectLinkOutput != null)
                    {
                        AssignedNextElevatorDownstreamOutputKey = objectLinkOutput.LinkedObjectKey;
                    }
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(DownstreamViewModel), nameof(LoadDownstreamsForController));
            }
        }

        /// <summary>
        /// Only runs when Create received no definition. It picks the controller's port definition
        /// whose DriverNumber matches the item. The result is null when there is no match, and more
        /// than one match throws.
        /// </summary>
        private async Task LoadCommunicationPortDefinitions()
        {
            try
            {
                if (CommunicationPortDefinition == null)
                {
                    IEnumerable<CommunicationPortDefinitionItem> results = await GlobalContext.Client.GetCommunicationPortDefinitionsAsync(Controller);
                    CommunicationPortDefinition = results.SingleOrDefault(x => x.DriverNumber == Item.DriverNumber);

                    RaisePropertyChanged(() => CommPort);
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(DownstreamViewModel), nameof(LoadCommunicationPortDefinitions));
            }
        }

        /// <summary>
        /// Re-raises the flags that depend on IsDownstreamAdded, so they update when the key or the
        /// peripherals change.
        /// </summary>
        private void RefreshProperties()
        {
            RaisePropertyChanged(() => IsDownstreamAdded);
            RaisePropertyChanged(() => IsUpdateFirmwareEnabled);
            RaisePropertyChanged(() => HasAvailableReaderAddress);
            RaisePropertyChanged(() => HasAvailableInputAddress);
            RaisePropertyChanged(() => HasAvailableOutputAddress);
        }

        /// <summary>
        /// The Add methods send a ShowDocumentRequest with a null key, so a new document is
        /// requested. The factory builds the child editor for this downstream. AddReader passes
        /// null as the reader type, while AddOsdpReader and AddLeReader pass a specific one.
        /// </summary>
        public void AddReader()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = null,
                ViewModelFactory = async () => await ReaderViewModel.Create(Folder, Item, null, null, null, ReaderViewModel.Tab.Default)
            });
        }

        /// <summary>
        /// Same as AddReader, but fixes the reader type to OsdpReaderInfo.
        /// </summary>
        public void AddOsdpReader()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = null,
                ViewModelFactory = async () => await ReaderViewModel.Create(Folder, Item, null, null, typeof(OsdpReaderInfo), ReaderViewModel.Tab.Default)
            });
        }

        /// <summary>
        /// Same as AddReader, but fixes the reader type to LeReaderInfo.
        /// </summary>
        public void AddLeReader()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = null,
                ViewModelFactory = async () => await ReaderViewModel.Create(Folder, Item, null, null, typeof(LeReaderInfo), ReaderViewModel.Tab.Default)
            });
        }

        /// <summary>
        /// Opens a new input editor attached to this downstream.
        /// </summary>
        public void AddInput()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = null,
                ViewModelFactory = async () => await InputViewModel.Create(Folder, Item, null)
            });
        }

        /// <summary>
        /// Opens a new output editor attached to this downstream.
        /// </summary>
        public void AddOutput()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = null,
                ViewModelFactory = async () => await OutputViewModel.Create(Folder, Item, null)
            });
        }

        /// <summary>
        /// Unlike the Add methods, it passes the reader's key with the request, together with the
        /// existing reader object.
        /// </summary>
        public void ViewReader(DorveviaReaderInfo reader)
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = reader.Key,
                ViewModelFactory = async () => await ReaderViewModel.Create(Folder, Item, reader, null, null, ReaderViewModel.Tab.Default)
            });
        }

        /// <summary>
        /// Publishes an update-downstream command linked to the controller and this downstream.
        /// Only when the version is empty and the type is not Pim400Info or Ad300_RsdInfo is the
        /// user asked for a series. Cancel sends nothing, series 3 sends a payload flagged series3,
        /// and any other choice falls through to the plain payload.
        /// </summary>
        public async Task UpdateFirmware()
        {
            if (!(Item is Pim400Info) && !(Item is Ad300_RsdInfo) && string.IsNullOrEmpty(Version))
            {
                SelectSeriesViewModel svm = SelectSeriesViewModel.ShowDialog();

                if (svm.IsCanceled)
                {
                    return;
                } 
                else if (svm.Series3)
                {
                    await GlobalContext.Client.PublishEventAsync(
                        Folder,
                        "DorveviaCommands",
                        new MonikerItem
                        {
                            Namespace = "DorveviaServiceCommands",
                            Nickname = "dorvevia:command-updateDownstream"
                        },
                        DateTime.UtcNow,
                        new { series3 = true, downstream = Item, downstreamKey = Item.Key, controller = Controller, controllerKey = Controller.Key },
                        new[] { Controller.AsObjectLink("Controller"), Item.AsObjectLink("Downstream") });

                    return;
                }
            }

            await GlobalContext.Client.PublishEventAsync(
                Folder,
                "DorveviaCommands",
                new MonikerItem
                {
                    Namespace = "DorveviaServiceCommands",
                    Nickname = "dorvevia:command-updateDownstream"
                },
                DateTime.UtcNow,
                new { downstream = Item, downstreamKey = Item.Key, controller = Controller, controllerKey = Controller.Key },
                new[] { Controller.AsObjectLink("Controller"), Item.AsObjectLink("Downstream") });
        }

        /// <summary>
        /// MAC uniqueness is checked first because it needs an async search, while GetErrors is
        /// synchronous and only reads the cached IsMacAddressAvailable.
        /// </summary>
        public override async Task Saving()
        {
            try
            {
                await ValidateMacAddress();

                // Setting this raises change notifications for every validated property, so bound
                // editors query GetErrors and show their messages. HasErrors then reads the same
                // checks.
                IsSubmitting = true;
                if (!HasErrors)
                {
                    if (IsDirty)
                    {
                        // An empty Href marks an item that has not been saved. Adding returns the
                        // stored item with its new key, which LoadUsedAddresses needs before it
                        // can fetch peripherals.
                        if (string.IsNullOrEmpty(Href))
                        {
                            Item = await GlobalContext.Client.AddDownstreamToController(Controller, Item);
                            await LoadUsedAddresses();

                            // The active port is set from the port definition only when the
                            // downstream is first added. Later updates leave it alone.
                            await GlobalContext.Client.SetActivePortAsync((Controller as DorveviaControllerInfo), new ActivePortItem() { DriverNumber = CommunicationPortDefinition.DriverNumber });
                        }
                        else
                        {
                            await GlobalContext.Client.UpdateDownstreamAsync(Item);
                        }

                        // A chosen key adds a link to that sibling, provided it is still in
                        // DownstreamsForController. A null key removes any NextInputDownstream
                        // link the item already has.
                        if (AssignedNextElevatorDownstreamInputKey != null)
                        {
                            DorveviaDownstreamInfo downstreamAttachedInput = DownstreamsForController.SingleOrDefault(x => x.Key == AssignedNextElevatorDownstreamInputKey);
                            if (downstreamAttachedInput != null)
                            {
                                await GlobalContext.Client.AddNextInputDownstreamAsync(Item, downstreamAttachedInput);
                            }
                        }
                        else if (Item.ObjectLinks.Any(x => x.Relation == "NextInputDownstream"))
                        {
                            DorveviaDownstreamInfo downstreamAttachedInput = DownstreamsForController.SingleOrDefault(x => x.Key == Item.ObjectLinks.Single(y => y.Relation == "NextInputDownstream").LinkedObjectKey);
                            if (downstreamAttachedInput != null)
                            {
                                await GlobalContext.Client.RemoveNextInputDownstreamAsync(Item, downstreamAttachedInput);
                            }
                        }

                        // Mirrors the input link handling for NextOutputDownstream.
                        if (AssignedNextElevatorDownstreamOutputKey != null)
                        {
                            DorveviaDownstreamInfo downstreamAttachedInput = DownstreamsForController.SingleOrDefault(x => x.Key == AssignedNextElevatorDownstreamOutputKey);
                            if (downstreamAttachedInput != null)
                            {
                                await GlobalContext.Client.AddNextOutputDownstreamAsync(Item, downstreamAttachedInput);
                            }
                        }
                        else if (Item.ObjectLinks.Any(x => x.Relation == "NextOutputDownstream"))
                        {
                            DorveviaDownstreamInfo downstreamAttachedInput = DownstreamsForController.SingleOrDefault(x => x.Key == Item.ObjectLinks.Single(y => y.Relation == "NextOutputDownstream").LinkedObjectKey);
                            if (downstreamAttachedInput != null)
                            {
                                await GlobalContext.Client.RemoveNextOutputDownstreamAsync(Item, downstreamAttachedInput);
                            }
                        }

                        // The item is reloaded whenever a link was set or an existing one may have
                        // been removed, so ObjectLinks match the server before the next save
                        // compares them.
                        if (AssignedNextElevatorDownstreamInputKey != null || AssignedNextElevatorDownstreamOutputKey != null || (AssignedNextElevatorDownstreamInputKey == null && Item.ObjectLinks.Any(x => x.Relation == "NextInputDownstream")) || (AssignedNextElevatorDownstreamOutputKey == null && Item.ObjectLinks.Any(x => x.Relation == "NextOutputDownstream")))
                        {
                            await LoadItem();
                        }

                        IsDirty = false;

                        // Sibling windows on the same controller match this message in their
                        // constructor handler and reload their sibling lists.
                        Messenger.Default.Send<RefreshRequired>(new RefreshRequired()
                        {
                            FolderKey = Folder.Key,
                            ItemKey = Item.Key,
                            ParentKey = Controller.Key,
                            ForType = typeof(DownstreamInfo),
                            CommonName = Item.CommonName,
                            Object = CommunicationPortDefinition
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalContext.DisplayError(nameof(DownstreamViewModel), nameof(Saving), ex);
            }
        }

        /// <summary>
        /// Replaces the incoming action with its own delete routine before handing it to
        /// base.Delete. The async lambda catches its own errors and shows them in a message box.
        /// </summary>
        public override void Delete(Action action)
        {
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteDownstreamAsync(Item);
                    // Warns the user when any open reader, input or output window belongs to this
                    // downstream.
                    if (((MainViewModel)GlobalContext.MainView.DataContext).Workspaces.Any(x => (x is ReaderViewModel y && y.Downstream.Key == Key) || (x is InputViewModel z && z.Downstream.Key == Key) || (x is OutputViewModel o && o.Downstream.Key == Key)))
                    {
                        DXMessageBox.Show(Resources.All_hardware_windows_associated_with_this_downstream_will_now_close, Resources.Downstream_Deleted, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    // Sent with Action "Delete" and the port definition so listeners can tell a
                    // removal from an edit.
                    Messenger.Default.Send(new RefreshRequired()
                    {
                        FolderKey = Folder.Key,
                        ItemKey = Item.Key,
                        ParentKey = Controller.Key,
                        ForType = typeof(DownstreamInfo),
                        Object = CommunicationPortDefinition,
                        Action = "Delete"
                    });
                    // A second message, typed for readers, for listeners that track reader lists
                    // under this controller.
                    Messenger.Default.Send(new RefreshRequired()
                    {
                        FolderKey = Folder.Key,
                        ItemKey = Item.Key,
                        ParentKey = Controller.Key,
                        ForType = typeof(DorveviaReaderInfo)
                    });
                    Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(DownstreamViewModel), nameof(Delete)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                }
            };
            base.Delete(action);
        }

        #region Validation

        /// <summary>
        /// Besides storing the flag, the setter re-raises every property that GetErrors checks,
        /// because validation refreshes through change notifications.
        /// </summary>
        public bool IsSubmitting 
        {
            get => isSubmitting; 
            set 
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => PanelAddress);
                RaisePropertyChanged(() => MacAddress);
                RaisePropertyChanged(() => IpAddress);
                RaisePropertyChanged(() => Username);
                RaisePropertyChanged(() => Password);
                RaisePropertyChanged(() => HostName);
                RaisePropertyChanged(() => Port);
            }
        }

        /// <summary>
        /// Returns a one-element array with the first failing rule, or null. A null propertyName
        /// runs the rules in order and stops at the first failure. Before IsSubmitting is set every
        /// rule passes.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting)
                {
                    if (string.IsNullOrEmpty(CommonName))
                    {
                        return new string[] { Resources.Please_enter_a_display_name };
                    }
                }
            }

            if (propertyName == null || propertyName == nameof(PanelAddress))
            {
                if (IsSubmitting)
                {
                    // The panel address must be 0 to 31 inclusive; for example, 32 or minus 1
                    // fail.
                    if (PanelAddress < 0 || PanelAddress > 31)
                    {
                        return new string[] { Resources.Please_enter_a_value_between_0_to_31 };
                    }
                }
            }

            // Under DHCP, a valid MAC address or a non-empty host name satisfies an Mr51E or Rim2E
            // device.
            if (AddressingMode == AddressingModes.DHCP)
            {
                if (propertyName == null || propertyName == nameof(MacAddress) || propertyName == nameof(HostName))
                {
                    if (IsSubmitting)
                    {
                        if ((IsMr51E && IsMacAddressEnabled) || (IsRim2e && IsMacAddressEnabled))
                        {
                            // The pattern needs six pairs of uppercase hex digits joined by
                            // colons. Lowercase digits or dashes fail.
                            if (string.IsNullOrEmpty(MacAddress) || !(Regex.IsMatch(MacAddress, @"^([0-9A-F]{2}[:]){5}([0-9A-F]{2})$")))
                            {
                                if (string.IsNullOrEmpty(HostName))
                                {
                                    return new string[] { Resources.Must_enter_a_valid_hostname_or_mac_Address };
                                }
                            }
                        }
                    }
                    // This return ends the call for MacAddress, HostName and a null propertyName
                    // whenever AddressingMode reads DHCP. In those cases the MAC format,
                    // duplicate, IP, username and password rules below are not evaluated,
                    // including by HasErrors.
                    return null;
                }
            }

            if (propertyName == null || propertyName == nameof(MacAddress))
            {
                if (IsSubmitting)
                {
                    // Format is checked before availability, so a badly formed address reports a
                    // format error even if it is also a duplicate.
                    if ((IsMr51E && IsMacAddressEnabled) || (IsRim2e && IsMacAddressEnabled) || IsAc1)
                    {
                        if (string.IsNullOrEmpty(MacAddress) || !(Regex.IsMatch(MacAddress, @"^([0-9A-F]{2}[:]){5}([0-9A-F]{2})$")))
                        {
                            return new string[] { Resources.The_value_entered_does_not_appear_to_be_a_valid_mac_address };
                        }
                    }
                }
                if (IsSubmitting)
                {
                    if ((IsMr51E && IsMacAddressEnabled) || (IsRim2e && IsMacAddressEnabled) || IsAc1)
                    {
                        if (!IsMacAddressAvailable)
                        {
                            return new string[] { Resources.Mac_address_is_not_available };
                        }
                    }
                }
            }

            if (propertyName == null || propertyName == nameof(IpAddress))
            {
                if (IsSubmitting)
                {
                    // Every octet must be 0 to 255 with no leading zero, so an octet of "01" or
                    // "256" fails. The rule applies only to the listed device types, and only
                    // where their IP field is enabled.
                    if ((IsAperiohub40 || (IsMr51E && IsIpAddressEnabled) || (IsRim2e && IsIpAddressEnabled) || IsFnNl4 || IsKone)
                        && (string.IsNullOrEmpty(IpAddress) || !(Regex.IsMatch(IpAddress, @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$"))))
                    {
                        return new string[] { Resources.The_value_entered_does_not_appear_to_be_a_valid_ip_address };
                    }
                }
            }

            if (propertyName == null || propertyName == nameof(Username))
            {
                if (IsSubmitting)
                {
                    // The username and password rules apply only to FnNl4Info items.
                    if (IsFnNl4 && string.IsNullOrEmpty(Username))
                    {
                        return new string[] { Resources.Username_is_a_required_field };
                    }
                }
            }

            if (propertyName == null || propertyName == nameof(Password))
            {
                if (IsSubmitting)
                {
                    if (IsFnNl4 && string.IsNullOrEmpty(Password))
                    {
                        return new string[] { Resources.Password_is_a_required_field };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Runs every rule through GetErrors(null), so it follows the same ordering and the same
        /// DHCP return.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;
        
        /// <summary>
        /// Part of INotifyDataErrorInfo; it is raised only through RaiseErrorsChanged.
        /// </summary>
        public event EventHandler<System.ComponentModel.DataErrorsChangedEventArgs> ErrorsChanged;
        private void RaiseErrorsChanged(string propertyName) { ErrorsChanged?.Invoke(this, new System.ComponentModel.DataErrorsChangedEventArgs(propertyName)); }

        #endregion
    }
}
