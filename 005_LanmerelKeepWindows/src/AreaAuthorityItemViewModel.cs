/*
 * Holds one area-and-authority pairing under edit: the two selected keys, a list of authority
 * choices and submit-time validation. Create builds a DevExpress POCO proxy, so the virtual
 * properties raise change notifications and a change to AreaKey reaches OnAreaKeyChanged. Missing
 * keys count as errors only while IsSubmitting is true, so a fresh, empty item shows no errors
 * until a submit is attempted.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;


namespace Lanmerel.Keep.Windows
{
    public class AreaAuthorityItemViewModel : BaseViewModel<AreaAuthorityInfo>, INotifyDataErrorInfo
    {
        private bool isSubmitting;

        public virtual string AreaKey { get; set; }
        /// <summary>
        /// Called by the POCO proxy after AreaKey changes; HasAreaKey is computed and needs its own
        /// notification to refresh.
        /// </summary>
        public void OnAreaKeyChanged()
        {
            RaisePropertyChanged(() => HasAreaKey);
        }
        public bool HasAreaKey => AreaKey != null;
        public virtual ObservableCollection<BaseViewModel<BoschAuthorityLevelInfo>> Authorities { get; set; }
        public virtual string AuthorityKey { get; set; }

        #region Constructors and Factory Methods

        protected AreaAuthorityItemViewModel(AreaAuthorityInfo item = null) : base(item)
        {
        }

        public static AreaAuthorityItemViewModel Create(AreaAuthorityInfo item = null)
        {
            return ViewModelSource.Create(() => new AreaAuthorityItemViewModel(item));
        }

        #endregion

        /// <summary>
        /// Errors depend on this flag, so flipping it re-announces both key properties along with
        /// itself.
        /// </summary>
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => AreaKey);
                RaisePropertyChanged(() => AuthorityKey);
            }
        }

        #region INotifyDataErrorInfo

        /// <summary>
        /// Returns at most one message. With a null name AreaKey is checked first, so when both
        /// keys are missing only the area message comes back; null means no error.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == nameof(AreaKey) || propertyName == null)
            {
                if (IsSubmitting && AreaKey == null)
                {
                    return new[] { Windows.Properties.Resources.Please_select_an_area };
                }
            }
            if (propertyName == nameof(AuthorityKey) || propertyName == null)
            {
                if (IsSubmitting && AuthorityKey == null)
                {
                    return new[] { Windows.Properties.Resources.Please_select_an_authority };
                }
            }
            return null;
        }

        /// <summary>
        /// True when either key is missing during a submit, and false whenever IsSubmitting is
        /// false.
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
