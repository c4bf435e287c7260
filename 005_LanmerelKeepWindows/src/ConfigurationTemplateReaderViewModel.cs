/*
 * Wraps a reader for a configuration template view, exposing counts of its non-null schedule
 * durations, auto-unlock schedules and holidays, and checking Key through INotifyDataErrorInfo.
 * The Key check only applies once IsSubmitting is true, and its setter re-announces Key so bound
 * views ask for errors again.
 */
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace Lanmerel.Keep.Windows
{
    public class ConfigurationTemplateReaderViewModel : AssociationViewModel, INotifyDataErrorInfo
    {
        public int ScheduleDurations
        {
            get
            {
                // Any Item that is not an EngageReaderInfo, including null, gives a count of 0.
                if (!(Item is EngageReaderInfo item))
                {
                    return 0;
                }
                // Null slots are skipped, so a collection holding [a, null, b] yields 2.
                return item.ScheduleDurations.Where(x => x != null).Count();
            }
        }

        public int UnlockSchedules
        {
            get
            {
                if (!(Item is EngageReaderInfo item))
                {
                    return 0;
                }
                return item.AutoUnlockSchedules.Where(x => x != null).Count();
            }
        }

        public int Holidays
        {
            get
            {
                if (!(Item is EngageReaderInfo item))
                {
                    return 0;
                }
                return item.ReaderHolidays.Where(x => x != null).Count();
            }
        }

        /// <summary>
        /// Makes the base notification callable by property name from outside the class.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }

        public ConfigurationTemplateReaderViewModel(EngageReaderInfo reader = null) : base(reader, true)
        {
        }

        private bool isSubmitting = false;

        public bool IsSubmitting
        {
            get { return isSubmitting; }
            // Raising Key's change makes bindings re-query GetErrors, so the missing-reader
            // message appears or clears when submission state flips.
            set { isSubmitting = value; RaisePropertyChanged(() => IsSubmitting); RaisePropertyChanged(() => Key); }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null name is the whole-object query, which HasErrors relies on.
            if (propertyName == null || propertyName == nameof(Key))
            {
                if (IsSubmitting && Key == null)
                    return new string[] { Resources.Please_select_a_reader };
            }

            return null;
        }

        public bool HasErrors { get { return GetErrors(null) != null; } }
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        void RaiseErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
