/*
 * Edits Otis elevator settings. Floor type and default floor pass straight through to
 * OtisElevatorUserSettingsInfo. Card holder flags are edited in a multi-select list in which
 * Standard and Disability may not both be chosen. Two booleans record which of the two is
 * currently selected. When submitting, at least one flag must be chosen, and then the base checks
 * run.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    public class OtisSettingViewModel : ElevatorSettingViewModel
    {
        private bool _StandardIsSelected { get; set; }
        private bool _DisablityIsSelected { get; set; }

        public virtual bool StandardIsSelected
        {
            get => _StandardIsSelected;
            set
            {
                _StandardIsSelected = value;
                RaisePropertyChanged(() => StandardIsSelected);
            }
        }

        public virtual bool DisablityIsSelected
        {
            get => _DisablityIsSelected;
            set
            {
                _DisablityIsSelected = value;
                RaisePropertyChanged(() => DisablityIsSelected);
            }
        }

        public virtual OtisFloorDefaultType OtisFloorType { get => (Item as OtisElevatorUserSettingsInfo).DefaultFloorType; set { (Item as OtisElevatorUserSettingsInfo).DefaultFloorType = value; RaisePropertyChanged(() => OtisFloorType); } }

        public virtual string OtisDefaultFloor
        {
            get => (Item as OtisElevatorUserSettingsInfo).DefaultFloor.ToString();
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    value = "0";
                }
                (Item as OtisElevatorUserSettingsInfo).DefaultFloor = Int32.Parse(value);
                RaisePropertyChanged(() => OtisDefaultFloor);
            }
        }

        /// <summary>
        /// Holds boxed OtisCardHolderFlags values from the multi-select list. It starts as an empty
        /// list.
        /// </summary>
        private List<object> _Flags { get; set; } = new List<object>();

        public virtual List<object> Flags 
        {
            get => _Flags;
            set
            {
                // Null resets the selection: both booleans are cleared and the list becomes empty.
                if (value is null)
                {
                    // Only one of these flags can be set at a time, however, they are displayed individually
                    // in a Multi-select combolist, in order to reset, we uncheck the three related nullables: Standard, Disability, and Flags.
                    DisablityIsSelected = false;
                    StandardIsSelected = false;
                    _Flags = new List<object>();
                    RaisePropertyChanged(() => Flags);
                    return;
                }

                // The list counts as changed if it has a new element or a different count. For
                // example, replacing [Standard] with [Standard] leaves it unchanged and raises no
                // event.
                var changed = !value.All(x => _Flags.Contains(x)) || value.Count() != _Flags.Count();
                if (changed && Flags != null)
                {
                    // Only one of these flags can be set at a time, however, they are displayed individually
                    // in a Multi-select combolist.
                    if ((_Flags.Contains(OtisCardHolderFlags.Standard) || _Flags.Contains(OtisCardHolderFlags.Disability)) &&
                        (value.Contains(OtisCardHolderFlags.Standard) && value.Contains(OtisCardHolderFlags.Disability)))
                    {
                        // Looks for Standard first, then Disability. Every element must cast to
                        // OtisCardHolderFlags, and a repeated match makes SingleOrDefault throw.
                        var removeValue = _Flags.SingleOrDefault(x => (OtisCardHolderFlags)x == OtisCardHolderFlags.Standard) ?? _Flags.SingleOrDefault(x => (OtisCardHolderFlags)x == OtisCardHolderFlags.Disability);
                        // Removes the flag from the caller's own list, which is then stored as is.
                        value.Remove(removeValue);
                        DisablityIsSelected = (OtisCardHolderFlags)removeValue == OtisCardHolderFlags.Standard;
                        StandardIsSelected = !DisablityIsSelected;
                    }
                }

                _Flags = value;

                if (changed)
                {
                    RaisePropertyChanged(() => Flags);
                }
            }
        }

        #region INotifyDataErrorInfo FOR WPF VALIDATION IN XAML
        public override bool IsSubmitting
        {
            get => this.isSubmitting;
            set
            {
                this.isSubmitting = value;

                this.RaisePropertyChanged(() => IsSubmitting);

                // Raising Flags makes the binding check the at-least-one-flag rule again.
                this.RaisePropertyChanged(() => Flags);
            }
        }


        public OtisSettingViewModel(ElevatorUserSettingsInfo setting)
            :base(setting)
        {
            // Reassigns the item's floor values so their setters raise change events.
            SettingType = "Ottis User Setting";
            this.OtisDefaultFloor = (Item as OtisElevatorUserSettingsInfo).DefaultFloor.ToString();
            this.OtisFloorType = (Item as OtisElevatorUserSettingsInfo).DefaultFloorType;
        }

        public override IEnumerable GetErrors(String propertyName)
        {
            // A null list and an empty list both give the same message, and the base checks run
            // only when neither applies.
            if (this.IsSubmitting && (propertyName == null || propertyName == "Flags"))
            {
                if (this.IsSubmitting && this.Flags == null)
                {
                    return new[] { Resources.Please_select_at_least_one_flag };
                }

                if (this.IsSubmitting && !this.Flags.Any())
                {
                    return new[] { Resources.Please_select_at_least_one_flag };
                }
            }

            return base.GetErrors(propertyName);
        }
        #endregion
    }
}
