/*
 * Wraps one entry pairing a reader with an elevator access level, storing both IDs on the wrapped
 * entry item, while Selected and the list of level choices live only on the view model. Validation
 * through INotifyDataErrorInfo stays quiet until IsSubmitting is set, and then requires both IDs.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;

namespace Lanmerel.Keep.Windows
{
    public class ElevatorAccessLevelEntryViewModel : BaseViewModel<AccessLevelElevatorEntryItem>, System.ComponentModel.INotifyDataErrorInfo
    {
        public string ReaderId
        {
            get => GetItemProperty<string>(() => ReaderId);
            set
            {
                // Changing the reader also re-raises HasReaderId so anything bound to it updates.
                SetItemProperty(() => ReaderId, value);
                OnReaderIdChanged();
            }
        }

        public void OnReaderIdChanged()
        {
            RaisePropertyChanged(() => HasReaderId);
        }

        public bool HasReaderId => ReaderId != null;

        /// <summary>
        /// Choices for the level picker; as a virtual auto-property, the ViewModelSource proxy
        /// raises change notification for it.
        /// </summary>
        public virtual ObservableCollection<ElevatorAccessLevelInfo> ElevatorAccessLevels { get; set; }

        public string ElevatorAccessLevelId
        {
            get => GetItemProperty<string>(() => ElevatorAccessLevelId);
            set => SetItemProperty(() => ElevatorAccessLevelId, value);
        }

        /// <summary>
        /// Stored through the base class's own property storage rather than on the wrapped item.
        /// </summary>
        public virtual bool Selected
        {
            get => GetProperty(() => Selected);
            set => SetProperty(() => Selected, value);
        }

        bool isSubmitting;
        /// <summary>
        /// Raising both ID properties prompts their bindings to refresh, so the required-field
        /// messages can appear once submit mode is on.
        /// </summary>
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => ReaderId);
                RaisePropertyChanged(() => ElevatorAccessLevelId);
            }
        }

        /// <summary>
        /// Returns at most one message: with propertyName null and both IDs missing, the reader
        /// message is returned and the level check is never reached.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(ReaderId))
            {
                if (IsSubmitting && ReaderId == null)
                {
                    return new[] { Resources.Please_select_a_reader };
                }
            }

            if (propertyName == null || propertyName == nameof(ElevatorAccessLevelId))
            {
                if (IsSubmitting && ElevatorAccessLevelId == null)
                {
                    return new[] { Resources.Please_select_an_elevator_access_level };
                }
            }

            return null;
        }

        /// <summary>
        /// True only while submitting with either ID null.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<System.ComponentModel.DataErrorsChangedEventArgs> ErrorsChanged;

        void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new System.ComponentModel.DataErrorsChangedEventArgs(propertyName));
        }

        protected ElevatorAccessLevelEntryViewModel(AccessLevelElevatorEntryItem item = null)
            : base(item)
        {
        }

        /// <summary>
        /// Builds through ViewModelSource so the virtual properties get notifying overrides; item
        /// may be null.
        /// </summary>
        public static ElevatorAccessLevelEntryViewModel Create(AccessLevelElevatorEntryItem item = null)
        {
            return ViewModelSource.Create(() => new ElevatorAccessLevelEntryViewModel(item));
        }
    }
}
