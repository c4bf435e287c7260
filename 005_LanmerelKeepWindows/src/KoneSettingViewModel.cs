/*
 * Edits Kone elevator settings by casting Item to KoneElevatorUserSettingsInfo in each accessor.
 * Each accessor writes through to the item and raises its own change event. The chosen cabin
 * access is kept as a KoneCabinAccessInfo object, while the item stores only its Key. When
 * submitting, a card holder flag and a cabin access are both required, and then the base checks
 * run.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Lanmerel.Keep.Windows
{
    public class KoneSettingViewModel : ElevatorSettingViewModel
    {
        /// <summary>
        /// Item must be a KoneElevatorUserSettingsInfo. Otherwise the "as" cast gives null, and the
        /// access throws NullReferenceException.
        /// </summary>
        public virtual KoneFloorDefaultType KoneFloorType
        {
            get => (Item as KoneElevatorUserSettingsInfo).DefaultFloorType;
            set { (Item as KoneElevatorUserSettingsInfo).DefaultFloorType = value; RaisePropertyChanged(() => KoneFloorType); }
        }

        public virtual KoneCardHolderFlags CardHolderFlags
        {
            get => (Item as KoneElevatorUserSettingsInfo).CardHolderFlags;
            set { (Item as KoneElevatorUserSettingsInfo).CardHolderFlags = value; RaisePropertyChanged(() => CardHolderFlags); }
        }

        public KoneCabinAccessInfo koneCabinAccess { get; set; }

        /// <summary>
        /// The setter keeps the whole object for the binding and writes only value.Key into the
        /// item. The item therefore holds the key, and the view model holds the matching selection.
        /// </summary>
        public KoneCabinAccessInfo KoneCabinAccessId
        {
            get => this.koneCabinAccess;
            set
            {
                koneCabinAccess = value;
                (Item as KoneElevatorUserSettingsInfo).KoneCabinAccessId = value.Key;
                RaisePropertyChanged(() => KoneCabinAccessId);
            }
        }

        public virtual ObservableCollection<KoneCabinAccessInfo> CabinAccessInInstance { get; set; }

        /// <summary>
        /// The floor is shown as text. Empty input stores 0, and "12" stores 12. Int32.Parse throws
        /// FormatException on text such as "A".
        /// </summary>
        public virtual string DefaultFloor
        {
            get => (Item as KoneElevatorUserSettingsInfo).DefaultFloor.ToString();
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    value = "0";
                }
                (Item as KoneElevatorUserSettingsInfo).DefaultFloor = Int32.Parse(value);
                RaisePropertyChanged(() => DefaultFloor);
            }
        }

        #region INotifyDataErrorInfo FOR WPF VALIDATION IN XAML
        /// <summary>
        /// Also raises CardHolderFlags and KoneCabinAccessId, so their submit-time errors are
        /// checked again.
        /// </summary>
        public override bool IsSubmitting
        {
            get => this.isSubmitting;
            set
            {
                this.isSubmitting = value;

                this.RaisePropertyChanged(() => IsSubmitting);
                this.RaisePropertyChanged(() => CardHolderFlags);
                this.RaisePropertyChanged(() => KoneCabinAccessId);
            }
        }

        public KoneSettingViewModel(ElevatorUserSettingsInfo setting, KoneCabinAccessInfo info)
            :base(setting)
        {
            // A supplied cabin access becomes the selection and writes its key into the item.
            if(info != null)
            { 
                KoneCabinAccessId = info;
            }
            // With no cabin access supplied, any stored key is cleared. This stops the item from
            // keeping a key that has no matching selection in the view.
            if (info == null && !string.IsNullOrEmpty((Item as KoneElevatorUserSettingsInfo).KoneCabinAccessId))
            {
                (Item as KoneElevatorUserSettingsInfo).KoneCabinAccessId = null;
                this.RaisePropertyChanged(() => KoneCabinAccessId);
            }
            // Assigning the item's own floor type back raises the change event for KoneFloorType.
            this.KoneFloorType = (Item as KoneElevatorUserSettingsInfo).DefaultFloorType;
        }
        public override IEnumerable GetErrors(String propertyName)
        {
            // The flag check runs first and the cabin check second, and only the first failure is
            // returned. KoneCardHolderFlags.None means no flag was chosen.
            if (this.IsSubmitting && (propertyName == null || propertyName == "CardHolderFlags"))
            {
                if (this.IsSubmitting && this.CardHolderFlags == KoneCardHolderFlags.None)
                {
                    return new[] { Resources.Please_select_a_flag };
                }
            }
            if (this.IsSubmitting && (propertyName == null || propertyName == "KoneCabinAccessId"))
            {
                if (this.IsSubmitting && this.KoneCabinAccessId == null)
                {
                    return new[] { Resources.Cabin_Access_Cannot_Be_Empty };
                }
            }
            return base.GetErrors(propertyName);
        }

        #endregion
    }
}
