/*
 * Builds the day entries of one holiday in a panel. The user picks a kind of date (fixed, the nth
 * weekday of a month, or a day tied to Easter), a name, a policy and a year range, and AddHoliday
 * turns these into HolidayDurationViewModel rows, up to 255 of them. SetHoliday and IsDataReady
 * work out the visibility and readiness flags from those inputs, and ResetFeilds clears the
 * per-entry inputs after each add. Generate copies every row into one HolidayInfo, sends it
 * through the client for the folder, broadcasts a refresh and closes the panel.
 */
#region Using Directives

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System.IO;
using System.Windows;
using DevExpress.Xpf.LayoutControl;



#endregion

namespace Lanmerel.Keep.Windows
{
    public class HolidayTemplateBuilderViewModel : PanelViewModel
    {
        /// <summary>
        /// Appends the current folder's key to a fixed prefix, so the key differs from folder to
        /// folder.
        /// </summary>
        public override string Key => "HolidayTemplateBuilderViewModel" + GlobalContext.CurrentFolder.Key;

        /// <summary>
        /// Maps the localized month names shown to the user back to month numbers. Month is looked
        /// up here, so it must hold one of these exact strings. The All entry maps to 13, which
        /// AddHoliday treats as every month of the year.
        /// </summary>
        private static readonly Dictionary<string, int> MonthDictionary = new()
        {
            { Properties.Resources.January   , 1 },
            { Properties.Resources.February  , 2 },
            { Properties.Resources.March     , 3 },
            { Properties.Resources.April     , 4 },
            { Properties.Resources.May       , 5 },
            { Properties.Resources.June      , 6 },
            { Properties.Resources.July      , 7 },
            { Properties.Resources.August    , 8 },
            { Properties.Resources.September , 9 },
            { Properties.Resources.October   , 10},
            { Properties.Resources.November  , 11},
            { Properties.Resources.December  , 12},
            { Properties.Resources.All       , 13}
        };
        /// <summary>
        /// Maps localized weekday names to DayOfWeek; DayOfTheWeek is looked up here for relative
        /// dates.
        /// </summary>
        private static readonly Dictionary<string, DayOfWeek> DayDictionary = new()
        {
            { Properties.Resources.Monday    , DayOfWeek.Monday    },
            { Properties.Resources.Tuesday   , DayOfWeek.Tuesday   },
            { Properties.Resources.Wednesday , DayOfWeek.Wednesday },
            { Properties.Resources.Thursday  , DayOfWeek.Thursday  },
            { Properties.Resources.Friday    , DayOfWeek.Friday    },
            { Properties.Resources.Saturday  , DayOfWeek.Saturday  },
            { Properties.Resources.Sunday    , DayOfWeek.Sunday    }
        };

        /// <summary>
        /// The properties are virtual so the DevExpress POCO proxy made by ViewModelSource.Create
        /// can raise change notifications for the bound view.
        /// </summary>
        public virtual ObservableCollection<HolidayDurationViewModel> HolidayDurationViewModels { get; set; } = new ObservableCollection<HolidayDurationViewModel>();
        public virtual IEnumerable<HolidayInfo> Holidays { get; set; }

        public virtual string HolidayName { get; set; }
        public virtual string CommanName { get; set; }
        public virtual string Policy { get; set; }
        /// <summary>
        /// Year and EndYear form an inclusive range. AddHoliday makes one pass per year, and
        /// IsDataReady rejects an EndYear before Year.
        /// </summary>
        public virtual int Year { get; set; } = DateTime.Now.Year;
        public virtual int EndYear { get; set; } = DateTime.Now.Year;
        public virtual string Month { get; set; }
        public virtual string Special { get; set; }
        public virtual string HType { get; set; }
        public virtual string DayOfTheWeek { get; set; }
        /// <summary>
        /// Which occurrence of DayOfTheWeek in the month a relative date uses, counting from 1.
        /// </summary>
        public virtual int Itteration { get; set; } = 1;
        public virtual string Template { get; set; }
        /// <summary>
        /// Number of free slots under the cap of 255, recomputed after each add.
        /// </summary>
        public virtual int ListCount { get; set; }
        public virtual DateTime HolidayDate { get; set; }
        public virtual bool FixedVisablity { get; set; }
        public virtual bool RealitiveVisablity { get; set; }
        public virtual bool SpecialVisablity { get; set; }
        public virtual bool DataIsReady { get; set; }
        public virtual bool GenerateIsReady { get; set; }
        public virtual bool LoadTemplateIsReady { get; set; }



