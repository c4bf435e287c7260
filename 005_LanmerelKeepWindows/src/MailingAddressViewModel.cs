using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// This ViewModel handles editing, creating, and viewing a mailing address.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public class MailingAddressViewModel : BaseViewModel<MailingAddressInfo>, INotifyDataErrorInfo
    {
        #region Public Properties

        /// <summary>
        /// The <see cref="Type"/> of a mailing address. 
        /// </summary>
        public string Type
        {
            get => GetItemProperty(() => Type);
            set => SetItemProperty(() => Type, value);
        }

        /// <summary>
        /// The <see cref="City"/> of a mailing address.
        /// </summary>
        public string City
        {
            get => GetItemProperty(() => City);
            set => SetItemProperty(() => City, value);
        }

        /// <summary>
        /// The <see cref="Country"/> of a mailing address.
        /// </summary>
        public string Country
        {
            get => GetItemProperty(() => Country);
            set => SetItemProperty(() => Country, value);
        }

        /// <summary>
        /// The <see cref="PostalCode"/> of a mailing address.
        /// </summary>
        public string PostalCode
        {
            get => GetItemProperty(() => PostalCode);
            set => SetItemProperty(() => PostalCode, value);
        }

        /// <summary>
        /// The <see cref="Province"/> of a mailing address.
        /// </summary>
        public string Province
        {
            get => GetItemProperty(() => Province);
            set => SetItemProperty(() => Province, value);
        }

        /// <summary>
        /// The <see cref="Street"/> of a mailing address.
        /// </summary>
        public string Street
        {
            get => GetItemProperty(() => Street);
            set => SetItemProperty(() => Street, value);
        }

        /// <summary>
        /// The <see cref="IsPrivate"/> property of a mailing address.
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
        public string IsPrivateToolTip => IsPrivate ? Properties.Resources.This + " " + Properties.Resources.Mailing_Address + " " + Properties.Resources.is_private : Properties.Resources.This + " " + Properties.Resources.Mailing_Address + " " + Properties.Resources.is_public;

        #endregion

        #region Constructors

        protected MailingAddressViewModel(MailingAddressInfo item = null) : base(item)
        { }

        #endregion

        public static MailingAddressViewModel Create(MailingAddressInfo mailingAddress)
        {
            // Create the view model
            return ViewModelSource.Create(() => new MailingAddressViewModel(mailingAddress));
        }

        public virtual void ChangePrivacy()
        {
            IsPrivate = !IsPrivate;

            // Both properties are computed from IsPrivate and need their own notifications.
            RaisePropertyChanged(() => IsPrivateToolTip);
            RaisePropertyChanged(() => IsPrivateButton);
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
                // The flag is set before the five fields are raised, so every box reads its errors
                // again with submission on.
                isSubmitting = value;

                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => City);
                RaisePropertyChanged(() => Country);
                RaisePropertyChanged(() => PostalCode);
                RaisePropertyChanged(() => Province);
                RaisePropertyChanged(() => Street);
            }
        }

        /// <summary>
        ///     All of the mailing address boxes need to use this method
        ///     otherwise validation is incorrect and would mark required
        ///     fields as passed even if they are empty. Conventional validation
        ///     would not allow us to validate one data field depending on the
        ///     value of another data field.By using this, we can check if the
        ///     core data, City and Street are empty and whether form submission
        ///     was attempted before validating. If all empty - do not mark
        ///     required field as valid. If some empty - do not make some required.
        ///     If both statements are false - i.e. some are filled - then these
        ///     empty fields are not required thus they are valid.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public IEnumerable GetErrors(string propertyName)
        {
            // All five fields share one error, so the same message shows on every box at once.
            if (propertyName == null || propertyName == "City" || propertyName == "Country" || propertyName == "PostalCode" || propertyName == "Province" || propertyName == "Street")
            {
                // The error appears only when all five are empty. Filling any one of them, for
                // example only City, clears the error on all five.
                if (IsSubmitting && string.IsNullOrEmpty(City) && string.IsNullOrEmpty(Country) && string.IsNullOrEmpty(PostalCode) && string.IsNullOrEmpty(Province) && string.IsNullOrEmpty(Street))
                {
                    return new List<string> { Properties.Resources.Please_enter_a_mailing_address };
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
