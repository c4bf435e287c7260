/*
 * Holds one license feature line for the UI, with its quantity, acquisition date and option list,
 * and validates it through INotifyDataErrorInfo. A handler on its own PropertyChanged event keeps
 * two flags in line with the feature code. The flags say whether an instance feature is chosen and
 * whether it is the enterprise kind. Validation stays silent until IsSubmitting is set, and
 * setting it re-announces Feature and Quantity so bound controls read them again.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DevExpress.Mvvm.Native;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// This object is exposed in the UI
    /// </summary>
    public class FeatureViewModel : ViewModel, INotifyDataErrorInfo, INotifyPropertyChanged
    {
        public string Feature
        {
            get => GetProperty(() => Feature);
            // Besides the SetProperty call, an extra change notification is raised so listeners,
            // including OnPropertyChanged below, hear of every assignment.
            set { SetProperty(() => Feature, value); RaisePropertyChanged(); }
        }
        
        public virtual ObservableCollection<LicenseItemDefinitionViewModel> Options { get; set; }

        public int Quantity
        {
            get => GetProperty(() => Quantity); 
            set => SetProperty(() => Quantity, value);
        }

        public DateTime AcquiredOn
        {
            get => GetProperty(() => AcquiredOn);
            set => SetProperty(() => AcquiredOn, value);
        }

        public bool IsInstanceSelected { get; set; }

        public bool IsEnterpriseSelected { get; set; }

        /// <summary>
        /// Looked up from the current Feature code on each read, so it follows Feature without a
        /// stored copy.
        /// </summary>
        public string Description => GlobalContext.GetFeatureDescription(Feature);

        public string PriceBookName => GlobalContext.GetPriceBookName(Feature);


        /// <summary>
        /// Starts true for every new instance.
        /// </summary>
        public bool IsNew { get; set; } = true;

        public FeatureViewModel()
        {
            // Subscribing to its own event lets OnPropertyChanged recompute the instance flags
            // after every property change.
            if (this is INotifyPropertyChanged npc) npc.PropertyChanged += OnPropertyChanged;
         }

        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName =="Feature")
            {
                // The five instance codes set IsInstanceSelected; for example
                // "DEMOtoENTERPRISEInstance" gives IsInstanceSelected true and
                // IsEnterpriseSelected true.
                if (Feature == "ENTERPRISEInstance" || Feature == "STANDARDInstance" || Feature == "DEMOtoENTERPRISEInstance" || Feature =="DEMOtoSTANDARDInstance" || Feature == "STANDARDtoENTERPRISEInstance" )
                {
                    IsInstanceSelected = true;

                    // Only the two STANDARD targets count as non-enterprise; the other three codes
                    // land on an enterprise edition.
                    if (Feature == "STANDARDInstance" || Feature == "DEMOtoSTANDARDInstance")
                    {
                        IsEnterpriseSelected = false;
                    }
                    else
                    {
                        IsEnterpriseSelected = true;
                    }
                }
            }
            // Runs for any named property change, not only Feature, so both flags drop to false
            // whenever Feature holds a code outside the five listed above.
            if (e.PropertyName != String.Empty && Feature != "ENTERPRISEInstance" && Feature != "STANDARDInstance" && Feature != "DEMOtoENTERPRISEInstance" && Feature != "DEMOtoSTANDARDInstance" && Feature != "STANDARDtoENTERPRISEInstance")
            {
                IsEnterpriseSelected = false;
                IsInstanceSelected = false;
            }
        }

        private bool isSubmitting;
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // Re-announcing Feature and Quantity lets their bindings pick up the submit-time
                // errors from GetErrors; the Feature notice also re-runs OnPropertyChanged.
                RaisePropertyChanged(() => Feature);
                RaisePropertyChanged(() => Quantity);
            }
        }

        /// <summary>
        /// A null name checks every property. Only the first failing rule's message comes back, and
        /// null means no error. Each rule needs IsSubmitting, so nothing is reported before a
        /// submit.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {

            if (propertyName == null || propertyName == "Feature")
            {
                // Only a Feature of exactly one space counts as unselected here.
                if (IsSubmitting && Feature == " ")
                {
                    return new[] { Resources.Please_select_a_feature };
                }
            }

            if (propertyName == null || propertyName == "Quantity")
            {
                // Checked before the per-feature limits, so a Quantity of 0 reports the
                // greater-than-0 message even for DataRetention.
                if (IsSubmitting && Quantity < 1)
                {
                    return new[] { Resources.Please_enter_a_value_greater_than_0 };
                }

                // For example, IsSubmitting true, Feature "DataRetention" and Quantity 150 returns
                // the 100-year message.
                if (IsSubmitting && Feature.Equals("DataRetention") && Quantity > 100)
                {
                    return new[] { "Data Retention licence cannot exceed 100 years" };
                }

                if (IsSubmitting && Feature.Equals("IsonasReader") && Quantity>int.MaxValue)
                {
                    return new[] { Resources.Maximum_count_for_IsonasReader_license_is_2147483647 };
                }
            }

            return null;
        }

        public bool HasErrors
        {
            get
            {
                // Goes through the same null-name path, so this is true only while IsSubmitting is
                // set and some rule fails.
                var errs = GetErrors(null);
                return errs != null;
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Wraps a LicenseItemDefinitionModel, with the stored properties read and written through
    /// GetItemProperty and SetItemProperty.
    /// </summary>
    public class LicenseItemDefinitionViewModel: BaseViewModel<LicenseItemDefinitionModel>
    {
        public override string CommonName
        {
            get => GetItemProperty(() => CommonName);
            set => SetItemProperty(() => CommonName, value);
        }

        public string PublicProductCode
        {
            get => GetItemProperty(() => PublicProductCode);
            set => SetItemProperty(() => PublicProductCode, value);
        }

        public string PrivateProductCode
        {
            get => GetItemProperty(() => PrivateProductCode);
            set => SetItemProperty(() => PrivateProductCode, value);
        }

        public int MinValue
        {
            get => GetItemProperty(() => MinValue);
            set => SetItemProperty(() => MinValue, value);
        }

        public int MaxValue
        {
            get => GetItemProperty(() => MaxValue);
            set => SetItemProperty(() => MaxValue, value);
        }

        public LicenseItemPurposes LicenseItemPurpose
        {
            get => GetItemProperty(() => LicenseItemPurpose);
            set => SetItemProperty(() => LicenseItemPurpose, value);
        }
        public string FriendlyName
        {
            // Derived from the public product code on each read, while PriceBookName below uses
            // the private code.
            get => GlobalContext.GetFriendlyName(PublicProductCode);
        }

        public string PriceBookName
        {
            get => GlobalContext.GetPriceBookName(PrivateProductCode);
        }

        /// <summary>
        /// The item defaults to null and is passed to the base unchanged.
        /// </summary>
        public LicenseItemDefinitionViewModel(LicenseItemDefinitionModel item = null) : base(item)
        {
        }
    }
}