        /// <summary>
        /// SetHoliday runs here while HType is still null, so all three visibility flags come out
        /// false. ListCount starts at 255 because the list is new and empty.
        /// </summary>
        public static Task<HolidayTemplateBuilderViewModel> Create(FolderInfo folder)
        {
            var viewModel = ViewModelSource.Create<HolidayTemplateBuilderViewModel>();
            viewModel.Caption = Properties.Resources.Holiday_Generator;
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Setup/Properties_16x16.png");
            viewModel.Folder = folder;
            viewModel.TargetName = DocumentHostKey;
            viewModel.SetHoliday();
            viewModel.DataIsReady = false;
            viewModel.GenerateIsReady = false;
            viewModel.HolidayDate = DateTime.Today;
            viewModel.HolidayDurationViewModels = new ObservableCollection<HolidayDurationViewModel>();
            viewModel.ListCount = 255 - viewModel.HolidayDurationViewModels.Count;
            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// Adds entries for the current inputs, one pass per year, and checks the 255 cap before
        /// each year. The added counter drives the summary message, which appears only when more
        /// than one entry was counted. The relative single-month branch adds its row without
        /// counting it.
        /// </summary>
        public void AddHoliday()
        {
            int added = 0;
            for (var addYear = 0; addYear <= EndYear - Year; addYear++)
            {
                // Each year, and each month of the all-months loop, gets its own item, so every
                // view model keeps its own date.
                var durationItem = new HolidayDurationItem();
                if (255 - HolidayDurationViewModels.Count > 0)
                {
                    if (HType == Properties.Resources.Fixed_Date)
                    {
                        // When the picked day does not exist in a target year, such as 29
                        // February in a non-leap year, the last day of that month is used.
                        DateTime fixedHolidayDate = new (Year + addYear, HolidayDate.Month, Math.Min(HolidayDate.Day, DateTime.DaysInMonth(Year + addYear, HolidayDate.Month)));
                        durationItem.CommonName = HolidayName;
                        // The observance policy moves the date before it becomes the start; under
                        // Friday observance, for example, a Saturday becomes the Friday before it.
                        durationItem.StartingOn = GetDateBasedOnPolicy(fixedHolidayDate, Policy);
                        durationItem.EndingOn = durationItem.StartingOn.AddDays(1);
                        HolidayDurationViewModels.Add(new HolidayDurationViewModel(durationItem));
                        added++;
                    }
                    else if (HType == Properties.Resources.Relative_Date)
                    {
                        // 13 is the All value from MonthDictionary, so the nth weekday is made for
                        // each of the twelve months of this year.
                        if (MonthDictionary[Month] == 13)
                        {
                            for (int i = 1; i < 13; i++)
                            {
                                // The cap is checked again for each month because one year can add
                                // twelve rows. When the cap is reached the inner loop stops, and
                                // at the next year the outer check shows the limit message and
                                // ends the loop.
                                if (255 - HolidayDurationViewModels.Count > 0)
                                {
                                    durationItem.CommonName = HolidayName;
                                    DayOfWeek dayOfWeek = DayDictionary[DayOfTheWeek];
                                    // A null result means the month has fewer than Itteration such
                                    // weekdays, such as a fifth Monday in a month that has four.
                                    // That month is skipped without a message here.
                                    if(GetHolidayDate(Year + addYear, i, dayOfWeek, Itteration) != null)
                                    {
                                        added++;
                                        durationItem.StartingOn = GetHolidayDate(Year + addYear, i, dayOfWeek, Itteration).Value;
                                        durationItem.EndingOn = durationItem.StartingOn.AddDays(1);
                                        HolidayDurationViewModels.Add(new HolidayDurationViewModel(durationItem));
                                    }
                                }
                                else
                                {
                                    break;
                                }
                                durationItem = new HolidayDurationItem();
                            }
                        }
                        else
                        {
                            durationItem.CommonName = HolidayName;
                            DayOfWeek dayOfWeek = DayDictionary[DayOfTheWeek];
                            // A null result here leads to the message below; otherwise the date is
                            // computed a second time to take its value.
                            if (GetHolidayDate(Year + addYear, MonthDictionary[Month], dayOfWeek, Itteration) != null)
                            {
                                durationItem.StartingOn = GetHolidayDate(Year + addYear, MonthDictionary[Month], dayOfWeek, Itteration).Value;
                                durationItem.EndingOn = durationItem.StartingOn.AddDays(1);
                                HolidayDurationViewModels.Add(new HolidayDurationViewModel(durationItem));
                            }
                            else
                            {
                                DXMessageBox.Show($"{Properties.Resources.An_error_has_occured} " +
                                              $"{Properties.Resources.There_Are_Not} {Itteration} {dayOfWeek}{Properties.Resources.S_In_Selected_Month}",
                                              title: Properties.Resources.Holiday_Generator_New, button: MessageBoxButton.OK, icon: MessageBoxImage.Asterisk);
                            }
                            // The fields are cleared only after the last year, so every year
                            // can look up Month and DayOfTheWeek.
                            if (addYear == EndYear - Year) ResetFeilds();
                        }
                    }
                    else if (HType == Properties.Resources.Special_Date)
                    {
                        // Every special date comes from the Easter Sunday of the year: Easter
                        // Monday is one day after it and Good Friday two days before it.
                        added++;
                        if (Special == Properties.Resources.Easter_Sunday)
                        {
                            durationItem.StartingOn = EasterSunday(Year + addYear);
                        }
                        else if (Special == Properties.Resources.Easter_Monday)
                        {
                            durationItem.StartingOn = EasterSunday(Year + addYear).AddDays(1);
                        }
                        else if (Special == Properties.Resources.Good_Friday)
                        {
                            durationItem.StartingOn = EasterSunday(Year + addYear).AddDays(-2);
                        }
                        durationItem.CommonName = HolidayName;
                        // Each entry covers a single day, ending one day after its start, as in
                        // the other branches.
                        durationItem.EndingOn = durationItem.StartingOn.AddDays(1);
                        HolidayDurationViewModels.Add(new HolidayDurationViewModel(durationItem));
                    }
                }
                else
                {
                    // Reached when the list already holds 255 entries at the start of a year; the
                    // loop stops, so no later year is tried.
                    DXMessageBox.Show($"{ Properties.Resources.Error} "  + $"{ Properties.Resources.Cannot_Add_More_Than_255_Holidays_To_A_Single_Holiday_Oject}", Properties.Resources.Holiday_Generator_New, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;

                }
            }
            if (added > 1)
            {
                DXMessageBox.Show($"{Properties.Resources.Holiday_Generator_New} " +
                    $"{Properties.Resources.Created} {added} {Properties.Resources.Holidays}", 
                    title: Properties.Resources.Holiday_Generator_New, button: MessageBoxButton.OK, icon: MessageBoxImage.Asterisk);
            }
            // For example, three rows added to an empty list leave 252.
            ListCount = 255 - HolidayDurationViewModels.Count;
            ResetFeilds();
        }

        /// <summary>
        /// Clears all three flags and sets the one that matches HType, so at most one input group
        /// is visible; an HType that matches none hides them all. It then reruns IsDataReady so the
        /// readiness flags follow the new group.
        /// </summary>
        public void SetHoliday()
        {
            FixedVisablity = false;
            RealitiveVisablity = false;
            SpecialVisablity = false;
            if (HType == Properties.Resources.Fixed_Date)
            {
                FixedVisablity = true;
            }
            else if (HType == Properties.Resources.Relative_Date)
            {
                RealitiveVisablity = true;
            }
            else if (HType == Properties.Resources.Special_Date)
            {
                SpecialVisablity = true;
            }
            IsDataReady();
        }

        /// <summary>
        /// HolidayName, the date, the weekday, the month and the occurrence go back to their
        /// defaults. HType, Policy, Special, the year range and CommanName carry over to the next
        /// entry. SetHoliday then recomputes the flags.
        /// </summary>
        public void ResetFeilds()
        {
            HolidayDate = DateTime.Today;
            HolidayName = null;
            Itteration = 1;
            DayOfTheWeek = null;
            Month = null;
            DataIsReady = false;
            SetHoliday();
        }

        protected override Task Initialize()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// DataIsReady needs the inputs of the visible group. A fixed date needs a name and a
        /// policy; a relative date also needs a month, a weekday and an occurrence other than 0; a
        /// special date needs its kind and a name but no policy. Every group also needs years &gt;=
        /// 0, so Year 2025 with EndYear 2024 gives -1 and the flag is false.
        /// </summary>
        public void IsDataReady()
        {
            int years = EndYear - Year;
            if (FixedVisablity && !string.IsNullOrEmpty(HolidayName) && Policy != null && years >= 0)
            {
                DataIsReady = true;
            }
            else if (RealitiveVisablity && !string.IsNullOrEmpty(HolidayName) && Policy != null && Month != null && DayOfTheWeek != null &&  Itteration != 0 && years >= 0)
            {
                DataIsReady = true;
            }
            else if (SpecialVisablity && !string.IsNullOrEmpty(Special) && !string.IsNullOrEmpty(HolidayName) && years >= 0)
            {
                DataIsReady = true;
            }
            else
            {
                DataIsReady = false;
            }
            

            // Generating needs a name for the whole set and at least one row.
            if (!string.IsNullOrEmpty(CommanName) && HolidayDurationViewModels.Count > 0)
            {
                GenerateIsReady = true;
            }
            else
            {
                GenerateIsReady = false;
            }

            if(!string.IsNullOrEmpty(Template))
            {
                LoadTemplateIsReady = true;
            }
        }

        /// <summary>
        /// Copies each row, in list order, into a new HolidayDurationItem and sends them all as one
        /// HolidayInfo named CommanName. The refresh message and Close run only after the add call
        /// completes, so if that call throws, the panel stays open.
        /// </summary>
        public async Task Generate()
        {
            var holidayDurations = new HolidayDurationItem[HolidayDurationViewModels.Count];
            var z = 0;
            foreach (var compoent in HolidayDurationViewModels)
            {
                holidayDurations[z] = new HolidayDurationItem()
                {
                    CommonName = compoent.CommonName,
                    EndingOn = compoent.EndingOn,
                    StartingOn = compoent.StartingOn
                };
                z++;
            }
            await GlobalContext.Client.AddHolidayAsync(Folder, new HolidayInfo { CommonName = CommanName, HolidayDurations = holidayDurations });
            Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(HolidayInfo) });

            Close();
        }

