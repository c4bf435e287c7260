/*
 * Edits one weekly time window of a schedule: the weekdays it applies on, a start time and a
 * length in minutes. The weekday flags are views over a single bitmask stored on the item. The two
 * DateTime properties adapt the stored TimeSpan and minute count to pickers that work with
 * DateTime values.
 */
using System;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    public class EngageScheduleDurationItemViewModel : BaseViewModel<EngageScheduleDurationItem>
    {
        public override string CommonName
        {
            get
            {
                // The label starts at one, so Index 2 shows as the Schedule text followed by 3.
                return $"{Properties.Resources.Schedule} {Index + 1}";
            }
        }

        public int Index { get; set; }

        /// <summary>
        /// Bit value 1 is Sunday, doubling each day up to 64 for Saturday; for example, 34 (2 + 32)
        /// means Monday and Friday.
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
                // The bit is flipped only when the requested state differs, because XOR would
                // otherwise clear a day that is already set. For example, a DayMask of 34 with
                // Sunday set to true becomes 35.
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
                if (value != Convert.ToBoolean(64 & DayMask))
                {
                    DayMask ^= 64;
                    RaisePropertyChanged(() => Saturday);
                }
            }
        }

        public TimeSpan StartingAt
        {
            get { return GetItemProperty(() => StartingAt); }
            set { SetItemProperty(() => StartingAt, value); }
        }

        public DateTime StartingAtDateTime
        {
            // Places the time of day on the minimum DateTime day, so 08:30 reads as that day's
            // midnight plus 8.5 hours. The date part carries no meaning.
            get { return default(DateTime).Add(StartingAt); }
            set
            {
                // Only the time of day is kept, and the picked date is dropped.
                StartingAt = value.TimeOfDay;
                RaisePropertyChanged(() => StartingAtDateTime);
            }
        }

        public int EndingAtMinutes
        {
            get { return GetItemProperty(() => EndingAtMinutes); }
            set { SetItemProperty(() => EndingAtMinutes, value); }
        }

        public DateTime EndingAtDateTime
        {
            // The end is the start plus the stored minutes, so a start of 08:30 with 90 minutes
            // shows 10:00.
            get { return StartingAtDateTime.AddMinutes(EndingAtMinutes); }
            set
            {
                // Stores the gap from the start in whole minutes and drops any seconds, so 17:00
                // against an 08:30 start gives 510. An end earlier in the day than the start gives
                // a negative count; for example, 06:00 against 08:30 gives -150.
                EndingAtMinutes = (int)(value.TimeOfDay - StartingAt).TotalMinutes;
                RaisePropertyChanged(() => EndingAtDateTime);
            }
        }

        public EngageScheduleDurationItemViewModel(int index, EngageScheduleDurationItem item = null) : base(item)
        {
            Index = index;
        }
    }
}
