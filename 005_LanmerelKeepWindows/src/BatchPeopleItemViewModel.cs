/*
 * Holds one person row of a batch edit grid, wrapping a PersonInfo Item and adding fields that the
 * grid and the CSV map fill in. First and last name write straight through to Item and rebuild
 * CommonName, and Tags converts between Item's string array and an object list. Validation follows
 * INotifyDataErrorInfo but runs only while IsSubmitting is true: GetErrors checks fields in a
 * fixed order and returns the first message it finds, and HasErrors asks it about every field at
 * once. The duplicate flags are public, and setting one to true raises a change for the field it
 * concerns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class BatchPeopleItemViewModel : BaseViewModel<PersonInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Starts as an empty list, so SelectedAccessLevels reads as empty and
        /// SelectedAccessLevelsCount stays 0 until SelectedAccessLevels is assigned.
        /// </summary>
        private List<AssociationViewModel> _SelectedAccessLevels { get; set; } = new List<AssociationViewModel>();

        private bool isSubmitting;

        public string FirstName
        {
            get => Item.GivenName;
            set
            {
                Item.GivenName = value;
                // Both names empty give the New_Person resource text; otherwise the surname comes
                // first, e.g. Surname "Smith" and GivenName "Ann" give "Smith, Ann", and a missing
                // surname gives ", Ann".
                CommonName = string.IsNullOrEmpty(Item.Surname) && string.IsNullOrEmpty(Item.GivenName) ? Properties.Resources.New_Person : Item.Surname + ", " + Item.GivenName;
            }
        }

        public string LastName
        {
            get => Item.Surname;
            set
            {
                Item.Surname = value;
                // Same rule as in FirstName, so CommonName is right whichever name is typed last.
                CommonName = string.IsNullOrEmpty(Item.Surname) && string.IsNullOrEmpty(Item.GivenName) ? Properties.Resources.New_Person : Item.Surname + ", " + Item.GivenName;
            }
        }

        public virtual string WorkEmail { get; set; }

        public virtual string HomeEmail { get; set; }

        public virtual string BadgeType { get; set; }

        private List<object> _CardNumbers { get; set; }

        public virtual List<object> CardNumbers
        {
            // When nothing is stored, each read returns a new empty list, so items added to it are
            // not kept; assign through the setter instead.
            get => _CardNumbers ?? new List<object>();
            set
            {
                // A newly assigned list clears any earlier duplicate flag; null is stored as an
                // empty list.
                _CardNumbers = value ?? new List<object>();
                if (IsDuplicateCardNumber)
                    IsDuplicateCardNumber = false;
            }
        }

        public List<AssociationViewModel> SelectedAccessLevels
        {
            get => _SelectedAccessLevels;
            set
            {
                _SelectedAccessLevels = value;
                // The count is copied and announced here because it is not worked out from the
                // list on read.
                SelectedAccessLevelsCount = _SelectedAccessLevels.Count;
                RaisePropertyChanged(() => SelectedAccessLevelsCount);
            }
        }

        public virtual int SelectedAccessLevelsCount { get; set; }

        public string PinCode
        {
            get => GetProperty(() => PinCode);
            set => SetProperty(() => PinCode, value);
        }

        public string ManagerLevel
        {
            get => GetProperty(() => ManagerLevel);
            set => SetProperty(() => ManagerLevel, value);
        }

        public bool IsDuplicateCardNumber
        {
            get => GetProperty(() => IsDuplicateCardNumber);
            set
            {
                SetProperty(() => IsDuplicateCardNumber, value);

                // Clearing the flag only stores it. Setting it to true also raises CardNumbers,
                // and while IsSubmitting is true, GetErrors then returns the duplicate message for
                // that field.
                if (!IsDuplicateCardNumber)
                    return;

                RaisePropertyChanged(() => CardNumbers);
                GetErrors(nameof(CardNumbers));
            }
        }

        public bool IsDuplicatePinCode
        {
            get => GetProperty(() => IsDuplicatePinCode);
            set
            {
                SetProperty(() => IsDuplicatePinCode, value);

                // Same pattern as IsDuplicateCardNumber, but for PinCode.
                if (!IsDuplicatePinCode)
                    return;

                RaisePropertyChanged(() => PinCode);
                GetErrors(nameof(PinCode));
            }
        }

        /// <summary>
        /// Checks that ManagerLevel is a whole number of at least 0 that fits an int. An empty
        /// value is replaced by "0" and passes, so a GetErrors call can change ManagerLevel. "7"
        /// passes, "-1" fails the comparison, "x" fails through FormatException and "3000000000"
        /// through OverflowException.
        /// </summary>
        public bool ManagerLevelHasValue()
        {
            try
            {
                if (string.IsNullOrEmpty(ManagerLevel))
                {
                    ManagerLevel = "0";
                    return true;
                }
                if (Convert.ToInt32(ManagerLevel) >= 0)
                    return !string.IsNullOrEmpty(ManagerLevel);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
            return false;
        }

        public virtual string MobilePhone { get; set; }

        public virtual string WorkPhone { get; set; }

        public virtual string HomePhone { get; set; }

        public virtual MailingAddressInfo HomeAddress { get; set; }

        public virtual MailingAddressInfo WorkAddress { get; set; }

        public virtual List<object> Tags
        {
            // Returns a copy, so changes made to the returned list are not written back to Item;
            // assign the whole list instead.
            get => Item.Tags == null ? new List<object>() : Item.Tags.ToList<object>();
            // Only string entries are kept, so {"vip", 5} becomes ["vip"]; null gives an empty
            // array.
            set => Item.Tags = value != null ? value.OfType<string>().ToArray() : new string[] { };
        }

        /// <summary>
        /// Starts empty; the grid view binds its custom form columns to
        /// CustomData.&lt;key&gt;.&lt;property&gt; paths on this object.
        /// </summary>
        public virtual ExpandoObject CustomData { get; set; } = new ExpandoObject();

        /// <summary>
        /// Public pass-through, so code outside the class can raise a change by property name.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }

        #region IDataErrorInfo

        /// <summary>
        /// Gates every check in GetErrors: while it is false, no errors are reported, so a
        /// half-filled row shows none until submission.
        /// </summary>
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set { isSubmitting = value; }
        }

        /// <summary>
        /// Checks run in a fixed order, and the first one that fails returns a one-message array;
        /// null means no error. A null propertyName runs every check, so only the first error
        /// across all fields comes back.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if ((propertyName == null || propertyName == nameof(FirstName)) && IsSubmitting && string.IsNullOrEmpty(FirstName))
                return new[] { Properties.Resources.Please_enter_a_first_name };

            if ((propertyName == null || propertyName == nameof(LastName)) && IsSubmitting && string.IsNullOrEmpty(LastName))
                return new[] { Properties.Resources.Please_enter_a_last_name };

            if (propertyName == null || propertyName == nameof(CardNumbers))
            {
                if (IsSubmitting && IsDuplicateCardNumber)
                    return new[] { Properties.Resources.Duplicate_card_number };

                long temp = 0;
                // Fails when at least one entry is non-empty and at least one entry does not parse
                // as a 64-bit integer, e.g. ["123", "12a"] fails on "12a"; an empty list passes.
                if (IsSubmitting && CardNumbers.Any(x => !string.IsNullOrEmpty(x.ToString())) &&  CardNumbers.Any(y => !Int64.TryParse(y.ToString(), out temp)))
                    return new[] { Properties.Resources.Card_number_must_be_numeric };
            }

            if (propertyName == null || propertyName == nameof(PinCode))
            {
                if (IsSubmitting && IsDuplicatePinCode)
                    return new[] { Properties.Resources.Duplicate_PIN_code };

                long temp = 0;
                // An empty PIN passes, "0042" passes and "42x" fails.
                if (IsSubmitting && !string.IsNullOrEmpty(PinCode) && !Int64.TryParse(PinCode, out temp))
                    return new[] { Properties.Resources.PIN_code_must_be_numeric };
            }

            if (propertyName == null || propertyName == nameof(ManagerLevel))
            {
                if (IsSubmitting && !ManagerLevelHasValue())
                    return new[] { Properties.Resources.Please_enter_a_manager_level_equal_to_or_greater_than_0 };
            }

            return null;
        }

        /// <summary>
        /// True when any field fails, because GetErrors(null) runs every check; it is always false
        /// while IsSubmitting is false.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        #endregion
    }
}