        public void DeleteDuration(HolidayDurationViewModel holidayDurationViewModel)
        {
            HolidayDurationViewModels.Remove(holidayDurationViewModel);
        }

        public void SaveTemplate()
        {
        }
        public void LoadTemplate()
        {
        }
        /// <summary>
        /// Weekdays come back unchanged, and so does any date under No_Observance or an unmatched
        /// policy. Friday observance moves Saturday and Sunday back to Friday. Monday observance
        /// moves both forward to Monday. US_Federal moves Saturday to Friday and Sunday to Monday.
        /// </summary>
        static DateTime GetDateBasedOnPolicy(DateTime holidayDate, string policy)
        {
            if (policy == Properties.Resources.No_Observance)
            {
                return holidayDate;
            }
            else if (policy == Properties.Resources.Friday_Observance)
            {
                if (holidayDate.DayOfWeek == DayOfWeek.Sunday || holidayDate.DayOfWeek == DayOfWeek.Saturday)
                {
                    if(holidayDate.DayOfWeek == DayOfWeek.Saturday)
                    {
                        holidayDate = holidayDate.AddDays(-1);
                    }
                    else
                    {
                        holidayDate = holidayDate.AddDays(-2);
                    }
                }
                return holidayDate;
            }
            else if (policy == Properties.Resources.Monday_Observance)
            {
                if (holidayDate.DayOfWeek == DayOfWeek.Sunday || holidayDate.DayOfWeek == DayOfWeek.Saturday)
                {
                    holidayDate = WeekdayOfDate(holidayDate);
                }
                return holidayDate;
            }
            else if (policy == Properties.Resources.US_Federal)
            {
                if (holidayDate.DayOfWeek == DayOfWeek.Sunday || holidayDate.DayOfWeek == DayOfWeek.Saturday)
                {
                    if (holidayDate.DayOfWeek == DayOfWeek.Saturday)
                    {
                        holidayDate = holidayDate.AddDays(-1);
                    }
                    else
                    {
                        holidayDate = holidayDate.AddDays(1);
                    }
                }
                return holidayDate;
            }
            return holidayDate;
        }

