/*
 * Wraps an authority level record for editing, validates its display name and exposes its
 * authority strings as bindable row objects. Setting Authorities stores the array and then
 * rebuilds Descriptions. The constructor builds Descriptions once from the initial record. The
 * display-name rule reports an error only while IsSubmitting is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lanmerel.Keep.Windows;
using System.ComponentModel;
using Lanmerel.Keep.WebApi.Model;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// This is the viewmodel that represents the authority level item
    /// </summary>
	public class AuthorityItemViewModel : BaseViewModel<BoschAuthorityLevelInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Gives each plain authority string a Description property that a binding can target.
        /// </summary>
        public class AuthorityDescription
        {
            public string Description { get; set; }
        }

        private bool isSubmitting;

        public int Index
        {
            get => GetItemProperty(() => Index);
            set => SetItemProperty(() => Index, value);
        }

        public string[] Authorities
        {
            get => GetItemProperty(() => Authorities);
            set
            {
                SetItemProperty(() => Authorities, value);
                // Runs after the store, because SetDescriptions reads the list from Item rather
                // than from value.
                SetDescriptions();
            }
        }

        public void SetDescriptions()
        {
            // With no record, Descriptions keeps its previous contents and no change is raised. A
            // record whose Authorities is null gives an empty collection. ["A","B"] gives two rows
            // in the same order.
            if (Item != null)
            {
                IEnumerable<AuthorityDescription> dx = Item?.Authorities?.Select(x => { return new AuthorityDescription() { Description = x }; });

                // A new collection replaces the old one instead of being edited in place. The
                // property has no change notice of its own, so the raise below is what makes
                // bindings pick up the new collection.
                Descriptions = new ObservableCollection<AuthorityDescription>(dx ?? Enumerable.Empty<AuthorityDescription>());
                RaisePropertyChanged(() => Descriptions);
            }
        }
        public ObservableCollection<AuthorityDescription> Descriptions { get; set; } = new ObservableCollection<AuthorityDescription>();

        public AuthorityItemViewModel(BoschAuthorityLevelInfo item = null) : base(item)
        {
            SetDescriptions();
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
