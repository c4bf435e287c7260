/*
 * Builds and maintains the editing view model for a single controller document. The constructor
 * picks a default time zone and subscribes to refresh messages. The static Create methods wrap the
 * model in a DevExpress POCO proxy and set its caption and folder. The async Initialize override
 * then loads the item and its related lists in parallel, runs the dependent loaders in a fixed
 * order, attaches collection handlers and clears the dirty flag. Later RefreshRequired messages
 * reload only the lists that the changed item type affects. The two property-change overrides
 * decide which changes reach the base handling.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Properties = Lanmerel.Keep.Windows.Properties;
using System.Collections.ObjectModel;
using Lanmerel.Keep.WebApi.Wrapper;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    public partial class ControllerViewModel : DocumentViewModel<DorveviaControllerInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Filled by LoadOemCode from the item's "OEM Code" metadata and trimmed; it can end up
        /// null when that metadata has no OEMCode value.
        /// </summary>
        public virtual string OemCode { get; set; } = "";

        /// <summary>
        /// Set only by ValidateMacAddress from the server's answer, and left unchanged when the MAC
        /// address is empty.
        /// </summary>
        private bool IsMacAddressAvailable { get; set; } = true;

        /// <summary>
        /// Its property name is on the OnPropertyChanged skip list, so replacing the collection
        /// does not reach the base property handling.
        /// </summary>
        public virtual ObservableCollection<ControllerViewModel.DispatchSettings> Settings { get; set; } = new ObservableCollection<ControllerViewModel.DispatchSettings>();

        /// <summary>
        /// Maps localized display text to a POSIX TZ rule string, in which offsets are written
        /// west-positive. For example, "EST5EDT,M3.2.0/2,M11.1.0/2" means standard time 5 hours
        /// behind UTC, with daylight time from the 2nd Sunday of March to the 1st Sunday of
        /// November at 02:00. Keys come from resources, so two resources with identical text would
        /// make this initializer throw on the duplicate key.
        /// </summary>
        public virtual Dictionary<string, string> TimeZones { get; set; } = new Dictionary<string, string>
        {
            {
                Properties.Resources.UTC_12_00_Baker_Island_Intl_Date_Line_West,
                "UTC12"
            },
            {
                Properties.Resources.UTC_11_00_Midway_Islands_Samoa_Niue,
                "UTC11"
            },
            {
                Properties.Resources.UTC_10_00_Cook_Islands,
                "UTC10"
            },
            {
                Properties.Resources.UTC_10_00_Hawaii,
                "HST10"
            },
            {
                Properties.Resources.UTC_10_00_Hawaii_Aleutian,
                "HAST10HADT,M3.2.0/2,M11.1.0/2"
            },
            {
                Properties.Resources.UTC_09_30_Marquesas_Islands,
                "UTC9:30"
            },
            {
                Properties.Resources.UTC_09_00_Gambier_Islands,
                "UTC9"
            },
            {
                Properties.Resources.UTC_09_00_Alaska,
                "AKST9AKDT,M3.2.0/2,M11.1.0/2"
            },
            {
                Properties.Resources.UTC_08_00_Pitcairn_Islands,
                "UTC8"
            },
            {
                Properties.Resources.UTC_08_00_Pacific_Time,
                "PST8PDT,M3.2.0/2,M11.1.0/2"
            },
            {
                Properties.Resources.UTC_07_00_Arizona,
                "UTC7"
            },
            {
                Properties.Resources.UTC_07_00_Mountain_Time,
                "MST7MDT,M3.2.0/2,M11.1.0/2"
            },
            {
                Properties.Resources.UTC_06_00_Belize_Costa_Rica_Easter_Island,
                "UTC6"
            },
            {
                Properties.Resources.UTC_06_00_Mexico,
                "CST6CDT,M4.1.0/2,M10.5.0/2"
            },
            {
                Properties.Resources.UTC_06_00_Central_Time,
                "CST6CDT,M3.2.0/2,M11.1.0/2"
            },
            {
                Properties.Resources.UTC_06_00_Saskatchewan,
                "CST6"
            },
            {
                Properties.Resources.UTC_05_00_Colombia_Panama,
                "UTC5"
            },
            {
                Properties.Resources.UTC_05_00_Eastern_Time,
                "EST5EDT,M3.2.0/2,M11.1.0/2"
            },
            {
                Properties.Resources.UTC_04_30_Venezuela,
                "VET4:30"
            },
            {
                Properties.Resources.UTC_04_00_Aruba_Bermuda_Guyana_Puerto_Rico,
                "UTC4"
            },
            {
                Properties.Resources.UTC_04_00_Bolivia,
                "BOT4"
            },
            {
                Properties.Resources.UTC_04_00_Atlantic_Time,
                "AST4ADT,M3.2.0/2,M11.1.0/2"
            },
            {
                Properties.Resources.UTC_04_00_Brazil_West_Amazonas,
                "AMT4"
            },
            {
                Properties.Resources.UTC_04_00_Brazil_West_Cuiaba,
                "AMT4AMST,M10.3.0/0,M2.3.0/0"
            },
            {
                Properties.Resources.UTC_03_30_Newfoundland,
                "NST3:30NDT,M3.2.0/0:01,M11.1.0/0:01"
            },
            {
                Properties.Resources.UTC_03_00_French_Guiana_Suriname,
                "UTC3"
            },
            {
                Properties.Resources.UTC_03_00_Greenland_Central_Godthab,
                "WGT3WGST,M3.5.6/22,M10.5.6/23"
            },
            {
                Properties.Resources.UTC_03_00_Brazil_East_Bahia,
                "BRT3"
            },
            {
                Properties.Resources.UTC_03_00_Brazil_East_Rio_de_Janeiro,
                "BRT3BRST,M10.3.0/0,M2.3.0/0"
            },
            {
                Properties.Resources.UTC_02_00_Mid_Atlantic,
                "UTC2"
            },
            {
                Properties.Resources.UTC_02_00_Brazil_Fernando_de_Noronha,
                "FNT2"
            },
            {
                Properties.Resources.UTC_01_00_Cape_Verde,
                "UTC1"
            },
            {
                Properties.Resources.UTC_01_00_Azores,
                "AZOT1AZOST,M3.5.0/0,M10.5.0/1"
            },
            {
                Properties.Resources.UTC_01_00_Greenland_East_Scoresbysund,
                "EGT1EGST,M3.5.0/0,M10.5.0/1"
            },
            {
                Properties.Resources.UTC_Coordinated_Universal_Time,
                "UTC0"
            },
            {
                Properties.Resources.UTC_England,
                "GMT0BST,M3.5.0/1,M10.5.0/2"
            },
            {
                Properties.Resources.UTC_01_00_Algeria_Angola_Nigeria,
                "UTC-1"
            },
            {
                Properties.Resources.UTC_01_00_France_Germany_Italy_Poland_Sweden,
                "CET-1CEST,M3.5.0/2,M10.5.0/3"
            },
            {
                Properties.Resources.UTC_02_00_Congo_South_Africa,
                "UTC-2"
            },
            {
                Properties.Resources.UTC_02_00_Finland_Greece_Latvia_Turkey_Ukraine,
                "EET-2EEST,M3.5.0/3,M10.5.0/4"
            },
            {
                Properties.Resources.UTC_02_00_Russia_Zone_1_Kaliningrad,
                "EET-2EEST,M3.5.0/2,M10.5.0/3"
            },
            {
                Properties.Resources.UTC_03_00_Iraq_Kuwait,
                "UTC-3"
            },
            {
                Properties.Resources.UTC_03_00_Jordan,
                "EET-3EEST,M3.5.5/0,M10.5.5/1"
            },
            {
                Properties.Resources.UTC_03_00_Russia_Zone_2_Moscow,
                "MSK-3MSD,M3.5.0/2,M10.5.0/3"
            },
            {
                Properties.Resources.UTC_03_30_Iran,
                "IRST-3:30"
            },
            {
                Properties.Resources.UTC_04_00_Gulf_States_UAE,
                "UTC-4"
            },
            {
                Properties.Resources.UTC_04_00_Armenia,
                "AMT-4AMST,M3.5.0/2,M10.5.0/3"
            },
            {
                Properties.Resources.UTC_04_00_Russia_Zone_3_Samara,
                "SAMT-4SAMST,M3.5.0/2,M10.5.0/3"
            },
            {
                Properties.Resources.UTC_04_30_Afghanistan,
                "AFT-4:30"
            },
            {
                Properties.Resources.UTC_05_00_Maldives_Pakistan,
                "UTC-5"
            },
            {
                Properties.Resources.UTC_05_00_Russia_Zone_4_Yekaterinburg,
                "YEKT-5YEKST,M3.5.0/2,M10.5.0/3"
            },
            {
                Properties.Resources.UTC_05_30_Bombay_Calcutta_Madras_New_Delhi_Sri_Lanka,
                "UTC-5:30"
            },
            {
                Properties.Resources.UTC_05_45_Nepal,
                "NPT-5:45"
            },
            {
                Properties.Resources.UTC_06_00_Bangladesh_Bhutan,
                "UTC-6"
            },
            {
                Properties.Resources.UTC_06_00_Russia_Zone_5_Novosibirsk,
                "NOVT-6NOVST,M3.5.0/2,M10.5.0/3"
            },
            {
                Properties.Resources.UTC_06_30_Cocos_Islands_Myanmar,
                "UTC-6:30"
            },
            {
                Properties.Resources.UTC_07_00_Indonesia_West_Sumatra_Thailand_Vietnam,
                "UTC-7"
            },
            {
                Properties.Resources.UTC_07_00_Russia_Zone_6_Krasnoyarsk,
                "KRAT-7KRAST,M3.5.0/2,M10.5.0/3"
            },
            {
                Properties.Resources.UTC_08_00_Indonesia_Central_Bali_Malaysia_Singapore,
                "UTC-8"
            },
            {
                Properties.Resources.UTC_08_00_China_Hong_Kong_Mongolia_Taiwan,
                "CST-8"
            },
            {
                Properties.Resources.UTC_08_00_Australia_Western_Western_Australia,
                "AWST-8"
            },
            {
                Properties.Resources.UTC_08_00_Russia_Zone_7_Irkutsk,
                "IRKT-8IRKST,M3.5.0/2,M10.5.0/3"
            },
            {
                Properties.Resources.UTC_09_00_Indonesia_East_Papua_Japan_Korea,
                "UTC-9"
            },
            {
                Properties.Resources.UTC_09_00_Russia_Zone_8_Yakutsk,
                "YAKT-9YAKST,M3.5.0/2,M10.5.0/3"
            },
            {
                Properties.Resources.UTC_09_30_Australia_Central_Northern_Territory,
                "ACST-9:30"
            },
            {
                Properties.Resources.UTC_09_30_Australia_Central_South_Australia,
                "ACST-9:30ACDT,M10.1.0/2,M4.1.0/3"
            },
            {
                Properties.Resources.UTC_10_00_Guam_Micronesia_West_Papua_New_Guinea,
                "UTC-10"
            },
            {
                Properties.Resources.UTC_10_00_Russia_Zone_9_Vladivostok,
                "VLAT-10VLAST,M3.5.0/2,M10.5.0/3"
            },
            {
                Properties.Resources.UTC_10_00_Australia_Eastern_New_South_Wales,
                "AEST-10AEDT,M10.1.0/2,M4.1.0/3"
            },
            {
                Properties.Resources.UTC_10_00_Australia_Eastern_Queensland,
                "AEST-10"
            },
            {
                Properties.Resources.UTC_10_30_Lord_Howe_Island,
                "LHST-10:30LHDT-11,M10.1.0/2,M4.1.0/2"
            },
            {
                Properties.Resources.UTC_11_00_Micronesia_West_Solomon_Islands_Vanuatu,
                "UTC-11"
            },
            {
                Properties.Resources.UTC_11_00_Russia_Zone_10_Magadan,
                "MAGT-11MAGST,M3.5.0/2,M10.5.0/3"
            },
            {
                Properties.Resources.UTC_11_30_Norfolk_Island,
                "NFT-11:30"
            },
            {
                Properties.Resources.UTC_12_00_Fiji_Marshall_Islands_Intl_Date_Line_East,
                "UTC-12"
            },
            {
                Properties.Resources.UTC_12_00_Russia_Zone_11_Kamchatka,
                "PETT-12PETST,M3.5.0/2,M10.5.0/3"
            },
            {
                Properties.Resources.UTC_12_00_New_Zealand,
                "NZST-12NZDT,M9.5.0/2,M4.1.0/3"
            },
            {
                Properties.Resources.UTC_12_45_Chatham_Island,
                "CHAST-12:45CHADT,M9.5.0/2,M4.1.0/3"
            },
            {
                Properties.Resources.UTC_13_00_Tonga_Phoenix_Islands,
                "UTC-13"
            },
            {
                Properties.Resources.UTC_14_00_Christmas_Island,
                "UTC-14"
            }
        };

        /// <summary>
        /// Holds the bar items for the add-downstream menu.
        /// </summary>
        public virtual ObservableCollection<BarItem> AddDownstreamBarItems { get; set; } = new ObservableCollection<BarItem>();

        /// <summary>
        /// Gets a collection-change handler attached in Initialize, so port edits flow through
        /// CollectionChanged only after loading is complete.
        /// </summary>
        public virtual ObservableCollection<PortItemViewModel> Ports { get; set; } = new ObservableCollection<PortItemViewModel>();

        public virtual ObservableCollection<BaseViewModel<ControllerPackage>> ControllerPackages { get; set; } = new ObservableCollection<BaseViewModel<ControllerPackage>>();

        /// <summary>
        /// Reloaded when a downstream refresh message names this controller as the parent. The
        /// refresh handler then checks it to see whether the changed downstream is still assigned
        /// here.
        /// </summary>
        public virtual ObservableCollection<BaseViewModel<DorveviaDownstreamInfo>> AssignedDownstreams { get; set; } = new ObservableCollection<BaseViewModel<DorveviaDownstreamInfo>>();

        /// <summary>
        /// Entries are renamed in place when a refresh message carries a new CommonName for a
        /// matching key, whatever folder the message came from.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> CardFormats { get; set; } = new ObservableCollection<AssociationViewModel>();

        /// <summary>
        /// Observed through CollectionChanged once initialization finishes, and every change there
        /// re-raises IsMaximumCardFormatsReached.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> AssignedCardFormats { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<LocalAreaViewModel> LocalAreas { get; set; } = new ObservableCollection<LocalAreaViewModel>();

        public virtual ObservableCollection<PeripheralViewModel> Peripherals { get; set; } = new ObservableCollection<PeripheralViewModel>();

        public virtual ObservableCollection<InputScannerInfo> CustomResistanceTables { get; set; } = new ObservableCollection<InputScannerInfo>();

        /// <summary>
        /// Replaced as a whole list by LoadCustomForms, which first copies each old item's
        /// CustomData across by ApplicationName.
        /// </summary>
        public virtual IEnumerable<CustomFormItemViewModel> CustomFormItems { get; set; } = new List<CustomFormItemViewModel>();

        /// <summary>
        /// Only items without a time zone get a default, chosen from the local machine's standard
        /// time-zone name. For example, "Pacific Standard Time" gives the PST8PDT rule, and any
        /// name not listed falls back to the Eastern rule.
        /// </summary>
        public ControllerViewModel(DorveviaControllerInfo item) : base(item)
        {
            if (item.TimeZone == null)
            {
                switch (TimeZoneInfo.Local.StandardName)
                {
                    case "Atlantic Standard Time":
                        TimeZone = "AST4ADT,M3.2.0/2,M11.1.0/2";
                        break;
                    case "Central Standard Time":
                        TimeZone = "CST6CDT,M3.2.0/2,M11.1.0/2";
                        break;
                    case "Eastern Standard Time":
                        TimeZone = "EST5EDT,M3.2.0/2,M11.1.0/2";
                        break;
                    case "Mountain Standard Time":
                        TimeZone = "MST7MDT,M3.2.0/2,M11.1.0/2";
                        break;
                    case "Pacific Standard Time":
                        TimeZone = "PST8PDT,M3.2.0/2,M11.1.0/2";
                        break;
                    case "Canada Central Standard Time":
                        TimeZone = "CST6,M3.2.0/2,M11.1.0/2";
                        break;
                    default:
                        TimeZone = "EST5EDT,M3.2.0/2,M11.1.0/2";
                        break;
                }
            }

            // The handler acts only on messages for this document's folder, except for the
            // CommonName rename at the end. Each branch reloads just the lists that depend on the
            // changed type, so unrelated refreshes cost nothing.
            Messenger.Default.Register<RefreshRequired>(this, async (RefreshRequired x) =>
            {
                if (x.FolderKey == Folder.Key)
                {
                    //Downstream
                    if (x.ForType == typeof(DownstreamInfo) && x.ParentKey == Key)
                    {
                        // Assigned downstreams are reloaded before the port definitions, so the
                        // membership check below sees the fresh list.
                        await LoadAssignedDownstreams();
                        await LoadCommunicationPortDefinitions();

                        // A downstream that is no longer assigned to this controller takes its
                        // peripherals with it, so the peripheral list is reloaded in that case.
                        if (!AssignedDownstreams.Any(y => y.Key == x.ItemKey))
                        {
                            await LoadPeripherals();
                        }
                    }
                    // Any reader, input or output change can alter the peripheral list, so each of
                    // those three types triggers a full reload.
                    if (x.ForType == typeof(DorveviaReaderInfo) ||
                        x.ForType == typeof(DorveviaInputInfo) ||
                        x.ForType == typeof(DorveviaOutputInfo))
                    {
                        await LoadPeripherals();
                    }
                    if (x.ForType == typeof(CardFormatInfo))
                    {
                         await LoadCardFormats();
                    }
                    if (x.ForType == typeof(InputScannerInfo))
                    {
                        // Refreshing the resistance tables can set IsDirty. The earlier state is
                        // captured so that a document with no user edits stays clean, while one
                        // that was already dirty keeps its flag.
                        var alreadyDirty = IsDirty;
                        await UpdateResistanceTables();
                        if (!alreadyDirty)
                        {
                            IsDirty = false;
                        }
                    }
                    // Generic refreshes matter only when they carry the "CustomForm" type name;
                    // other generic types are ignored.
                    if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "CustomForm")
                    {
                        await LoadCustomForms();
                    }
                }

                // Runs for messages from any folder. Every card format whose key matches the
                // message gets its displayed name updated without a reload.
                if (x.ItemKey != null && x.CommonName != null)
                {
                    foreach (var ctype in CardFormats.Where(y => y.Key == x.ItemKey))
                    {
                        ctype.CommonName = x.CommonName;
                    }
                }
            });
        }

        /// <summary>
        /// The listed names are UI toggles, loaded collections or status values. Their changes skip
        /// the base handling, while every other property change still goes through it.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "ViewBACNet" &&
                e.PropertyName != "ViewArea" &&
                e.PropertyName != "ViewController" &&
                e.PropertyName != "AssignedDownstreams" &&
                e.PropertyName != "AssignedCardFormats" &&
                e.PropertyName != "CardFormats" &&
                e.PropertyName != "IsMaximumCardFormatsReached" &&
                e.PropertyName != "Version" &&
                e.PropertyName != "Peripherals" &&
                e.PropertyName != "DefaultCommand" &&
                e.PropertyName != "IsUpdating" &&
                e.PropertyName != "CustomResistanceTables" &&
                e.PropertyName != "Settings" &&
                e.PropertyName != "AssignedSetting" &&
                e.PropertyName != "ShowKone" &&
                e.PropertyName != "ShowOtis" &&
                e.PropertyName != "ShowMitsubishi" &&
                e.PropertyName != "ShowThyssenKrump" &&
                e.PropertyName != "CustomFormItems" &&
                e.PropertyName != "HasCustomForm" &&
                e.PropertyName != "IsCustomFormDirty")
            {
                base.OnPropertyChanged(sender, e);
            }

            // Keeps the document caption in step with the name, and a blank or whitespace-only
            // name shows the New_Controller resource text instead.
            if (e.PropertyName == "CommonName")
            {
                Caption = string.IsNullOrWhiteSpace(CommonName) ? Properties.Resources.New_Controller : CommonName;
            }
        }
        /// <summary>
        /// IsMaximumCardFormatsReached is re-raised on every notification, including the ignored
        /// ones below, so the limit indicator always reflects the current assignments.
        /// </summary>
        protected override void CollectionChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => IsMaximumCardFormatsReached);

            // Because && binds tighter than ||, the BaseViewModel<BaseInfo> sender check applies
            // only to CommonName changes. IsBaudRateReadOnly changes are dropped from any sender.
            if (e is PropertyChangedEventArgs eventArgs && (
                eventArgs.PropertyName == "CommonName" && sender is BaseViewModel<BaseInfo> ||
                eventArgs.PropertyName == "IsBaudRateReadOnly"))
            {
                return;
            }

            base.CollectionChanged(sender, e);
        }

        private async Task ValidateMacAddress()
        {
            // A non-empty address is sent to the server together with this controller's Key, and
            // the reply's IsAvailable decides the flag.
            if (!string.IsNullOrEmpty(MacAddress))
            {
                IsMacAddressAvailable = (await GlobalContext.Client.ValidateMacAddress(MacAddress, Key)).IsAvailable;
            }
            else
            {
                // With no MAC address, the controller is marked disabled instead of being checked.
                IsDisabled = true;
            }
        }

        public static Task<ControllerViewModel> Create(FolderInfo folder, Type controllerType)
        {
            // Built through ViewModelSource so the virtual properties get DevExpress change
            // notification. controllerType must be a DorveviaControllerInfo type with a
            // parameterless constructor, or the cast or creation fails.
            var model = ViewModelSource.Create(() => new ControllerViewModel((DorveviaControllerInfo)Activator.CreateInstance(controllerType)));
            model.Initialize(folder, controllerType);
            return Task.FromResult(model);
        }

        /// <summary>
        /// Wraps an existing controller item, for example one loaded from the server, and takes the
        /// document type from its runtime type.
        /// </summary>
        public static Task<ControllerViewModel> Create(FolderInfo folder, DorveviaControllerInfo controller)
        {
            var model = ViewModelSource.Create(() => new ControllerViewModel(controller));
            // The result is already complete when returned; Task.FromResult only gives it the same
            // awaitable shape as other factories.
            model.Initialize(folder, controller.GetType());
            return Task.FromResult(model);
        }

        /// <summary>
        /// Sets the caption, glyph and folder right after construction, before the async Initialize
        /// override runs. The Folder set here is what the refresh handler and the loaders rely on.
        /// Here only a null name falls back to New_Controller, so an empty name shows as empty.
        /// </summary>
        private void Initialize(FolderInfo folder, Type type)
        {
            Caption = CommonName ?? Properties.Resources.New_Controller;
            CaptionImage = new BitmapImage(new Uri(ControlerGlyphPath));
            Folder = folder;
            Type = type;
            ViewController = true;
        }
        /// <summary>
        /// If any step throws, the error is shown in a message box and the document closes. A
        /// loader that catches its own exceptions does not stop the rest of initialization.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                // A new, unsaved controller with BACnet support starts on 47808, the standard
                // BACnet/IP UDP port.
                if (Item.Key == null && HasBACNet)
                {
                    BacnetPort = 47808;
                }
                // These loads run concurrently, and WhenAll waits for all of them. A failure in
                // any one surfaces here and is sent to the catch block.
                await Task.WhenAll(LoadItem(), LoadAssignedDownstreams(), LoadAssignedCardFormats(), LoadCardFormats(), LoadResistanceTables(), LoadLocalAreas(), LoadPeripherals(), LoadCustomForms());
                // Runs only after every concurrent load above has finished, so it works with the
                // loaded item and the loaded resistance tables together.
                LoadAssignedResistanceTables();

                LoadPackages();
                LoadDestinationDispatch();
                LoadOemCode();
                // Awaited after LoadItem so that Item's runtime type and Key are settled when the
                // port definitions are looked up.
                await LoadCommunicationPortDefinitions();
                GlobalContext.SetCustomFormData(Item, CustomFormItems);

                // The handlers are attached only after all loading is done, so filling these
                // collections does not go through CollectionChanged.
                this.AddCollectionChangedEventHandler(AssignedCardFormats);
                this.AddCollectionChangedEventHandler(LocalAreas);
                this.AddCollectionChangedEventHandler(Ports);
                // This runs after LoadOemCode, so the item's own status wins over the false that
                // LoadOemCode may set; a missing status counts as not updating.
                IsUpdating = Item.Status?.IsUpdating ?? false;
                // Loading sets many properties, so the dirty flag is cleared last to open the
                // document in a clean state.
                IsDirty = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ControllerViewModel), nameof(Initialize)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                Close();
            }
        }

        private void LoadOemCode()
        {
            // The listed controller types keep their defaults and skip OEM handling entirely; the
            // comparison is exact, so subclasses of these types are not skipped.
            if (Item.GetType() != typeof(Ax_SscInfo) &&
                Item.GetType() != typeof(M5_ICInfo) &&
                Item.GetType() != typeof(Mp02Info) &&
                Item.GetType() != typeof(Pim400_1501Info) &&
                Item.GetType() != typeof(Pim400Info) &&
                Item.GetType() != typeof(Pro32IcInfo) &&
                Item.GetType() != typeof(Pro42IcInfo) &&
                Item.GetType() != typeof(Pw6k1IcInfo) &&
                Item.GetType() != typeof(MS_ICSInfo))
            {
                // Reads the first metadata entry whose Application is "OEM Code", and a missing
                // Metadata or entry yields null.
                var json = Item?.Metadata?.FirstOrDefault(x => x.Application == "OEM Code")?.Values;
                if (!string.IsNullOrWhiteSpace(json))
                {
                    var templateObject = new { OEMCode = "" };
                    // Deserializes into an anonymous shape so that only OEMCode is read; for
                    // example, {"OEMCode":" 42 "} gives "42".
                    OemCode = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(json, templateObject)?.OEMCode?.ToString()?.Trim();
                }
                // OEM updating is allowed, and IsUpdating cleared, for every non-skipped type,
                // even when no OEM code was found.
                CanUpdateOem = true;
                IsUpdating = false;
            }
        }

        private async Task LoadCustomForms()
        {
            try
            {
                // Without read permission on "Generic", custom forms are neither loaded nor
                // changed, and HasCustomForm keeps its previous value.
                if (GlobalContext.HasReadPermission(new[] { "Generic" }))
                {
                    // Only forms whose editor is the controller editor are kept.
                    var customForms = (await GlobalContext.Client.GetGenericsAsync(Folder, "CustomForm")).Select(x => CustomFormItemViewModel.Create(x)).Where(x => x.Editor == Editor.Controller).ToList();
                    if (CustomFormItems != null)
                    {
                        foreach (var customFormItem in customForms)
                        {
                            // Form data already entered is carried over by ApplicationName, and a
                            // form with no earlier data gets an empty ExpandoObject. If two
                            // existing items share a name, SingleOrDefault throws and the catch
                            // below handles it.
                            customFormItem.CustomData = CustomFormItems.SingleOrDefault(x => x.ApplicationName == customFormItem.ApplicationName)?.CustomData ?? new System.Dynamic.ExpandoObject();
                        }
                    }
                    CustomFormItems = customForms;
                    HasCustomForm = CustomFormItems.Any();

                    // The cast relies on CustomData implementing INotifyPropertyChanged, as
                    // ExpandoObject does.
                    foreach (var customFormItem in CustomFormItems)
                    {
                        ((INotifyPropertyChanged)customFormItem.CustomData).PropertyChanged += (object sender, PropertyChangedEventArgs e) =>
                        {
                            // Changes made before initialization completes, such as while form
                            // data is being applied, do not mark the custom form dirty.
                            if (IsInitialized)
                            {
                                IsCustomFormDirty = true;
                            }
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is handled here and not rethrown, so a custom-form failure never
                // aborts Initialize.
                GlobalContext.HandleException(ex, nameof(ControllerViewModel), nameof(LoadCustomForms));
            }
        }

        private async Task LoadCommunicationPortDefinitions()
        {
            try
            {
                // Definitions are first looked up by the controller's full type name, which works
                // even for a controller that has not been saved yet.
                var results = await GlobalContext.Client.GetCommunicationPortDefinitionsAsync(Item.GetType().FullName);
                CommunicationPortDefinitions = results.OrderBy(x => x.CommonName);
                // An unsaved controller has no Key and so no active ports, and an empty array
                // stands in for the server call.
                ActivePorts = Item.Key == null ? new ActivePortItem[] { } : await GlobalContext.Client.GetActivePortsAsync(Item);
                InitilizeCommunicationPortDefinitions();
            }
            catch
            {
                // Any failure in the type-based lookup falls back to a lookup by the controller
                // instance itself.
                await LoadCommunicationPortDefinitionsByController();
            }
        }

        private async Task LoadCommunicationPortDefinitionsByController()
        {
            try
            {
                // An unsaved controller cannot be looked up by instance, so nothing is loaded and
                // the earlier definitions stay as they were.
                if (Item.Key != null)
                {
                    var results = await GlobalContext.Client.GetCommunicationPortDefinitionsAsync(Item);
                    CommunicationPortDefinitions = results.OrderBy(x => x.CommonName);
                    ActivePorts = Item.Key == null ? new ActivePortItem[] { } : await GlobalContext.Client.GetActivePortsAsync(Item);
                    InitilizeCommunicationPortDefinitions();
                }
            }
            catch (Exception ex)
            {
                // During initialization the error is rethrown, so Initialize's catch shows it and
                // closes the document. Once initialized, a refresh failure is only handled and the
                // document stays open.
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(ControllerViewModel), nameof(LoadCommunicationPortDefinitionsByController));
            }
        }
    }
}
