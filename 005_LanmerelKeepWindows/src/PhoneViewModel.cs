using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Editors;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// This ViewModel handles editing, creating, and viewing phone numbers.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public class PhoneViewModel : BaseViewModel<PhoneInfo>, INotifyDataErrorInfo
    {
        #region Public Properties

        /// <summary>
        /// The <see cref="Type"/> of a phone number. 
        /// </summary>
        public string Type
        {
            get => GetItemProperty(() => Type);
            set
            {
                // Set the new value.
                SetItemProperty(() => Type, value);

                // Request for a validation update, this allows for 
                // keeping the mask up to date in the UI.
                string num = Number;
                // Setting null and then the old value sends two change notifications, so the mask
                // and validation run again for the new type. The stored number ends up unchanged,
                // and a null number stays null.
                Number = null;
                Number = num;
            }
        }

        /// <summary>
        /// The <see cref="Number"/> of a phone number.
        /// </summary>
        public string Number
        {
            get => GetItemProperty(() => Number);
            set => SetItemProperty(() => Number, value);
        }

        /// <summary>
        /// The <see cref="IsPrivate"/> property of a phone number.
        /// </summary>
        public bool IsPrivate
        {
            get => GetItemProperty(() => IsPrivate);
            set => SetItemProperty(() => IsPrivate, value);
        }

        /// <summary>
        /// Retrieve the link address for the is private image
        /// </summary>
        public string IsPrivateButton => IsPrivate ? "pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/PrivateEmail.png" : "pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/PublicEmail.png";

        /// <summary>
        /// Retrieve the IsPrivateToolTip for this instance
        /// </summary>
        public string IsPrivateToolTip => IsPrivate ? Properties.Resources.This + " " + Properties.Resources.Phone_Number + " " + Properties.Resources.will_not_receive_system_messages : Properties.Resources.This + " " + Properties.Resources.Phone_Number + " " + Properties.Resources.can_receive_system_messages;

        #endregion

        #region Constructors

        protected PhoneViewModel(PhoneInfo item = null) : base(item)
        { }

        #endregion

        public static PhoneViewModel Create(PhoneInfo phone)
        {
            // Create the view model
            return ViewModelSource.Create(() => new PhoneViewModel(phone));
        }

        public virtual void ChangePrivacy()
        {
            IsPrivate = !IsPrivate;

            // Both properties are computed from IsPrivate and need their own notifications.
            RaisePropertyChanged(() => IsPrivateToolTip);
            RaisePropertyChanged(() => IsPrivateButton);
        }

        /// <summary>
        /// This validation method checks filled in mobile numbers against the country code. The validation handled within this method
        /// works whether the form is submitting or not.
        /// </summary>
        /// <param name="e"></param>
        public virtual void ValidateMobileNumber(ValidationEventArgs e)
        {
            // Non-save validation
            if (e.Value != null && Type == Properties.Resources.Mobile && !e.Value.ToString().StartsWith("00") && !e.Value.ToString().StartsWith("+") && !e.Value.ToString().StartsWith("1"))
            {
                // This is a warning, not a blocking error. A mobile number such as 0612 is
                // flagged, while numbers starting with 00, + or 1 are not.
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Warning;
                e.IsValid = false;
                e.ErrorContent = Properties.Resources.Number_Has_No_Country_Code;
                // The typed value is still written to Number, so the entry is kept despite the
                // warning.
                Number = (string)e.Value;
                // Marks the event handled, so the editor keeps this result as its validation
                // outcome.
                e.Handled = true;
            }
        }

        #region Implementation of INotifyDataErrorInfo and Data Validation

        // This property is to allow checking if the data has been validated on form submit
        // This gets rid of validating empty boxes as they are clicked and wanting validation
        private bool isSubmitting;

        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                // The flag is set before Number is raised, so the empty-number error can appear on
                // submit.
                isSubmitting = value;

                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => Number);
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == "Number")
            {
                // Only emptiness is checked here. The country-code check lives in
                // ValidateMobileNumber.
                if (IsSubmitting && string.IsNullOrEmpty(Number))
                {
                    return new List<string> { Properties.Resources.Please_enter_a_phone_number };
                }
            }

            return null;
        }

        /// <summary>
        /// This is never true while IsSubmitting is false.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        /// <summary>
        ///     Implement this event to notify WPF about
        ///     validation errors updated by the view model.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        ///     Implement this method by calling the ErrorsChanged
        ///     event from the View Model each time validation errors have changed.
        /// </summary>
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion
    }
}
