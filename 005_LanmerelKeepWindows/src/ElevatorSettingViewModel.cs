/*
 * Serves as the shared base for the elevator user-setting view models, wrapping an
 * ElevatorUserSettingsInfo. It holds the display name, the setting type label and the IsSubmitting
 * flag. Derived view models override IsSubmitting and GetErrors to add their own checks. The base
 * version reports no errors.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections;
using System.ComponentModel;

namespace Lanmerel.Keep.Windows
{
    public class ElevatorSettingViewModel : BaseViewModel<ElevatorUserSettingsInfo>, INotifyPropertyChanged, INotifyDataErrorInfo
    {
        /// <summary>
        /// Read and written directly by the IsSubmitting overrides in the derived classes.
        /// </summary>
        public bool isSubmitting;
        public virtual string DisplayName { get; set; }
        public virtual string SettingType { get; set; }

        public ElevatorSettingViewModel(ElevatorUserSettingsInfo setting)
            : base(setting)
        { }

        /// <summary>
        /// A plain auto-property: changing it raises no PropertyChanged event.
        /// </summary>
        public bool IsSet { get; set; }

        #region INotifyDataErrorInfo FOR WPF VALIDATION IN XAML
        /// <summary>
        /// Virtual so that derived classes can raise change events for their own validated
        /// properties as well.
        /// </summary>
        public virtual bool IsSubmitting
        {
            get => this.isSubmitting;
            set
            {
                this.isSubmitting = value;

                this.RaisePropertyChanged(() => IsSubmitting);
            }
        }

        /// <summary>
        /// Returns null, meaning no errors. Derived overrides call this after their own checks.
        /// </summary>
        public virtual IEnumerable GetErrors(String propertyName)
        {
            return null;
        }

        public bool HasErrors
        {
            get { return GetErrors(null) != null; }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        private void RaiseErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }
        #endregion
    }

}
