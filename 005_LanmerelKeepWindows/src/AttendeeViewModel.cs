/*
 * Binds one attendee row. Choosing a Person also writes the underlying PersonInfo into the
 * AttendeeItem, and PersonKey mirrors that person's key as the target for validation. Errors are
 * reported only once IsSubmitting is set: a missing person first, then restricted access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class AttendeeViewModel : BaseViewModel<AttendeeItem>, INotifyDataErrorInfo
    {
        public AssociationViewModel Person
        {
            get => GetProperty(() => Person);
            set
            {
                SetProperty(() => Person, value);
                // A null view model clears Item.Person. PersonKey is re-raised so bindings on it
                // re-query their errors.
                Item.Person = value is not null ? (PersonInfo)value.Item : null;
                RaisePropertyChanged(() => PersonKey);
            }
        }
        public string PersonKey
        {
            get => Person?.Key;
            // Writes are discarded, so the key changes only through Person.
            set { }
        }

        public ObservableCollection<AssociationViewModel> Items
        {
            get => GetProperty(() => Items);
            set => SetProperty(() => Items, value);
        }

        public AttendeeStatus Status
        {
            get => GetItemProperty(() => Status);
            set => SetItemProperty(() => Status, value);
        }

        private bool isSubmitting;

        public AttendeeViewModel(AttendeeItem item = null) : base(item)
        {
            // Items always starts with one entry, holding Person as it stands; when item is null,
            // Person is never assigned before this.
            if (item is not null)
                Person = new(item.Person, true);
            Items = new(new[] { Person });
        }

        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // Re-raising PersonKey makes bound validation show or hide its errors when submit
                // mode toggles.
                RaisePropertyChanged(() => PersonKey);
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null propertyName asks for all errors. The restricted check dereferences Person
            // only after the first check has passed, and a non-null PersonKey implies a non-null
            // Person.
            if (propertyName == null || propertyName == nameof(PersonKey))
                if (IsSubmitting && PersonKey == null)
                    return new[] { Properties.Resources.Please_select_an_attendee };
            if (propertyName == null || propertyName == nameof(PersonKey))
                if (IsSubmitting && Person.IsRestrictedAccess)
                    return new[] { Properties.Resources.Cannot_add_an_attendee_that_has_restricted_access };
            return null;
        }

        /// <summary>
        /// True exactly when the all-properties query yields an error list.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        void RaiseErrorsChanged(string propertyName)
        {
            // The handler is copied to a local so it cannot become null between the check and the
            // call.
            var errorsChangedEvent = ErrorsChanged;
            if (errorsChangedEvent is not null)
                errorsChangedEvent(this, new(propertyName));
        }
    }
}
