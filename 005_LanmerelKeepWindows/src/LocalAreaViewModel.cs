/*
 * Wraps a LocalAreaInfo for editing. Most properties read and write the item's fields, while
 * UnlimitedOccupants is a view-model flag that maps to the value -1 of MaximumOccupancy.
 * Display-name validation applies only once IsSubmitting is set, and it is reported through
 * INotifyDataErrorInfo.
 */
using System;
using System.Collections;
using System.ComponentModel;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.Windows;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class LocalAreaViewModel : BaseViewModel<LocalAreaInfo>, INotifyDataErrorInfo
    {
        public int Index
        {
            get => GetItemProperty(() => Index);
            set => SetItemProperty(() => Index, value);
        }

        public bool IsAirLock
        {
            get => GetItemProperty(() => IsAirLock);
            set => SetItemProperty(() => IsAirLock, value);
        }

        public bool IsEnabled
        {
            get => GetItemProperty(() => IsEnabled);
            set => SetItemProperty(() => IsEnabled, value);
        }

        public bool IsMultipleOccupancy
        {
            get => GetItemProperty(() => IsMultipleOccupancy);
            set => SetItemProperty(() => IsMultipleOccupancy, value);
        }

        /// <summary>
        /// The constructor sets it to true only when the item's MaximumOccupancy is -1; a null item
        /// gives false.
        /// </summary>
        public virtual bool UnlimitedOccupants { get; set; }

        public int LogCountDown
        {
            get => GetItemProperty(() => LogCountDown);
            set => SetItemProperty(() => LogCountDown, value);
        }

        public int LogCountUp
        {
            get => GetItemProperty(() => LogCountUp);
            set => SetItemProperty(() => LogCountUp, value);
        }

        public int MaximumOccupancy
        {
            get => GetItemProperty(() => MaximumOccupancy);
            set => SetItemProperty(() => MaximumOccupancy, value);
        }

        public int Occupancy
        {
            get => GetItemProperty(() => Occupancy);
            set => SetItemProperty(() => Occupancy, value);
        }

        /// <summary>
        /// Runs when UnlimitedOccupants changes. Checking it stores -1, and unchecking sets the
        /// limit to 0 instead of bringing back an earlier value.
        /// </summary>
        public void OnUnlimitedOccupantsChanged()
        {
            MaximumOccupancy = UnlimitedOccupants ? -1 : 0;
        }

        /// <summary>
        /// Runs when Item changes, so that bindings on HasKey, which reads Key, are refreshed.
        /// </summary>
        public void OnItemChanged()
        {
            RaisePropertyChanged(() => HasKey);
        }

        public bool HasKey => Key != null;

        protected LocalAreaViewModel(LocalAreaInfo item = null) : base(item)
        {
            UnlimitedOccupants = item?.MaximumOccupancy == -1;
        }

        public static LocalAreaViewModel Create(LocalAreaInfo localArea)
        {
            return ViewModelSource.Create(() => new LocalAreaViewModel(localArea));
        }

        private bool isSubmitting;
        /// <summary>
        /// Setting it also raises CommonName, so the binding queries GetErrors again and shows or
        /// clears the empty-name error.
        /// </summary>
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null property name asks for object-level errors, which lets HasErrors see the name
            // error too.
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                // An empty name counts as an error only while submitting; in every other case null
                // means no errors.
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                {
                    return new string[]
                    {
                        Properties.Resources.Please_enter_a_display_name
                    };
                }
            }

            return null;
        }

        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
