/*
 * Edits one holiday row held in a HolidayDayInfo: its start and end dates, tags, exception-type
 * flags and master lock, with validation that only applies while submitting. The constructor sets
 * the dates, copies the tags and builds one bit flag per configured type name, preselecting the
 * flags already set on the item. IsLoaded is set last, so only later changes to Tags or
 * SelectedExceptions count as user edits. SetHoliday has to run before saving, because it folds
 * the selected flags back into HolidayExceptionType and stores the day span in Item.ForDays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    public class NewHolidayListItemViewModel : BaseViewModel<HolidayDayInfo>, INotifyDataErrorInfo
    {
        public DateTime DayOfHoliday
        {
            get { return GetItemProperty(() => DayOfHoliday); }
            set { SetItemProperty(() => DayOfHoliday, value); }
        }

        public bool IsSpecialDay
        {
            get { return GetItemProperty(() => IsSpecialDay); }
            set { SetItemProperty(() => IsSpecialDay, value); }
        }

        public bool IsLoaded { get; set; }
        
        /// <summary>
        /// An item with no Key is new and always editable; an existing one needs update permission
        /// on "HolidayDay".
        /// </summary>
        public bool IsNewHolidayOrHasUpdate => Item.Key == null || GlobalContext.HasUpdatePermission(new[] {"HolidayDay"});
        
        public HolidayExceptionTypes HolidayExceptionType
        {
            get { return GetItemProperty(() => HolidayExceptionType); }
            set { SetItemProperty(() => HolidayExceptionType, value); }
        }

        public DateTime EndDate
        {
            get { return GetProperty(() => EndDate); }
            set { SetProperty(() => EndDate, value); RaisePropertyChanged(() => EndDate); }
        }

        public bool IsSetForImport { get; set; }

        private bool _IsMasterLocked { get; set; }

        public virtual bool IsMasterLocked
        {
            // The stored lock is ANDed with the edit right, so without that right the setter
            // stores false whatever it is given.
            set => _IsMasterLocked = IsNewHolidayOrHasUpdate & value;
            get => _IsMasterLocked;
        }
        
        public virtual bool IsMaster
        {
            get { return GetItemProperty(() => IsMaster); }
            set { SetItemProperty(() => IsMaster, value); }
        }

        public bool CanEditHolidayDetails
        {
            // Details are locked when any object link has the relation "MasterHolidayDay"; a null
            // Item or a null link list yields true.
            get { return !(Item?.ObjectLinks?.Any(x => x.Relation == "MasterHolidayDay")).GetValueOrDefault(); }
        }

        public string InstanceName { get; set; }

        public List<object> Tags
        {
            get { return _tags; }
            set
            {
                // Clearing a non-empty tag list to null marks the tags dirty, but only after
                // construction has finished.
                if (IsLoaded && _tags?.Any() == true && value == null) IsTagsDirty = true;
                // A new list is dirty when the old list is null, lacks one of the old tags, or
                // differs in count. For example, [a,b] replaced by [b,a] stays clean, while [a] is
                // dirty. Nothing here resets the flag to false.
                if (IsLoaded && value != null && (_tags?.All(value.Contains) != true || _tags.Count != value.Count)) IsTagsDirty = true;
                _tags = value;
            }
        }

        public String[] PreviousTags { get; set; }
        
        public virtual bool IsTagsDirty
        {
            get => GetProperty(() => IsTagsDirty);
            set => SetProperty(() => IsTagsDirty, value);
        }

        public List<object> SelectedExceptions
        {
            get { return _selectedExceptions;}
            set
            {
                if (IsLoaded && _selectedExceptions?.Any() == true && value == null)
                    RaisePropertyChanged(() => _selectedExceptions);
                if (IsLoaded && value != null && (_selectedExceptions?.All(value.Contains) != true || _selectedExceptions.Count != value.Count))
                    RaisePropertyChanged(() => _selectedExceptions);
                _selectedExceptions = value;
            }
        }

        public List<object> _tags { get; set; }
        public List<object> _selectedExceptions { get; set; } = new List<object>();

        public ObservableCollection<TwoWayBindableTuple<HolidayExceptionTypes, string>> ExceptionTypes
        {
            get;
            set;
        } = new ObservableCollection<TwoWayBindableTuple<HolidayExceptionTypes, string>>();
        
        public NewHolidayListItemViewModel(HolidayTypesConfiguration configuration, HolidayDayInfo item = null) : base(item)
        {
             if (item == null)
                 {
                     DayOfHoliday = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Utc);
                     EndDate = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Utc);
                 }
            else
                {
                    // End date is start plus ForDays, so a start on the 1st with ForDays 2 gives
                    // the 3rd; SetHoliday performs the inverse.
                    EndDate = DayOfHoliday.AddDays(Item.ForDays);
                }

            // Copies the tags into a new list; IsLoaded is still false here, so this assignment
            // does not mark them dirty.
            Tags = Item.Tags?.Any() == true ? Item.Tags.OfType<object>().ToList() : new List<object>();

            PreviousTags = item?.Tags;
            
            HolidayTypesConfiguration _configuration = new HolidayTypesConfiguration
                {TypeNames = configuration.TypeNames};
            for (int i = 0; i < _configuration.TypeNames.Length; i++)
            {
                // Type name i maps to bit i, so index 0 is 1 and index 2 is 4. A flag is
                // preselected only if all its bits are set on the item.
                var val = (HolidayExceptionTypes) (1 << i);
                if ((val & Item.HolidayExceptionType) == val)
                {
                    SelectedExceptions.Add(val);
                }

                ExceptionTypes.Add(new TwoWayBindableTuple<HolidayExceptionTypes, string>
                    {Label = _configuration.TypeNames[i], Item = val});
            }


             // Setting this last keeps the constructor's own assignments from counting as edits.
             IsLoaded = true;
        }

        public void SetHoliday()
        {
            // Resetting to None before OR-ing clears deselected flags. Selecting 1 and 4 gives 5,
            // and a null or empty selection gives None.
            HolidayExceptionType = HolidayExceptionTypes.None;
            foreach (var selectedException in SelectedExceptions?.Cast<HolidayExceptionTypes>()
                ?? Enumerable.Empty<HolidayExceptionTypes>())
            {
                HolidayExceptionType |= selectedException;
            }

            // Counts whole days only, so equal start and end dates store 0.
            Item.ForDays = (EndDate - DayOfHoliday).Days;
        }

        public void UpdateTypeNames(HolidayTypesConfiguration configuration)
        {
            // Rebuilds the labels with the same bit-per-index mapping but leaves
            // SelectedExceptions unchanged.
            ExceptionTypes.Clear();
            for (int i = 0; i < configuration.TypeNames.Length; i++)
            {
                var val = (HolidayExceptionTypes) (1 << i);
                ExceptionTypes.Add(new TwoWayBindableTuple<HolidayExceptionTypes, string>
                    {Label = configuration.TypeNames[i], Item = val});
            }
        }

        public void UpdatedIsMasterLocked()
        {
            // The lock follows IsMaster but is still limited by the edit right; the notification
            // is raised here because the setter raises none.
            IsMasterLocked = IsMaster;
            RaisePropertyChanged(() => IsMasterLocked);
        }
        
        #region Validation code
        private bool isSubmitting;
        /// <summary>
        /// Raising changes for CommonName and DayOfHoliday makes bound controls query GetErrors
        /// again when submission starts or stops.
        /// </summary>
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => DayOfHoliday);
            }
        }

        /// <summary>
        /// A null name checks every rule. Only the first failing rule is returned, in this order:
        /// empty name, end before start, span over 127 days. A span of exactly 127 days passes and
        /// 128 fails. Null means no error.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
                if(IsSubmitting && string.IsNullOrEmpty(CommonName))
                    return new List<string> {Properties.Resources.Please_enter_a_display_name};
            if (propertyName == null || propertyName == nameof(DayOfHoliday))
            {
                if(IsSubmitting && EndDate < DayOfHoliday)
                    return new List<string> {Properties.Resources.The_holiday_End_date_cannot_occur_before_the_start_date};
                if (IsSubmitting)
                {
                    if ((EndDate - DayOfHoliday).Days > 127)
                        return new List<string>
                        {
                            Properties.Resources.A_holiday_must_be_less_than_127_days
                        };
                }
            }
            return null;
        }
        #endregion

        #region INotifyDataErrorInfo
        /// <summary>
        /// True only while submitting with an invalid value.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            this.ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        #endregion
    }
}
