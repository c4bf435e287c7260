/*
 * Wraps an output record for editing, exposing Index through the base class's item accessors and
 * implementing INotifyDataErrorInfo for the view. Validation is a single check that CommonName is
 * set. The check runs only while IsSubmitting is true, so errors appear only after a submission
 * attempt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lanmerel.Keep.Windows;
using System.ComponentModel;
using Lanmerel.Keep.WebApi.Model;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// This is the viewmodel that represents the output item
    /// </summary>
	public class OutputItemViewModel : BaseViewModel<BoschOutputInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Defaults to false, and until it is set, GetErrors returns null for every property.
        /// </summary>
        private bool isSubmitting;

        public int Index
        {
            get => GetItemProperty(() => Index);
            set => SetItemProperty(() => Index, value);
        }

        public OutputItemViewModel(BoschOutputInfo item = null) : base(item)
        {
        }

        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                // Example: with IsSubmitting true, a CommonName of "" or null gives the one
                // message, while "Out 1" gives null.
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                {
                    return new[] { Properties.Resources.Please_enter_a_display_name };
                }
            }

            return null;
        }

        /// <summary>
        /// Gets whether the ViewModel has validation errors.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        /// <summary>
        /// Implement INotifyDataErrorInfo.ErrorsChanged.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Notifies that the errors for the specified property changed.
        /// </summary>
        private void RaiseErrorsChanged(string propertyName)
        {
            // Listeners get this object as sender along with the property name. With no
            // subscribers, nothing is raised.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
