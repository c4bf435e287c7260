/*
 * Loads the data a reader document shows (schedules, reader modes, elevator downstreams and access
 * levels, cameras, views and instance settings) from GlobalContext.Client into the view model's
 * collections and properties, and sends pulse and online-mode commands for the reader. Most
 * loaders skip their fetch when the user lacks read permission for that object type or when the
 * reader has no Key. Nearly all of them follow one error rule: before IsInitialized is set a
 * failure is rethrown to the caller, and after it the error goes to GlobalContext.HandleException
 * and the load is abandoned. LoadReaderModes rebuilds ReaderModes by pairing each linked procedure
 * with the controller trigger that links to it, using DeserializeActionList to read each
 * procedure's actions. Several loaders read the item's object links only before initialization.
 */
using System;
using Lanmerel.Keep.Dorvevia.Actions;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public partial class ReaderViewModel : DocumentViewModel<DorveviaReaderInfo>, INotifyDataErrorInfo
    {
        #region Schedules

        /// <summary>
        /// Load the Schedules associated with this deivces folder
        /// </summary>
        public async Task LoadSchedules()
        {
            // Before initialization a failure propagates, so whoever is loading the document sees
            // it. After initialization the failure is only reported, and Schedules keeps its
            // previous value because the assignment is never reached.
            try
            {
                // Without Schedule read permission nothing is fetched and Schedules is left as it
                // was.
                if (GlobalContext.HasReadPermission("Schedule"))
                {
                    //Get Schedules from device folder
                    var schedules = await GlobalContext.Client.GetSchedulesAsync(Folder);
                    // Each call replaces the collection with a new instance instead of refilling
                    // the old one.
                    Schedules = new ObservableCollection<ScheduleInfo>(schedules);
                }
            }
            catch (Exception exception)
            {
                // Ignore exceptions that occur after the document is initialized.
                if (!IsInitialized)
                {
                    throw exception;
                }

                GlobalContext.HandleException(exception, nameof(ReaderViewModel), nameof(LoadSchedules));
            }
        }

        /// <summary>
        /// Finds the folder's schedule flagged IsAlways and stores it in AlwaysSchedule. When none
        /// exists, it creates one on the server as a read-only schedule named by Resources.Always,
        /// so a later call finds it instead of adding another.
        /// </summary>
        public async Task LoadAlwaysSchedule()
        {
            try
            {
                if (GlobalContext.HasReadPermission("Schedule"))
                {
                    var allSchedules = await GlobalContext.Client.GetSchedulesAsync(Folder);
                    // FirstOrDefault takes the first IsAlways schedule if several exist; the ??
                    // branch runs only when the list has none.
                    var alwaysSchedule = allSchedules.FirstOrDefault(x => x.IsAlways) ?? await GlobalContext.Client.AddScheduleAsync(Folder, new ScheduleInfo() { CommonName = Resources.Always, IsAlways = true, IsReadOnly = true });
                    AlwaysSchedule = alwaysSchedule;
                }
            }
            catch (FailedOutcomeException e)
            {
                // Before initialization a FailedOutcomeException is handled as missing
                // permissions: the user sees the message, the document closes and the error is
                // reported. After initialization this exception is dropped with no report.
                if (!IsInitialized)
                {
                    DXMessageBox.Show(Resources.An_error_has_occured_with_the_reader_document_the_user_permissions_do_not_meet_the_minimum_required_permissions_to_open_this_document, Resources.Error,
                                      MessageBoxButton.OK, MessageBoxImage.Hand);

                    // Close runs before HandleException, so the document is closed by the time the
                    // error is reported.
                    Close();

                    GlobalContext.HandleException(e, nameof(ReaderViewModel), nameof(LoadSchedules));
                }
            }
            catch (Exception exception)
            {
                // Ignore exceptions that occur after the document is initialized.
                if (!IsInitialized)
                {
                    throw exception;
                }

                GlobalContext.HandleException(exception, nameof(ReaderViewModel), nameof(LoadSchedules));
            }
        }

        #endregion

        #region Reader modes

        /// <summary>
        /// Loads every HG event trigger with no permission check and no folder filter, and stores
        /// them in HgEventTriggers.
        /// </summary>
        private async Task LoadHgEventTriggers()
        {
            try
            {
                var hgEventTriggers = await GlobalContext.Client.GetHgEventTriggersAsync();
                HgEventTriggers = new ObservableCollection<HgEventTriggerItem>(hgEventTriggers);
            }
            catch (Exception exception)
            {
                // Ignore exceptions that occur after the document is initialized.
                if (!IsInitialized)
                {
                    throw exception;
                }

                GlobalContext.HandleException(exception, nameof(TriggerAndProcedureViewModel), nameof(LoadHgEventTriggers));
            }
        }


        /// <summary>
        /// Gets the inactive hg procedure for this reader
        /// </summary>
        public async Task LoadDefaultHgProcedure()
        {
            try
            {
                // Without a Key there is nothing to query connected objects by, so the load is
                // skipped and InactiveHgProcedure keeps its value.
                if (Item.Key != null)
                {
                    var childObjects = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "DefaultReaderMode");
                    // SingleOrDefault gives null when no DefaultReaderMode procedure is linked and
                    // throws when more than one is, which leads into the catch below.
                    InactiveHgProcedure = childObjects.OfType<HgProcedureInfo>().SingleOrDefault();

                }
            }
            catch (Exception exception)
            {
                // Ignore exceptions that occur after the document is initialized.
                if (!IsInitialized)
                {
                    throw exception;
                }

                GlobalContext.HandleException(exception, nameof(ReaderViewModel), nameof(LoadDefaultHgProcedure));
            }
        }

        /// <summary>
        /// Rebuilds ReaderModes from the procedures linked to this reader under ReaderMode, each
        /// paired with the controller trigger that links to it. A pair is dropped with no entry
        /// when its trigger, schedule link or single action is missing, or when its event pattern
        /// matches none of the three forms below.
        /// </summary>
        public async Task LoadReaderModes()
        {
            try
            {
                // Returns before Clear, so without a Key or HgTrigger permission any existing
                // ReaderModes entries stay.
                if (Item.Key == null || !GlobalContext.HasReadPermission("HgTrigger"))
                {
                    return;
                }

                // Clear runs before the awaits, so if a later step fails the list stays empty or
                // holds only the modes built before the failure.
                ReaderModes.Clear();
                //Get the triggers associated with the dorvevia controllers linked hg channel
                var childObjects = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "ReaderMode");
                var activeProcedures = childObjects.OfType<HgProcedureInfo>();

                // All triggers of the controller are fetched once and then searched for each
                // procedure below.
                var triggers = await GlobalContext.Client.GetTriggersForControllerAsync(Controller);


                //Associate procedures to triggers
                foreach (var activeProcedure in activeProcedures)
                {
                    // Picks the trigger whose object links point at this procedure's Key. If two
                    // triggers link the same procedure, SingleOrDefault throws and the whole load
                    // ends in the catch.
                    var activeTrigger = triggers.SingleOrDefault(
                        x => x.ObjectLinks.Select(y => y.LinkedObjectKey).Contains(activeProcedure.Key));
                    if (activeTrigger == null)
                    {
                        continue;
                    }

                    var eventTrigger = activeTrigger.EventTrigger;
                    // The schedule link supplies ScheduleKey for whichever mode is built below.
                    var schedule = activeTrigger.ObjectLinks.SingleOrDefault(x => x.Relation == "Schedule");
                    var actionList = DeserializeActionList(activeProcedure.Actions);
                    // A procedure with no actions gets null here and is skipped; one with two or
                    // more actions makes SingleOrDefault throw.
                    var action = actionList.Actions.SingleOrDefault();
                    if (eventTrigger == null || schedule == null || action == null)
                    {
                        continue;
                    }

                    // The three patterns differ in EventCode (2, 13 and 31), so each trigger
                    // yields at most one mode. In every pattern the ChangeACRMode Mode number is
                    // converted by value to ReaderModeAccessMethod; if the action is not a
                    // ChangeACRMode the cast throws into the catch. UseManagerLevel is true only
                    // when ManagerIndex is 0.
                    if (
                        eventTrigger.EventArg == 0 &&
                        eventTrigger.EventCode == 2 && //A change mode event has occured
                        eventTrigger.EventSource == 15 && //Application
                        eventTrigger.EventTransactions.Contains(12) && //PC Mode Change
                        eventTrigger.SourceType == "Schedule")
                    {
                        //Schedule Lock means that we are changing the mode to something that wont allow access
                        //Schedule Unlock no action will be taken, but we need to query the schedule to determin when it will change back to access (top)

                        ReaderModes.Add(ReaderModeViewModel.Create(new ReaderModeModel()
                        {
                            ScheduleKey = schedule.LinkedObjectKey,
                            Action = ReaderModeAction.NoAction,
                            AccessMethod = (ReaderModeAccessMethod)Enum.ToObject(typeof(ReaderModeAccessMethod), ((ChangeACRMode)action).Mode),
                            UseManagerLevel = activeTrigger.ManagerIndex == 0,
                            ManagerLevel = activeTrigger.MangerLevel,
                            ActiveHgTrigger = activeTrigger,
                            ActiveHgProcedure = activeProcedure,
                            ActionList = actionList
                        }));
                    }

                    // Matches only when transactions 6, 22 and 38 are all present. Contains
                    // ignores any extra transactions in the list, so those do not prevent a match.
                    if (
                        eventTrigger.EventArg == 0 &&
                        eventTrigger.EventCode == 13 && //reader mode access granted
                        eventTrigger.EventSource == 9 && //reader
                        eventTrigger.EventTransactions.Contains(6) && //ANY_CARD_OR_TOUCH
                        eventTrigger.EventTransactions.Contains(22) && //CARD_HELD_OPEN
                        eventTrigger.EventTransactions.Contains(38) && //FIRST_CARD_UNLOCK
                        eventTrigger.SourceType == "Reader")
                    {
                        //Momentory mode has 3 transactions defined, some are unnecessary 
                        ReaderModes.Add(ReaderModeViewModel.Create(new ReaderModeModel()
                        {
                            ScheduleKey = schedule.LinkedObjectKey,
                            Action = ReaderModeAction.FirstPersonIn,
                            AccessMethod = (ReaderModeAccessMethod)Enum.ToObject(typeof(ReaderModeAccessMethod), ((ChangeACRMode)action).Mode),
                            UseManagerLevel = activeTrigger.ManagerIndex == 0,
                            ManagerLevel = activeTrigger.MangerLevel,
                            ActiveHgTrigger = activeTrigger,
                            ActiveHgProcedure = activeProcedure,
                            ActionList = actionList
                        }));
                    }

                    if (
                        eventTrigger.EventArg == 0 &&
                        eventTrigger.EventCode == 31 && //PC mode access granted
                        eventTrigger.EventSource == 9 && //reader
                        eventTrigger.EventTransactions.Contains(6) && //ANY_CARD_OR_TOUCH
                        eventTrigger.SourceType == "Reader")
                    {
                        // Action counts the links with Relation InactiveTrigger. A count of 0 or 1
                        // gives UseCard and 2 or more gives ToggleMode; for example, a trigger
                        // with a schedule link and one inactive trigger link becomes UseCard.
                        ReaderModes.Add(ReaderModeViewModel.Create(new ReaderModeModel()
                        {
                            ScheduleKey = schedule.LinkedObjectKey,
                            //if it has 2 links, its a toggle, else its use card 
                            Action = activeTrigger.ObjectLinks.Where(x => x.Relation == "InactiveTrigger").Count() <= 1 ? ReaderModeAction.UseCard : ReaderModeAction.ToggleMode,
                            AccessMethod = (ReaderModeAccessMethod)Enum.ToObject(typeof(ReaderModeAccessMethod), ((ChangeACRMode)action).Mode),
                            UseManagerLevel = activeTrigger.ManagerIndex == 0,
                            ManagerLevel = activeTrigger.MangerLevel,
                            ActiveHgTrigger = activeTrigger,
                            ActiveHgProcedure = activeProcedure,
                            ActionList = actionList
                        }));
                    }
                }
            }
            catch (Exception exception)
            {
                // Ignore exceptions that occur after the document is initialized.
                if (!IsInitialized)
                {
                    throw exception;
                }

                GlobalContext.HandleException(exception, nameof(ReaderViewModel), nameof(LoadDefaultHgProcedure));
            }
        }

        /// <summary>
        /// Deserializes procedure actions, accepting only type names from the action assemblies
        /// </summary>
        internal static ActionList DeserializeActionList(string json)
        {
            // Allow-list of simple assembly names: those of the assemblies that define ActionList
            // and ChangeACRMode.
            var assemblies = new[] { typeof(ActionList).Assembly.GetName().Name, typeof(ChangeACRMode).Assembly.GetName().Name };
            // Every $type property at any depth is checked before any object is created. A JSON
            // value that is not an object or array has no properties and skips the check.
            if (JToken.Parse(json) is JContainer container)
            {
                foreach (var property in container.Descendants().OfType<JProperty>().Where(x => x.Name == "$type"))
                {
                    // A $type whose value is not a string becomes null here and is rejected below.
                    var typeName = property.Value.Type == JTokenType.String ? (string)property.Value : null;
                    // Names containing '[' and names with no comma get -1 and are rejected.
                    // Otherwise the first comma splits the type from the assembly; for "A.B, X"
                    // the separator is 3 and the assembly part is "X".
                    var separator = typeName == null || typeName.Contains("[") ? -1 : typeName.IndexOf(',');
                    // separator > 0 also rejects a name that starts with a comma. AssemblyName
                    // parses the text after the comma and keeps only the simple name.
                    var assemblyName = separator > 0 ? new System.Reflection.AssemblyName(typeName.Substring(separator + 1).Trim()).Name : null;
                    // The comparison ignores case, so "x" and "X" both pass.
                    if (assemblyName == null || !assemblies.Any(x => string.Equals(x, assemblyName, StringComparison.OrdinalIgnoreCase)))
                    {
                        // A single unlisted type rejects the whole list, and no ActionList is
                        // returned.
                        throw new JsonSerializationException($"Type '{typeName}' is not a reader action type.");
                    }
                }
            }

            // The serializer then honors the $type names that passed the check, writing and
            // reading full assembly-qualified names.
            return JsonConvert.DeserializeObject<ActionList>(json,
                new JsonSerializerSettings()
                { TypeNameHandling = TypeNameHandling.Objects, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Full });
        }

        #endregion

        #region Downstream/Schedule Data

        async Task LoadDownstreamsForController()
        {
            try
            {
                // Without Downstream permission DownstreamsForController is not refreshed, but the
                // elevator links below are still read.
                if (GlobalContext.HasReadPermission("Downstream"))
                {
                    //Get Used addresses from devices installed to the controller
                    var downstreams = await GlobalContext.Client.GetDownstreamForControllerAsync(Controller);
                    DownstreamsForController = new ObservableCollection<DownstreamInfo>(downstreams);
                }

                // Elevator link metadata is read only before initialization, so reloads after the
                // document is initialized leave these properties as they are.
                if (!IsInitialized && Item.ObjectLinks != null)
                {
                    var inputLink = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "ElevatorInputDownstream");
                    if (inputLink != null)
                    {
                        AssignedElevatorInputDownstreamKey = inputLink.LinkedObjectKey;

                        // When the metadata yields null the downstream key is still assigned but
                        // FirstInputAddress is left unset.
                        var input = inputLink.MetaDataBson.FromBson<ElevatorInputMeta>();

                        if (input != null)
                        {
                            FirstInputAddress = input.InputNumber;
                        }
                    }

                    var outputLink = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "ElevatorOutputDownstream");
                    if (outputLink != null)
                    {
                        AssignedElevatorOutputDownstreamKey = outputLink.LinkedObjectKey;

                        var output = outputLink.MetaDataBson.FromBson<ElevatorOutputMeta>();

                        if (output != null)
                        {
                            // RelayTimeMin feeds ElevatorRelayTime and RelayTimeMax feeds
                            // ElevatorPushButtonTime.
                            FirstOutputAddress = output.RelayNumber;
                            ElevatorRelayTime = output.RelayTimeMin;
                            ElevatorPushButtonTime = output.RelayTimeMax;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Ignore exceptions that occur after the document is initialized.
                if (!IsInitialized)
                {
                    throw exception;
                }

                GlobalContext.HandleException(exception, nameof(ReaderViewModel), nameof(LoadDownstreamsForController));
            }
        }

        public async Task LoadElevatorAccessLevels()
        {
            try
            {
                if (GlobalContext.HasReadPermission("ElevatorAccessLevel"))
                {
                    var levels = await GlobalContext.Client.GetElevatorAccessLevelsAsync(Folder);
                    ElevatorAccessLevels = new ObservableCollection<ElevatorAccessLevelInfo>(levels);

                    // This block sits inside the permission check, so without ElevatorAccessLevel
                    // permission the override links are never read.
                    if (!IsInitialized && Item.ObjectLinks != null)
                    {
                        var overrideLink = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "OverrideElevatorAccessLevel");
                        if (overrideLink != null)
                        {
                            AssignedOverrideElevatorAccessLevelKey = overrideLink.LinkedObjectKey;

                            // The current override starts from the saved link; the offline
                            // override has no matching current property set here.
                            CurrentElevatorOverrideAccessLevelKey = AssignedOverrideElevatorAccessLevelKey;
                        }

                        var offlineLink = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "OfflineOverrideElevatorAccessLevel");
                        if (offlineLink != null)
                        {
                            AssignedOfflineOverrideElevatorAccessLevelKey = offlineLink.LinkedObjectKey;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Ignore exceptions that occur after the document is initialized.
                if (!IsInitialized)
                {
                    throw exception;
                }

                GlobalContext.HandleException(exception, nameof(ReaderViewModel), nameof(LoadElevatorAccessLevels));
            }
        }

        public async Task LoadAssignedCameras()
        {
            try
            {
                if (Item.Key != null)
                {
                    var childObjects = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Camera");
                    // Only CameraInfo objects are kept. They are sorted by CommonName and wrapped
                    // as associations with the same true flag LoadCameras uses.
                    AssignedCameras = new ObservableCollection<AssociationViewModel>(childObjects.OfType<CameraInfo>().OrderBy(x => x.CommonName).Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception exception)
            {
                // Ignore exceptions that occur after the document is initialized.
                if (!IsInitialized)
                {
                    throw exception;
                }

                GlobalContext.HandleException(exception, nameof(CameraViewModel), nameof(LoadAssignedCameras));
            }
        }

        public async Task LoadCameras()
        {
            try
            {
                if (GlobalContext.HasReadPermission("Camera"))
                {
                    var cameras = await GlobalContext.Client.GetCamerasAsync(Folder);
                    // Unlike the assigned list, folder cameras keep the order the client returns
                    // them in.
                    Cameras = new ObservableCollection<AssociationViewModel>(cameras.Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception exception)
            {
                // Ignore exceptions that occur after the document is initialized.
                if (!IsInitialized)
                {
                    throw exception;
                }

                GlobalContext.HandleException(exception, nameof(CameraViewModel), nameof(LoadCameras));
            }
        }

        public async Task LoadAssignedViews()
        {
            try
            {
                if (Item.Key != null)
                {
                    var childObjects = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "View");
                    // Connected View objects are kept only when they are GenericInfo, sorted by
                    // CommonName.
                    AssignedViews = new ObservableCollection<AssociationViewModel>(childObjects.OfType<GenericInfo>().OrderBy(x => x.CommonName).Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception exception)
            {
                // Ignore exceptions that occur after the document is initialized.
                if (!IsInitialized)
                {
                    throw exception;
                }

                GlobalContext.HandleException(exception, nameof(CameraViewModel), nameof(LoadAssignedCameras));
            }
        }

        public async Task LoadViews()
        {
            try
            {
                if (GlobalContext.HasReadPermission("Generic"))
                {
                    // Views are the folder's generics of kind View, read under the Generic
                    // permission.
                    var views = await GlobalContext.Client.GetGenericsAsync(Folder, "View");
                    Views = new ObservableCollection<AssociationViewModel>(views.Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception exception)
            {
                // Ignore exceptions that occur after the document is initialized.
                if (!IsInitialized)
                {
                    throw exception;
                }

                GlobalContext.HandleException(exception, nameof(CameraViewModel), nameof(LoadCameras));
            }
        }

        private async Task LoadInstanceSettings()
        {
            try
            {
                // Runs two awaits in order: first the instance that owns Folder, then that
                // instance's settings.
                Settings = await GlobalContext.Client.GetSettingsForInstance(await GlobalContext.GetInstanceForFolder(Folder));
            }
            catch (Exception ex)
            {
                // Unlike the other loaders, a failure here is always only reported, even before
                // initialization, so it never aborts loading the document and Settings keeps its
                // old value.
                GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(LoadInstanceSettings));
            }
        }
        #endregion

        #region NotifyPropertyChanged
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // None of the listed property names reaches the base handler; every other property
            // change does.
            if (e.PropertyName != "ViewArea" &&
                e.PropertyName != "ViewElevator" &&
                e.PropertyName != "ViewModes" &&
                e.PropertyName != "Rex" &&
                e.PropertyName != "IsRexAdded" &&
                e.PropertyName != "Contact" &&
                e.PropertyName != "IsContactAdded" &&
                e.PropertyName != "Strike" &&
                e.PropertyName != "IsStrikeAdded" &&
                e.PropertyName != "SlaveReader" &&
                e.PropertyName != "IsSlaveReaderAdded" &&
                e.PropertyName != "IsOsdpReaderHidden" &&
                e.PropertyName != "IsReaderHidden" &&
                e.PropertyName != "IsAllPeripheralsAdded" &&
                e.PropertyName != "SelectedTab" &&
                e.PropertyName != "UsedAddresses" &&
                e.PropertyName != "AvailableAddresses" &&
                e.PropertyName != "Schedules" &&
                e.PropertyName != "LocalAreas" &&
                e.PropertyName != "DownstreamsForController" &&
                e.PropertyName != "Downstreams" &&
                e.PropertyName != "AlternateReader" &&
                e.PropertyName != "ElevatorAccessLevels" &&
                e.PropertyName != "Cameras" &&
                e.PropertyName != "Views" &&
                e.PropertyName != "CustomFormItems" &&
                e.PropertyName != "HasCustomForm" &&
                e.PropertyName != "IsCustomFormDirty" &&
                e.PropertyName != "EnableVideoManagement" &&
                e.PropertyName != "ViewReader" &&
                e.PropertyName != "ViewRex" &&
                e.PropertyName != "ViewContact" &&
                e.PropertyName != "ViewStrike" &&
                e.PropertyName != "IsAlternateReaderAdded")
            {
                base.OnPropertyChanged(sender, e);
            }

            if (e.PropertyName == "CommonName")
            {
                // A null, empty or whitespace name shows Resources.New_Reader as the caption; for
                // example, a name of "  " gives the New Reader text.
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_Reader;
            }
        }

        #endregion

        #region extra settings controls

        /// <summary>
        /// Gets an object that represents the first available local area in or out based on the specified direction
        /// </summary>
        /// <param name="direction">the direction of the local area</param>
        /// <returns>an object that represents the first available local area in or out based on the specified direction</returns>
        LocalAreaInfo GetAssignedArea(string direction)
        {
            // Maps "To" to "In" and "From" to "Out"; any other input becomes null.
            direction = direction == "To" ? "In" : direction == "From" ? "Out" : null;
            // Finds the local area with a link to this reader whose metadata Direction equals the
            // mapped value. No match gives null, and two matching areas make SingleOrDefault
            // throw.
            return LocalAreas.Select(x => x.Item)
                .SingleOrDefault(x => x.ObjectLinks.Any(
                    y => y.LinkedObjectKey == Item.Key &&
                         y.MetaDataBson.FromBsonAnonymousType(new { Direction = string.Empty }).Direction == direction));
        }
        #endregion

        #region commands

        public async Task Pulse()
        {
            try
            {
                // Nothing is sent or shown when IsValidTarget rejects the controller.
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    // Elevator readers open a dialog instead of publishing; for any other reader
                    // the pulse command is published at once.
                    if (Item.ElevatorType != DorveviaElevatorType.None)
                    {
                        PulseElevatorReaderViewModel.ShowDialog(this.Folder, this.Item);
                    }
                    else
                    {
                        // The command is published under DorveviaCommands with the current UTC
                        // time, a payload naming the reader and its controller, and links to both
                        // objects.
                        await GlobalContext.Client.PublishEventAsync(
                                                   Folder,
                                                   "DorveviaCommands",
                                                   new MonikerItem() { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-pulse" },
                                                   DateTime.UtcNow,
                                                   new { Name = Item.CommonName, Key = Item.Key, ControllerName = Item.ControllerCommonName, ControllerKey = Item.ControllerKey },
                                                   new[] { Controller.AsObjectLink("Controller"), Item.AsObjectLink("Reader") });
                    }
                }
            }
            catch (Exception exception)
            {
                // The text returned by HandleException is shown to the user. Command errors are
                // reported at any time, not only before initialization.
                DXMessageBox.Show(GlobalContext.HandleException(exception, nameof(ReaderViewModel), nameof(Pulse)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }
        public async Task OnlineMode()
        {
            try
            {
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    // Built the same way as the pulse event, apart from the onlineMode nickname
                    // and the reader's access methods added to the payload.
                    await GlobalContext.Client.PublishEventAsync(
                                               Folder,
                                               "DorveviaCommands",
                                               new MonikerItem() { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-onlineMode" },
                                               DateTime.UtcNow,
                                               new
                                               {
                                                   Name = Item.CommonName,
                                                   Key = Item.Key,
                                                   ReaderAccessMethods = Item.DorveviaReaderAccessMethod,
                                                   ControllerName = Item.ControllerCommonName,
                                                   ControllerKey = Item.ControllerKey
                                               },
                                               new[] { Controller.AsObjectLink("Controller"), Item.AsObjectLink("Reader") });
                }
            }
            catch (Exception exception)
            {
                DXMessageBox.Show(GlobalContext.HandleException(exception, nameof(ReaderViewModel), nameof(OnlineMode)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }
        #endregion
    }
}
