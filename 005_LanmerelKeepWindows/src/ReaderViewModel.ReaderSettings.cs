/*
 * Exposes a reader's settings to the editing view. The Kone properties read from and write to
 * DestinationReaderSettings when it is a KoneDestinationReaderSettings. Otherwise they return
 * fallback values and ignore writes. Label properties pick resource strings from the same
 * operation type that decides which call types are offered. OnElevatorTypeChanged resets elevator
 * fields for the chosen type and may delete door peripherals after asking the user. It then clears
 * every reader mode through ClearMode, which deletes that mode's triggers and procedure on the
 * server. The remaining properties forward to the item or raise the flags that depend on them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows {
    public partial class ReaderViewModel : DocumentViewModel<DorveviaReaderInfo>, INotifyDataErrorInfo {
        /// <summary>
        /// Reading this list also writes CallType when the stored call type is not one the chosen
        /// operation group offers, setting it to that group's default. A call type the group offers
        /// is kept.
        /// </summary>
        public List<OperationCallTypes> CallTypes {
            get {
                // Group and DestinationOperationPanel offer standard and priority calls; every
                // other operation type offers the reserved set. Example: with the type at Dcs and
                // CallType Guest, switching to Group and reading this list turns Guest into
                // StandartCall, because Guest is not PriorityCall. Without Kone settings,
                // OperationTypes reports DestinationOperationPanel, so the first branch runs and
                // the CallType write is ignored.
                if (OperationTypes == KoneOperationTypes.Group || OperationTypes == KoneOperationTypes.DestinationOperationPanel) {
                    if (CallType != OperationCallTypes.PriorityCall) CallType = OperationCallTypes.StandartCall;
                    return new List<OperationCallTypes> { OperationCallTypes.StandartCall, OperationCallTypes.PriorityCall };
                }
                if (CallType != OperationCallTypes.FullyReservedCall && CallType != OperationCallTypes.Guest) CallType = OperationCallTypes.ReservedCall;
                return new List<OperationCallTypes> { OperationCallTypes.FullyReservedCall, OperationCallTypes.Guest, OperationCallTypes.ReservedCall };
            }
        }

        /// <summary>
        /// Without Kone settings the getter reports DestinationOperationPanel and the setter does
        /// nothing, not even raising notifications. With them, a change refreshes every label and
        /// flag that is chosen from the type.
        /// </summary>
        public KoneOperationTypes OperationTypes {
            get {
                if (DestinationReaderSettings is KoneDestinationReaderSettings settings) {
                    return settings.OperationType;
                }
                return KoneOperationTypes.DestinationOperationPanel;
            }
            set {
                if (DestinationReaderSettings is KoneDestinationReaderSettings settings) {
                    settings.OperationType = value;
                    RaisePropertyChanged(() => OperationTypes);
                    RaisePropertyChanged(() => KoneOperationId);
                    RaisePropertyChanged(() => KoneOperationNumber);
                    RaisePropertyChanged(() => KoneCallTypes);
                    // CallTypes is raised before CallType, so a call type rewritten while the list
                    // is read again is reported by the notification that follows.
                    RaisePropertyChanged(() => CallTypes);
                    RaisePropertyChanged(() => CallType);
                    RaisePropertyChanged(() => IsRCGIF);
                    RaisePropertyChanged(() => Timeout);
                }
            }
        }

        /// <summary>
        /// Label for the id field. Group gives Elevator_Id, Dcs and Ocs give Terminal_Id,
        /// DestinationOperationPanel gives Dop_ID, and any other value gives Operation_Id.
        /// </summary>
        public string KoneOperationId {
            get {
                switch (OperationTypes) {
                    case KoneOperationTypes.Group:
                        return Resources.Elevator_Id;
                    case KoneOperationTypes.Dcs:
                    case KoneOperationTypes.Ocs:
                        return Resources.Terminal_Id;
                    case KoneOperationTypes.DestinationOperationPanel:
                        return Resources.Dop_ID;
                    default:
                        return Resources.Operation_Id;
                }
            }
        }

        /// <summary>
        /// Shows the integer id as text for the bound field. It is an empty string when there are
        /// no Kone settings.
        /// </summary>
        public string OperationId {
            get {
                if (DestinationReaderSettings is KoneDestinationReaderSettings settings) {
                    return settings.OperationId.ToString();
                }

                return "";
            }
            set {
                if (DestinationReaderSettings is KoneDestinationReaderSettings settings) {
                    // int.Parse throws on empty text, on non-numeric text such as "12a" and on
                    // values outside Int32. The exception leaves the settings unchanged and no
                    // notification is raised.
                    settings.OperationId = int.Parse(value);
                    RaisePropertyChanged(() => OperationId);
                }
            }
        }

        /// <summary>
        /// Only Group is labelled with a group number. Dcs, Ocs, DestinationOperationPanel and any
        /// other type get the floor-number label.
        /// </summary>
        public string KoneOperationNumber {
            get {
                switch (OperationTypes) {
                    case KoneOperationTypes.Group:
                        return Resources.Group_Number;
                    default:
                        return Resources.Floor_Number;
                }
            }
        }

        public string OperationNumber {
            get {
                if (DestinationReaderSettings is KoneDestinationReaderSettings settings) {
                    return settings.OperationNumber.ToString();
                }
                return "";
            }
            set {
                if (DestinationReaderSettings is KoneDestinationReaderSettings settings) {
                    // Same parsing rule as OperationId: text that int.Parse rejects throws before
                    // anything is stored.
                    settings.OperationNumber = int.Parse(value);
                    RaisePropertyChanged(() => OperationNumber);
                }
            }
        }

        /// <summary>
        /// Follows the same split as CallTypes. Group and DestinationOperationPanel label the
        /// standard/priority list as supported call types, and the other types label the reserved
        /// list as floor side.
        /// </summary>
        public string KoneCallTypes {
            get {
                switch (OperationTypes) {
                    case KoneOperationTypes.Group:
                    case KoneOperationTypes.DestinationOperationPanel:
                        return Resources.Call_Types_Suported;
                    default:
                        return Resources.Floor_Side;
                }
            }
        }

        /// <summary>
        /// The StandartCall fallback without Kone settings matches the first branch of CallTypes,
        /// which is the branch used in that case.
        /// </summary>
        public OperationCallTypes CallType {
            get {
                if (DestinationReaderSettings is KoneDestinationReaderSettings settings) {
                    return settings.OperationCallType;
                }
                return OperationCallTypes.StandartCall;
            }
            set {
                if (DestinationReaderSettings is KoneDestinationReaderSettings settings) {
                    settings.OperationCallType = value;
                    RaisePropertyChanged(() => ((KoneDestinationReaderSettings)DestinationReaderSettings).OperationCallType);
                }
            }
        }

        /// <summary>
        /// Text form of OperationTimeout, empty without Kone settings. A write is parsed with
        /// int.Parse, like the id and number.
        /// </summary>
        public string Timeout {
            get {
                if (DestinationReaderSettings is KoneDestinationReaderSettings settings) {
                    return settings.OperationTimeout.ToString();
                }
                return "";
            }
            set {
                if (DestinationReaderSettings is KoneDestinationReaderSettings settings) {
                    settings.OperationTimeout = int.Parse(value);
                    RaisePropertyChanged(() => Timeout);
                }
            }
        }

        /// <summary>
        /// True only for Dcs and Ocs. Without Kone settings the type reads as
        /// DestinationOperationPanel, so this is false.
        /// </summary>
        public bool IsRCGIF {
            get {
                return OperationTypes == KoneOperationTypes.Dcs || OperationTypes == KoneOperationTypes.Ocs;
            }
        }

        /// <summary>
        /// Called after ElevatorType changes. It first resets fields for the new type, then, for a
        /// primary elevator reader, asks whether to remove the door contact, REX and strike. It
        /// then clears all reader modes and refreshes the dependent flags. Being async void, its
        /// callers cannot await it.
        /// </summary>
        public async void OnElevatorTypeChanged()
        {
            // Relay and DorveviaOutput both fall back to 3 for push-button and relay times when
            // Settings is null, but only Relay clears the input assignment. DorveviaOutput keeps
            // its inputs and outputs.
            if (ElevatorType == DorveviaElevatorType.Relay)
            {
                AssignedElevatorInputDownstreamKey = null;
                FirstInputAddress = 0;
                ElevatorPushButtonTime = Settings?.ElevatorPushButtonTime ?? 3;
                ElevatorRelayTime = Settings?.ElevatorRelayTime ?? 3;
            }else if(ElevatorType == DorveviaElevatorType.DorveviaOutput)
            {
                ElevatorPushButtonTime = Settings?.ElevatorPushButtonTime ?? 3;
                ElevatorRelayTime = Settings?.ElevatorRelayTime ?? 3;
            }else if (ElevatorType == DorveviaElevatorType.Unspecified)
            {
                // Unspecified sets both times to 0 rather than the fallback of 3. It also clears
                // both addresses, both peripheral keys, the floor count and both override access
                // level keys.
                AssignedElevatorInputDownstreamKey = null;
                AssignedElevatorOutputDownstreamKey = null;
                FirstInputAddress = 0;
                FirstOutputAddress = 0;
                NumberOfFloors = 0;
                ElevatorRelayTime = 0;
                ElevatorPushButtonTime = 0;
                AssignedOverrideElevatorAccessLevelKey = null;
                AssignedOfflineOverrideElevatorAccessLevelKey = null;
            }

            // IsElevatorReader is false for Unspecified and for alternative readers. So the prompt
            // can only appear when a real elevator type is chosen on a primary reader.
            if (IsElevatorReader)
            {
                if (IsContactAdded || IsRexAdded || IsStrikeAdded)
                {
                    // No is the default button, and any result other than Yes takes the else
                    // branch.
                    if (DXMessageBox.Show(Resources.Changing_the_reader_to_an_elevator_reader_will_remove_the_door_contact_rex_and_strike_Are_you_sure_you_want_to_continue, Resources.Warning, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        if (IsContactAdded)
                        {
                            // The deletions are awaited one after another, contact then REX then
                            // strike. The tab switches only after all three have finished.
                            await DeleteContact(true);
                        }
                        if (IsRexAdded)
                        {
                            await DeleteRex(true);
                        }
                        if (IsStrikeAdded)
                        {
                            await DeleteStrike(true);
                        }
                        SelectedTab = Tab.Elevator;
                    }
                    else
                    {
                        // Declining reverts the type to Unspecified. Fields reset above for the
                        // declined type are not restored in this call.
                        ElevatorType = DorveviaElevatorType.Unspecified;
                    }
                }
            }

            // Modes are cleared on every path, including a declined change. ClearMode is async
            // void and is not awaited, so ReaderModes is emptied while the server deletions may
            // still be running. Each call already holds its own mode reference.
            foreach (var readerMode in ReaderModes)
            {
                ClearMode(readerMode);
            }

            ReaderModes.Clear();
            // CanAddContact, CanAddRex and CanAddStrike all depend on IsElevatorReader, so they
            // are raised together with it.
            RaisePropertyChanged(() => IsElevatorTypeSelected);
            RaisePropertyChanged(() => SpecialityElevatorSelected);
            RaisePropertyChanged(() => IsElevatorFloorSelect);
            RaisePropertyChanged(() => IsElevatorReader);
            RaisePropertyChanged(() => CanAddContact);
            RaisePropertyChanged(() => CanAddRex);
            RaisePropertyChanged(() => CanAddStrike);
        }

        /// <summary>
        /// Looks up the trigger linked to the active trigger under "InactiveTrigger". It deletes
        /// that trigger first, then the active trigger, then the procedure. SingleOrDefault throws
        /// if more than one HgTriggerInfo is linked. Any exception is handled below and stops the
        /// remaining deletions, so a failed trigger delete leaves the procedure in place.
        /// </summary>
        public async void ClearMode(ReaderModeViewModel readerMode)
        {
            try
            {
                var triggerInfo = (await GlobalContext.Client.GetConnectedObjectsAsync(readerMode.ActiveHgTrigger, "InactiveTrigger")).OfType<HgTriggerInfo>().SingleOrDefault();
                if (triggerInfo != null)
                    await  GlobalContext.Client.DeleteTriggerAsync(triggerInfo);
                await GlobalContext.Client.DeleteTriggerAsync(readerMode.ActiveHgTrigger);
                await GlobalContext.Client.DeleteProcedureAsync(readerMode.ActiveHgProcedure);
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex,"ReaderViewModel", "ClearMode");
            }
        }

        #region Elevator

        /// <summary>
        /// False for Unspecified and for the Bosch2, Kone destination dispatching, Hik and
        /// Schindler types; true for Relay and DorveviaOutput. Example: Schindler gives false here
        /// but true for SpecialityElevatorSelected, which excludes only Unspecified.
        /// </summary>
        public virtual bool IsElevatorTypeSelected {
            get { return ElevatorType != DorveviaElevatorType.Unspecified && 
                         ElevatorType != DorveviaElevatorType.Bosch2 && 
                         ElevatorType != DorveviaElevatorType.KoneDestinationDispatching &&
                         ElevatorType != DorveviaElevatorType.HikElevator &&
                         ElevatorType != DorveviaElevatorType.Schindler; }
        }

        public virtual bool SpecialityElevatorSelected => ElevatorType != DorveviaElevatorType.Unspecified;

        /// <summary>
        /// Comes down to ElevatorType being DorveviaOutput, because that type already passes
        /// IsElevatorTypeSelected.
        /// </summary>
        public virtual bool IsElevatorFloorSelect {
            get { return IsElevatorTypeSelected && ElevatorType == DorveviaElevatorType.DorveviaOutput;}
        }

        public bool IsElevatorReader {
            get { return ElevatorType != DorveviaElevatorType.Unspecified && !Item.AlternativeReader; }
        }

        #endregion

        #region ReaderInfo
        /// <summary>
        /// These properties read and write through GetItemProperty and SetItemProperty, keyed by
        /// the property expression.
        /// </summary>
        public bool EnableHostCheckBeforeGrant {
            get { return GetItemProperty(() => EnableHostCheckBeforeGrant); }
            set { SetItemProperty(() => EnableHostCheckBeforeGrant, value); }
        }

        public int ExtendedGrantAccessTime {
            get { return GetItemProperty(() => ExtendedGrantAccessTime); }
            set { SetItemProperty(() => ExtendedGrantAccessTime, value); }
        }

        public bool ForcedOpenResetOnDoorClosed {
            get { return GetItemProperty(() => ForcedOpenResetOnDoorClosed); }
            set { SetItemProperty(() => ForcedOpenResetOnDoorClosed, value); }
        }

        public bool HostCheckDefaultIsGrant {
            get { return GetItemProperty(() => HostCheckDefaultIsGrant); }
            set { SetItemProperty(() => HostCheckDefaultIsGrant, value); }
        }

        public bool IsPinReader {
            get { return GetItemProperty(() => IsPinReader); }
            set { SetItemProperty(() => IsPinReader, value); }
        }

        public int? LockFunctionMode {
            get { return GetItemProperty(() => LockFunctionMode); }
            set { SetItemProperty(() => LockFunctionMode, value); }
        }

        public int? LockoutTime {
            get { return GetItemProperty(() => LockoutTime); }
            set { SetItemProperty(() => LockoutTime, value); }
        }

        public int NormalGrantAccessTime {
            get { return GetItemProperty(() => NormalGrantAccessTime); }
            set { SetItemProperty(() => NormalGrantAccessTime, value); }
        }

        public int? NumberOfFloors {
            get { return GetItemProperty(() => NumberOfFloors); }
            set { SetItemProperty(() => NumberOfFloors, value); }
        }

        public DorveviaReaderAccessMethods OfflineAccessMethod {
            get { return GetItemProperty(() => OfflineAccessMethod); }
            set { SetItemProperty(() => OfflineAccessMethod, value); }
        }

        public int? PinClearCode {
            get { return GetItemProperty(() => PinClearCode); }
            set { SetItemProperty(() => PinClearCode, value); }
        }

        public int? PinEndCode {
            get { return GetItemProperty(() => PinEndCode); }
            set { SetItemProperty(() => PinEndCode, value); }
        }

        public int PinEntryTimeLimit {
            get { return GetItemProperty(() => PinEntryTimeLimit); }
            set { SetItemProperty(() => PinEntryTimeLimit, value); }
        }

        public int PinSize {
            get { return GetItemProperty(() => PinSize); }
            set { SetItemProperty(() => PinSize, value); }
        }

        public int? PinTryLimit {
            get { return GetItemProperty(() => PinTryLimit); }
            set { SetItemProperty(() => PinTryLimit, value); }
        }

        public DorveviaReaderAccessMethods DorveviaReaderAccessMethod {
            get { return GetItemProperty(() => DorveviaReaderAccessMethod); }
            // The flag is set on every write, even when the value is the same, and nothing here
            // resets it.
            set { SetItemProperty(() => DorveviaReaderAccessMethod, value); 
                IsDorveviaReaderAccessMethodChanged = true;}
        }

        public DorveviaReaderTypes DorveviaReaderType {
            get { return GetItemProperty(() => DorveviaReaderType); }
            set { SetItemProperty(() => DorveviaReaderType, value); }
        }

        public DorveviaKeypadTypes DorveviaKeypadType {
            get { return GetItemProperty(() => DorveviaKeypadType); }
            set { SetItemProperty(() => DorveviaKeypadType, value); }
        }

        public bool RexUnlockDoor {
            get { return GetItemProperty(() => RexUnlockDoor); }
            set { SetItemProperty(() => RexUnlockDoor, value);}
        }

        public int? StrikeFollowerDelay {
            get { return GetItemProperty(() => StrikeFollowerDelay); }
            set { SetItemProperty(() => StrikeFollowerDelay, value); }
        }

        public int? StrikeFollowerPulse {
            get { return GetItemProperty(() => StrikeFollowerPulse); }
            set { SetItemProperty(() => StrikeFollowerPulse, value); }
        }

        public StrikeMode StrikeMode {
            get { return GetItemProperty(() => StrikeMode); }
            set { SetItemProperty(() => StrikeMode, value); }
        }
 
        /// <summary>
        /// A null value on Item reads as false. The setter writes Item directly and always raises
        /// its own change. Turning the follower off clears the delay and pulse through their
        /// setters, so their notifications fire as well. Turning it on leaves them null until they
        /// are set.
        /// </summary>
        public bool UseStrikeFollower {
            get { return Item.UseStrikeFollower.GetValueOrDefault(); }
            set {
                Item.UseStrikeFollower = value;
                RaisePropertyChanged(() => UseStrikeFollower);
                if (!value) {
                    StrikeFollowerDelay = null;
                    StrikeFollowerPulse = null;
                }
            }
        }

        public bool IsTurnstile {
            get { return GetItemProperty(() => IsTurnstile); }
            set { SetItemProperty(() => IsTurnstile, value); }
        }

        public bool RecordRexEvents {
            get { return GetItemProperty(() => RecordRexEvents); }
            set { SetItemProperty(() => RecordRexEvents, value); }
        }

        public bool AlternativeReader {
            get { return GetItemProperty(() => AlternativeReader); }
            set { SetItemProperty(() => AlternativeReader, value); }
        }

        /// <summary>
        /// A reader counts as added once its item has a key, unless it is an alternative reader.
        /// </summary>
        public virtual bool IsReaderAdded {
            get { return Item.Key != null && !AlternativeReader; }
        }

        #endregion

        #region InputViewMoels
        public InputViewModel Rex {
            get { return GetProperty(() => Rex); }
            set {
                // Dependent flags are raised only when SetProperty reports a changed value.
                if (SetProperty(() => Rex, value)) {
                    RaisePropertyChanged(() => IsRexAdded);
                    RaisePropertyChanged(() => CanAddRex);
                    RaisePropertyChanged(() => IsAllPeripheralsAdded);
                }
            }
        }

        /// <summary>
        /// An alternative reader reports no REX even when Rex is set. CanAddRex is also false for
        /// elevator readers, so a REX can be added only to a plain door reader. The contact and
        /// strike pairs below follow the same rule.
        /// </summary>
        public bool IsRexAdded {
            get { return Rex != null && !Item.AlternativeReader; }
        }

        public bool CanAddRex {
            get { return !IsRexAdded && !IsElevatorReader && !Item.AlternativeReader; }
        }

        public InputViewModel Contact {
            get { return GetProperty(() => Contact); }
            set {
                if (SetProperty(() => Contact, value)) {
                    RaisePropertyChanged(() => IsContactAdded);
                    RaisePropertyChanged(() => CanAddContact);
                    RaisePropertyChanged(() => IsAllPeripheralsAdded);
                }
            }
        }

        public bool IsContactAdded {
            get { return Contact != null && !Item.AlternativeReader; }
        }

        public bool CanAddContact {
            get { return !IsContactAdded && !IsElevatorReader && !Item.AlternativeReader; }
        }

        public OutputViewModel Strike {
            get { return GetProperty(() => Strike); }
            set {
                if (SetProperty(() => Strike, value)) {
                    RaisePropertyChanged(() => IsStrikeAdded);
                    RaisePropertyChanged(() => CanAddStrike);
                    RaisePropertyChanged(() => IsAllPeripheralsAdded);
                }
            }
        }

        public bool IsStrikeAdded {
            get { return Strike != null && !Item.AlternativeReader; }
        }

        public bool CanAddStrike {
            get { return !IsStrikeAdded && !IsElevatorReader && !Item.AlternativeReader; }
        }

        #endregion

        #region ReaderInfoViewModels

        public DorveviaReaderInfo SlaveReader {
            get { return GetProperty(() => SlaveReader); }
            set {
                // Unlike the peripheral setters, this raises only the slave flag and
                // IsAllPeripheralsAdded.
                if (SetProperty(() => SlaveReader, value)) {
                    RaisePropertyChanged(() => IsSlaveReaderAdded);
                    RaisePropertyChanged(() => IsAllPeripheralsAdded);
                }
            }
        }

        public virtual bool IsSlaveReaderAdded {
            // && binds tighter than ||. The result is true when the reader is not added, when a
            // slave exists, or when the item is not OSDP and at most one address is available.
            // Example: a keyed non-OSDP reader with one available address gives true with no
            // slave, while a keyed OSDP reader with no slave gives false whatever the addresses
            // are.
            get { return !IsReaderAdded || SlaveReader != null || !(Item is OsdpReaderInfo) && AvailableAddresses.Count() <= 1; }
        }

        public DorveviaReaderInfo AlternateReader {
            get { return GetProperty(() => AlternateReader); }
            set {
                // Only IsAlternateReaderAdded is refreshed here; IsAllPeripheralsAdded is not
                // raised for this property.
                if (SetProperty(() => AlternateReader, value)) {
                    RaisePropertyChanged(() => IsAlternateReaderAdded);
                }
            }
        }
        #endregion
    }
}
