using Lanmerel.Keep.WebApi;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// One holiday preset. Type chooses which of the fields below Generate reads.
    /// </summary>
    public class HolidayPresetsInfo
    {
        // Each integer value corresponds to a different way of calculating a given holiday's date numerically
        public enum HolidayType
        {
            Fixed,           // 0: The holiday has a specific, immutable date each year
            GoodFriday,      // 1: The holiday generates using a standard algorithm
            EasterMonday,    // 2: The holiday generates using a standard algorithm
            MondayBefore,    // 3: The holiday is the first Monday before a given date in a month
            OrdinalVariable, // 4: The holiday falls on the Nth day of a month, such as "Third Monday of January"
            NearestDay,      // 5: The holiday falls on the day of the week nearest to a fixed date
            WeekdayOfDate,   // 6: The holiday is a weekday of a given date
            MardiGras,       // 7: The holiday generates using a standard algorithm
            LastDayOfWeek,   // 8: The holiday is the last instance of a specific day of the week in a given month
        }

        /// <summary>
        /// The default Type is Fixed, so a preset only needs StartingMonth and StartingDay.
        /// </summary>
        public HolidayType Type = HolidayType.Fixed;
        public int SubType = 0;
        /// <summary>
        /// Used only by Fixed holidays, to move a date that falls on a weekend.
        /// </summary>
        public WeekendException WeekendExceptionType;

        // --- key fields which are unique to each preset.
        public int ID = 0;
        public int StartingMonth = 0;
        public int StartingDay = 0;
        /// <summary>
        /// Read as a System.DayOfWeek value, where 0 is Sunday and 6 is Saturday.
        /// </summary>
        public int DayOfWeek = 0;
        /// <summary>
        /// A 1-based instance number used by OrdinalVariable. For example, 3 means the third
        /// weekday of that kind.
        /// </summary>
        public int Ordinal = 0;
        public int NumberOfDays = 0;

        public virtual string CommonName { get; set; }
        public virtual string LongName { get; set; }

        public bool IsHolidaySelected { get; set; }



        /// <summary>
        /// Copies every field. They are all value types or strings, so the copy can be changed
        /// without affecting the original.
        /// </summary>
        public HolidayPresetsInfo ShallowCopy() { return (HolidayPresetsInfo)this.MemberwiseClone(); }

        // the Generate function dictates how the date of each Holiday Presets date is generated
        public DateTime Generate(int year)
        {
            // Returns the date of this holiday in the given year. StartingMonth and StartingDay
            // must form a valid date for Fixed, NearestDay and WeekdayOfDate.
            DateTime date = new DateTime();

            switch (Type)
            {
                // Friday moves Saturday back one day and Sunday back two. Monday moves Sunday
                // forward one day and Saturday forward two. Split moves Saturday to Friday and
                // Sunday to Monday.
                case HolidayType.Fixed:
                    date = new DateTime(year, StartingMonth, StartingDay);
                    if (date.DayOfWeek == System.DayOfWeek.Saturday || date.DayOfWeek == System.DayOfWeek.Sunday)
                    {
                        if (WeekendExceptionType == WeekendException.Friday)
                        {
                            int dayDiff2 = date.DayOfWeek == System.DayOfWeek.Sunday ? -2 : -1;
                            date = date.AddDays(dayDiff2);
                        }
                        if (WeekendExceptionType == WeekendException.Monday)
                        {
                            int dayDiff = date.DayOfWeek == System.DayOfWeek.Sunday ? 1 : 2;
                            date = date.AddDays(dayDiff);
                        }
                        if (WeekendExceptionType == WeekendException.Split)
                        {
                            // Split checks Sunday first. After a Sunday becomes a Monday, the
                            // Saturday check no longer matches, so a date moves only once.
                            if (date.DayOfWeek == System.DayOfWeek.Sunday)
                            {
                                date = date.AddDays(1);
                            }
                            if (date.DayOfWeek == System.DayOfWeek.Saturday)
                            {
                                date = date.AddDays(-1);
                            }

                        }
                    }
                    return date;
                case HolidayType.GoodFriday:
                    // Good Friday is two days before Easter Sunday, and Easter Monday is one day
                    // after it.
                    date = EasterSunday(year).AddDays(-2);
                    return date;
                case HolidayType.EasterMonday:
                    date = EasterSunday(year).AddDays(1);
                    return date;
                case HolidayType.MondayBefore:
                    date = MondayBefore(year, StartingMonth, StartingDay);
                    return date;
                case HolidayType.OrdinalVariable:
                    date = GetHolidayDate(year, StartingMonth, (DayOfWeek)DayOfWeek, Ordinal);
                    return date;
                case HolidayType.NearestDay:
                    date = NearestDayToDate(new DateTime(year, StartingMonth, StartingDay), (DayOfWeek)DayOfWeek);
                    return date;
                case HolidayType.WeekdayOfDate:
                    date = WeekdayOfDate(new DateTime(year, StartingMonth, StartingDay));
                    return date;
                case HolidayType.MardiGras:
                    // Mardi Gras is 47 days before Easter Sunday.
                    date = EasterSunday(year).AddDays(-47);
                    return date;
                case HolidayType.LastDayOfWeek:
                    date = GetLastDayOfWeek(year, StartingMonth, (DayOfWeek)DayOfWeek);
                    return date;
                // Any other Type falls back to the fixed date with no weekend shift.
                default:
                    date = new DateTime(year, StartingMonth, StartingDay);
                    return date;
            }
        }

        /// <summary>
        /// Returns the closest date which falls on the particular day of the week.
        /// Select the date which is closest to the target date -- could be before or after.
        /// <param name="target">Start date for relativity.</param>
        /// <param name="dayOfWeek">Day of the week we want to return.</param>
        /// </summary>

        private static DateTime NearestDayToDate(DateTime target, DayOfWeek dayOfWeek)
        {
            // Searches only within the month of the target. When two days are equally close, the
            // earlier one is kept, because the ordering is stable.
            return (from a in Enumerable.Range(1, DateTime.DaysInMonth(target.Year, target.Month)).Select(d => new { day = d, sample = new DateTime(target.Year, target.Month, d) }) where a.sample.DayOfWeek == dayOfWeek orderby Math.Abs(target.Subtract(a.sample).TotalDays) select a.sample).Take(1).First();
        }

        /// <summary>
        /// Calculates the date of Easter Sunday for a given year.
        /// </summary>
        private static DateTime EasterSunday(Int32 y)
        {
            // Gives a date in March or April. For example, 2024: golden 10, epact 4, fullMoon 25,
            // daysToSunday 6, so day 31 gives 31 March.
            Int32 month = 0;

            Int32 century = y / 100;
            Int32 golden = y % 19;
            Int32 epact = (century - 15) / 2 + 202 - 11 * golden;

            switch (century)
            {
                case 21:
                case 24:
                case 25:
                case 27:
                case 28:
                case 29:
                case 30:
                case 31:
                case 32:
                case 34:
                case 35:
                case 38:
                    epact--;
                    break;
                case 33:
                case 36:
                case 37:
                case 39:
                case 40:
                    epact -= 2;
                    break;
            }

            epact %= 30;

            Int32 fullMoon = epact + 21;
            if (epact == 29)
            {
                fullMoon--;
            }
            if (epact == 28 && golden > 10)
            {
                fullMoon--;
            }

            Int32 moonOffset = (fullMoon - 19) % 7;
            Int32 centuryOffset = (40 - century) % 4;
            if (centuryOffset == 3)
            {
                centuryOffset++;
            }
            if (centuryOffset > 1)
            {
                centuryOffset++;
            }

            Int32 yearOfCentury = y % 100;
            Int32 yearOffset = (yearOfCentury + yearOfCentury / 4) % 7;
            Int32 daysToSunday = (20 - moonOffset - centuryOffset - yearOffset) % 7 + 1;
            Int32 day = fullMoon + daysToSunday;

            // A day past 31 rolls over into April. For example, 33 becomes 2 April.
            if (day > 31)
            {
                day -= 31;
                month = 4;
            }
            else
            {
                month = 3;
            }

            return new DateTime(y, month, day);
        }

        /// <summary>
        /// Returns the last Monday on or before a given day of a month and year.
        /// </summary>

        private static DateTime MondayBefore(int year, int month, int startingday)
        {
            // Checks days 1 to startingday inclusive. If that range holds no Monday, First throws
            // InvalidOperationException.
            return (from a in Enumerable.Range(1, startingday).Select(d => new { day = d, sample = new DateTime(year, month, d) }) where a.sample.DayOfWeek == System.DayOfWeek.Monday orderby a.sample descending select a.sample).Take(1).First();
        }

        /// <summary>
        /// Returns the Nth instance of a particular day of a given year and month.
        /// </summary>

        private static DateTime GetHolidayDate(int year, int month, DayOfWeek dayOfWeek, int instance)
        {
            // If the month has fewer matching weekdays than the instance asked for, such as a
            // fifth Monday, First throws.
            return (from a in Enumerable.Range(1, DateTime.DaysInMonth(year, month)).Select(d => new { day = d, sample = new DateTime(year, month, d) }) where a.sample.DayOfWeek == dayOfWeek select a.sample).Skip(instance - 1).Take(1).First();
        }

        /// <summary>
        /// Returns the last instance of a particular day of a given year and month.
        /// </summary>

        private static DateTime GetLastDayOfWeek(int year, int month, DayOfWeek dayOfWeek)
        {
            // Every month has at least four of each weekday, so Last always finds a match.
            return (from a in Enumerable.Range(1, DateTime.DaysInMonth(year, month)).Select(d => new { day = d, sample = new DateTime(year, month, d) }) where a.sample.DayOfWeek == dayOfWeek select a.sample).Last();
        }

        /// <summary>
        /// Returns the nearest weekday on or after a specified target date.
        /// </summary>

        private static DateTime WeekdayOfDate(DateTime target)
        {
            // Checks offsets 0 to 5. A Saturday moves to Monday (+2), a Sunday moves to Monday
            // (+1), and a weekday stays as it is.
            return (from a in Enumerable.Range(0, 6).Select(d => new { day = d, sample = target.AddDays(d) }) where ((int)a.sample.DayOfWeek) >= 1 && ((int)a.sample.DayOfWeek) <= 5 select a.sample).First();
        }
    }

    /// <summary>
    /// A named group of holiday presets. Holidays starts as an empty collection.
    /// </summary>
    public class HolidayGroup
    {
        public virtual string CommonName { get; set; }
        public virtual List<int> Groups { get; set; }
        public virtual bool IsGroupSelected { get; set; }
        public virtual int ElectionDayException { get; set; }
        public virtual ObservableCollection<HolidayPresetsItemViewModel> Holidays { get; set; } = new ObservableCollection<HolidayPresetsItemViewModel>();
    }

    /// <summary>
    /// Root object holding the presets and the groups.
    /// </summary>
    public class HolidaysJSON
    {
        public List<HolidayPresetsInfo> Holidays;
        public List<HolidayGroup> HolidayGroups;
    }
}
