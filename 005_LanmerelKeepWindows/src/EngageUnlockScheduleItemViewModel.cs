/*
 * Edits one automatic unlock rule: the weekdays it applies on, a start time, and the
 * AutoUnlockActions value to perform. The weekday flags read and toggle bits of a single DayMask
 * stored on the item. StartTimeDateTime adapts the stored TimeSpan for pickers that bind to
 * DateTime, and Index records the rule's position for the owner.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;

namespace Lanmerel.Keep.Windows
{
    public class EngageUnlockScheduleItemViewModel : BaseViewModel<AutoUnlockScheduleItem>
    {
        public int Index { get; set; }

        /// <summary>
        /// There are seven day bits, 1 for Sunday through 64 for Saturday, so 65 (1 + 64) selects
        /// only the weekend.
        /// </summary>
        public int DayMask
        {
            get { return GetItemProperty(() => DayMask); }
            set { SetItemProperty(() => DayMask, value); }
        }

        public bool Sunday
        {
            get
            {
                return Convert.ToBoolean(1 & DayMask);
            }
            set
            {
                // XOR toggles the bit, so it runs only when the bit differs from the requested
                // value. Setting Sunday to true on a mask of 65 leaves the mask unchanged and
                // raises nothing.
                if (value != Convert.ToBoolean(1 & DayMask))
                {
                    DayMask ^= 1;
                    RaisePropertyChanged(() => Sunday);
                }
            }
        }
        public bool Monday
        {
            get
            {
                return Convert.ToBoolean(2 & DayMask);
            }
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
            get
            {
                return Convert.ToBoolean(4 & DayMask);
            }
            set
            {
                // The same pattern applies to bit value 4: setting Tuesday on a DayMask of 65
                // gives 69, and clearing it returns the mask to 65.
                if (value != Convert.ToBoolean(4 & DayMask))
                {
                    DayMask ^= 4;
                    RaisePropertyChanged(() => Tuesday);
                }
            }
        }
        public bool Wednesday
        {
            get
            {
                return Convert.ToBoolean(8 & DayMask);
            }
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
            get
            {
                return Convert.ToBoolean(16 & DayMask);
            }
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
            get
            {
                return Convert.ToBoolean(32 & DayMask);
            }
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
            get
            {
                return Convert.ToBoolean(64 & DayMask);
            }
            set
            {
                // Saturday is the highest bit, 64, and these properties never read or write any
                // bit above it.
                if (value != Convert.ToBoolean(64 & DayMask))
                {
                    DayMask ^= 64;
                    RaisePropertyChanged(() => Saturday);
                }
            }
        }

        public TimeSpan StartTime
        {
            get { return GetItemProperty(() => StartTime); }
            set { SetItemProperty(() => StartTime, value); }
        }

        public DateTime StartTimeDateTime
        {
            // Puts the stored time of day on the minimum DateTime day, and only the time part
            // means anything to the picker.
            get { return default(DateTime).Add(StartTime); }
            set
            {
                // Keeps only TimeOfDay from the picked value, so choosing 07:15 on any date stores
                // a StartTime of 07:15.
                StartTime = value.TimeOfDay;
                RaisePropertyChanged(() => StartTimeDateTime);
            }
        }

        public AutoUnlockActions Action
        {
            get { return GetItemProperty(() => Action); }
            set { SetItemProperty(() => Action, value); }
        }

        public EngageUnlockScheduleItemViewModel(int index, AutoUnlockScheduleItem item = null) : base(item)
        {
            Index = index;
        }
    }
}
