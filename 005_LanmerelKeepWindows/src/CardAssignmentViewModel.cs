/*
 * Wraps a CardAssignmentInfo so a WPF form can edit it and check it before it is submitted. Most
 * properties read and write straight through to the wrapped item. The encoded card number is
 * edited as text in EncodedCardNumberForBinding, and each numeric entry is parsed into
 * EncodedCardNumber. Validation uses INotifyDataErrorInfo and reports errors only while
 * IsSubmitting is true. Setting IsSubmitting raises change events for the checked properties, so
 * the bindings ask GetErrors again. Instances come from Create, which builds a DevExpress POCO
 * proxy around the protected constructor.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace Lanmerel.Keep.Windows
{
    public class CardAssignmentViewModel : BaseViewModel<CardAssignmentInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Backing flag for IsSubmitting. While it is false, GetErrors reports nothing.
        /// </summary>
        private bool isSubmitting;

        /// <summary>
        /// ToLocalTime treats an Unspecified value as UTC. Marking it Local first means a picker
        /// value of 09:00 still reads back as 09:00, and does not shift by the UTC offset. Values
        /// that are already Utc or Local are stored as they are.
        /// </summary>
        private static DateTime AsLocalIfUnspecified(DateTime value) =>
            value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value, DateTimeKind.Local) : value;

        /// <summary>
        /// The stored value is converted to local time on each read, so UTC values from the item
        /// show in local time.
        /// </summary>
        public DateTime ActiveOn { get => GetItemProperty(() => ActiveOn).ToLocalTime(); set => SetItemProperty(() => ActiveOn, AsLocalIfUnspecified(value)); }
        public bool AntiPassbackExempt { get => GetItemProperty(() => AntiPassbackExempt); set => SetItemProperty(() => AntiPassbackExempt, value); }
        /// <summary>
        /// Copies the display text into the encoded text as well. Entering "12345" therefore also
        /// sets EncodedCardNumber to 12345, while "A12" leaves the number unchanged.
        /// </summary>
        public string DisplayCardNumber { get => GetItemProperty(() => DisplayCardNumber); set { SetItemProperty(() => DisplayCardNumber, value); EncodedCardNumberForBinding = DisplayCardNumber; } }
        public long EncodedCardNumber { get => GetItemProperty(() => EncodedCardNumber); set => SetItemProperty(() => EncodedCardNumber, value); }
        /// <summary>
        /// This text lives in the view model's own property store, not on the item. It lets the
        /// form hold input that is not numeric, so that input can be reported as an error.
        /// </summary>
        public string EncodedCardNumberForBinding 
        { 
            get => GetProperty(() => EncodedCardNumberForBinding); 
            set 
            { 
                SetProperty(() => EncodedCardNumberForBinding, value); 
                // When the text does not parse, EncodedCardNumber keeps its last good value. The
                // bad text is flagged by GetErrors at submit time.
                if(long.TryParse(EncodedCardNumberForBinding, out long result))
                {
                    EncodedCardNumber = result; 
                }
            }
        }
        public DateTime ExpiresOn { get => GetItemProperty(() => ExpiresOn).ToLocalTime(); set => SetItemProperty(() => ExpiresOn, AsLocalIfUnspecified(value)); }
        /// <summary>
        /// Uses the local expiry time. An expiry exactly equal to now already counts as expired.
        /// </summary>
        public bool IsExpired => ExpiresOn <= DateTime.Now;
        public bool ExtendedAccess { get => GetItemProperty(() => ExtendedAccess); set => SetItemProperty(() => ExtendedAccess, value); }
        public int ManagerLevel { get => GetItemProperty(() => ManagerLevel); set => SetItemProperty(() => ManagerLevel, value); }
        public string HexValue { get => GetItemProperty(() => HexValue); set => SetItemProperty(() => HexValue, value); }
        public string Note { get => GetItemProperty(() => Note); set => SetItemProperty(() => Note, value); }
        /// <summary>
        /// Assigning an original use count always resets CurrentUseCount to 0, even when the same
        /// value is assigned again.
        /// </summary>
        public int? OriginalUseCount { get => GetItemProperty(() => OriginalUseCount); set { SetItemProperty(() => OriginalUseCount, value); CurrentUseCount = 0; } }
        public bool HasOrgioID => Item.OrigoCredentialId != 0;
        public int CurrentUseCount { get => GetItemProperty(() => CurrentUseCount); set => SetItemProperty(() => CurrentUseCount, value); }
        public string Href { get => GetItemProperty(() => Href); set => SetItemProperty(() => Href, value); }
        public bool IsDisabled { get => GetItemProperty(() => IsDisabled); set => SetItemProperty(() => IsDisabled, value); }
        public string Key { get => GetItemProperty(() => Key); set => SetItemProperty(() => Key, value); }
        public bool HasHref => Href != null;
        /// <summary>
        /// HasPin is computed from PinCode, so its change has to be raised here by hand.
        /// </summary>
        public string PinCode { get => GetItemProperty(() => PinCode); set { SetItemProperty(() => PinCode, value); this.RaisePropertyChanged(() => HasPin); } }
        public bool HasPin => !String.IsNullOrEmpty(PinCode);
        public bool PinExempt { get => GetItemProperty(() => PinExempt); set => SetItemProperty(() => PinExempt, value); }

        /// <summary>
        /// These virtual auto-properties get change notification from the POCO proxy that Create
        /// builds.
        /// </summary>
        public virtual string AssignedBadgeTypeKey { get; set; }
        public virtual string PersonKey { get; set; }

        /// <summary>
        /// Seeds the text mirror from the item's number so both start equal. It also replaces a
        /// null HexValue with "", so the form never starts with a null hex field.
        /// </summary>
        protected CardAssignmentViewModel(CardAssignmentInfo item = null) : base(item)
        {
            if (item != null)
            {
                this.EncodedCardNumberForBinding = item.EncodedCardNumber.ToString();
                this.HexValue = this.HexValue ?? "";
            }
        }

        /// <summary>
        /// Creates a new instance of the view model for POCO classes
        /// </summary>
        /// <param name="cardAssignment"></param>
        /// <returns></returns>
        public static CardAssignmentViewModel Create(CardAssignmentInfo cardAssignment)
        {
            // ViewModelSource.Create builds a runtime subclass that adds notification to the
            // virtual properties. The lambda supplies the constructor call that the subclass uses.
            return ViewModelSource.Create<CardAssignmentViewModel>(() => new CardAssignmentViewModel(cardAssignment));
        }

        #region INotifyDataErrorInfo FOR WPF VALIDATION IN XAML
        public bool IsSubmitting
        {
            get => this.isSubmitting;
            set
            {
                this.isSubmitting = value;

                this.RaisePropertyChanged(() => IsSubmitting);                
                // This is so that property changes such as HexValue and DisplayCardNumber re looked at.
                this.RaisePropertyChanged(() => DisplayCardNumber);
                // These five names are exactly the properties that GetErrors checks. A new rule
                // there also needs its property raised here, or its error will not show when the
                // user submits.
                this.RaisePropertyChanged(() => EncodedCardNumberForBinding);
                this.RaisePropertyChanged(() => ExpiresOn);
                this.RaisePropertyChanged(() => OriginalUseCount);
                this.RaisePropertyChanged(() => HexValue);
            }
        }

        /// <summary>
        /// A null propertyName checks every rule. The checks run in this order: display number,
        /// encoded number, expiry, use count, hex value. Only the first failure is returned, as a
        /// one-item array. Null means there are no errors, or the form is not submitting.
        /// </summary>
        public IEnumerable GetErrors(String propertyName)
        {
            if (this.IsSubmitting && (propertyName == null || propertyName == "DisplayCardNumber"))
            {
                if (this.IsSubmitting && String.IsNullOrEmpty(this.DisplayCardNumber))
                {
                    return new[] { Resources.Please_enter_a_display_card_number };
                }
            }

            if (this.IsSubmitting && (propertyName == null || propertyName == "EncodedCardNumberForBinding"))
            {
                if (this.IsSubmitting && String.IsNullOrEmpty(this.EncodedCardNumberForBinding))
                {
                    return new[] { Resources.Please_enter_a_encoded_card_number };
                }

                long result = 0;
                // The space check is needed because long.TryParse accepts leading and trailing
                // whitespace by default: " 42" would parse. A sign is still accepted, so "-42"
                // passes.
                if (this.IsSubmitting && (this.EncodedCardNumberForBinding.Contains(" ") || !(long.TryParse(this.EncodedCardNumberForBinding, out result))))
                {
                    return new[] { Resources.Encoded_card_number_must_be_numeric };
                }
            }

            if (this.IsSubmitting && (propertyName == null || propertyName == "ExpiresOn"))
            {
                // Both sides are local times from the getters. Equal activation and expiry times
                // are allowed.
                if (this.IsSubmitting && this.ExpiresOn < this.ActiveOn)
                {
                    return new[] { Resources.The_card_expiration_cannot_occur_before_the_activation };
                }
            }

            if (this.IsSubmitting && (propertyName == null || propertyName == "OriginalUseCount"))
            {
                // A null OriginalUseCount gives false for "< 0", so an empty count raises no
                // error.
                if (this.IsSubmitting && this.OriginalUseCount < 0)
                {
                    return new[] { Resources.Please_enter_a_value_greater_than_or_equal_to_0 };
                }
            }

            if (this.IsSubmitting && (propertyName == null || propertyName == "HexValue"))
            {
                // An empty hex value is accepted. Otherwise only hex digits may appear: "1aF0"
                // passes, but "0x1F" fails because of the "x".
                if (this.IsSubmitting &&
                    !String.IsNullOrEmpty(this.HexValue) &&
                    !Regex.IsMatch(this.HexValue, @"^[0-9a-fA-F]*$"))
                {
                    return new[] { Resources.Please_enter_a_valid_hex_value };
                }
            }

            return null;
        }

        public bool HasErrors
        {
            // Checks every rule through GetErrors(null), so this is always false while not
            // submitting.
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
