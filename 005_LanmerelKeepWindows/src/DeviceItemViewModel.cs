/*
 * Wraps a device record for editing and adds flags derived from it for the view. HasKey and
 * IsKeypad are computed on each read, so bindings see them change only when OnKeyChanged or
 * OnDeviceTypeChanged raises their change. The DeviceType setter calls OnDeviceTypeChanged itself.
 * OnKeyChanged has to be called after Key changes. The display-name rule reports an error only
 * while IsSubmitting is true.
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
    /// This is the viewmodel that represents the device item
    /// </summary>
	public class DeviceItemViewModel : BaseViewModel<BoschDeviceInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// False by default, which keeps GetErrors silent until it is set.
        /// </summary>
        private bool isSubmitting;

        public void OnKeyChanged()
        {
            RaisePropertyChanged(() => HasKey);
        }

        /// <summary>
        /// Reads the base Key each time and stores nothing of its own.
        /// </summary>
        public bool HasKey => Key != null;

        public BoschDeviceType DeviceType
        {
            get => GetItemProperty(() => DeviceType);
            set
            {
                SetItemProperty(() => DeviceType, value);
                // Raised after the store so IsKeypad is re-read against the new type.
                OnDeviceTypeChanged();
            }
        }

        public void OnDeviceTypeChanged()
        {
            RaisePropertyChanged(() => IsKeypad);
        }

        public bool IsKeypad => DeviceType == BoschDeviceType.Keypad;

        public int Index
        {
            get => GetItemProperty(() => Index);
            set => SetItemProperty(() => Index, value);
        }

        public BoschDeviceBus Bus
        {
            get => GetItemProperty(() => Bus);
            set => SetItemProperty(() => Bus, value);
        }

        public DeviceItemViewModel(BoschDeviceInfo item = null) : base(item)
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

        /// <summary>
        /// During submission, a query for null or for CommonName returns one message when the name
        /// is empty. Any other property name gets null.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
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
