/*
 * Edits Mitsubishi elevator settings, with accessors that cast Item to
 * MitsubishiElevatorUserSettingsInfo. The default floor is edited as text. The chosen card holder
 * flag lives in the view model's property store and is copied into the item. No validation is
 * added, so the base GetErrors applies.
 */
using Lanmerel.Keep.WebApi.Model;
using System;

namespace Lanmerel.Keep.Windows
{
    public class MitsubishiSettingViewModel : ElevatorSettingViewModel
    {
        public virtual MitsubishiFloorDefaultType MitsubishiFloorType
        {
            get => (Item as MitsubishiElevatorUserSettingsInfo).DefaultFloorType;
            set { (Item as MitsubishiElevatorUserSettingsInfo).DefaultFloorType = value; RaisePropertyChanged(() => MitsubishiFloorType); }
        }
        public virtual string MitsubishiDefaultFloor
        {
            get => (Item as MitsubishiElevatorUserSettingsInfo).DefaultFloor.ToString();
            set
            {
                // Empty input stores floor 0. Text that is not numeric makes Int32.Parse throw
                // FormatException.
                if (string.IsNullOrEmpty(value))
                {
                    value = "0";
                }
                (Item as MitsubishiElevatorUserSettingsInfo).DefaultFloor = Int32.Parse(value);
                RaisePropertyChanged(() => MitsubishiDefaultFloor);
            }
        }

        /// <summary>
        /// The item is written only when it is a Mitsubishi settings object and its flag differs
        /// from the new selection.
        /// </summary>
        public virtual MitsubishiCardHolderFlags SelectedFlag 
        { 
            get => GetProperty(() => SelectedFlag);
            set
            {
                SetProperty(() => SelectedFlag, value);
                var mitsubishiElevatorUserSettingsInfo = Item as MitsubishiElevatorUserSettingsInfo;
                if (mitsubishiElevatorUserSettingsInfo != null && SelectedFlag != mitsubishiElevatorUserSettingsInfo.CardHolderFlags)
                {
                    mitsubishiElevatorUserSettingsInfo.CardHolderFlags = SelectedFlag;
                }
            }
        }

        public MitsubishiSettingViewModel(ElevatorUserSettingsInfo setting)
            : base(setting)
        {
            // Reassigns the item's own floor values so the setters raise their change events.
            SettingType = "Mitsubishi User Setting";
            MitsubishiDefaultFloor = (Item as MitsubishiElevatorUserSettingsInfo).DefaultFloor.ToString();
            MitsubishiFloorType = (Item as MitsubishiElevatorUserSettingsInfo).DefaultFloorType;
        }
    }
}