        private static DateTime NearestDayToDateBack(DateTime target, DayOfWeek dayOfWeek)
        {
            return Enumerable.Range(1, DateTime.DaysInMonth(target.Year, target.Month))
                             .Select(d => new { pos = d, sample = new DateTime(target.Year, target.Month, d) })
                             .Where(a => a.sample.DayOfWeek == dayOfWeek)
                             .OrderBy(a => Math.Abs(target.Subtract(a.sample).TotalDays))
                             .Select(a => a.sample)
                             .Take(1)
                             .First();
        }

        /// <summary>
        /// Checks offsets 0 to 5 from target and returns the first day whose DayOfWeek value is 1
        /// to 5, Monday to Friday; from a Saturday that is two days later.
        /// </summary>
        private static DateTime WeekdayOfDate(DateTime target)
        {

            return Enumerable.Range(0, 6)
                             .Select(d => new { pos = d, sample = target.AddDays(d) })
                             .Where(a => (int)a.sample.DayOfWeek >= 1 && (int)a.sample.DayOfWeek <= 5)
                             .Select(a => a.sample)
                             .First();

        }

        /// <summary>
        /// Lists the days of the month that fall on dayOfWeek, skips instance minus one of them and
        /// takes the next. In a 30-day month that starts on a Wednesday, the Wednesdays are 1, 8,
        /// 15, 22 and 29, so instance 5 gives day 29. Instance 6 leaves nothing, First throws, and
        /// the catch turns that into null, as it does for an invalid month.
        /// </summary>
        private static DateTime? GetHolidayDate(int year, int month, DayOfWeek dayOfWeek, int instance)
        {
            try
            {
                return Enumerable.Range(1, DateTime.DaysInMonth(year, month))
                             .Select(d => new { pos = d, sample = new DateTime(year, month, d) })
                             .Where(a => a.sample.DayOfWeek == dayOfWeek)
                             .Select(a => a.sample)
                             .Skip(instance - 1)
                             .Take(1)
                             .First();
            }
            catch (Exception e)
            {
                Console.WriteLine("Invalid selection Month selection", e);
                return null;
            }
        }
        private static DateTime? GetHolidayDateReverse(int year, int month, DayOfWeek dayOfWeek, int instance)
        {
            try
            {
                return Enumerable.Range(DateTime.DaysInMonth(year, month), 1)
                                 .Select(d => new { pos = d, sample = new DateTime(year, month, d) })
                                 .Where(a => a.sample.DayOfWeek == dayOfWeek)
                                 .Select(a => a.sample)
                                 .Skip(instance - 1)
                                 .Take(1)
                                 .First();
            }
            catch (Exception e)
            {
                Console.WriteLine("Invalid selection Month selection", e);
                return null;
            }
        }

