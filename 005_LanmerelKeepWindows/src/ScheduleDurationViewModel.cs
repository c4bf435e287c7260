/*
 * This view model wraps a ScheduleDurationItem for editing. It exposes the item's weekday bit mask
 * as seven boolean properties, its start time and duration as DateTime values that pickers can
 * bind to, and its holiday exception flags as a multi-select list. Each weekday property toggles
 * one bit of DayMask. The start and end setters convert between time of day and duration, and an
 * end earlier than the start rolls over to the next day. The constructor builds the exception
 * options from configuration type names and seeds the selection from the item's flags, and SetItem
 * folds that selection back into the item.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class ScheduleDurationViewModel : BaseViewModel<ScheduleDurationItem>
    {

        #region Properties
        /// <summary>
        /// DayMask holds one bit per weekday, from Sunday as 1 up to Saturday as 64, so 65 means
        /// Sunday and Saturday.
        /// </summary>
        public int DayMask
        {
            get => GetItemProperty(() => DayMask); 
            set
            {
                SetItemProperty(() => DayMask, value);
            }
        }
        public bool IsLoaded { get; set; }
        /// <summary>
        /// Each weekday setter flips its bit with XOR only when the requested value differs, so
        /// repeating an assignment leaves the mask unchanged; for example, setting Monday to true
        /// on mask 1 gives 3.
        /// </summary>
        public bool Sunday
        {
            get => Convert.ToBoolean(1 & DayMask);
            set
            {
                if(value != Convert.ToBoolean(1 & DayMask))
                {
                    DayMask ^= 1;
                    RaisePropertyChanged(() => Sunday);
                }
            }
        } 
        public bool Monday
        {
            get => Convert.ToBoolean(2 & DayMask);
            set
            {
                if (value != Convert.ToBoolean(2 & DayMask))
                {
                    DayMask ^= 2;
                    RaisePropertyChanged(() => Monday);
                }
            }
        }
        public bool Tuesday
        {
            get => Convert.ToBoolean(4 & DayMask);
            set
            {
                if (value != Convert.ToBoolean(4 & DayMask))
                {
                    DayMask ^= 4;
                    RaisePropertyChanged(() => Tuesday);
                }
            }
        }
        public bool Wednesday
        {
            get => Convert.ToBoolean(8 & DayMask);
            set
            {
                if (value != Convert.ToBoolean(8 & DayMask))
                { 
                    DayMask ^= 8;
                    RaisePropertyChanged(() => Wednesday);
                }
            }
        }
        public bool Thursday
        {
            get => Convert.ToBoolean(16 & DayMask);
            set
            {
                if (value != Convert.ToBoolean(16 & DayMask))
                {
                    DayMask ^= 16;
                    RaisePropertyChanged(() => Thursday);
                }
            }
        }
        public bool Friday
        {
            get => Convert.ToBoolean(32 & DayMask);
            set
            {
                if (value != Convert.ToBoolean(32 & DayMask))
                {
                    DayMask ^= 32;
                    RaisePropertyChanged(() => Friday);
                }
            }
        }
        public bool Saturday
        {
            get => Convert.ToBoolean(64 & DayMask);
            set
            {
                if (value != Convert.ToBoolean(64 & DayMask))
                {
                    DayMask ^= 64;
                    RaisePropertyChanged(() => Saturday);
                }
            }
        }
        public TimeSpan StartingAt
        {
            get => GetItemProperty(() => StartingAt); 
            set
            {
                SetItemProperty(() => StartingAt, value);
            }
        }
        /// <summary>
        /// StartingAt is shown as a time on DateTime.MinValue's date so time pickers can bind to
        /// it, and only the time of day of an assigned value is kept.
        /// </summary>
        public DateTime StartingAtDateTime
        {
            get => DateTime.MinValue + StartingAt;
            set
            {
                if (StartingAt == value.TimeOfDay) return; // short circuit if already set
                StartingAt = value.TimeOfDay;

                // The end time and its format string are both derived from StartingAt, so they are
                // announced as changed too.
                RaisePropertyChanged(() => StartingAtDateTime);
                RaisePropertyChanged(() => EndingAtDateTime);
                RaisePropertyChanged(() => EndingAtMask);
            }
        }
        public TimeSpan Duration
        {
            get => GetItemProperty(() => Duration); 
            set
            {
                SetItemProperty(() => Duration, value);
            }
        }
        public DateTime EndingAtDateTime
        {
            // When the duration runs past midnight, this value falls on the day after
            // DateTime.MinValue's date.
            get => DateTime.MinValue + StartingAt + Duration;
            set
            {
                // An end earlier than the start is taken as the next day, so a start of 22:00 and
                // an end of 02:00 give (24h - 22h) + 2h = 4h.
                if (value.TimeOfDay < StartingAt) 
                    Duration = (TimeSpan.FromDays(1) - StartingAt) + value.TimeOfDay;
                else
                    Duration = value.TimeOfDay - StartingAt;

                RaisePropertyChanged(() => EndingAtDateTime);
                RaisePropertyChanged(() => EndingAtMask);
            }
        }
        /// <summary>
        /// This format string for the end picker appends "(+1)" when the end's time of day is
        /// before the start's, for example a 22:00 start with a 4h duration.
        /// </summary>
        public string EndingAtMask { get => $"h:mm tt {(EndingAtDateTime.TimeOfDay < StartingAtDateTime.TimeOfDay ? "(+1)" : string.Empty)}"; }
        public string Holiday
        {
            get => GetItemProperty(() => Holiday);
            set
            {
                if (value != string.Empty) // prevent this from breaking the DatePicker if the token is empty(he didn't actually select anything)
                    SetItemProperty(() => Holiday, value);
            }
        }

        /// <summary>
        /// Each option pairs a configured type name with the flag 1 &lt;&lt; its index.
        /// </summary>
        public ObservableCollection<TwoWayBindableTuple<HolidayExceptionTypes, string>> ExceptionTypes { get; set; } = new ObservableCollection<TwoWayBindableTuple<HolidayExceptionTypes, string>>();
        public List<object> _selectedExceptions { get; set; } = new List<object>();
        /// <summary>
        /// The setter raises a change notification only once IsLoaded is true, and only when the
        /// selection goes from non-empty to null or its members or count differ; before that it
        /// only stores the value.
        /// </summary>
        public List<object> SelectedExceptions
        {
            get => _selectedExceptions;

            set
            {
                // if this is the second pass of the form loading (we want to make sure because we want to update twice when loading - see below)
                if (IsLoaded) 
                { 
                    //  if the old value isn't nothing, and the new value is nothing
                    if (_selectedExceptions?.Any() == true && value == null)
                        // iff this is the second pass of loading(i.e. the Multi-Select Exceptions are loaded), we need to mark these shenanigans dirty 
                        // because the initial form load does NOT set the values to the Multi-Select control (because they aren't loaded).  
                        RaisePropertyChanged(() => _selectedExceptions);
                }

                if(IsLoaded && value != null)
                {
                    // Nothing has changed right?
                    if(_selectedExceptions?.All(value.Contains) != true || _selectedExceptions.Count != value.Count)
                        RaisePropertyChanged(() => _selectedExceptions);
                }

                _selectedExceptions = value;
            }
        }
        #endregion

        #region Constructor
        public static ScheduleDurationViewModel Create(ScheduleDurationItem scheduleDurationItem) => null;
        public ScheduleDurationViewModel(HolidayTypesConfiguration configuration, ScheduleDurationItem item = null, bool isOptedInFolder = false) : base(item)
        {
            if(item?.Holiday == string.Empty) // if empty string, must be null
                Holiday = null;

            // Options and selection are built only for opted-in folders; otherwise both stay empty
            // and SetItem will clear the item's flags.
            if (isOptedInFolder)
            {
                for (var i = 0; i < configuration.TypeNames.Length; i++)
                {
                    // Index i maps to bit i, so the third type name gets flag 4. A flag is
                    // preselected only if all of its bits are set in the item's HolidayExceptions.
                    var flag = (HolidayExceptionTypes)(1 << i);
                    if ((flag & Item.HolidayExceptions) == flag)
                        SelectedExceptions.Add(flag);

                    ExceptionTypes.Add(new TwoWayBindableTuple<HolidayExceptionTypes, string>() { Label = configuration.TypeNames[i], Item = flag });
                }
            }

            // IsLoaded is set last, so the SelectedExceptions setter raises notifications only for
            // assignments made after construction.
            IsLoaded = true;
        }

        /// <summary>
        /// The labels are rebuilt with the same index-to-flag mapping, and SelectedExceptions is
        /// left untouched.
        /// </summary>
        public void UpdateTypeNames(HolidayTypesConfiguration configuration)
        {
            ExceptionTypes.Clear();
            for (var i = 0; i < configuration.TypeNames.Length; i++)
            {
                var flag = (HolidayExceptionTypes)(1 << i);
                ExceptionTypes.Add(new TwoWayBindableTuple<HolidayExceptionTypes, string>() { Label = configuration.TypeNames[i], Item = flag });
            }
        }

        public ScheduleDurationItem SetItem()
        {
            // The flags are cleared first so that deselected types are removed, and a null
            // selection yields no flags. Cast expects every selected object to be a
            // HolidayExceptionTypes value.
            Item.HolidayExceptions = (HolidayExceptionTypes)0;
            foreach (var exceptionFlag in SelectedExceptions?.Cast<HolidayExceptionTypes>() ?? Enumerable.Empty<HolidayExceptionTypes>())
                Item.HolidayExceptions |= exceptionFlag;

            return Item;
        }
        #endregion
    }
}
