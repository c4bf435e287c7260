/*
 * Edits a passcode user record and links it to a person chosen through an AssociationViewModel.
 * When that selection's Key or Item changes, the handler resolves the chosen person from the
 * search results. It then asks the web client for the user already tied to that person and copies
 * names into CommonName and UserName. Validation depends on the mode chosen at construction: a
 * user edited outside the person editor must have a person, and one edited in the person editor
 * must have a panel. Every passcode must parse as an integer and be 3 to 6 characters long, all
 * checked only while IsSubmitting is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanmerel.Keep.Windows;
using System.ComponentModel;
using Lanmerel.Keep.WebApi.Model;
using System.Collections.ObjectModel;
using System.Net;
using Lanmerel.Keep.WebApi.Wrapper;
using DevExpress.Mvvm;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// This is the viewmodel that represents the passcode user item
    /// </summary>
	public class UserItemViewModel : BaseViewModel<BoschUserInfo>, INotifyDataErrorInfo
    {
        private bool isSubmitting;

        /// <summary>
        /// Set once by the constructor, it decides whether PersonKey or PanelKey is the required
        /// field.
        /// </summary>
        private bool IsPersonEditor { get; set; }
        
        public AssociationViewModel Person
        {
            get => GetProperty(() => Person);
            set
            {
                SetProperty(() => Person, value);
                // Attaches the handler to the new selection so that its Key and Item changes drive
                // the name lookup.
                Person.PropertyChanged += new PropertyChangedEventHandler(PersonPropertyChanged);
            }
        }

        private async void PersonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AssociationViewModel.Key) || e.PropertyName == nameof(AssociationViewModel.Item))
            {
                // Resolves the chosen entry by Key among the search results. With no match, Item
                // becomes null and the lookup below is skipped.
                Person.Item = Person.SearchResults.SingleOrDefault(x => x.Key == Person.Key)?.Item;

                try
                {
                    if (Person.Item != null)
                    {
                        // The cast through object compiles for any item type but succeeds only if
                        // the item really is a PersonInfo. A failed cast lands in the general
                        // catch below.
                        UserInfo user = await GlobalContext.Client.GetUserByPersonAsync((PersonInfo)(object)Person.Item);
                        CommonName = Person.Item.CommonName;
                        UserName = user.CommonName;
                    }
                }
                catch (FailedOutcomeException ex) when (ex.HttpStatus == HttpStatusCode.NotFound)
                {
                    // A not-found reply leads to both names being taken from the person's name.
                    CommonName = Person.Item.CommonName;
                    UserName = Person.Item.CommonName;
                }
                catch (Exception)
                {
                    // Any other lookup failure leaves the user name as it was; the display name
                    // still comes from the person.
                    if (Person.Item != null)
                    {
                        CommonName = Person.Item.CommonName;
                    }
                }
            }
        }

        public string PersonKey
        {
            // Forwards straight to Person.Key, which is why the constructor must create Person
            // first.
            get => Person.Key;
            set
            {
                Person.Key = value;
                // Raising PersonKey here lets its bindings re-read its validation state.
                RaisePropertyChanged(() => PersonKey);
            }
        }
        public string PanelKey
        {
            get => GetProperty(() => PanelKey);
            set => SetProperty(() => PanelKey, value);
        }
        public ObservableCollection<AssociationViewModel> Items
        {
            get => GetProperty(() => Items);
            set => SetProperty(() => Items, value);
        }
        public string UserName
        {
            get => GetItemProperty(() => UserName);
            set => SetItemProperty(() => UserName, value);
        }
        public int Index
        {
            get => GetItemProperty(() => Index);
            set => SetItemProperty(() => Index, value);
        }
        public int UserWindowGroup
        {
            get => GetItemProperty(() => UserWindowGroup);
            set => SetItemProperty(() => UserWindowGroup, value);
        }
        public string PassCode
        {
            get => GetItemProperty(() => PassCode);
            set => SetItemProperty(() => PassCode, value);
        }
        public bool ShowPassword
        {
            get => GetProperty(() => ShowPassword);
            set => SetProperty(() => ShowPassword, value);
        }
        public DelegateCommand ToggleShowPasswordCommand { get; set; }

        /// <summary>
        /// Bound through ToggleShowPasswordCommand, which the constructor creates.
        /// </summary>
        public void ToggleShowPassword()
        {
            ShowPassword = !ShowPassword;
        }

        public bool MaximumUsersReached { get; set; }
        public UserItemViewModel(BoschUserInfo item = null, bool isPersonEditor = false) : base(item)
        {
            IsPersonEditor = isPersonEditor;
            Person = new AssociationViewModel(null, true);
            if (item != null)
            {
                // Takes the linked key of the single object link with the panel relation. No
                // links, or no such link, leaves PanelKey null.
                PanelKey = item.ObjectLinks?.SingleOrDefault(x => x.Relation == "BoschPanel")?.LinkedObjectKey;
            }
            Items = new ObservableCollection<AssociationViewModel>();

            ToggleShowPasswordCommand = new DelegateCommand(ToggleShowPassword);
        }

        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // Each property with a submission-gated rule is raised so its bindings re-read its
                // errors.
                RaisePropertyChanged(() => PersonKey);
                RaisePropertyChanged(() => PanelKey);
                RaisePropertyChanged(() => PassCode);
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins, so a null query from HasErrors
        /// reports at most one message.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(PersonKey))
            {
                if (IsSubmitting && !IsPersonEditor && PersonKey == null)
                {
                    return new[] { Properties.Resources.Please_select_a_person };
                }
            }

            if (propertyName == null || propertyName == nameof(PanelKey))
            {
                if (IsSubmitting && IsPersonEditor && PanelKey == null)
                {
                    return new[] { Properties.Resources.Please_select_a_panel };
                }
            }

            if (propertyName == null || propertyName == nameof(PassCode))
            {
                if (IsSubmitting && string.IsNullOrEmpty(PassCode))
                {
                    return new[] { Properties.Resources.Please_enter_a_passcode };
                }

                int dummy;

                // Example: "12a" fails here. "12" passes the parse but fails the length check.
                // "1234" passes all three checks.
                if (IsSubmitting && !int.TryParse(PassCode, out dummy))
                {
                    return new[] { Properties.Resources.Passcode_must_be_numeric };
                }

                if (IsSubmitting)
                {
                    // Count() counts characters of the text as entered, not digits of the parsed
                    // number.
                    if (PassCode.Count() < 3 || PassCode.Count() > 6)
                    {
                        return new[] { Properties.Resources.Passcode_must_be_between_3_to_6_digits };
                    }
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