        private static DateTime GetLastDayOfWeek(int year, int month, DayOfWeek dayOfWeek)
        {
            return Enumerable.Range(1, DateTime.DaysInMonth(year, month))
                             .Select(d => new { pos = d, sample = new DateTime(year, month, d) })
                             .Where(a => a.sample.DayOfWeek == dayOfWeek)
                             .Select(a => a.sample)
                             .Last();
        }
        /// <summary>
        /// Works out the Easter Sunday of y with integer arithmetic on the century b = y / 100 and
        /// c = y % 19; p is a day counted from March. Trace for y 2024: b 20, c 10, d = 2 + 202 -
        /// 110 = 94, no correction for b, d %= 30 gives 4, e 25, f 6, g 0, h 2, i 6, so p is 31 in
        /// month 3.
        /// </summary>
        private static DateTime EasterSunday(int y)
        {
            int month;
            int b = y / 100;
            int c = y % 19;
            int d = ((b - 15) / 2) + 202 - 11 * c;
            // The listed values of b lower d by one or two; any other b, such as 20 or 22, leaves
            // it unchanged.
            switch (b)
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
                    d -= 1;
                    break;
                case 33:
                case 36:
                case 37:
                case 39:
                case 40:
                    d -= 2;
                    break;
                default:
                    break;
            }
            d %= 30;
            int e = d + 21;   
            if (d == 29)
            {
                e--;
            }
            if (d == 28 && c > 10)
            {
                e--;
            }
            int f = (e - 19) % 7;
            
            int g = (40 - b) % 4;
            if(g == 3)
            {
                g += 1;
            }

            if(g > 1)
            {
                g += 1;
            }

            d = y % 100;

            int h = (d + (d / 4)) % 7;
            int i = ((20 - f - g - h) % 7) + 1;

            int p = e + i;
            // Days past 31 continue into April: p 33 becomes day 2 of month 4.
            if (p > 31)
            {
                p -= 31;
                month = 4;
            }
            else
            {
                month = 3;
            }
                       
            DateTime easter = new DateTime(y, month, p);
            return easter;
        }

        private static DateTime VictoriaDay(int year)
        {
            return Enumerable.Range(1, 24)
                 .Select(d => new { pos = d, sample = new DateTime(year, 5, d) })
                 .Where(a => a.sample.DayOfWeek == DayOfWeek.Monday)
                 .OrderByDescending(a => a.sample)
                 .Select(a => a.sample)
                 .Take(1).First();

        }
    }
}
