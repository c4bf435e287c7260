/*
 * Backs an edit form for an LDAP query record. Most properties read and write the item through
 * GetItemProperty and SetItemProperty, while the person-field properties read and write entries of
 * the PersonFieldsMapping dictionary under fixed keys. UseSsl also resets Port to 636 or 389.
 * Validation through INotifyDataErrorInfo reports only an empty CommonName, and only while
 * IsSubmitting is true; the IsSubmitting setter re-raises CommonName's notification so bound
 * controls refresh. Instances are built through Create so the DevExpress POCO proxy wraps the
 * class, and Saving and Initialize complete at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Errors are not stored anywhere; GetErrors computes them on each call from IsSubmitting and
    /// CommonName.
    /// </summary>
    public class LdapQueryViewModel : DocumentViewModel<LdapQueryInfo>, INotifyDataErrorInfo
    {
        public string HostName
        {
            get { return GetItemProperty(() => HostName); }
            set { SetItemProperty(() => HostName, value); }
        }

        public string BindPath
        {
            get { return GetItemProperty(() => BindPath); }
            set { SetItemProperty(() => BindPath, value); }
        }

        public int Port
        {
            get { return GetItemProperty(() => Port); }
            set { SetItemProperty(() => Port, value); }
        }

        public bool UseSsl
        {
            get { return GetItemProperty(() => UseSsl); }
            set
            {
                SetItemProperty(() => UseSsl, value);
                // Setting UseSsl overwrites Port every time, so a non-standard port has to be
                // entered after the SSL option is chosen.
                if (UseSsl)
                {
                    Port = 636;
                }
                else
                {
                    Port = 389;
                }
            }
        }

        public bool? DirSync
        {
            // A stored null reads as false, so a bound checkbox never shows the indeterminate
            // state, although the setter still stores null when given null.
            get { return GetItemProperty(() => DirSync) ?? false; }
            set { SetItemProperty(() => DirSync, value); }
        }

        public bool? Disabled
        {
            get { return GetItemProperty(() => Disabled) ?? false; }
            set { SetItemProperty(() => Disabled, value); }
        }

        public bool? PreserveCards
        {
            get => GetItemProperty(() => PreserveCards) ?? false;
            set => SetItemProperty(() => PreserveCards, value);
        }

        public string UserName
        {
            get => GetItemProperty(() => UserName);
            set
            {
                SetItemProperty(() => UserName, value);
            }
        }

        public string Password
        {
            get => GetItemProperty(() => Password);
            set
            {
                SetItemProperty(() => Password, value);
            }
        }

        public bool ShowPassword
        {
            // Kept with GetProperty rather than GetItemProperty, so this flag lives in the view
            // model's own property store instead of going through the item-property methods.
            get => GetProperty(() => ShowPassword);
            set => SetProperty(() => ShowPassword, value);
        }

        public DelegateCommand ToggleShowPasswordCommand { get; set; }

        /// <summary>
        /// ToggleShowPasswordCommand, created in the constructor, calls this to flip the flag.
        /// </summary>
        public void ToggleShowPassword() => ShowPassword = !ShowPassword;

        public int Frequency
        {
            get { return GetItemProperty(() => Frequency); }
            set { SetItemProperty(() => Frequency, value); }
        }

        public string Query
        {
            get { return GetItemProperty(() => Query); }
            set { SetItemProperty(() => Query, value); }
        }

        public Dictionary<string, string> PersonFieldsMapping
        {
            get => GetItemProperty(() => PersonFieldsMapping);
            set => SetItemProperty(() => PersonFieldsMapping, value);
        }

        /// <summary>
        /// The stored time is converted with ToLocalTime for display. For example, 12:00 UTC shows
        /// as 14:00 on a UTC+2 machine, and a null value stays null.
        /// </summary>
        public DateTime? LastSyncTime => GetItemProperty(() => LastSyncTime)?.ToLocalTime();

        public long? LastUsnChanged
        {
            get { return GetItemProperty(() => LastUsnChanged); }
            set { SetItemProperty(() => LastUsnChanged, value); }
        }

        public string PersonCommonName
        {
            // Each person-field property maps one fixed key, and a missing key reads as null. The
            // getter throws if PersonFieldsMapping itself is null; the constructor fills it only
            // for items without a Key.
            get =>
                PersonFieldsMapping.Any(x => x.Key == "CommonName") ?
                    PersonFieldsMapping["CommonName"] :
                    null;

            set
            {
                // The indexer adds or replaces the entry, so after any set the key is present,
                // even with a null value. Notification is raised by hand because this write
                // bypasses SetItemProperty.
                PersonFieldsMapping["CommonName"] = value;
                RaisePropertyChanged(() => PersonCommonName);
            }
        }

        public string GivenName
        {
            get =>
                PersonFieldsMapping.Any(x => x.Key == "GivenName") ?
                    PersonFieldsMapping["GivenName"] :
                    null;

            set
            {
                PersonFieldsMapping["GivenName"] = value;
                RaisePropertyChanged(() => GivenName);
            }
        }

        public string Surname
        {
            get =>
                PersonFieldsMapping.Any(x => x.Key == "Surname") ?
                    PersonFieldsMapping["Surname"] :
                    null;

            set
            {
                PersonFieldsMapping["Surname"] = value;
                RaisePropertyChanged(() => Surname);
            }
        }

        public string Email
        {
            get =>
                PersonFieldsMapping.Any(x => x.Key == "Email") ?
                    PersonFieldsMapping["Email"] :
                    null;

            set
            {
                PersonFieldsMapping["Email"] = value;
                RaisePropertyChanged(() => Email);
            }
        }

        public string HomeAddress
        {
            get =>
                PersonFieldsMapping.Any(x => x.Key == "HomeAddress") ?
                    PersonFieldsMapping["HomeAddress"] :
                    null;

            set
            {
                PersonFieldsMapping["HomeAddress"] = value;
                RaisePropertyChanged(() => HomeAddress);
            }
        }

        public string HomePhone
        {
            get =>
                PersonFieldsMapping.Any(x => x.Key == "HomePhone") ?
                    PersonFieldsMapping["HomePhone"] :
                    null;

            set
            {
                PersonFieldsMapping["HomePhone"] = value;
                RaisePropertyChanged(() => HomePhone);
            }
        }

        public string WorkPhone
        {
            get =>
                PersonFieldsMapping.Any(x => x.Key == "WorkPhone") ?
                    PersonFieldsMapping["WorkPhone"] :
                    null;

            set
            {
                PersonFieldsMapping["WorkPhone"] = value;
                RaisePropertyChanged(() => WorkPhone);
            }
        }

        public string Mobile
        {
            get =>
                PersonFieldsMapping.Any(x => x.Key == "Mobile") ?
                    PersonFieldsMapping["Mobile"] :
                    null;

            set
            {
                PersonFieldsMapping["Mobile"] = value;
                RaisePropertyChanged(() => Mobile);
            }
        }

        public string IdentificationPhoto
        {
            // The dictionary key here is "ID Photo", not the property name, so code that reads the
            // mapping directly must use that string.
            get =>
                PersonFieldsMapping.Any(x => x.Key == "ID Photo") ?
                    PersonFieldsMapping["ID Photo"] :
                    null;

            set
            {
                PersonFieldsMapping["ID Photo"] = value;
                RaisePropertyChanged(() => IdentificationPhoto);
            }
        }

        public string CardAssignments
        {
            get =>
                PersonFieldsMapping.Any(x => x.Key == "CardAssignments") ?
                    PersonFieldsMapping["CardAssignments"] :
                    null;

            set
            {
                PersonFieldsMapping["CardAssignments"] = value;
                RaisePropertyChanged(() => CardAssignments);
            }
        }

        public string BadgeType
        {
            get =>
                PersonFieldsMapping.Any(x => x.Key == "BadgeType") ?
                    PersonFieldsMapping["BadgeType"] :
                    null;

            set
            {
                PersonFieldsMapping["BadgeType"] = value;
                RaisePropertyChanged(() => BadgeType);
            }
        }

        public string Pin
        {
            get =>
                PersonFieldsMapping.Any(x => x.Key == "Pin") ?
                    PersonFieldsMapping["Pin"] :
                    null;

            set
            {
                PersonFieldsMapping["Pin"] = value;
                RaisePropertyChanged(() => Pin);
            }
        }
        /// <summary>
        /// Virtual so the POCO proxy can add change notification. By DevExpress POCO convention,
        /// assigning a new collection calls OnAssignedCustomFormsChanged.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> AssignedCustomForms { get; set; }

        public void OnAssignedCustomFormsChanged()
        {
            // Each newly assigned collection is passed to AddCollectionChangedEventHandler.
            AddCollectionChangedEventHandler(AssignedCustomForms);
        }

        /// <summary>
        /// Item.Key is read right after the base constructor runs, so Item must be non-null by then
        /// even when item is null. A record without a Key is treated as new and gets an empty
        /// mapping and form list; others keep what the item holds.
        /// </summary>
        protected LdapQueryViewModel(LdapQueryInfo item = null) : base(item)
        {
            if (Item.Key == null)
            {
                PersonFieldsMapping = new Dictionary<string, string>();
                AssignedCustomForms = new ObservableCollection<AssociationViewModel>();
            }

            ToggleShowPasswordCommand = new DelegateCommand(ToggleShowPassword);
        }

        public static LdapQueryViewModel Create(LdapQueryInfo ldapQuery = null)
        {
            // ViewModelSource.Create builds the POCO proxy subclass that supplies notifications
            // for the virtual members. The constructor is protected, so outside code gets
            // instances only through this method.
            return ViewModelSource.Create(() => new LdapQueryViewModel(ldapQuery));
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);
        }

        /// <summary>
        /// A plain field rather than a property-store entry, so the setter raises its notifications
        /// itself.
        /// </summary>
        private bool isSubmitting = false;
        public bool IsSubmitting
        {
            get
            {
                return isSubmitting;
            }

            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // Re-raising CommonName makes bindings on it refresh and read its errors again.
                // The missing-name message therefore appears once submitting starts and goes away
                // when IsSubmitting is cleared.
                RaisePropertyChanged(() => CommonName);
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null name asks for object-level errors, which here include the CommonName check,
            // so HasErrors matches it. For example, with IsSubmitting true and CommonName "", a
            // one-message array is returned, and any other property name returns null.
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                {
                    return new[] { Resources.Please_enter_a_display_name };
                }
            }

            return null;
        }

        public bool HasErrors
        {
            get
            {
                // True exactly when GetErrors(null) returns an array, that is, while submitting
                // with an empty or null CommonName.
                return GetErrors(null) != null;
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            // Handlers are optional; with none attached, nothing is raised.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public override Task Saving()
        {
            // Returns an already completed task, so callers that await it continue at once.
            return Task.CompletedTask;
        }

        protected override Task Initialize()
        {
            // Nothing extra is loaded here; the returned task is already complete.
            return Task.CompletedTask;
        }
    }
}
