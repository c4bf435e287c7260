/*
 * View model for one intrusion panel document: it edits the panel's own fields, loads and edits
 * the panel's doors, devices, users, authority levels, skeds, areas, points and outputs, and
 * writes the changes back through GlobalContext.Client. A static Create builds the view model with
 * ViewModelSource, which makes the virtual properties raise change notifications, and then runs
 * the private Initialize to set Folder, Type and the linked service key. The async Initialize
 * override loads every list at once and only afterwards attaches change tracking to the loaded
 * collections. Saving sets IsSubmitting to turn on validation, checks for errors and duplicates,
 * saves the panel, then replays the ChangeTrackers entries as add, update and delete calls and
 * broadcasts RefreshRequired. The same message, received for services or users in this folder,
 * reloads those lists.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using RadioButton = System.Windows.Controls.RadioButton;
using Path = System.IO.Path;
using CheckBox = System.Windows.Controls.CheckBox;
using Button = System.Windows.Controls.Button;
using Microsoft.Win32;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Also acts as its own INotifyDataErrorInfo source: GetErrors, HasErrors and ErrorsChanged
    /// below report panel-level field errors, while each row view model reports its own HasErrors,
    /// which Saving checks separately.
    /// </summary>
    public class IntrusionPanelViewModel : DocumentViewModel<BoschPanelInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Concrete panel class passed to Initialize; stays null until Initialize has run, so
        /// TypeName must not be read before that.
        /// </summary>
        private Type Type { get; set; }
        /// <summary>
        /// Removes every occurrence of "Info" from the class name, so a class named XPanelInfo
        /// shows as XPanel.
        /// </summary>
        public string TypeName { get { return Type.Name.Replace("Info", ""); } }
        /// <summary>
        /// These pass-through properties read and write the matching property of the underlying
        /// panel item through the base class helpers, keyed by the property expression, so the item
        /// itself holds the value.
        /// </summary>
        public string IpAddress { get { return GetItemProperty(() => IpAddress); } set { SetItemProperty(() => IpAddress, value); } }
        public int Port { get { return GetItemProperty(() => Port); } set { SetItemProperty(() => Port, value); } }
        public string PassCode { get { return GetItemProperty(() => PassCode); } set { SetItemProperty(() => PassCode, value); } }
        public string VersionNumber { get { return GetItemProperty(() => VersionNumber); } set { SetItemProperty(() => VersionNumber, value); } }
        public string TimeZone { get { return GetItemProperty(() => TimeZone); } set { SetItemProperty(() => TimeZone, value); } }
        /// <summary>
        /// Every assignment reparses the range text into Users and updates UserCount, so the two
        /// never lag behind the text.
        /// </summary>
        public string UserRange { get { return GetItemProperty(() => UserRange); } set { SetItemProperty(() => UserRange, value); OnUserRangeChanged(); } }
        /// <summary>
        /// Sorted, duplicate-free user numbers parsed from UserRange; AddUser hands out numbers
        /// from this list when it is not empty.
        /// </summary>
        private List<int> Users = new List<int>();

        /// <summary>
        /// Saving checks this flag first: when set it asks before overwriting users, and a Yes
        /// answer clears it so the next save does not ask again.
        /// </summary>
        public bool UserNeedsUpdate { get; set; }

        /// <summary>
        /// Parses text such as "1-3, 5, 4": matches give 1,2,3 then 5 then 4, and the final sort
        /// gives 1,2,3,4,5 with UserCount 5. Anything other than digits and the dash inside a range
        /// is skipped as a separator. Empty or null text leaves Users empty and UserCount 0.
        /// </summary>
        public void OnUserRangeChanged()
        {
            // Cleared first so numbers from a previous, wider range do not survive when the text
            // is shortened.
            Users.Clear();

            if (!string.IsNullOrEmpty(UserRange))
            {
                // The range alternative is tried first at each position, so "10-12" is read as one
                // range instead of the single number 10 followed by unmatched text.
                var regex = new Regex(@"((?<first>\d+)-(?<second>\d+))|(?<single>\d+)");

                foreach (Match match in regex.Matches(UserRange))
                {
                    string first = match.Groups["first"].Value;
                    string second = match.Groups["second"].Value;
                    string single = match.Groups["single"].Value;

                    // Both named groups are non-empty only when the range alternative matched; a
                    // single number fills only the single group.
                    if (!string.IsNullOrEmpty(first) && !string.IsNullOrEmpty(second))
                    {
                        // int.Parse throws OverflowException for a digit run larger than
                        // Int32.MaxValue, and nothing in this method catches it.
                        int firstVal = int.Parse(first);
                        int secondVal = int.Parse(second);

                        // A reversed range such as "5-2" fails this test and adds nothing.
                        if (firstVal <= secondVal)
                        {
                            // Inclusive count: the range 3-7 gives 7 - 3 + 1 = 5 numbers, 3
                            // through 7.
                            int count = secondVal - firstVal + 1;

                            Users.AddRange(Enumerable.Range(firstVal, count));
                        }
                    }

                    else if (!string.IsNullOrEmpty(single))
                    {
                        Users.Add(int.Parse(single));
                    }
                }
            }

            // Overlapping pieces such as "1-5, 3" collapse to 1..5, and the ascending order lets
            // AddUser pick the lowest free number first. The field is replaced by a new list
            // instance here.
            Users = Users.Distinct().OrderBy(x => x).ToList();

            // Virtual, so the POCO proxy raises a change notification and bound views see the new
            // count.
            UserCount = Users.Count();
        }

        public virtual int UserCount { get; set; }
        /// <summary>
        /// Read-only; a stored UTC time is shown in local time, and a missing value stays null.
        /// </summary>
        public DateTime? LastPing { get { return GetItemProperty(() => LastPing)?.ToLocalTime(); } }
        /// <summary>
        /// Key of the linked service, taken from the panel's object links in Initialize; GetErrors
        /// requires it while submitting, and Saving uses it to choose the service when adding a
        /// panel.
        /// </summary>
        public virtual string AssignedBoschServiceKey { get; set; }
        /// <summary>
        /// Services the panel may be linked to; LoadBoschServices replaces the whole collection
        /// instead of editing it.
        /// </summary>
        public virtual ObservableCollection<BaseViewModel<BoschServiceInfo>> BoschServices { get; set; } = new ObservableCollection<BaseViewModel<BoschServiceInfo>>();
        /// <summary>
        /// Each Assigned collection is replaced by its loader, so change-tracking handlers have to
        /// be attached to the final instance, which Initialize and LoadAssignedUsers do.
        /// </summary>
        public virtual ObservableCollection<DoorItemViewModel> AssignedDoors { get; set; } = new ObservableCollection<DoorItemViewModel>();
        public virtual ObservableCollection<DeviceItemViewModel> AssignedDevices { get; set; } = new ObservableCollection<DeviceItemViewModel>();
        public virtual ObservableCollection<UserItemViewModel> AssignedUsers { get; set; } = new ObservableCollection<UserItemViewModel>();
        public virtual ObservableCollection<AuthorityItemViewModel> AssignedAuthorities { get; set; } = new ObservableCollection<AuthorityItemViewModel>();
        public virtual ObservableCollection<SkedItemViewModel> AssignedSkeds { get; set; } = new ObservableCollection<SkedItemViewModel>();
        public virtual ObservableCollection<AreaItemViewModel> AssignedAreas { get; set; } = new ObservableCollection<AreaItemViewModel>();
        public virtual ObservableCollection<PointItemViewModel> AssignedPoints { get; set; } = new ObservableCollection<PointItemViewModel>();
        public virtual ObservableCollection<OutputItemViewModel> AssignedOutputs { get; set; } = new ObservableCollection<OutputItemViewModel>();

        /// <summary>
        /// Maps localized display names to POSIX TZ rule strings. For
        /// "CET-1CEST,M3.5.0/2,M10.5.0/3", standard time is one hour east of UTC, and summer time
        /// runs from the last Sunday of March at 02:00 to the last Sunday of October at 03:00. The
        /// sign is inverted, so "UTC-1" means one hour ahead of UTC. Keys must be distinct,
        /// otherwise the initializer throws ArgumentException when the view model is built.
        /// </summary>
        public virtual Dictionary<string, string> TimeZones { get; set; } = new Dictionary<string, string>
        {
            { Properties.Resources.UTC_12_00_Baker_Island_Intl_Date_Line_West, "UTC12" },
            { Properties.Resources.UTC_11_00_Midway_Islands_Samoa_Niue, "UTC11" },
            { Properties.Resources.UTC_10_00_Cook_Islands, "UTC10" },
            { Properties.Resources.UTC_10_00_Hawaii, "HST10" },
            { Properties.Resources.UTC_10_00_Hawaii_Aleutian, "HAST10HADT,M3.2.0/2,M11.1.0/2" },
            { Properties.Resources.UTC_09_30_Marquesas_Islands, "UTC9:30" },
            { Properties.Resources.UTC_09_00_Gambier_Islands, "UTC9" },
            { Properties.Resources.UTC_09_00_Alaska, "AKST9AKDT,M3.2.0/2,M11.1.0/2" },
            { Properties.Resources.UTC_08_00_Pitcairn_Islands, "UTC8" },
            { Properties.Resources.UTC_08_00_Pacific_Time, "PST8PDT,M3.2.0/2,M11.1.0/2" },
            { Properties.Resources.UTC_07_00_Arizona, "UTC7" },
            { Properties.Resources.UTC_07_00_Mountain_Time, "MST7MDT,M3.2.0/2,M11.1.0/2" },
            { Properties.Resources.UTC_06_00_Belize_Costa_Rica_Easter_Island, "UTC6" },
            { Properties.Resources.UTC_06_00_Mexico, "CST6CDT,M4.1.0/2,M10.5.0/2" },
            { Properties.Resources.UTC_06_00_Central_Time, "CST6CDT,M3.2.0/2,M11.1.0/2" },
            { Properties.Resources.UTC_06_00_Saskatchewan, "CST6" },
            { Properties.Resources.UTC_05_00_Colombia_Panama, "UTC5" },
            { Properties.Resources.UTC_05_00_Eastern_Time, "EST5EDT,M3.2.0/2,M11.1.0/2" },
            { Properties.Resources.UTC_04_30_Venezuela, "VET4:30" },
            { Properties.Resources.UTC_04_00_Aruba_Bermuda_Guyana_Puerto_Rico, "UTC4" },
            { Properties.Resources.UTC_04_00_Bolivia, "BOT4" },
            { Properties.Resources.UTC_04_00_Atlantic_Time, "AST4ADT,M3.2.0/2,M11.1.0/2" },
            { Properties.Resources.UTC_04_00_Brazil_West_Amazonas, "AMT4" },
            { Properties.Resources.UTC_04_00_Brazil_West_Cuiaba, "AMT4AMST,M10.3.0/0,M2.3.0/0" },
            { Properties.Resources.UTC_03_30_Newfoundland, "NST3:30NDT,M3.2.0/0:01,M11.1.0/0:01" },
            { Properties.Resources.UTC_03_00_French_Guiana_Suriname, "UTC3" },
            { Properties.Resources.UTC_03_00_Greenland_Central_Godthab, "WGT3WGST,M3.5.6/22,M10.5.6/23" },
            { Properties.Resources.UTC_03_00_Brazil_East_Bahia, "BRT3" },
            { Properties.Resources.UTC_03_00_Brazil_East_Rio_de_Janeiro, "BRT3BRST,M10.3.0/0,M2.3.0/0" },
            { Properties.Resources.UTC_02_00_Mid_Atlantic, "UTC2" },
            { Properties.Resources.UTC_02_00_Brazil_Fernando_de_Noronha, "FNT2" },
            { Properties.Resources.UTC_01_00_Cape_Verde, "UTC1" },
            { Properties.Resources.UTC_01_00_Azores, "AZOT1AZOST,M3.5.0/0,M10.5.0/1" },
            { Properties.Resources.UTC_01_00_Greenland_East_Scoresbysund, "EGT1EGST,M3.5.0/0,M10.5.0/1" },
            { Properties.Resources.UTC_Coordinated_Universal_Time, "UTC0" },
            { Properties.Resources.UTC_England, "GMT0BST,M3.5.0/1,M10.5.0/2" },
            { Properties.Resources.UTC_01_00_Algeria_Angola_Nigeria, "UTC-1" },
            { Properties.Resources.UTC_01_00_France_Germany_Italy_Poland_Sweden, "CET-1CEST,M3.5.0/2,M10.5.0/3" },
            { Properties.Resources.UTC_02_00_Congo_South_Africa, "UTC-2" },
            { Properties.Resources.UTC_02_00_Finland_Greece_Latvia_Turkey_Ukraine, "EET-2EEST,M3.5.0/3,M10.5.0/4" },
            { Properties.Resources.UTC_02_00_Russia_Zone_1_Kaliningrad, "EET-2EEST,M3.5.0/2,M10.5.0/3" },
            { Properties.Resources.UTC_03_00_Iraq_Kuwait, "UTC-3" },
            { Properties.Resources.UTC_03_00_Jordan, "EET-3EEST,M3.5.5/0,M10.5.5/1" },
            { Properties.Resources.UTC_03_00_Russia_Zone_2_Moscow, "MSK-3MSD,M3.5.0/2,M10.5.0/3" },
            { Properties.Resources.UTC_03_30_Iran, "IRST-3:30" },
            { Properties.Resources.UTC_04_00_Gulf_States_UAE, "UTC-4" },
            { Properties.Resources.UTC_04_00_Armenia, "AMT-4AMST,M3.5.0/2,M10.5.0/3" },
            { Properties.Resources.UTC_04_00_Russia_Zone_3_Samara, "SAMT-4SAMST,M3.5.0/2,M10.5.0/3" },
            { Properties.Resources.UTC_04_30_Afghanistan, "AFT-4:30" },
            { Properties.Resources.UTC_05_00_Maldives_Pakistan, "UTC-5" },
            { Properties.Resources.UTC_05_00_Russia_Zone_4_Yekaterinburg, "YEKT-5YEKST,M3.5.0/2,M10.5.0/3" },
            { Properties.Resources.UTC_05_30_Bombay_Calcutta_Madras_New_Delhi_Sri_Lanka, "UTC-5:30" },
            { Properties.Resources.UTC_05_45_Nepal, "NPT-5:45" },
            { Properties.Resources.UTC_06_00_Bangladesh_Bhutan, "UTC-6" },
            { Properties.Resources.UTC_06_00_Russia_Zone_5_Novosibirsk, "NOVT-6NOVST,M3.5.0/2,M10.5.0/3" },
            { Properties.Resources.UTC_06_30_Cocos_Islands_Myanmar, "UTC-6:30" },
            { Properties.Resources.UTC_07_00_Indonesia_West_Sumatra_Thailand_Vietnam, "UTC-7" },
            { Properties.Resources.UTC_07_00_Russia_Zone_6_Krasnoyarsk, "KRAT-7KRAST,M3.5.0/2,M10.5.0/3" },
            { Properties.Resources.UTC_08_00_Indonesia_Central_Bali_Malaysia_Singapore, "UTC-8" },
            { Properties.Resources.UTC_08_00_China_Hong_Kong_Mongolia_Taiwan, "CST-8" },
            { Properties.Resources.UTC_08_00_Australia_Western_Western_Australia, "AWST-8" },
            { Properties.Resources.UTC_08_00_Russia_Zone_7_Irkutsk, "IRKT-8IRKST,M3.5.0/2,M10.5.0/3" },
            { Properties.Resources.UTC_09_00_Indonesia_East_Papua_Japan_Korea, "UTC-9" },
            { Properties.Resources.UTC_09_00_Russia_Zone_8_Yakutsk, "YAKT-9YAKST,M3.5.0/2,M10.5.0/3" },
            { Properties.Resources.UTC_09_30_Australia_Central_Northern_Territory, "ACST-9:30" },
            { Properties.Resources.UTC_09_30_Australia_Central_South_Australia, "ACST-9:30ACDT,M10.1.0/2,M4.1.0/3" },
            { Properties.Resources.UTC_10_00_Guam_Micronesia_West_Papua_New_Guinea, "UTC-10" },
            { Properties.Resources.UTC_10_00_Russia_Zone_9_Vladivostok, "VLAT-10VLAST,M3.5.0/2,M10.5.0/3" },
            { Properties.Resources.UTC_10_00_Australia_Eastern_New_South_Wales, "AEST-10AEDT,M10.1.0/2,M4.1.0/3" },
            { Properties.Resources.UTC_10_00_Australia_Eastern_Queensland, "AEST-10" },
            { Properties.Resources.UTC_10_30_Lord_Howe_Island, "LHST-10:30LHDT-11,M10.1.0/2,M4.1.0/2" },
            { Properties.Resources.UTC_11_00_Micronesia_West_Solomon_Islands_Vanuatu, "UTC-11" },
            { Properties.Resources.UTC_11_00_Russia_Zone_10_Magadan, "MAGT-11MAGST,M3.5.0/2,M10.5.0/3" },
            { Properties.Resources.UTC_11_30_Norfolk_Island, "NFT-11:30" },
            { Properties.Resources.UTC_12_00_Fiji_Marshall_Islands_Intl_Date_Line_East, "UTC-12" },
            { Properties.Resources.UTC_12_00_Russia_Zone_11_Kamchatka, "PETT-12PETST,M3.5.0/2,M10.5.0/3" },
            { Properties.Resources.UTC_12_00_New_Zealand, "NZST-12NZDT,M9.5.0/2,M4.1.0/3" },
            { Properties.Resources.UTC_12_45_Chatham_Island, "CHAST-12:45CHADT,M9.5.0/2,M4.1.0/3" },
            { Properties.Resources.UTC_13_00_Tonga_Phoenix_Islands, "UTC-13" },
            { Properties.Resources.UTC_14_00_Christmas_Island, "UTC-14" }

        };

        /// <summary>
        /// Section flags, one per tab of the document; panel information is selected at start.
        /// Saving sets the flag of any section holding an error, and OnPropertyChanged keeps these
        /// changes away from the base handler.
        /// </summary>
        public virtual bool ViewPanelInformation { get; set; } = true;
        public virtual bool ViewDoors { get; set; }
        public virtual bool ViewDevices { get; set; }
        public virtual bool ViewUsers { get; set; }
        public virtual bool ViewAuthorities { get; set; }
        public virtual bool ViewSkeds { get; set; }
        public virtual bool ViewAreas { get; set; }
        public virtual bool ViewPoints { get; set; }
        public virtual bool ViewOutputs { get; set; }

        /// <summary>
        /// For an item without a time zone, picks a rule string from the local machine's standard
        /// zone name; any name not listed falls through to the Eastern rule. Then it registers for
        /// refresh messages.
        /// </summary>
        public IntrusionPanelViewModel(BoschPanelInfo item) : base(item)
        {
            // Only null triggers the default; an empty string from the item is kept as it is.
            if (item.TimeZone == null)
            {
                #region
                // Names are compared exactly, so a zone name that differs only in case or wording
                // goes to the default branch.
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
                #endregion
            }

            // The handler reads Folder, which is assigned in the private Initialize after
            // construction, so it depends on Create having finished before a matching message
            // arrives. The loaders it awaits catch their own exceptions once IsInitialized is
            // true.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                // Messages for other folders or other types, including BoschPanelInfo, are
                // ignored.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(BoschServiceInfo))
                {
                    await LoadBoschServices();
                }
                if (x.FolderKey == Folder.Key && x.ForType == typeof(BoschUserInfo))
                {
                    await LoadAssignedUsers();
                }
            });
            
        }

        /// <summary>
        /// Builds a blank panel of the given concrete type with Activator; the type needs a public
        /// parameterless constructor and must derive from BoschPanelInfo, or the cast throws
        /// InvalidCastException. The returned task is already complete, since no asynchronous work
        /// happens here.
        /// </summary>
        public static Task<IntrusionPanelViewModel> Create(FolderInfo folder, Type panelType)
        {
            var result = ViewModelSource.Create(() => new IntrusionPanelViewModel((BoschPanelInfo)Activator.CreateInstance(panelType)));

            result.Initialize(folder, panelType);

            return Task.FromResult(result);
        }

        /// <summary>
        /// Wraps an existing panel; the runtime type of the panel supplies Type and therefore
        /// TypeName.
        /// </summary>
        public static Task<IntrusionPanelViewModel> Create(FolderInfo folder, BoschPanelInfo panel)
        {
            var result = ViewModelSource.Create(() => new IntrusionPanelViewModel(panel));

            result.Initialize(folder, panel.GetType());

            return Task.FromResult(result);
        }

        /// <summary>
        /// Must run once, before the async Initialize and before any refresh message, because the
        /// loaders and the message handler read Folder. The UserRange setter does not run when the
        /// item arrives already filled, so OnUserRangeChanged is called here to build Users from
        /// the stored text.
        /// </summary>
        private void Initialize(FolderInfo folder, Type type)
        {
            // A null name shows the New Panel text, but an empty name is kept; OnPropertyChanged
            // later treats blank names the same as null.
            Caption = CommonName ?? Properties.Resources.New_Panel;
            CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/panel.png"));
            Folder = folder;
            Type = type;
            // SingleOrDefault gives null when there are no links or no service link, and throws
            // InvalidOperationException if the panel has more than one link with that relation.
            AssignedBoschServiceKey = Item.ObjectLinks?.SingleOrDefault(x => x.Relation == "BoschService")?.LinkedObjectKey;
            OnUserRangeChanged();

            // A missing key means the panel has never been saved: default port and passcode are
            // filled in, and the password is shown so the user can see the default.
            if (Item.Key == null)
            {
                Port = 7700;
                PassCode = "Bosch_Auto";
                ShowPassword = true;
            }
        }

        /// <summary>
        /// Starts the panel reload and all nine list loads together and waits for all of them.
        /// During this first load the loaders rethrow, so one failure surfaces in the catch below,
        /// which shows the error and closes the document.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                await Task.WhenAll(new Task[] { LoadItem(), LoadBoschServices(), LoadAssignedDoors(),
                    LoadAssignedDevices(), LoadAssignedUsers(), LoadAssignedAuthorities(), LoadAssignedSkeds(),
                    LoadAssignedAreas(), LoadAssignedPoints(), LoadAssignedOutputs() });

                // Attached only after every loader has swapped in its new collection; a handler
                // attached earlier would stay on a replaced instance and miss later edits.
                AddCollectionChangedEventHandler(AssignedDoors);
                AddCollectionChangedEventHandler(AssignedDevices);
                AddCollectionChangedEventHandler(AssignedUsers);
                AddCollectionChangedEventHandler(AssignedAuthorities);
                AddCollectionChangedEventHandler(AssignedSkeds);
                AddCollectionChangedEventHandler(AssignedAreas);
                AddCollectionChangedEventHandler(AssignedPoints);
                AddCollectionChangedEventHandler(AssignedOutputs);
            }

            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(IntrusionPanelViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

                Close();
            }
        }

        /// <summary>
        /// A property change named ShowPassword coming from a row is dropped here, so showing a
        /// row's password does not reach the base change handling; every other event is passed on.
        /// </summary>
        protected override void CollectionChanged(object sender, EventArgs e)
        {
            if (!(e is PropertyChangedEventArgs)  || (e as PropertyChangedEventArgs).PropertyName != "ShowPassword")
                base.CollectionChanged(sender, e);
        }


        /// <summary>
        /// The listed names are display state, not panel data, so they are kept from the base
        /// handler. Example: toggling ViewDoors or ShowPassword is not forwarded, while a
        /// CommonName edit is, and it also updates the caption.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "BoschServices" &&
                e.PropertyName != "ShowPassword" &&
                e.PropertyName != "ViewPanelInformation" && 
                e.PropertyName != "ViewDoors" && 
                e.PropertyName != "ViewDevices" && 
                e.PropertyName != "ViewUsers" && 
                e.PropertyName != "ViewAuthorities" && 
                e.PropertyName != "ViewSkeds" && 
                e.PropertyName != "ViewAreas" && 
                e.PropertyName != "ViewPoints" && 
                e.PropertyName != "ViewOutputs")
                base.OnPropertyChanged(sender, e);

            if (e.PropertyName == "CommonName")
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New_Panel;
        }

        /// <summary>
        /// Services belong to the folder, not to the panel, so unlike the other loaders this one
        /// also runs for an unsaved panel. Without read permission the collection keeps its current
        /// contents.
        /// </summary>
        public async Task LoadBoschServices()
        {
            try
            {
                if (GlobalContext.HasReadPermission("BoschService"))
                {
                    var items = await GlobalContext.Client.GetBoschServicesAsync(Folder);
                    BoschServices = new ObservableCollection<BaseViewModel<BoschServiceInfo>>(items.Select(x => new BaseViewModel<BoschServiceInfo>(x)));
                }
            }

            catch (Exception ex)
            {
                // Before initialization the exception goes to the async Initialize, which shows it
                // and closes the document; afterwards, as on a refresh message, it is only passed
                // to HandleException and the list keeps its old contents.
                if (!IsInitialized)
                    throw ex;

                GlobalContext.HandleException(ex, nameof(IntrusionPanelViewModel), nameof(LoadBoschServices));
            }
        }

        public async Task LoadAssignedDoors()
        {
            try
            {
                // An unsaved panel has no key and no stored doors, so nothing is requested and the
                // empty collection stays.
                if (Item.Key != null && GlobalContext.HasReadPermission("BoschDoor"))
                {
                    var items = await GlobalContext.Client.GetBoschDoorsAsync(Item);
                    AssignedDoors = new ObservableCollection<DoorItemViewModel>(items.Select(x => new DoorItemViewModel(x)));
                }
            }

            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;

                GlobalContext.HandleException(ex, nameof(IntrusionPanelViewModel), nameof(LoadAssignedDoors));
            }
        }

        public async Task LoadAssignedDevices()
        {
            try
            {
                // Same gate as doors: needs a saved panel and read permission for devices.
                if (Item.Key != null && GlobalContext.HasReadPermission("BoschDevice"))
                {
                    var items = await GlobalContext.Client.GetBoschDevicesAsync(Item);
                    AssignedDevices = new ObservableCollection<DeviceItemViewModel>(items.Select(x => new DeviceItemViewModel(x)));
                }
            }

            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;

                GlobalContext.HandleException(ex, nameof(IntrusionPanelViewModel), nameof(LoadAssignedDevices));
            }
        }

        /// <summary>
        /// Besides the user rows, fetches each user's linked person. This loader also runs on a
        /// refresh message, so after initialization it has to re-attach change tracking to the new
        /// collection itself.
        /// </summary>
        public async Task LoadAssignedUsers()
        {
            try
            {
                if (Item.Key != null && GlobalContext.HasReadPermission("BoschUser"))
                {
                    var items = await GlobalContext.Client.GetBoschUserAsync(Item);
                    AssignedUsers = new ObservableCollection<UserItemViewModel>(items.Select(x => new UserItemViewModel(x)));
                    // One person lookup per user, run concurrently; with the rethrow rule, a
                    // failed lookup during the first load fails the whole Initialize.
                    await Task.WhenAll(AssignedUsers.Select(x => LoadAssignedUserPerson(x)));

                    // During the first load Initialize attaches the handler after all loads
                    // finish, so attaching here as well is limited to reloads.
                    if (IsInitialized)
                        AddCollectionChangedEventHandler(AssignedUsers);
                }
            }

            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;

                GlobalContext.HandleException(ex, nameof(IntrusionPanelViewModel), nameof(LoadAssignedUsers));
            }
        }

        /// <summary>
        /// Uses the first person that references the user's item; with none, the association is
        /// built around null. Items is then a one-element collection holding that same Person
        /// association.
        /// </summary>
        public async Task LoadAssignedUserPerson(UserItemViewModel user)
        {
            try
            {
                var people = await GlobalContext.Client.GetReferencingObjectsAsync<PersonInfo>(user.Item);
                user.Person = new AssociationViewModel(people.FirstOrDefault(), true);
                user.Items = new ObservableCollection<AssociationViewModel>(new AssociationViewModel[] { user.Person });
            }

            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;

                GlobalContext.HandleException(ex, nameof(IntrusionPanelViewModel), nameof(LoadAssignedUserPerson));
            }
        }

        public async Task LoadAssignedAuthorities()
        {
            try
            {
                // Same gate as the other child lists: a saved panel and read permission for
                // authority levels.
                if (Item.Key != null && GlobalContext.HasReadPermission("BoschAuthorityLevel"))
                {
                    var items = await GlobalContext.Client.GetBoschAuthorityLevelsAsync(Item);
                    AssignedAuthorities = new ObservableCollection<AuthorityItemViewModel>(items.Select(x => new AuthorityItemViewModel(x)));
                }
            }

            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;

                GlobalContext.HandleException(ex, nameof(IntrusionPanelViewModel), nameof(LoadAssignedAuthorities));
            }
        }

        public async Task LoadAssignedSkeds()
        {
            try
            {
                // Same gate as the other child lists: a saved panel and read permission for skeds.
                if (Item.Key != null && GlobalContext.HasReadPermission("BoschSked"))
                {
                    var items = await GlobalContext.Client.GetBoschSkedsAsync(Item);
                    AssignedSkeds = new ObservableCollection<SkedItemViewModel>(items.Select(x => new SkedItemViewModel(x)));
                }
            }

            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;

                GlobalContext.HandleException(ex, nameof(IntrusionPanelViewModel), nameof(LoadAssignedSkeds));
            }
        }

        public async Task LoadAssignedAreas()
        {
            try
            {
                // Same gate as the other child lists: a saved panel and read permission for areas.
                if (Item.Key != null && GlobalContext.HasReadPermission("BoschArea"))
                {
                    var items = await GlobalContext.Client.GetBoschAreasAsync(Item);
                    AssignedAreas = new ObservableCollection<AreaItemViewModel>(items.Select(x => new AreaItemViewModel(x)));
                }
            }

            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;

                GlobalContext.HandleException(ex, nameof(IntrusionPanelViewModel), nameof(LoadAssignedAreas));
            }
        }

        public async Task LoadAssignedPoints()
        {
            try
            {
                // Same gate as the other child lists: a saved panel and read permission for
                // points.
                if (Item.Key != null && GlobalContext.HasReadPermission("BoschPoint"))
                {
                    var items = await GlobalContext.Client.GetBoschPointsAsync(Item);
                    AssignedPoints = new ObservableCollection<PointItemViewModel>(items.Select(x => new PointItemViewModel(x)));
                }
            }

            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;

                GlobalContext.HandleException(ex, nameof(IntrusionPanelViewModel), nameof(LoadAssignedPoints));
            }
        }

        public async Task LoadAssignedOutputs()
        {
            try
            {
                // Same gate as the other child lists: a saved panel and read permission for
                // outputs.
                if (Item.Key != null && GlobalContext.HasReadPermission("BoschOutput"))
                {
                    var items = await GlobalContext.Client.GetBoschOutputsAsync(Item);
                    AssignedOutputs = new ObservableCollection<OutputItemViewModel>(items.Select(x => new OutputItemViewModel(x)));
                }
            }

            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;

                GlobalContext.HandleException(ex, nameof(IntrusionPanelViewModel), nameof(LoadAssignedOutputs));
            }
        }

        /// <summary>
        /// The import dialog opened from this panel; Close closes its window along with the
        /// document.
        /// </summary>
        public IntrusionImportViewModel IntrusionImport { get; set; }

        /// <summary>
        /// The first call opens the import dialog; later calls restore and bring the existing
        /// window to the front instead of opening a second one.
        /// </summary>
        public void ImportConfiguration()
        {
            if (IntrusionImport == null)
            {
                IntrusionImport = IntrusionImportViewModel.ShowDialog(Folder, this);
            }

            else
            {
                IntrusionImport.IntrusionImportView.WindowState = WindowState.Normal;
                IntrusionImport.IntrusionImportView.Activate();
            }
        }

        public void ToggleShowPassword()
        {
            // Only changes display state; both CollectionChanged and OnPropertyChanged keep this
            // change away from the base handlers.
            ShowPassword = !ShowPassword;
        }

        /// <summary>
        /// Virtual, so the POCO proxy raises the notification that bindings and OnPropertyChanged
        /// receive.
        /// </summary>
        public virtual bool ShowPassword { get; set; }

        /// <summary>
        /// Only removes the row from the collection; the server call happens in Saving when the
        /// row's Delete entry is found in ChangeTrackers.
        /// </summary>
        public void DeleteDoor(DoorItemViewModel door)
        {
            AssignedDoors.Remove(door);
        }

        public void DeleteDevice(DeviceItemViewModel device)
        {
            AssignedDevices.Remove(device);
        }

        public void DeleteUser(UserItemViewModel user)
        {
            AssignedUsers.Remove(user);
        }

        public void DeleteAuthority(AuthorityItemViewModel authority)
        {
            AssignedAuthorities.Remove(authority);
        }

        public void DeleteSked(SkedItemViewModel sked)
        {
            AssignedSkeds.Remove(sked);
        }

        public void DeleteArea(AreaItemViewModel area)
        {
            AssignedAreas.Remove(area);
        }

        public void DeletePoint(PointItemViewModel point)
        {
            AssignedPoints.Remove(point);
        }

        public void DeleteOutput(OutputItemViewModel output)
        {
            AssignedOutputs.Remove(output);
        }

        /// <summary>
        /// True once the item has a key; Saving raises its change notification after a first save
        /// gives the item one.
        /// </summary>
        public bool IsPanelAdded
        {
            get
            {
                return Item.Key != null;
            }
        }

        /// <summary>
        /// Gives the new row the lowest positive Index not in use: with indices 1, 2 and 4 the new
        /// device gets 3, and with none it gets 1. The range is enumerated lazily, so only numbers
        /// up to the first gap are read.
        /// </summary>
        public void AddDevice()
        {
            AssignedDevices.Add(new DeviceItemViewModel(null) {  Index = Enumerable.Range(1, Int32.MaxValue).Except(AssignedDevices.Select(x => x.Index)).First() });
        }

        /// <summary>
        /// With a user range, the new user gets the lowest range number not yet assigned; Users is
        /// sorted, and Except keeps that order. With range "1-3" and users 1 and 3 assigned, the
        /// new user gets 2; with all three assigned, an error is shown and nothing is added.
        /// Without a range, the lowest free positive number is used, as for devices.
        /// </summary>
        public void AddUser()
        {
            if (Users.Any())
            {
                var users = Users.Except(AssignedUsers.Select(x => x.Index));

                if (!users.Any())
                    DXMessageBox.Show(Properties.Resources.Maximum_users_have_been_reached_Please_increase_user_range, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

                else
                    AssignedUsers.Add(new UserItemViewModel(null) { Index = users.First() });
            }

            else
                AssignedUsers.Add(new UserItemViewModel(null) { Index = Enumerable.Range(1, Int32.MaxValue).Except(AssignedUsers.Select(x => x.Index)).First() });
        }

        /// <summary>
        /// Lowest free positive sked number, the same way as for devices.
        /// </summary>
        public void AddSked()
        {
            AssignedSkeds.Add(new SkedItemViewModel(null) { Index = Enumerable.Range(1, Int32.MaxValue).Except(AssignedSkeds.Select(x => x.Index)).First() });
        }

        /// <summary>
        /// This is async void, so an exception from publishing is reported here instead. The
        /// command is only sent after the dialog returns Ok.
        /// </summary>
        public async void SetKeypad(DeviceItemViewModel device)
        {
            // The dialog returns a view model carrying the pressed button and the entered text.
            var ask = SetKeypadDisplayTextViewModel.ShowDialog();

            if (ask.ButtonResult == PromptButtons.Ok)
            {
                try
                {
                    // Publishes a keypad command event to the folder's command stream: the moniker
                    // names the command, the timestamp is UTC, the payload carries only
                    // DisplayText, and links to the panel and the device identify the target.
                    await GlobalContext.Client.PublishEventAsync(Folder, "BoschCommands",
                        new MonikerItem { Namespace = "BoschServiceCommands", Nickname = "bosch:command-keypad" }, DateTime.UtcNow, new { ask.DisplayText },
                        Item.AsObjectLink("BoschPanel"), device.Item.AsObjectLink("BoschDevice"));
                }

                catch (Exception ex)
                {
                    GlobalContext.DisplayError(nameof(IntrusionPanelViewModel), nameof(SetKeypad), ex);
                }
            }
        }

        /// <summary>
        /// Same pattern as SetKeypad: async void, nothing is sent unless the dialog returns Ok, and
        /// publish failures are shown instead of thrown.
        /// </summary>
        public async void SetTime(SkedItemViewModel sked)
        {
            var ask = SetSkedTimeViewModel.ShowDialog();

            if (ask.ButtonResult == PromptButtons.Ok)
            {
                try
                {
                    // The payload carries the chosen hour, minute and disabled flag; the event is
                    // linked to the panel and to the sked.
                    await GlobalContext.Client.PublishEventAsync(Folder, "BoschCommands",
                        new MonikerItem { Namespace = "BoschServiceCommands", Nickname = "bosch:command-setSkedTime" }, DateTime.UtcNow, new { ask.Time.Hour, ask.Time.Minute, ask.Disabled },
                        Item.AsObjectLink("BoschPanel"), sked.Item.AsObjectLink("BoschSked"));
                }

                catch (Exception ex)
                {
                    GlobalContext.DisplayError(nameof(IntrusionPanelViewModel), nameof(SetTime), ex);
                }
            }
        }

        /// <summary>
        /// Devices clash only when type, index and bus all match, since the anonymous-type key
        /// compares by value; the same index on another bus is allowed. Ordering by Key == null
        /// puts unsaved rows first, so the message names a new row when one is involved. It also
        /// switches to the devices section and returns true.
        /// </summary>
        private bool HasDuplicateDevices()
        {
            var groups = AssignedDevices.GroupBy(x => new { x.DeviceType, x.Index, x.Bus }).Where(x => x.Count() > 1);

            if (groups.Any())
            {
                ViewDevices = true;
                var invalid = groups.SelectMany(x => x).OrderByDescending(x => x.Key == null).First();

                DXMessageBox.Show($"{Properties.Resources.Devices_must_not_contain_duplicates_Please_select_a_different_device_type_device_number_or_bus_for} {invalid.CommonName}.",
                    Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

                return true;
            }
            
            return false;
        }

        private bool HasDuplicatePasscodes()
        {
            // Users whose passcodes are both null also fall into one group and count as
            // duplicates.
            var groups = AssignedUsers.GroupBy(x => x.PassCode).Where(x => x.Count() > 1);

            if (groups.Any())
            {
                ViewUsers = true;
                // An unsaved row is named first, the same way as for devices.
                var invalid = groups.SelectMany(x => x).OrderByDescending(x => x.Key == null).First();

                DXMessageBox.Show($"{Properties.Resources.Users_must_not_contain_duplicate_passcodes_Please_select_a_different_passcode_for} {invalid.UserName}.",
                    Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

                return true;
            }
            
            return false;
        }

        private bool HasDuplicateSkedNumbers()
        {
            // Only the sked number is compared; names and times are not.
            var groups = AssignedSkeds.GroupBy(x => x.Index).Where(x => x.Count() > 1);

            if (groups.Any())
            {
                ViewSkeds = true;
                var invalid = groups.SelectMany(x => x).OrderByDescending(x => x.Key == null).First();

                DXMessageBox.Show($"{Properties.Resources.Skeds_must_not_contain_duplicate_sked_numbers_Please_select_a_different_sked_number_for} {invalid.CommonName}.", Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Order matters: the confirmation, then IsSubmitting so validation reports errors, then
        /// checks, then the panel save before any child save, since child add calls pass Item and
        /// need its server key. Only FailedOutcomeException is caught here; other exceptions leave
        /// the method.
        /// </summary>
        public async override Task Saving()
        {
            try
            {
                if (UserNeedsUpdate)
                {
                    var answer = DXMessageBox.Show(Properties.Resources.Existing_Bosch_Users_will_be_overwritten_would_you_like_to_continue, Properties.Resources.Warning,
                        MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);

                    // Answering No returns before anything is saved and leaves the flag set, so
                    // the next save asks again.
                    if (answer == MessageBoxResult.No)
                        return;

                    UserNeedsUpdate = false;
                }

                // Must come before the checks: GetErrors returns nothing while IsSubmitting is
                // false, so HasErrors would pass empty required fields. The setter also flags the
                // tracked rows so they validate too.
                IsSubmitting = true;

                // Short-circuit order: the duplicate checks, each of which shows its own message,
                // run only when no field or row has errors, and at most one duplicate message
                // appears per save.
                if (!HasErrors && !AssignedDoors.Any(x => x.HasErrors) && !AssignedDevices.Any(x => x.HasErrors) &&
                    !AssignedUsers.Any(x => x.HasErrors) && !AssignedAuthorities.Any(x => x.HasErrors) &&
                    !AssignedSkeds.Any(x => x.HasErrors) && !AssignedAreas.Any(x => x.HasErrors) && !AssignedPoints.Any(x => x.HasErrors) &&
                    !AssignedOutputs.Any(x => x.HasErrors) && !HasDuplicateDevices() && !HasDuplicatePasscodes() && !HasDuplicateSkedNumbers())
                {
                    // The panel itself is sent only when dirty; tracked child changes below are
                    // processed either way.
                    if (IsDirty)
                    {
                        // An empty Href means the panel was never stored, so it is added and the
                        // returned item replaces Item, giving later child calls its key.
                        if (string.IsNullOrEmpty(Href))
                        {
                            // Single throws InvalidOperationException unless exactly one loaded
                            // service has the chosen key, for example when services could not be
                            // loaded for lack of permission.
                            Item = await GlobalContext.Client.AddBoschPanelAsync(Folder, BoschServices.Single(x => x.Key == AssignedBoschServiceKey).Item, Item);
                            RaisePropertyChanged(() => IsPanelAdded);
                        }

                        else
                        {
                            // Updates the panel, then sets its service link to the currently
                            // chosen key.
                            await GlobalContext.Client.UpdateBoschPanelAsync(Item);

                            await this.SetConnectedObject(Item, "BoschService", AssignedBoschServiceKey, BoschServices);
                        }
                    }

                    // Loops over a copy because entries are removed inside the loop. An entry is
                    // removed only after its call succeeds, so when a call throws, that entry and
                    // all later ones stay for the next save.
                    foreach (var x in ChangeTrackers.ToList())
                    {
                        // Exact type comparison: a subclass of a row view model would match none
                        // of the branches and would only be dropped from the list.
                        if (x.KeepObject.GetType() == typeof(DoorItemViewModel))
                        {
                            var door = (x.KeepObject as DoorItemViewModel).Item;

                            if (x.ChangeType == ChangeType.Add)
                            {
                                var doorItem = (DoorItemViewModel)x.KeepObject;
                                var newDoor = await GlobalContext.Client.AddBoschDoorAsync(Item, door);
                                // The returned item carries the new server key, so later updates
                                // and deletes of this row refer to the stored record.
                                doorItem.Item = newDoor;
                            }
                            else if (x.ChangeType == ChangeType.Update)
                            {
                                await GlobalContext.Client.UpdateBoschDoorAsync(door);
                            }

                            else if (x.ChangeType == ChangeType.Delete)
                                await GlobalContext.Client.DeleteBoschDoorAsync(door);
                        }

                        else if (x.KeepObject.GetType() == typeof(DeviceItemViewModel))
                        {
                            var device = (x.KeepObject as DeviceItemViewModel).Item;

                            if (x.ChangeType == ChangeType.Add)
                            {
                                var deviceItem = (DeviceItemViewModel)x.KeepObject;
                                var newDevice = await GlobalContext.Client.AddBoschDeviceAsync(Item, device);
                                // Devices and skeds also get OnKeyChanged after their item is
                                // replaced.
                                deviceItem.Item = newDevice;
                                (x.KeepObject as DeviceItemViewModel).OnKeyChanged();
                            }

                            else if (x.ChangeType == ChangeType.Update)
                                await GlobalContext.Client.UpdateBoschDeviceAsync(device);

                            else if (x.ChangeType == ChangeType.Delete)
                                await GlobalContext.Client.DeleteBoschDeviceAsync(device);
                        }

                        else if (x.KeepObject.GetType() == typeof(UserItemViewModel))
                        {
                            var user = (x.KeepObject as UserItemViewModel).Item;

                            if (x.ChangeType == ChangeType.Add)
                            {
                                var userItem = (UserItemViewModel)x.KeepObject;
                                // A new user is added together with the person chosen on its row.
                                var newUser = await GlobalContext.Client.AddBoschUserAsync(Item, user, (PersonInfo)(x.KeepObject as UserItemViewModel).Person.Item);
                                userItem.Item = newUser;
                            }

                            else if (x.ChangeType == ChangeType.Update)
                            {
                                // After the update, every person linked to the user with the
                                // BoschUser relation is unlinked and the chosen person is linked,
                                // so exactly one person link remains.
                                await GlobalContext.Client.UpdateBoschUserAsync(user);

                                var existingPeople = await GlobalContext.Client.GetReferencingObjectsAsync<PersonInfo>((x.KeepObject as UserItemViewModel).Item, "BoschUser");

                                foreach (var person in existingPeople)
                                    await GlobalContext.Client.RemoveConnectedObjectAsync(person, (x.KeepObject as UserItemViewModel).Item, "BoschUser");

                                await GlobalContext.Client.AssignConnectedObjectAsync((x.KeepObject as UserItemViewModel).Person.Item, (x.KeepObject as UserItemViewModel).Item, "BoschUser", false);
                            }

                            else if (x.ChangeType == ChangeType.Delete)
                                await GlobalContext.Client.DeleteBoschUserAsync(user);
                        }

                        else if (x.KeepObject.GetType() == typeof(AuthorityItemViewModel))
                        {
                            var authority = (x.KeepObject as AuthorityItemViewModel).Item;

                            if (x.ChangeType == ChangeType.Add)
                            {
                                var authorityItem = (AuthorityItemViewModel)x.KeepObject;
                                var newAuthority = await GlobalContext.Client.AddBoschAuthorityLevelAsync(Item, authority);
                                // As for doors, the returned item replaces the row's item so later
                                // calls use the server key.
                                authorityItem.Item = newAuthority;
                            }

                            else if (x.ChangeType == ChangeType.Update)
                                await GlobalContext.Client.UpdateBoschAuthorityLevelAsync(authority);

                            else if (x.ChangeType == ChangeType.Delete)
                                await GlobalContext.Client.DeleteBoschAuthorityLevelAsync(authority);
                        }

                        else if (x.KeepObject.GetType() == typeof(SkedItemViewModel))
                        {
                            var sked = (x.KeepObject as SkedItemViewModel).Item;

                            if (x.ChangeType == ChangeType.Add)
                            {
                                var skedItem = (SkedItemViewModel)x.KeepObject;
                                var newSked = await GlobalContext.Client.AddBoschSkedAsync(Item, sked);
                                // As for doors, the returned item replaces the row's item, and
                                // OnKeyChanged follows as for devices.
                                skedItem.Item = newSked;
                                (x.KeepObject as SkedItemViewModel).OnKeyChanged();
                            }

                            else if (x.ChangeType == ChangeType.Update)
                                await GlobalContext.Client.UpdateBoschSkedAsync(sked);

                            else if (x.ChangeType == ChangeType.Delete)
                                await GlobalContext.Client.DeleteBoschSkedAsync(sked);
                        }

                        else if (x.KeepObject.GetType() == typeof(AreaItemViewModel))
                        {
                            var area = (x.KeepObject as AreaItemViewModel).Item;

                            if (x.ChangeType == ChangeType.Add)
                            {
                                var areaItem = (AreaItemViewModel)x.KeepObject;
                                var newArea = await GlobalContext.Client.AddBoschAreaAsync(Item, area);
                                // As for doors, the returned item replaces the row's item so later
                                // calls use the server key.
                                areaItem.Item = newArea;
                            }

                            else if (x.ChangeType == ChangeType.Update)
                                await GlobalContext.Client.UpdateBoschAreaAsync(area);

                            else if (x.ChangeType == ChangeType.Delete)
                                await GlobalContext.Client.DeleteBoschAreaAsync(area);
                        }

                        else if (x.KeepObject.GetType() == typeof(PointItemViewModel))
                        {
                            var point = (x.KeepObject as PointItemViewModel).Item;

                            if (x.ChangeType == ChangeType.Add)
                            {
                                var pointItem = (PointItemViewModel)x.KeepObject;
                                var newPoint = await GlobalContext.Client.AddBoschPointAsync(Item, point);
                                // As for doors, the returned item replaces the row's item so later
                                // calls use the server key.
                                pointItem.Item = newPoint;
                            }

                            else if (x.ChangeType == ChangeType.Update)
                                await GlobalContext.Client.UpdateBoschPointAsync(point);

                            else if (x.ChangeType == ChangeType.Delete)
                                await GlobalContext.Client.DeleteBoschPointAsync(point);
                        }

                        else if (x.KeepObject.GetType() == typeof(OutputItemViewModel))
                        {
                            var output = (x.KeepObject as OutputItemViewModel).Item;

                            if (x.ChangeType == ChangeType.Add)
                            {
                                var outputItem = (OutputItemViewModel)x.KeepObject;
                                var newOutput = await GlobalContext.Client.AddBoschOutputAsync(Item, output);
                                // As for doors, the returned item replaces the row's item so later
                                // calls use the server key.
                                outputItem.Item = newOutput;
                            }

                            else if (x.ChangeType == ChangeType.Update)
                                await GlobalContext.Client.UpdateBoschOutputAsync(output);

                            else if (x.ChangeType == ChangeType.Delete)
                                await GlobalContext.Client.DeleteBoschOutputAsync(output);
                        }

                        // Reached only when the call above did not throw, which keeps failed
                        // changes queued.
                        ChangeTrackers.Remove(x);
                    }

                    // Tells other views that this panel changed, with its key and name; this view
                    // model's own handler ignores the panel type.
                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(BoschPanelInfo),
                        ItemKey = Item.Key,
                        CommonName = Item.CommonName
                    });

                    // Clears whatever entries remain after the loop, and the dirty flag is reset,
                    // so the next save starts from an empty change list.
                    ChangeTrackers.Clear();
                    IsDirty = false;
                    return;
                }
                
                // Failure path: every section that holds an error gets its flag set, so several
                // sections can be flagged at once.
                if (HasErrors)
                    ViewPanelInformation = true;

                if (AssignedDoors.Any(x => x.HasErrors))
                    ViewDoors = true;

                if (AssignedDevices.Any(x => x.HasErrors))
                    ViewDevices = true;

                if (AssignedUsers.Any(x => x.HasErrors))
                {
                    ViewUsers = true;

                    // An extra message is shown when the errors include a user row with no person
                    // selected.
                    if (AssignedUsers.Any(x => x.PersonKey == null))
                        DXMessageBox.Show(Properties.Resources.Please_select_a_person, Properties.Resources.Users, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                if (AssignedAuthorities.Any(x => x.HasErrors))
                    ViewAuthorities = true;

                if (AssignedSkeds.Any(x => x.HasErrors))
                    ViewSkeds = true;

                if (AssignedAreas.Any(x => x.HasErrors))
                    ViewAreas = true;

                if (AssignedPoints.Any(x => x.HasErrors))
                    ViewPoints = true;

                if (AssignedOutputs.Any(x => x.HasErrors))
                    ViewOutputs = true;
            }

            catch (FailedOutcomeException ex)
            {
                // The license message appears only when the response is valid JSON whose Error
                // field equals LicenseLimitViolation; the IsValidJson check keeps non-JSON bodies
                // away from the deserializer, and they go to the generic error display.
                if (GlobalContext.IsValidJson(ex.ResponseString) && JsonConvert.DeserializeAnonymousType(ex.ResponseString, new { Error = "" }).Error == "LicenseLimitViolation")
                    DXMessageBox.Show(Properties.Resources.Unable_to_add_panel_The_license_limit_has_been_reached_Please_increase_panel_licenses_to_add_another_panel, Properties.Resources.License_Limit_Reached, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

                else
                    GlobalContext.DisplayError(nameof(IntrusionPanelViewModel), nameof(Saving), ex);
            }
        }

        /// <summary>
        /// The action argument is overwritten: base.Delete receives the replacement, which deletes
        /// the panel on the server, broadcasts a refresh for the panel's key and closes the
        /// document. A failure shows an error and leaves the document open.
        /// </summary>
        public override void Delete(Action action)
        {
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteBoschPanelAsync(Item);

                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(BoschPanelInfo),
                        ItemKey = Item.Key
                    });

                    Close();
                }

                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(IntrusionPanelViewModel), nameof(Delete)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            };

            base.Delete(action);
        }

        public override void Close()
        {
            // Closes the import window too when one was opened, so it does not outlive the panel
            // document.
            IntrusionImport?.IntrusionImportView.Close();
            base.Close();
        }

        /// <summary>
        /// Backing field for IsSubmitting; it starts false, so validation errors stay hidden until
        /// the first save attempt.
        /// </summary>
        private bool isSubmitting;

        /// <summary>
        /// The setter copies the value to every row that has a ChangeTrackers entry, so unchanged
        /// loaded rows keep their own setting. It then raises notifications for the validated panel
        /// fields so their bindings refresh and pick up the errors GetErrors now reports.
        /// </summary>
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;

                foreach (var x in ChangeTrackers.Select(x => x.KeepObject).OfType<DoorItemViewModel>())
                    x.IsSubmitting = value;

                foreach (var x in ChangeTrackers.Select(x => x.KeepObject).OfType<DeviceItemViewModel>())
                    x.IsSubmitting = value;

                foreach (var x in ChangeTrackers.Select(x => x.KeepObject).OfType<UserItemViewModel>())
                    x.IsSubmitting = value;

                foreach (var x in ChangeTrackers.Select(x => x.KeepObject).OfType<AuthorityItemViewModel>())
                    x.IsSubmitting = value;

                foreach (var x in ChangeTrackers.Select(x => x.KeepObject).OfType<SkedItemViewModel>())
                    x.IsSubmitting = value;

                foreach (var x in ChangeTrackers.Select(x => x.KeepObject).OfType<AreaItemViewModel>())
                    x.IsSubmitting = value;

                foreach (var x in ChangeTrackers.Select(x => x.KeepObject).OfType<PointItemViewModel>())
                    x.IsSubmitting = value;

                foreach (var x in ChangeTrackers.Select(x => x.KeepObject).OfType<OutputItemViewModel>())
                    x.IsSubmitting = value;

                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => AssignedBoschServiceKey);
                RaisePropertyChanged(() => IpAddress);
                RaisePropertyChanged(() => PassCode);
            }
        }

        /// <summary>
        /// Null checks every validated field and returns only the first failing field's message. A
        /// name that matches none of the checks, including an empty string, returns null. While
        /// IsSubmitting is false the result is null for every name.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                // A missing display name is reported as soon as a save has been attempted.
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                    return new string[] { Properties.Resources.Please_enter_a_display_name };
            }

            if (propertyName == null || propertyName == nameof(AssignedBoschServiceKey))
            {
                // No service chosen: reported while submitting.
                if (IsSubmitting && AssignedBoschServiceKey == null)
                    return new string[] { Properties.Resources.Please_select_a_bosch_service };
            }

            if (propertyName == null || propertyName == nameof(IpAddress))
            {
                // Empty is tested first, so the pattern checks never run on a null address. A
                // value such as "-host" or "my host" is rejected.
                if (IsSubmitting && string.IsNullOrEmpty(IpAddress))
                    return new string[] { Properties.Resources.Please_enter_a_valid_host_name };

                else if (IsSubmitting && (Regex.IsMatch(IpAddress, @"^-.*$") || (Regex.IsMatch(IpAddress, @" ")))) //Bosch does not allow spaces or leading dashes
                    return new string[] { Properties.Resources.Please_enter_a_valid_host_name };
            }

            if (propertyName == null || propertyName == nameof(PassCode))
            {
                // A missing passcode is reported first, which keeps the length test from running
                // on null.
                if (IsSubmitting && string.IsNullOrEmpty(PassCode))
                    return new string[] { Properties.Resources.Please_enter_a_password };

                else if (IsSubmitting && PassCode.Count() > 23)
                    return new string[] { Properties.Resources.Password_must_be_less_than_23_characters };

            }

            return null;
        }

        /// <summary>
        /// Runs GetErrors for all fields, so it is true only while submitting with at least one
        /// panel field invalid; row errors are not included.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return GetErrors(null) != null;
            }
        }

        /// <summary>
        /// The INotifyDataErrorInfo event that bindings subscribe to for error updates.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Raises ErrorsChanged for one property name, and does nothing when no handler is
        /// subscribed.
        /// </summary>
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
