using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// This ViewModel handles editing, creating, and viewing email addresses.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public class EmailAddressViewModel : BaseViewModel<EmailAddressInfo>, INotifyDataErrorInfo
    {
        #region Public Properties

        /// <summary>
        /// The <see cref="Type"/> of an email address. 
        /// </summary>
        public string Type
        {
            get => GetItemProperty(() => Type);
            set => SetItemProperty(() => Type, value);
        }

        /// <summary>
        /// The <see cref="MailTo"/> of an email address.
        /// </summary>
        public string MailTo
        {
            get => GetItemProperty(() => MailTo);
            set => SetItemProperty(() => MailTo, value);
        }

        /// <summary>
        /// The <see cref="IsPrivate"/> property of an email address.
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
        public string IsPrivateToolTip => IsPrivate ? Properties.Resources.This + " " + Properties.Resources.Email_Address + " " + Properties.Resources.will_not_receive_system_messages : Properties.Resources.This + " " + Properties.Resources.Email_Address + " " + Properties.Resources.can_receive_system_messages;

        #endregion

        #region Constructors

        protected EmailAddressViewModel(EmailAddressInfo item = null) : base(item)
        { }

        #endregion

        public static EmailAddressViewModel Create(EmailAddressInfo emailAddress)
        {
            // Create the view model
            return ViewModelSource.Create(() => new EmailAddressViewModel(emailAddress));
        }

        public virtual void ChangePrivacy()
        {
            IsPrivate = !IsPrivate;

            // Both properties are computed from IsPrivate and have no setter of their own, so the
            // view must be told they changed.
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
                // The flag must be set before MailTo is raised, because WPF reads GetErrors again
                // on that notification and the error is shown only while submitting.
                isSubmitting = value;

                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => MailTo);
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null name asks for errors of the whole object. HasErrors uses this.
            if (propertyName == null || propertyName == "MailTo")
            {
                // The empty check comes first, so the regex never gets a null MailTo while
                // submitting. Only one message is ever returned.
                if (IsSubmitting && string.IsNullOrEmpty(MailTo))
                {
                    return new List<string> { Properties.Resources.Please_enter_an_email_address };
                }
            }

            if (propertyName == null || propertyName == "MailTo")
            {
                // Matching ignores case and is anchored to the whole text by \A and \Z, so leading
                // or trailing text fails.
                if (IsSubmitting && !Regex.IsMatch(MailTo, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                {
                    return new List<string> { Properties.Resources.Please_enter_a_valid_email_address };
                }
            }

            // Null means no errors. HasErrors relies on this.
            return null;
        }

        /// <summary>
        /// This is never true while IsSubmitting is false, whatever the fields hold.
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
