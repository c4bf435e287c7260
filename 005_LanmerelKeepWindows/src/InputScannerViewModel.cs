/*
 * Wraps one InputScannerReportingPriority as an editable row of a resistance table, exposing its
 * name, priority, status code and resistance bounds through notifying properties. It applies the
 * same blank-name check as the table: once IsSubmitting is set, GetErrors and HasErrors report a
 * missing DisplayName, and the table's Saving checks this before storing the rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class InputScannerViewModel : BaseViewModel<InputScannerReportingPriority>, INotifyPropertyChanged, INotifyDataErrorInfo
    {
        /// <summary>
        /// Backing field for IsSubmitting; the table's Saving sets it through the property.
        /// </summary>
        public bool isSubmitting;

        /// <summary>
        /// Row priority stored on the item; PriorityDescription presents the same value as a
        /// WebApi.Model.Priority enum.
        /// </summary>
        public virtual int Priority
        {
            get => GetItemProperty(() => Item.Priority);
            set
            {
                SetItemProperty(() => Item.Priority, value);
                RaisePropertyChanged(() => Priority);
            }
        }

        public virtual WebApi.Model.Priority PriorityDescription
        {
            get => (WebApi.Model.Priority)Priority;
            set => Priority = (int)value;
        }

        public virtual InputScannerStatusCodes StatusCode
        {
            get => GetItemProperty(() => StatusCode);
            set
            {
                SetItemProperty(() => StatusCode, value);
                RaisePropertyChanged(() => StatusCode);
            }
        }

        /// <summary>
        /// Row name kept in CommonName; this is the value that the blank-name rule checks.
        /// </summary>
        public virtual string DisplayName
        {
            get => GetItemProperty(() => CommonName);
            set
            {
                SetItemProperty(() => CommonName, value);
                RaisePropertyChanged(() => DisplayName);
            }
        }

        /// <summary>
        /// Lower bound of the row's resistance code range; in the NewTable defaults it equals the
        /// previous row's upper bound.
        /// </summary>
        public virtual int MinResistanceCode
        {
            get => GetItemProperty(() => MinResistanceCode);
            set
            {
                SetItemProperty(() => MinResistanceCode, value);
                RaisePropertyChanged(() => MinResistanceCode);
            }
        }

        public virtual int MaxResistanceCode
        {
            get => GetItemProperty(() => MaxResistanceCode);
            set
            {
                SetItemProperty(() => MaxResistanceCode, value);
                RaisePropertyChanged(() => MaxResistanceCode);
            }
        }

        public InputScannerViewModel(InputScannerReportingPriority setting) : base(setting)
        {
        }

        /// <summary>
        /// Also raises DisplayName so that a binding on the name re-evaluates its error once a save
        /// is tried.
        /// </summary>
        public virtual bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => DisplayName);
            }
        }

        #region INotifyDataErrorInfo Implementation

        /// <summary>
        /// Null requests all errors; only DisplayName has a rule, and it applies only while
        /// submitting.
        /// </summary>
        public virtual IEnumerable GetErrors(string propertyName)
        {
            if (propertyName is null
                || propertyName == nameof(DisplayName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(DisplayName))
                    return new[] { Resources.Please_enter_a_display_name };
            }

            return null;
        }

        /// <summary>
        /// True when the blank-name error is present; Saving skips the whole table if any row
        /// reports it.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion INotifyDataErrorInfo Implementation
    }
}
