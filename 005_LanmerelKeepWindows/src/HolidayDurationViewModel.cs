/*
 * Wraps one holiday duration item for editing, exposing its name, start date and end date through
 * the base class's item accessors and reporting validation errors through INotifyDataErrorInfo.
 * Errors appear only once IsSubmitting is set, which the owning holiday view model does on save.
 * Setting it re-raises change notifications, so bound controls query GetErrors again.
 */
using DevExpress.Mvvm.Native;

using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;

using System;
using System.Collections;
using System.ComponentModel;

namespace Lanmerel.Keep.Windows
{
    public class HolidayDurationViewModel : BaseViewModel<HolidayDurationItem>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Gates validation: while false, GetErrors reports nothing, so a fresh or half-filled row
        /// shows no errors before a save attempt.
        /// </summary>
        private bool isSubmitting;

        public override string CommonName
        {
            get => GetItemProperty(() => CommonName);
            set => SetItemProperty(() => CommonName, value);
        }

        public DateTime StartingOn
        {
            get => GetItemProperty(() => StartingOn);
            set => SetItemProperty(() => StartingOn, value);
        }

        public DateTime EndingOn
        {
            get => GetItemProperty(() => EndingOn);
            set => SetItemProperty(() => EndingOn, value);
        }

        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // revalidate
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => EndingOn);
            }
        }

        #region INotifyDataErrorInfo

        /// <summary>
        /// Returns at most one message. A null name checks both rules, name first, so with
        /// IsSubmitting true, an empty name and an end before the start, only the name message
        /// comes back.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                {
                    return new[] { Resources.Please_enter_a_display_name };
                }
            }

            if (propertyName == null || propertyName == nameof(EndingOn))
            {
                if (IsSubmitting && EndingOn < StartingOn)
                {
                    return new[] { Resources.The_holiday_start_date_cannot_occur_before_the_end_date };
                }
            }

            return null;
        }

        /// <summary>
        /// True whenever either rule fails, because the null name makes GetErrors check both rules.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion INotifyDataErrorInfo

        public HolidayDurationViewModel(HolidayDurationItem item = null) : base(item)
        {
            // Both dates become today marked as UTC, so a new row starts with equal dates and
            // passes the end-before-start check.
            if (item == null)
            {
                // values for new Items
                EndingOn = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Utc);
                StartingOn = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Utc);
            }
        }
    }
}
