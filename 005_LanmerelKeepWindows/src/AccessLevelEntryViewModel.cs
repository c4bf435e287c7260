#nullable enable
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Lanmerel.Keep.Windows.Properties;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Runtime.CompilerServices;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Defines an access level entry in the system.
    /// </summary>
    public class AccessLevelEntryViewModel : BaseViewModel<AccessLevelEntryItem>, INotifyDataErrorInfo
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the reader ID.
        /// </summary>
        public string ReaderId
        {
            // Values are read from and written to the wrapped AccessLevelEntryItem, not to fields
            // on this view model.
            get => this.GetItemProperty(() => ReaderId);
            set
            {
                this.SetItemProperty(() => ReaderId, value);
                // HasReaderId is derived from ReaderId and has no change notification of its own,
                // so it is raised here after every set.
                OnReaderIdChanged();
            }
        }
        #region OnReaderIdChanged

        /// <summary>
        /// Raises property-changed for <see cref="HasReaderId"/> when <see cref="ReaderId"/> is changed.
        /// </summary>
        public void OnReaderIdChanged() => RaisePropertyChanged(() => HasReaderId);

        #endregion

        /// <summary>
        /// Gets a flag indicating whether a <see cref="ReaderId"/> has been specified.
        /// </summary>
        public bool HasReaderId => ReaderId != null;

        /// <summary>
        /// Gets or sets a flag indicating whether this <see cref="AccessLevelEntryViewModel"/> is selected.
        /// </summary>
        /// <remarks>This is useful for bulk operations on <see cref="AccessLevelEntryViewModel"/>s.</remarks>
        public virtual bool Selected
        {
            get => GetProperty(() => Selected);
            set => SetProperty(() => Selected, value);
        }

        /// <summary>
        /// An observable collection of the available schedules.
        /// </summary>
        public virtual ObservableCollection<ScheduleInfo> Schedules { get; set; }

        /// <summary>
        /// The schedule ID.
        /// </summary>
        public string ScheduleId
        {
            get => this.GetItemProperty(() => ScheduleId);
            set => this.SetItemProperty(() => ScheduleId, value);
        }

        /// <summary>
        /// Gets or sets a flag indicating whether this <see cref="AccessLevelEntryViewModel"/> is submitting.
        /// </summary>
        /// <remarks>This causes all properties to be validated.</remarks>
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                // Raising ReaderId and ScheduleId makes bindings that validate on notification
                // query GetErrors again, which now reports missing values.
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => ReaderId);
                RaisePropertyChanged(() => ScheduleId);
            }
        }
        private bool isSubmitting; // Backing variable

        #endregion

        #region INotifyDataErrorInfo Implementation

        /// <summary>
        /// Gets a collection of errors for a particular property.
        /// </summary>
        /// <param name="propertyName">The name of the property whose errors to retrieve. Use null or String.Empty (e.g. <c>GetErrors()</c>) to retrieve entity-level errors.</param>
        /// <returns>A collection of error messages, or null when there are none.</returns>
        public IEnumerable GetErrors(string propertyName)
        {
            // Validation strategy:
            // - If IsSubmitting, forcibly validate every property
            // - Otherwise, only validate the current property

            // ReaderId
            if (propertyName == null || propertyName == nameof(ReaderId))
            {
                // Before submitting, an empty reader is not reported, so a fresh entry shows no
                // errors until the user submits.
                if (IsSubmitting && ReaderId == null)
                {
                    // With a null property name the reader error is returned first and the
                    // schedule is not checked, so at most one message comes back per call.
                    return new[] { Resources.Please_select_a_reader };
                }
            }

            // ScheduleId
            if (propertyName == null || propertyName == nameof(ScheduleId))
            {
                if (IsSubmitting && ScheduleId == null)
                {
                    return new[] { Resources.Please_select_a_schedule };
                }
            }

            // Null instead of an empty sequence marks "no errors"; HasErrors relies on this check.
            return null;
        }

        /// <summary>
        /// Gets a flag indicating whether this object has errors.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        /// <summary>
        /// Notifies clients that the errors for a property or entity have changed.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Raises the <see cref="ErrorsChanged"/> event
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed.</param>
        private void RaiseErrorsChanged(string propertyName)
        {
            // Nothing in this class calls this method; errors are refreshed through the
            // property-changed notifications raised in IsSubmitting.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion

        #region POCO Constructor

        /// <summary>
        /// Protected so instances come from Create, which builds the DevExpress POCO proxy that the
        /// virtual properties need for change notification.
        /// </summary>
        protected AccessLevelEntryViewModel(AccessLevelEntryItem item = null) : base(item) { }

        public static AccessLevelEntryViewModel Create(AccessLevelEntryItem item = null) =>
            ViewModelSource.Create(() => new AccessLevelEntryViewModel(item));

        #endregion
    }
}
