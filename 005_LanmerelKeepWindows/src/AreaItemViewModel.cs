/*
 * Wraps an area record for editing and reports validation errors to WPF through
 * INotifyDataErrorInfo. Index is read and written through the base class's item accessors. The one
 * rule checked is a required display name. It applies only once IsSubmitting is true, so an empty
 * new form shows no error until a submit.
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
    /// This is the viewmodel that represents the area item
    /// </summary>
	public class AreaItemViewModel : BaseViewModel<BoschAreaInfo>, INotifyDataErrorInfo
	{
        /// <summary>
        /// While false, GetErrors reports no error for any property.
        /// </summary>
        private bool isSubmitting;

        public int Index
        {
            get => GetItemProperty(() => Index);
            set => SetItemProperty(() => Index, value);
        }

        public AreaItemViewModel(BoschAreaInfo item = null) : base(item)
        {
        }

        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // Whether CommonName is in error depends on this flag, so its bindings are told to
                // re-read it.
                RaisePropertyChanged(() => CommonName);
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null name asks for every error, which is how HasErrors calls it. During
            // submission, a null or empty CommonName yields one message.
            if (propertyName == null || propertyName == nameof(CommonName))
            {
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
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
