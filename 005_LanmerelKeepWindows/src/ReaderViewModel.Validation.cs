/*
 * Implements INotifyDataErrorInfo validation for the reader editing view model. GetErrors applies
 * its rules only while IsSubmitting is true, and returns a one-message array for the first rule
 * that fails, either for the named property or, when the name is null, across all properties.
 * HasErrors calls GetErrors(null), so any single failing rule marks the whole model invalid. Some
 * failures also set section flags (AreaHasError, ElevatorHasError, ContactHasErrors,
 * StrikeHasErrors) as a side effect, and nothing here sets them back to false. The short
 * predicates at the end compare keys and object-link relations against the current Item for use in
 * LINQ queries.
 */
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Properties = Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public partial class ReaderViewModel : DocumentViewModel<DorveviaReaderInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Each block runs when its property is named or when propertyName is null, and the method
        /// returns at the first failure, so a null request reports only the earliest error in this
        /// order. When no rule fails, the result is null rather than an empty sequence.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                // Only null or empty names fail here, so a name made only of spaces passes.
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                    return new[] { Properties.Resources.Please_enter_a_display_name };
            }

            if (propertyName == null || propertyName == nameof(AssignedToAreaKey))
            {
                if (IsSubmitting)
                {
                    // Both area keys must be non-blank and equal to fail. For example, if both are
                    // "A1", a null request reports the To-Area message because this block runs
                    // first.
                    if (!string.IsNullOrWhiteSpace(AssignedToAreaKey) && !string.IsNullOrWhiteSpace(AssignedFromAreaKey) && AssignedToAreaKey == AssignedFromAreaKey)
                    {
                        AreaHasError = true;
                        return new[] { Properties.Resources.To_Area_cannot_be_the_same_value_as_From_Area };
                    }
                }
            }
            // This is the same condition as the To-Area block, but with its own message, so each
            // bound field shows text about itself.
            if (propertyName == null || propertyName == nameof(AssignedFromAreaKey))
            {
                if (IsSubmitting)
                {
                    if (!string.IsNullOrWhiteSpace(AssignedToAreaKey) && !string.IsNullOrWhiteSpace(AssignedFromAreaKey) && AssignedToAreaKey == AssignedFromAreaKey)
                    {
                        AreaHasError = true;
                        return new[] { Properties.Resources.From_Area_cannot_be_the_same_value_as_To_Area };
                    }
                }
            }
            if (propertyName == null || propertyName == nameof(IpAddress))
            {
                if (IsSubmitting && IsOtisElevator)
                {
                    if (string.IsNullOrEmpty(IpAddress) || !Regex.IsMatch(IpAddress, @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$"))
                    {
                        ElevatorHasError = true;
                        return new[] { Properties.Resources.The_value_entered_does_not_appear_to_be_a_valid_ip_address };
                    }
                    // The in-use check runs only after the format check has passed, and it
                    // compares the text exactly against ConnectedReadersIp.
                    if (ConnectedReadersIp.Any(x => x == IpAddress))
                    {
                        ElevatorHasError = true;
                        return new[] { Properties.Resources.The_Ip_Address_is_In_Use };
                    }
                }
            }
            // The used-address check comes before the -1 check, so the "all addresses in use"
            // message is reached only when -1 is not in UsedAddresses.
            if (propertyName == null || propertyName == nameof(SioIndex))
            {
                if (IsSubmitting && UsedAddresses.Contains(SioIndex))
                    return new[] { $"{Properties.Resources.Address} {SioIndex} {Properties.Resources.is_currently_in_use}" };
            }
            if (propertyName == null || propertyName == nameof(SioIndex))
            {
                // A SioIndex of -1 is reported as every address being taken.
                if (IsSubmitting && SioIndex == -1)
                    return new[] { Properties.Resources.All_available_addresses_are_in_use };
            }
            if (propertyName == null || propertyName == nameof(AssignedElevatorInputDownstreamKey))
            {
                // The input downstream is required only when IsElevatorFloorSelect is true. The
                // output downstream below depends on IsElevatorTypeSelected instead.
                if (IsSubmitting && IsElevatorFloorSelect)
                {

                    if (AssignedElevatorInputDownstreamKey == null)
                    {
                        ElevatorHasError = true;
                        return new[] { Properties.Resources.Please_select_an_elevator_input_downstream };
                    }
                }
            }
            if (propertyName == null || propertyName == nameof(AssignedElevatorOutputDownstreamKey))
            {
                if (IsSubmitting && IsElevatorTypeSelected)
                {
                    if (AssignedElevatorOutputDownstreamKey == null)
                    {
                        ElevatorHasError = true;
                        return new[] { Properties.Resources.Please_select_an_elevator_output_downstream };
                    }
                }
            }


            if (propertyName == null || propertyName == nameof(DoorHeldTime))
            {
                // Held time must be from 1 to 32767, which is the largest 16-bit signed value.
                if (IsSubmitting && DoorHeldTime <= 0)
                {
                    ContactHasErrors = true;
                    return new[] { Properties.Resources.Please_enter_a_value_greater_than_0 };
                }
                if (IsSubmitting && DoorHeldTime > 32767)
                {
                    ContactHasErrors = true;
                    return new[] { Properties.Resources.Door_held_time_cannot_be_greater_than_32767 };
                }
            }

            if (propertyName == null || propertyName == nameof(DoorPreHeldTime))
            {
                if (IsSubmitting && DoorPreHeldTime < 0)
                {
                    ContactHasErrors = true;
                    return new[] { Properties.Resources.Please_enter_a_non_negative_number };
                }
                // Pre-held time must be strictly below held time. With held time 10, a pre-held
                // time of 10 fails and 9 passes. On a null request, an invalid held time is
                // reported before this rule.
                if (IsSubmitting && DoorPreHeldTime >= DoorHeldTime)
                {
                    ContactHasErrors = true;
                    return new[] { Properties.Resources.Door_pre_held_time_cannot_be_equal_to_or_greater_than_door_held_time };
                }
            }
            if (propertyName == null || propertyName == nameof(StrikeFollowerDelay))
            {
                if (IsSubmitting)
                {
                    if (StrikeFollowerDelay < 0)
                    {
                        StrikeHasErrors = true;
                        return new[] { Properties.Resources.Please_enter_a_non_negative_number };
                    }
                }
            }
            if (propertyName == null || propertyName == nameof(StrikeFollowerPulse))
            {
                if (IsSubmitting)
                {
                    // This rejects values below -1, exactly 0, and above 2. For whole numbers,
                    // only -1, 1 and 2 pass.
                    if (StrikeFollowerPulse < -1 || StrikeFollowerPulse == 0 || StrikeFollowerPulse > 2)
                    {
                        StrikeHasErrors = true;
                        return new[] { Properties.Resources.Please_enter_a_value_between_1_to_2_or_negative_1_to_use_the_same_time_as_the_strike_time };
                    }
                }
            }
            // Unlike the strike and elevator checks, the grant-time checks set no section flag.
            if (propertyName == null || propertyName == nameof(NormalGrantAccessTime))
            {
                if (IsSubmitting && NormalGrantAccessTime < 0)
                    return new[] { Properties.Resources.Please_enter_a_non_negative_number };
            }
            if (propertyName == null || propertyName == nameof(ExtendedGrantAccessTime))
            {
                if (IsSubmitting && ExtendedGrantAccessTime < 0)
                    return new[] { Properties.Resources.Please_enter_a_non_negative_number };
            }


            if (propertyName == null || propertyName == nameof(ElevatorRelayTime))
            {
                if (IsSubmitting && ElevatorRelayTime < 0)
                {
                    ElevatorHasError = true;
                    return new[] { Properties.Resources.Please_enter_a_non_negative_number };
                }
            }
            if (propertyName == null || propertyName == nameof(ElevatorPushButtonTime))
            {
                if (IsSubmitting && ElevatorPushButtonTime < 0)
                {
                    ElevatorHasError = true;
                    return new[] { Properties.Resources.Please_enter_a_non_negative_number };
                }
            }
            if (propertyName == null || propertyName == nameof(SecondaryAddress))
            {
                // An empty secondary address, or a reader that is not a secondary OSDP reader,
                // skips this check. Only the exact strings "1", "2" and "3" are accepted.
                if (IsSubmitting && !string.IsNullOrEmpty(SecondaryAddress) && IsSecondaryOsdpReader)
                {
                    if (SecondaryAddress == "1" || SecondaryAddress == "2" || SecondaryAddress == "3")
                    {
                        return null;
                    }
                    return new[] { Properties.Resources.Please_enter_a_valid_number_between_1_and_3 };
                }
            }
            // The LockID rule applies only to Aperio readers on an AH40 downstream.
            if (IsReaderTypeAperio && IsDownstreamAH40)
            {
                if (propertyName == null || propertyName == nameof(LockID))
                {
                    if (IsSubmitting && IsReaderTypeAperio && (string.IsNullOrEmpty(LockID) || !CheckHexForLockID(LockID)))
                    {
                        return new[] { Properties.Resources.LockID_Error };
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Accepts only the digits 0 to 9 and the uppercase letters A to F. Lowercase hex such as
        /// "a1" returns false, and so does an empty LockID. Any exception is passed to
        /// GlobalContext.HandleException and the method returns false.
        /// </summary>
        private bool CheckHexForLockID(string hexval)
        {
            try
            {
                if (string.IsNullOrEmpty(LockID))
                    return false;

                int count = hexval.Length;

                for (int i = 0; i < count; i++)
                {
                    char c = hexval[i];
                    if (c >= '0' && c <= '9')
                        continue;
                    else if (c >= 'A' && c <= 'F')
                        continue;
                    else return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(CheckHexForLockID));
                return false;
            }
        }
        /// <summary>
        /// Every rule above requires IsSubmitting, so HasErrors is false whenever IsSubmitting is
        /// false.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            // Copying the handler to a local first means that an unsubscribe between the null
            // check and the call cannot cause a null invocation.
            var handler = ErrorsChanged;
            handler?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Matches a link that points at the item being edited.
        /// </summary>
        private bool IsLinkedToItem(ObjectLinkItem y) => y.LinkedObjectKey == Item.Key;
        /// <summary>
        /// Excludes both the edited reader and MasterReader, for example when building a list of
        /// other selectable readers.
        /// </summary>
        private bool IsNeitherItemNorMaster(DorveviaReaderInfo x) => x.Key != Item.Key && x.Key != MasterReader.Key;
        private bool IsOtherReader(DorveviaReaderInfo x) => x.Key != Item.Key;
        private bool IsCurrentSioIndex(int x) => x == SioIndex;
        private bool IsCurrentSioIndexOption(TwoWayBindableTuple<int, string> x) => x.Item == SioIndex;
        /// <summary>
        /// A floor counts as linked if any of its object links has relation "ElevatorReader" and
        /// points at the edited item.
        /// </summary>
        private bool IsFloorLinkedToReader(FloorInfo x) => x.ObjectLinks.Any(y => y.Relation == "ElevatorReader" && y.LinkedObjectKey == Item.Key);
        private bool IsElevatorReaderLink(ObjectLinkItem z) => z.Relation == "ElevatorReader" && z.LinkedObjectKey == Item.Key;
        private bool IsReaderLinkToKey(ObjectLinkItem x) => x.Relation == "Reader" && x.LinkedObjectKey == Key;
        private bool IsAssignedFromArea(BaseViewModel<LocalAreaInfo> x) => x.Key == AssignedFromAreaKey;
        private bool IsAssignedToArea(BaseViewModel<LocalAreaInfo> x) => x.Key == AssignedToAreaKey;
        private bool IsAssignedElevatorInputDownstream(DorveviaDownstreamInfo x) => x.Key == AssignedElevatorInputDownstreamKey;
        /// <summary>
        /// Single throws if Item has no link, or more than one link, with relation
        /// "ElevatorInputDownstream". The same holds for the other Single-based predicates below.
        /// </summary>
        private bool IsLinkedElevatorInputDownstream(DorveviaDownstreamInfo x) => x.Key == Item.ObjectLinks.Single(y => y.Relation == "ElevatorInputDownstream").LinkedObjectKey;
        private bool IsAssignedElevatorOutputDownstream(DorveviaDownstreamInfo x) => x.Key == AssignedElevatorOutputDownstreamKey;
        private bool IsLinkedElevatorOutputDownstream(DorveviaDownstreamInfo x) => x.Key == Item.ObjectLinks.Single(y => y.Relation == "ElevatorOutputDownstream").LinkedObjectKey;
        private bool IsAssignedOverrideElevatorAccessLevel(ElevatorAccessLevelInfo x) => x.Key == AssignedOverrideElevatorAccessLevelKey;
        /// <summary>
        /// Compares the candidate's key with the key of the item's one
        /// "OverrideElevatorAccessLevel" link.
        /// </summary>
        private bool IsLinkedOverrideElevatorAccessLevel(ElevatorAccessLevelInfo x) => x.Key == Item.ObjectLinks.Single(y => y.Relation == "OverrideElevatorAccessLevel").LinkedObjectKey;
        private bool IsCurrentElevatorOverrideAccessLevel(ElevatorAccessLevelInfo x) => x.Key == CurrentElevatorOverrideAccessLevelKey;
        /// <summary>
        /// All three parts must match: the relation is "Schedule", the link name is "Always", and
        /// the key equals AlwaysSchedule.Key.
        /// </summary>
        private bool IsAlwaysScheduleLink(ObjectLinkItem x) => x.Relation == "Schedule" && x.CommonName == "Always" && x.LinkedObjectKey == AlwaysSchedule.Key;
        private bool IsAssignedOfflineOverrideElevatorAccessLevel(ElevatorAccessLevelInfo x) => x.Key == AssignedOfflineOverrideElevatorAccessLevelKey;
        /// <summary>
        /// Compares the candidate's key with the key of the item's one
        /// "OfflineOverrideElevatorAccessLevel" link, and throws under the same conditions as the
        /// other Single-based predicates.
        /// </summary>
        private bool IsLinkedOfflineOverrideElevatorAccessLevel(ElevatorAccessLevelInfo x) => x.Key == Item.ObjectLinks.Single(y => y.Relation == "OfflineOverrideElevatorAccessLevel").LinkedObjectKey;
    }
}
