/*
 * Edit view model for a group document. It loads the group's permissions, the applications in its
 * folder, those applications' event types and the group's users, lets the UI add, remove and
 * retarget permissions, and writes everything back on save. Initialize runs the loads in a fixed
 * order because LoadEventTypes walks the Applications collection that LoadApplications fills.
 * Saving stores the group itself first, then replays each pending change tracker against the
 * server, then reloads the global rights and broadcasts RefreshRequired so other views update. The
 * display-name check reports an error only while IsSubmitting is true, so validation is driven by
 * the save attempt.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Wraps a GroupInfo through the DocumentViewModel base and implements INotifyDataErrorInfo
    /// through GetErrors, HasErrors and ErrorsChanged further down.
    /// </summary>
    public class GroupViewModel : DocumentViewModel<GroupInfo>, INotifyDataErrorInfo
    {
        #region Public Properties

        /// <summary>
        /// Reads and writes the wrapped item's Description through the base class accessors rather
        /// than a backing field, so the value lives on Item.
        /// </summary>
        public virtual string Description
        {
            get => GetItemProperty(() => Description);
            set => SetItemProperty(() => Description, value);
        }

        /// <summary>
        /// Holds the rights whose Application link points at GlobalContext.KeepApiApp.
        /// LoadOperationRights replaces the whole collection instead of filling it, so the property
        /// must stay virtual for the POCO proxy to raise change notification on the new instance.
        /// </summary>
        public virtual ObservableCollection<PermissionItemViewModel> KeepObjectPermissions { get; set; } = [];

        /// <summary>
        /// Choices for the object type of a permission. Each Tag is the type string that
        /// LoadOperationRights compares with an operation right's System value, so tags must stay
        /// unique: SingleOrDefault there throws if two entries share one. OrderByDescending on a
        /// bool puts true after false in reverse, so the All_Types entry (tag "*") comes first and
        /// the rest follow sorted by their localized Content.
        /// </summary>
        public ComboBoxEditItem[] KeepObjectTypes { get; set; } = new[]
        {
            new ComboBoxEditItem
            {
                Content = Resources.All_Types,
                Image = DXImageHelper.GetImageSource("/Images/Support/Feature_16x16.png"),
                Tag = "*"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Access_Level,
                Image = DXImageHelper.GetImageSource("/Images/Toolbox Items/Chart2_16x16.png"),
                Tag = "AccessLevel"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Alarm_Definition,
                Image = DXImageHelper.GetImageSource("/Images/Toolbox Items/Report2_16x16.png"),
                Tag = "AlarmDefinition"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Area,
                Image = DXImageHelper.GetImageSource("/Images/Scheduling/SnapToCells_16x16.png"),
                Tag = "LocalArea"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Area_Assignment,
                Image = DXImageHelper.GetImageSource("/Images/Spreadsheet/AllowUsersToEditRanges_16x16.png"),
                Tag = "AreaAssignment"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Area_Authority,
                Image = DXImageHelper.GetImageSource("/Images/Spreadsheet/AllowUsersToEditRanges_16x16.png"),
                Tag = "AreaAuthority"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Badge_Type,
                Image = DXImageHelper.GetImageSource("/Images/Mail/EditContact_16x16.png"),
                Tag = "BadgeType"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Badge_Type_Field,
                Image = DXImageHelper.GetImageSource("/Images/Mail/EditContact_16x16.png"),
                Tag = "BadgeTypeField"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Bosch_Area,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/zone.png")),
                Tag = "BoschArea"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Bosch_Authority_Level,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/lock.png")),
                Tag = "BoschAuthorityLevel"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Bosch_Device,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/device.png")),
                Tag = "BoschDevice"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Bosch_Door,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/door.png")),
                Tag = "BoschDoor"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Bosch_Output,
                Image = DXImageHelper.GetImageSource("/Images/Programming/Technology_16x16.png"),
                Tag = "BoschOutput"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Bosch_Panel,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/panel.png")),
                Tag = "BoschPanel"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Bosch_Point,
                Image = DXImageHelper.GetImageSource("/Images/Maps/GeoPoint_16x16.png"),
                Tag = "BoschPoint"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Bosch_Service,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/bosch_service.png")),
                Tag = "BoschService"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Bosch_Sked,
                Image = DXImageHelper.GetImageSource("/Images/Scheduling/Calendar_16x16.png"),
                Tag = "BoschSked"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Bosch_User,
                Image = DXImageHelper.GetImageSource("/Images/People/Customer_16x16.png"),
                Tag = "BoschUser"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Camera,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/camera.png")),
                Tag = "Camera"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Card_Format,
                Image = DXImageHelper.GetImageSource("/Images/Analysis/LineStyle_16x16.png"),
                Tag = "CardFormat"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Controller,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/controller.png")),
                Tag = "Controller"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Dashboard,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/dashboard.png")),
                Tag = "Dashboard"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Dashboard_Item,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/dashboardItem.png")),
                Tag = "DashboardItem"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Downstream,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")),
                Tag = "Downstream"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Elevator_Access_Level,
                Image = DXImageHelper.GetImageSource("/Images/Mode/TouchMode_16x16.png"),
                Tag = "ElevatorAccessLevel"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Engage_Reader,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/reader.png")),
                Tag = "EngageReader"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Event_Message,
                Image = DXImageHelper.GetImageSource("/Images/Miscellaneous/Windows_16x16.png"),
                Tag = "EventMessage"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Event_Type,
                Image = DXImageHelper.GetImageSource("/Images/Toolbox Items/Subreport_16x16.png"),
                Tag = "EventType"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Execute_Procedure,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/script_gear.png")),
                Tag = "ExecuteProcedureAction"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Floorplan,
                Image = DXImageHelper.GetImageSource("/Images/Maps/Map_16x16.png"),
                Tag = "Floorplan"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Floorplan_Item,
                Image = DXImageHelper.GetImageSource("/Images/Maps/Map_16x16.png"),
                Tag = "FloorplanItem"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Folder,
                Image = DXImageHelper.GetImageSource("/Images/Actions/Open_16x16.png"),
                Tag = "Folder"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Gateway,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/router.png")),
                Tag = "EngageIpGateway"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Generic,
                Image = DXImageHelper.GetImageSource("/Images/Support/Question_16x16.png"),
                Tag = "Generic"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Group,
                Image = DXImageHelper.GetImageSource("/Images/People/UserGroup_16x16.png"),
                Tag = "Group"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Holiday,
                Image = DXImageHelper.GetImageSource("/Images/Toolbox Items/PictureBox_16x16.png"),
                Tag = "Holiday"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Image,
                Image = DXImageHelper.GetImageSource("/Images/Content/Image_16x16.png"),
                Tag = "ImagePointer"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Input,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/input.png")),
                Tag = "DorveviaInput"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Instance,
                Image = DXImageHelper.GetImageSource("/Images/Data/Database_16x16.png"),
                Tag = "Instance"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Instance_Settings,
                Image = DXImageHelper.GetImageSource("/Images/Data/ManageDatasource_16x16.png"),
                Tag = "InstanceSettings"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Keep_Object,
                Image = DXImageHelper.GetImageSource("/Images/Support/Question_16x16.png"),
                Tag = "KeepObject"
            },
            new ComboBoxEditItem
            {
                Content = Resources.LDAP_Agent,
                Image = DXImageHelper.GetImageSource("/Images/Actions/OpenHyperlink_16x16.png"),
                Tag = "LdapAgent"
            },
            new ComboBoxEditItem
            {
                Content = Resources.LDAP_Query,
                Image = DXImageHelper.GetImageSource("/Images/Setup/LoadPageSetup_16x16.png"),
                Tag = "LdapQuery"
            },
            new ComboBoxEditItem
            {
                Content = Resources.License,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/key.png")),
                Tag = "License"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Message_Template,
                Image = DXImageHelper.GetImageSource("/Images/Mail/EmailTemplate_16x16.png"),
                Tag = "MessageTemplate"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Notification_Action,
                Image = DXImageHelper.GetImageSource("/Images/Mail/Send_16x16.png"),
                Tag = "NotificationAction"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Output,
                Image = DXImageHelper.GetImageSource("/Images/Support/Suggestion_16x16.png"),
                Tag = "DorveviaOutput"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Permission,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/key.png")),
                Tag = "OperationRight"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Person,
                Image = DXImageHelper.GetImageSource("/Images/People/Employee_16x16.png"),
                Tag = "Person"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Procedure,
                Image = DXImageHelper.GetImageSource("/Images/Programming/Scripts_16x16.png"),
                Tag = "HgProcedure"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Reader,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/reader.png")),
                Tag = "DorveviaReader"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Schedule,
                Image = DXImageHelper.GetImageSource("/Images/Scheduling/Calendar_16x16.png"),
                Tag = "Schedule"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Service_Container,
                Image = DXImageHelper.GetImageSource("/Images/Support/Version_16x16.png"),
                Tag = "ServiceContainer"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Engage_Site,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/server.png")),
                Tag = "EngageSite"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Trigger,
                Image = DXImageHelper.GetImageSource("/Images/Programming/Scripts_16x16.png"),
                Tag = "HgTrigger"
            },
            new ComboBoxEditItem
            {
                Content = Resources.User,
                Image = DXImageHelper.GetImageSource("/Images/People/Customer_16x16.png"),
                Tag = "User"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Visit,
                Image = DXImageHelper.GetImageSource("/Images/Scheduling/GroupByDate_16x16.png"),
                Tag = "Visit"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Web_Hook,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/link.png")),
                Tag = "WebHook"
            },
            new ComboBoxEditItem
            {
                Content = Resources.EOL_Table,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/resistor_16.png")),
                Tag = "InputScanner"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Visitor,
                Image = DXImageHelper.GetImageSource("/Images/Business Objects/BOCustomer_16x16.png"),
                Tag = "Attendee"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Kone_Cabin_Access,
                Image = DXImageHelper.GetImageSource("/Images/Sort/SortDialog_16x16.png"),
                Tag = "KoneCabinAccess"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Visitor_Management_Settings,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/vm_settings.png")),
                Tag = "VisitorManagementSettings"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Building,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/building.png")),
                Tag = "Building"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Aws_Kinesis_Alarm_Action_Full,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/awskinesis.png")),
                Tag = "AwsKinesisAlarmAction"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Aws_Sns_Alarm_Action_Full,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/awssns.png")),
                Tag = "AwsSnsAlarmAction"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Aws_Sqs_Alarm_Action_Full,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/awssqs.png")),
                Tag = "AwsSqsAlarmAction"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Aws_Kinesis_Event_Destination_Full,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/awskinesis.png")),
                Tag = "AwsKinesisEventDestination"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Aws_Sns_Event_Destination_Full,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/awssns.png")),
                Tag = "AwsSnsEventDestination"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Aws_Sqs_Event_Destination_Full,
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/awssqs.png")),
                Tag = "AwsSqsEventDestination"
            },
            new ComboBoxEditItem
            {
                Content = Resources.Floor,
                Image = DXImageHelper.GetImageSource("/Images/Snap/RowIndex_16x16.png"),
                Tag = "Floor"
            }
        }.OrderByDescending(x => (string)x.Content == Resources.All_Types).ThenBy(x => x.Content).ToArray();

        /// <summary>
        /// Holds the rights linked to any application other than KeepApiApp. It is replaced
        /// wholesale by LoadOperationRights and, unlike KeepObjectPermissions, is not sorted.
        /// </summary>
        public virtual ObservableCollection<PermissionItemViewModel> EventTypePermissions { get; set; } = [];

        /// <summary>
        /// Applications of the folder with KeepApiApp filtered out. Saving looks up a permission's
        /// ApplicationKey here to find the API key and the target of a move.
        /// </summary>
        public virtual ObservableCollection<BaseViewModel<AppInfo>> Applications { get; set; } = [];

        /// <summary>
        /// Event types of every application in Applications, appended one application at a time.
        /// This is the pool that AppliesToEventTypePermission filters by application.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> EventTypes { get; set; } = [];

        /// <summary>
        /// Users that belong to the group. LoadUsers replaces it each time, and the RefreshRequired
        /// handler in the constructor triggers that reload.
        /// </summary>
        public virtual ObservableCollection<UsersListItemViewModel> UsersList { get; set; } = [];

        #endregion Public Properties

        /// <summary>
        /// Passes the group to the base class and subscribes to RefreshRequired messages. Folder is
        /// not set yet at this point, because Create assigns it after construction, so the handler
        /// reads Folder only when a message arrives.
        /// </summary>
        public GroupViewModel(GroupInfo group) : base(group)
        {
            Messenger.Default.Register(this, async (RefreshRequired x) =>
            {
                // Reloads users only for user changes in this group's own folder. Group refreshes,
                // including the one Saving itself sends, are ignored here.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(UserInfo))
                {
                    await LoadUsers();
                }
            });
        }

        /// <summary>
        /// Creates a new instance of the <see cref="GroupViewModel"/> class.
        /// </summary>
        public static Task<GroupViewModel> Create(FolderInfo folder, GroupInfo group = null)
        {
            // POCO view model
            var viewModel = ViewModelSource.Create(() => new GroupViewModel(group));

            // POCO properties for two-way databinding
            viewModel.Caption = viewModel.CommonName ?? Resources.New_Group;
            // Caption and image are set on the proxy returned by ViewModelSource, so the bindings
            // see them through the POCO properties.
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/People/UserGroup_16x16.png");
            // Folder is assigned after construction. Every load method and the save path read it,
            // so Initialize must not run before this line.
            viewModel.Folder = folder;
            // Nothing here is awaited; the factory returns an already completed task so it can be
            // used like an asynchronous factory.
            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// Runs the loads in sequence. While IsInitialized is false each loader rethrows its
        /// exception, so any failure lands in this method's catch, which shows the error and closes
        /// the document.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                // Needs Key. For a new group Key is null, so both permission collections stay
                // empty.
                await LoadOperationRights();

                // Must precede LoadEventTypes, which iterates the Applications collection filled
                // here.
                await LoadApplications();

                // Issues one request per loaded application.
                await LoadEventTypes();

                // Does nothing for an unsaved group, because LoadUsers checks Key.
                await LoadUsers();

                // The instance is looked up for this view model's Folder.
                var instance = await GlobalContext.GetInstanceForFolder(Folder);
                // When the instance has opted in, the Holiday type entry is swapped for a
                // HolidayDay entry found by the Content predicate. The swap happens after
                // LoadOperationRights has already sorted KeepObjectPermissions by the original
                // list, and the new entry is not re-sorted.
                if (instance.Holiday2OptIn)
                {
                    KeepObjectTypes = KeepObjectTypes.ReplaceItem(y => y.Content.Equals(Resources.Holiday), new ComboBoxEditItem
                    {
                        Content = Resources.HolidayDay,
                        Image = DXImageHelper.GetImageSource("/Images/Toolbox Items/PictureBox_16x16.png"),
                        Tag = "HolidayDay"
                    }).ToArray();
                }

                // Have to reset tracker only after permissions are loaded
                AddCollectionChangedEventHandler(KeepObjectPermissions);
                // The handlers attach to the collection instances created by LoadOperationRights
                // above. Attaching them any earlier would hook collections that are about to be
                // discarded.
                AddCollectionChangedEventHandler(EventTypePermissions);
            }
            catch (Exception ex)
            {
                // HandleException returns the text to display. After the message is dismissed the
                // document closes, because a partly loaded group is not left open.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(GroupViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        /// <summary>
        /// Loads members only for a saved group. With a null Key the call is skipped and UsersList
        /// keeps its previous contents.
        /// </summary>
        private async Task LoadUsers()
        {
            try
            {
                if (Key != null)
                {
                    // Sends the whole Item as the group to query.
                    var userInfos = await GlobalContext.Client.GetUsersInGroupAsync(Item);
                    // Replaces the collection rather than clearing it, so bindings pick up the new
                    // list through the virtual property setter.
                    UsersList = new ObservableCollection<UsersListItemViewModel>(userInfos.Select(x => new UsersListItemViewModel(x)));
                }
            }
            catch (Exception ex)
            {
                // After initialization the error is only passed to HandleException and the
                // returned message is dropped, so no dialog appears. During initialization the
                // error goes up to Initialize instead.
                if (IsInitialized)
                {
                    GlobalContext.HandleException(ex,nameof(GroupViewModel), nameof(LoadUsers));
                }
                else
                {
                    throw ex;
                }

            }
        }

        /// <summary>
        /// Keeps the document caption in step with the name. Here a null, empty or whitespace name
        /// falls back to New_Group, while Create falls back only when the name is null.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);
            if (e.PropertyName == nameof(CommonName))
            {
                // For example, typing "  " shows New_Group, and typing "Staff" shows "Staff".
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_Group;
            }
        }

        /// <summary>
        /// Fetches every operation right in the folder once and splits it into the two permission
        /// collections. A right belongs to this group when one of its ObjectLinks has Relation
        /// "Credential" and LinkedObjectKey equal to the group's Key.
        /// </summary>
        public async Task LoadOperationRights()
        {
            try
            {
                if (Key != null)
                {
                    // The filter is lazy, and both lines below enumerate it, which runs the
                    // predicate twice over the fetched list.
                    var operationRightInfos = (await GlobalContext.Client.GetOperationRightsAsync(Folder)).Where(x => x.ObjectLinks.Any(y => y.Relation == "Credential" && y.LinkedObjectKey == Key));
                    // Keeps rights linked to KeepApiApp and orders them by the display name of the
                    // KeepObjectTypes entry whose Tag equals the right's System value. If no tag
                    // matches, the raw System string is used as the sort key. For example, a right
                    // with System "Person" sorts under Resources.Person.
                    KeepObjectPermissions = new ObservableCollection<PermissionItemViewModel>(operationRightInfos.Where(x => x.ObjectLinks.Any(y => y.Relation == "Application" && y.LinkedObjectKey == GlobalContext.KeepApiApp.Key)).OrderBy(x => KeepObjectTypes.SingleOrDefault(y => (string)y.Tag == x.System)?.Content ?? x.System).Select(x => new PermissionItemViewModel(x, null)));
                    // Takes rights linked to any other application. A right with Application links
                    // to both KeepApiApp and another application shows up in both collections, and
                    // a right with no Application link appears in neither.
                    EventTypePermissions = new ObservableCollection<PermissionItemViewModel>(operationRightInfos.Where(x => x.ObjectLinks.Any(y => y.Relation == "Application" && y.LinkedObjectKey != GlobalContext.KeepApiApp.Key)).Select(x => new PermissionItemViewModel(x, null)));
                }
            }
            catch (Exception ex)
            {
                if (IsInitialized)
                {
                    GlobalContext.HandleException(ex, nameof(GroupViewModel), nameof(LoadOperationRights));
                }
                else
                {
                    throw ex;
                }

            }
        }

        /// <summary>
        /// Reloads the folder's applications with KeepApiApp excluded, so that one can never be
        /// chosen as an event-type application or found by the lookups in Saving.
        /// </summary>
        public async Task LoadApplications()
        {
            try
            {
                var appInfos = await GlobalContext.Client.GetAppsAsync(Folder);
                // Replaces the collection. LoadEventTypes reads it afterwards, so calling that
                // method before this one works on a stale or empty list.
                Applications = new ObservableCollection<BaseViewModel<AppInfo>>(appInfos.Where(x => x.Key != GlobalContext.KeepApiApp.Key).Select(x => new BaseViewModel<AppInfo>(x)));
            }
            catch (Exception ex)
            {
                if (IsInitialized)
                {
                    GlobalContext.HandleException(ex, nameof(GroupViewModel), nameof(LoadApplications));
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Rebuilds EventTypes in place: the same collection instance is cleared and refilled
        /// rather than replaced.
        /// </summary>
        public async Task LoadEventTypes()
        {
            try
            {
                EventTypes.Clear();

                foreach (var app in Applications)
                {
                    // Applications are queried one after another. If one request fails, the event
                    // types already appended stay in the list, so it can be partial.
                    EventTypes.AddRange((await GlobalContext.Client.GetEventTypesAsync(app.Item)).Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception ex)
            {
                if (IsInitialized)
                {
                    GlobalContext.HandleException(ex, nameof(GroupViewModel), nameof(LoadEventTypes));
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Ties the new right to KeepApiApp's key. Applications excludes that app, so on save the
        /// lookup misses and the API key falls back to "KeepApi".
        /// </summary>
        public void AddPermission()
        {
            // The null item marks a right that does not exist on the server yet.
            KeepObjectPermissions.Add(new PermissionItemViewModel(null, GlobalContext.KeepApiApp.Key));
        }

        /// <summary>
        /// Starts with no application. AppliesToEventTypePermission matches event types by
        /// ApplicationKey, so an application has to be chosen before event types can be picked.
        /// </summary>
        public void AddEventTypePermission()
        {
            EventTypePermissions.Add(new PermissionItemViewModel(null, null));
        }

        public void DeletePermission(PermissionItemViewModel permission)
        {
            // Removing an item that is not in the collection is a no-op, because the bool result
            // of Remove is ignored.
            KeepObjectPermissions.Remove(permission);
        }

        public void DeleteEventTypePermission(PermissionItemViewModel permission)
        {
            EventTypePermissions.Remove(permission);
        }

        public void Linking(PermissionItemViewModel permission)
        {
            // Opens the linking dialog for the permission; nothing here inspects its result.
            LinkingViewModel.ShowDialog(permission);
        }

        public void AppliesTo(PermissionItemViewModel permission)
        {
            // Opens the picker preloaded with the permission's current AppliesTo objects, each
            // wrapped as an AssociationViewModel.
            var vm = SelectItemsViewModel.ShowDialog(null, new ObservableCollection<AssociationViewModel>(permission.AppliesTo.Select(x => new AssociationViewModel(x,true))), "Applies To", "Assign Object", typeof(BaseInfo));
            // Cancel leaves AppliesTo untouched.
            if (vm.ButtonResult == PromptButtons.Ok)
            {
                // Entries without a Key are dropped, so only server objects are kept in AppliesTo.
                permission.AppliesTo = vm.AssignedItems.Where(x => x.Key != null).Select(x => x.Item).ToArray();
            }
        }

        public void AppliesToEventTypePermission(PermissionItemViewModel permission)
        {
            // Offers only event types that have an "App" link to the permission's application,
            // sorted by name. A permission whose ApplicationKey is null therefore sees only event
            // types whose App link also has a null key.
            var selectableItems = EventTypes.Where(x => x.Item.ObjectLinks.Any(y => y.Relation == "App" && y.LinkedObjectKey == permission.ApplicationKey)).OrderBy(x => x.CommonName).ToList();
            // Works on a mutable copy; the permission is changed only when the dialog returns Ok.
            var assignedItems = permission.AppliesTo.Select(x => new AssociationViewModel(x, true)).ToList();

            var vm = BatchAssignmentViewModel.ShowDialog(selectableItems, assignedItems);

            if (vm.ButtonResult == PromptButtons.Ok)
            {
                foreach (var batchAssignmentItem in vm.BatchAssignmentItems)
                {
                    // Adds an item that was newly ticked. The Item is taken from selectableItems
                    // by key, and Single throws unless exactly one selectable item has that key.
                    if (batchAssignmentItem.IsSelected && assignedItems.All(x => x.Key != batchAssignmentItem.Key))
                    {
                        assignedItems.Add(new AssociationViewModel(null, true)
                        {
                            Key = batchAssignmentItem.Key,
                            Item = selectableItems.OfType<AssociationViewModel>().Single(x => x.Key == batchAssignmentItem.Key).Item
                        });
                    }

                    // Removes an item that was unticked. For example, with {A, B} assigned, A and
                    // C ticked and B unticked, the result is {A, C}. Assigned items that do not
                    // appear in the batch list are kept.
                    if (!batchAssignmentItem.IsSelected && assignedItems.OfType<AssociationViewModel>().Any(x => x.Key == batchAssignmentItem.Key))
                    {
                        assignedItems.Remove(assignedItems.Single(x => x.Key == batchAssignmentItem.Key));
                    }
                }

                // Unlike AppliesTo, this keeps every assigned Item and does not drop entries
                // without a Key.
                permission.AppliesTo = assignedItems.Select(x => x.Item).ToArray();
            }
        }

        /// <summary>
        /// Saves the group and then the pending permission changes. The nested checks mean that if
        /// the name or any permission has errors, nothing is sent and no message is shown beyond
        /// the validation errors themselves.
        /// </summary>
        public override async Task Saving()
        {
            try
            {
                // This has to come first: GetErrors reports the missing name only while
                // IsSubmitting is true, so HasErrors below would otherwise always be false.
                IsSubmitting = true;

                if (!HasErrors)
                {
                    if (!KeepObjectPermissions.Any(x => x.HasErrors))
                    {
                        if (!EventTypePermissions.Any(x => x.HasErrors))
                        {
                            // An empty Href marks a group that has never been saved. The server's
                            // copy then replaces Item, which gives the group the Key that the
                            // permission calls below need.
                            if (string.IsNullOrEmpty(Href))
                            {
                                Item = await GlobalContext.Client.AddGroupAsync(Folder, Item);
                            }
                            else
                            {
                                await GlobalContext.Client.UpdateGroupAsync(Item);
                            }

                            // Iterates over a snapshot, because trackers are removed from
                            // ChangeTrackers inside the loop.
                            foreach (var changeTracker in ChangeTrackers.ToList())
                            {
                                // Only permission trackers trigger server calls. Trackers of any
                                // other kind are removed further down without any action.
                                switch (changeTracker.KeepObject)
                                {
                                    case PermissionItemViewModel permission:
                                        if (changeTracker.ChangeType == ChangeType.Insert)
                                        {
                                            // Creates the right for this group's Key using the API
                                            // key of the permission's application. When
                                            // ApplicationKey is not in Applications, for example
                                            // KeepApiApp's key set by AddPermission, the lookup
                                            // returns null and "KeepApi" is used. The returned
                                            // right replaces permission.Item.
                                            permission.Item = await GlobalContext.Client.AddOperationRightsAsync(Folder, Applications.SingleOrDefault(x => x.Key == permission.ApplicationKey)?.Item.ApiKey ?? "KeepApi", Key, permission.Item, permission.AppliesTo);
                                        }

                                        // Updates push the tags and the right itself first, then
                                        // bring the server's AppliesTo links in line with
                                        // permission.AppliesTo.
                                        if (changeTracker.ChangeType == ChangeType.Update)
                                        {
                                            // Update tag list object links
                                            await permission.UpdateTags();

                                            // Update permission
                                            await GlobalContext.Client.UpdateOperationRightsAsync(permission.Item);

                                            // Remove AppliesTo ObjectLinks missing from the AppliesTo collection and add new ones to keep them in sync
                                            foreach (var objectLink in permission.Item.ObjectLinks.Where(x => x.Relation == "AppliesTo" && !permission.AppliesTo.Any(y => y.Key == x.LinkedObjectKey)))
                                            {
                                                // The loop walks the ObjectLinks array as it was
                                                // when the enumeration began, so reassigning
                                                // ObjectLinks inside the loop only updates the local
                                                // copy.
                                                await GlobalContext.Client.RemoveConnectedObjectAsync(permission.Item, new BaseInfo { Key = objectLink.LinkedObjectKey }, "AppliesTo");
                                                permission.Item.ObjectLinks = permission.Item.ObjectLinks.Where(x => x != objectLink).ToArray();
                                            }

                                            // Assigns objects that have no AppliesTo link yet. For
                                            // example, with links {A, B} and AppliesTo {B, C}, the
                                            // first loop removes A and this loop adds C, leaving
                                            // {B, C}.
                                            foreach (var keepObject in permission.AppliesTo.Where(x => permission.Item.ObjectLinks.All(y => y.Relation != "AppliesTo" || y.LinkedObjectKey != x.Key)))
                                            {
                                                await GlobalContext.Client.AssignConnectedObjectAsync(permission.Item, keepObject, "AppliesTo");
                                                // Mirrors the new server link locally so that
                                                // ObjectLinks matches the server without a reload.
                                                permission.Item.ObjectLinks = permission.Item.ObjectLinks.Concat(new[]
                                                {
                                                    new ObjectLinkItem
                                                    {
                                                        Relation = "AppliesTo",
                                                        LinkedObjectKey = keepObject.Key
                                                    }
                                                }).ToArray();
                                            }

                                            // Move to another Application
                                            if (permission.Item.ObjectLinks.Any(x => x.Relation == "Application") && !permission.Item.ObjectLinks.Any(x => x.Relation == "Application" && x.LinkedObjectKey == permission.ApplicationKey))
                                            {
                                                // Single requires ApplicationKey to belong to
                                                // Applications. KeepApiApp is excluded from that
                                                // list, so a move to it cannot be resolved here.
                                                var application = Applications.Single(x => x.Key == permission.ApplicationKey).Item;

                                                await GlobalContext.Client.AssignConnectedObjectAsync(permission.Item, application, "Application", true);

                                                // Assumes exactly one Application link and retargets
                                                // that local link to match the server.
                                                var vm = permission.Item.ObjectLinks.Single(x => x.Relation == "Application");
                                                vm.LinkedObjectKey = application.Key;
                                                vm.CommonName = application.CommonName;
                                            }
                                        }

                                        if (changeTracker.ChangeType == ChangeType.Delete)
                                        {
                                            // Deletes the right that the tracker's permission
                                            // holds.
                                            await GlobalContext.Client.DeleteOperationRightsAsync(permission.Item);
                                        }
                                        break;
                                }

                                // A tracker is removed only after its server calls succeed, so
                                // when an exception leaves the loop the later trackers remain.
                                ChangeTrackers.Remove(changeTracker);
                            }

                            // Reloads the global rights after all changes have been sent, so any
                            // cached permissions reflect this save.
                            await GlobalContext.LoadOperationRights();
                            // Tells other views that this group changed, giving the key and the
                            // current name. The handler in this class's constructor listens only
                            // for UserInfo, so it does not react to this message.
                            Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(GroupInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
                            // Each tracker is removed once sent. If any call fails, only the
                            // remaining changes are tried again on the next save.
                            ChangeTrackers.Clear();
                            // Reached only when every call above succeeded; any exception skips it
                            // and leaves the document dirty.
                            IsDirty = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every save error ends here. IsDirty stays true and the remaining trackers are
                // kept.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(GroupViewModel), nameof(Saving)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public async Task AddUser()
        {
            try
            {
                // Opens the add-user flow for this folder with no director. If a RefreshRequired
                // for UserInfo in this folder arrives later, the constructor's handler reloads
                // UsersList.
                await GlobalContext.AddUser(Folder, director: null);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(GroupViewModel), nameof(AddUser)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds the deletion routine that is handed to the base Delete. The async lambda becomes
        /// an async void Action that nothing awaits, so its own catch block is the only place its
        /// errors surface.
        /// </summary>
        public override void Delete(Action action)
        {
            action = new Action(async () =>
            {
                try
                {
                    // Deletes the group on the server before anything else, so the refresh message
                    // and Close run only after the delete succeeded.
                    await GlobalContext.Client.DeleteGroupAsync(Item);
                    // Sends the key of the group that was just deleted so that lists in the same
                    // folder can drop it.
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(GroupInfo), ItemKey = Item.Key });
                    Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(GroupViewModel), nameof(Delete)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            });

            // The routine built above is the action passed to the base class.
            base.Delete(action);
        }

        #region Server Side Validation
        
        /// <summary>
        /// Backing field for IsSubmitting; it has a hand-written setter so that setting it can also
        /// notify other properties.
        /// </summary>
        private bool isSubmitting;

        /// <summary>
        /// Excluded from automatically generated layouts, because the flag only drives validation.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);//triggers GetErrors(nameof(CommonName)); therefore allows server-based validation
                // Pushes the flag only to permissions that have a pending change tracker.
                // Permissions without one keep their previous value.
                foreach (var y in ChangeTrackers.Select(x => x.KeepObject).OfType<PermissionItemViewModel>())
                {
                    y.IsSubmitting = value;
                }
            }
        }

        /// <summary>
        /// Reports a single error, the missing display name, for either a request for all errors
        /// (null) or a request for CommonName, and only while IsSubmitting is true. Any other
        /// property returns null.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting)
                {
                    // A whitespace-only name passes this check, because IsNullOrEmpty does not
                    // treat spaces as empty.
                    if (string.IsNullOrEmpty(CommonName))
                    {
                        return new[] { Resources.Please_enter_a_display_name};
                    }
                }
            }

            // Returning null means no errors; HasErrors relies on that.
            return null;
        }

        /// <summary>
        /// True only when a submit is in progress and the name is null or empty.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        /// <summary>
        /// Part of the INotifyDataErrorInfo contract that bindings subscribe to.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            // The null-conditional call skips the raise when no one has subscribed.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion Server Side Validation
    }
}
