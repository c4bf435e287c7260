/*
 * A view model that generates holidays from presets embedded in the assembly and saves them for a
 * folder through GlobalContext.Client. Initialize resolves the folder's instance and reads the
 * presets into HolidayGroups, where the user ticks holidays, then Generate builds dates for each
 * selected preset from the current year through Year. Generate passes them to GenerateHolidays,
 * which either writes holiday day records (when Instance.Holiday2OptIn is set) or keeps dates in a
 * single "User Generated Holidays" holiday record. TotalHolidayDays, IsMaxHolidays and Holidays
 * are shared across these calls, and a RefreshRequired message tells listeners to reload when the
 * run ends.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;

using Lanmerel.Keep.WebApi.Model;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class HolidayGeneratorViewModel : PanelViewModel
    {
        /// <summary>
        /// The key embeds the current folder's key, so each folder yields a different key.
        /// </summary>
        public override string Key => $"HolidayGeneratorViewModel{GlobalContext.CurrentFolder.Key}";
        public virtual IEnumerable<HolidayInfo> Holidays { get; set; }
        public string RESOURCE_NAME = "Lanmerel.Keep.Windows.Data.Holidays.json";

        /// <summary>
        /// Filled by ReadHolidays, keyed by preset ID; ToDictionary throws if two presets share an
        /// ID.
        /// </summary>
        public Dictionary<int, HolidayPresetsInfo> HolidayPresets { get; set; } = new Dictionary<int, HolidayPresetsInfo>();
        public ObservableCollection<HolidayGroup> HolidayGroups { get; set; } = new ObservableCollection<HolidayGroup>();

        public HolidayGeneratorViewModel()
        {
            // Recounts TotalHolidayDays whenever holiday day records of this folder are refreshed,
            // including the refresh that Generate and GenerateHolidays send. It runs only for
            // opt-in instances; errors are reported, not thrown.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(HolidayDayInfo) && Instance.Holiday2OptIn)
                {
                    try
                    {
                        TotalHolidayDays = (await GlobalContext.Client.GetHolidayDaysAsync(Folder)).Count();
                        RaisePropertyChanged(() => TotalHolidayDays);
                    }
                    catch (Exception ex)
                    {
                        GlobalContext.HandleException(ex, nameof(HolidayGeneratorViewModel), nameof(RefreshRequired));
                    }
                }
            });
        }

        public virtual InstanceInfo Instance { get; set; }
        public virtual int TotalHolidayDays { get; set; }
        public virtual int TotalRemovedHolidays { get; set; }
        public virtual int TotalAddedHolidays { get; set; }
        public virtual bool GeneratingHolidays { get; set; }
        /// <summary>
        /// Set once GenerateHolidays hits the day limit; Generate checks it before each preset and
        /// closes the panel when it is set.
        /// </summary>
        public bool IsMaxHolidays { get; set; } = false;

        public virtual WeekendException WeekendException
        {
            get => GetProperty(() => WeekendException);
            // The tooltip is chosen before the value is stored. A value outside the four cases
            // leaves the previous tooltip in place.
            set
            {
                switch (value)
                {
                    case WeekendException.Friday:
                        WeekendExceptionToolTip = Properties.Resources.Creates_any_weekend_holiday_on_the_Friday_prior_instead;
                        break;
                    case WeekendException.Split:
                        WeekendExceptionToolTip = Properties.Resources.Creates_Saturday_holidays_on_the_Friday_prior_and_Sunday_holidays_on_the_following_Monday;
                        break;
                    case WeekendException.Monday:
                        WeekendExceptionToolTip = Properties.Resources.Creates_any_weekend_holiday_on_the_following_Monday_instead;
                        break;
                    case WeekendException.None:
                        WeekendExceptionToolTip = Properties.Resources.Holidays_will_be_created_on_their_exact_date;
                        break;
                }
                SetProperty(() => WeekendException, value);
            }
        }
        public virtual string WeekendExceptionToolTip { get; set; }

        /// <summary>
        /// Copies the group's checkbox state onto every holiday in the group.
        /// </summary>
        public void SelectAll(HolidayGroup group)
        {
            foreach (var item in group.Holidays) item.IsHolidaySelected = group.IsGroupSelected;
        }

        public virtual int Year
        {
            get => GetProperty(() => Year);
            set
            {
                // ValidYear depends on Year, so its change is raised here as well.
                SetProperty(() => Year, value);
                RaisePropertyChanged(() => ValidYear);
            }
        }
        /// <summary>
        /// Accepts years from the current year through 25 years ahead. If the current year is Y,
        /// then Y through Y+25 pass and Y-1 fails.
        /// </summary>
        public virtual bool ValidYear { get => DateTime.Today.Year <= Year && Year <= (DateTime.Today.Year + 25); }

        /// <summary>
        /// ViewModelSource builds the DevExpress POCO proxy, which supplies change notification for
        /// the virtual properties. No work is awaited, so the task is already complete.
        /// </summary>
        public static Task<HolidayGeneratorViewModel> Create(FolderInfo folder)
        {
            var result = ViewModelSource.Create(() => new HolidayGeneratorViewModel());
            result.Caption = Properties.Resources.Holiday_Generator;
            result.CaptionImage = DXImageHelper.GetImageSource("/Images/Setup/Properties_16x16.png");
            result.Folder = folder;
            result.TargetName = DocumentHostKey;
            return Task.FromResult(result);
        }

        /// <summary>
        /// Setting WeekendException here also fills its tooltip. The instance is the folder itself
        /// when it is an InstanceInfo, otherwise it is looked up. The day count is fetched only for
        /// opt-in instances.
        /// </summary>
        protected override async Task Initialize()
        {
            Year = DateTime.Today.Year;
            WeekendException = WeekendException.None;
            var instance = Folder as InstanceInfo ?? await GlobalContext.GetInstanceForFolder(Folder);
            Instance = instance;
            if (Instance.Holiday2OptIn)
            {
                TotalHolidayDays = (await GlobalContext.Client.GetHolidayDaysAsync(Folder)).Count();
                RaisePropertyChanged(() => TotalHolidayDays);
            }

            ReadHolidays();
        }

        /// <summary>
        /// Parses the embedded JSON into presets and groups. Each group lists preset IDs; each ID
        /// that has a preset is wrapped in a shallow copy, so a preset shared by two groups gets
        /// separate objects, and an ID with no preset is skipped.
        /// </summary>
        public void ReadHolidays()
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(RESOURCE_NAME))
            {
                using (var reader = new StreamReader(stream))
                {
                    var temp = reader.ReadToEnd();
                    var holidays = JsonConvert.DeserializeObject<HolidaysJSON>(temp);
                    HolidayPresets = holidays.Holidays.ToDictionary(x => x.ID, y => y);
                    foreach (var group in holidays.HolidayGroups)
                    {
                        foreach (var item in group.Groups)
                        {
                            var holiday = HolidayPresets.ContainsKey(item) ? new HolidayPresetsItemViewModel(HolidayPresets[item].ShallowCopy()) : null;
                            if (holiday != null)
                            {
                                group.Holidays.Add(holiday);
                            }
                        }
                        HolidayGroups.Add(group);
                    }
                }
            }
        }

        //Loads all of the holidays for the current folder
        public async Task LoadHolidays()
        {
            // Before initialization a load failure propagates to the caller; afterwards it is only
            // reported and Holidays keeps its previous value.
            try
            {
                Holidays = await GlobalContext.Client.GetHolidaysAsync(Folder);
            }
            catch (Exception exception)
            {
                if (!IsInitialized) throw exception;

                GlobalContext.HandleException(exception, nameof(ScheduleViewModel), nameof(LoadHolidays));
            }
        }

        /// <summary>
        /// Shows the group picker and ORs the chosen exception flags into one value. On OK it
        /// deletes non-master day records whose span ended by today and refreshes the counters.
        /// Cancel returns null.
        /// </summary>
        public async Task<HolidayExceptionTypes?> SetHolidayGroups()
        {
            var holidayGroups = new HolidayExceptionTypes();
            var holidayGroupPicker = await HolidayGroupPickerViewModel.ShowDialog(Instance);
            // Reset to empty so that GenerateHolidays does not take its "User Generated Holidays"
            // branch on the opt-in path.
            Holidays = Enumerable.Empty<HolidayInfo>();
            if (holidayGroupPicker.Result == PromptButtons.Ok)
            {
                holidayGroupPicker.SelectedExceptions.OfType<HolidayExceptionTypes>().ForEach(x => holidayGroups |= x);
                GeneratingHolidays = true;

                var holidays = (await GlobalContext.Client.GetHolidayDaysAsync(Folder)).ToList();
                await Task.WhenAll(holidays.Where(x => x.DayOfHoliday.AddDays(x.ForDays) <= DateTime.Today && !x.IsMaster).Select(z => GlobalContext.Client.DeleteHolidayDayAsync(z)));
                // Counts every fetched day that ended by today, whether or not it was master.
                TotalRemovedHolidays = holidays.Count(x => x.DayOfHoliday.AddDays(x.ForDays) <= DateTime.Today);
                TotalHolidayDays = holidays.Count();
                return holidayGroups;
            }
            return null;
        }

        /// <summary>
        /// Within each SubType the first holiday gets its normal date under the current weekend
        /// rule. Each later one takes the next weekday after the previous date. For example, if the
        /// first falls on a Thursday, the next ones are Friday and then Monday.
        /// </summary>
        public List<Tuple<HolidayPresetsInfo, int, DateTime>> GenerateClusteredHolidays(HolidayPresetsInfo[] clusterGroups, int yearToGenerate)
        {
            var results = new List<Tuple<HolidayPresetsInfo, int, DateTime>>();
            foreach (var cluster in clusterGroups.Select(x => x.SubType).Distinct())
            {
                // Keeps one preset per CommonName within the cluster.
                var orderedHolidays = clusterGroups.Where(x => x.SubType == cluster).GroupBy(y => y.CommonName).Select(z => z.First());
                // When all presets start in one month they are ordered by day. Otherwise later
                // months come first, so a cluster that spans December and January starts with
                // December.
                if (orderedHolidays.GroupBy(x => x.StartingMonth).Count() == 1)
                {
                    orderedHolidays = orderedHolidays.OrderBy(x => x.StartingDay).ToArray();
                }
                else
                {
                    orderedHolidays = orderedHolidays.OrderByDescending(x => x.StartingMonth).ThenBy(y => y.StartingDay).ToArray();
                }

                var firstHoliday = orderedHolidays.First();
                firstHoliday.WeekendExceptionType = WeekendException;
                var generatedDate = firstHoliday.Generate(yearToGenerate);
                results.Add(new Tuple<HolidayPresetsInfo, int, DateTime>(firstHoliday, yearToGenerate, generatedDate));
                foreach (var holiday in orderedHolidays.Where(x => x.ID != firstHoliday.ID))
                {
                    generatedDate = generatedDate.AddDays(1);
                    if ((generatedDate.DayOfWeek == DayOfWeek.Saturday) || (generatedDate.DayOfWeek == DayOfWeek.Sunday))
                    {
                        // Saturday jumps two days and Sunday one, so the result is always the
                        // following Monday.
                        generatedDate = generatedDate.DayOfWeek == DayOfWeek.Saturday ? generatedDate.AddDays(2) : generatedDate.AddDays(1);
                    }
                    results.Add(new Tuple<HolidayPresetsInfo, int, DateTime>(holiday, yearToGenerate, generatedDate));
                }
            }
            return results;
        }

        /// <summary>
        /// Takes one of three routes. It can rewrite existing "User Generated Holidays" records,
        /// add day records for opt-in instances, or create a new "User Generated Holidays" record.
        /// On the opt-in route holidayGroups must be non-null, because .Value is read.
        /// </summary>
        public async Task GenerateHolidays(HolidayPresetsInfo holiday, List<Tuple<int, DateTime>> generatedHolidays, List<HolidayDayInfo> holidays, HolidayExceptionTypes? holidayGroups)
        {
            if (Holidays.Any(x => x.CommonName == "User Generated Holidays"))
            {

                foreach (var item in Holidays.Where(x => x.CommonName == "User Generated Holidays"))
                {
                    // Drops durations from years before the current one.
                    item.HolidayDurations = item.HolidayDurations.Where(x => x.StartingOn.Year >= DateTime.Now.Year).ToArray();
                    // Removes this holiday's durations on the generated dates, then appends one
                    // single-day duration per generated date. A rerun therefore replaces those
                    // dates instead of doubling them.
                    item.HolidayDurations = item.HolidayDurations.Where(x => x.CommonName != holiday.CommonName || !generatedHolidays.Any(z => z.Item2 == x.StartingOn)).Concat(generatedHolidays.Select(y => new HolidayDurationItem { CommonName = holiday.CommonName, StartingOn = y.Item2, EndingOn = y.Item2 })).ToArray();
                    await GlobalContext.Client.UpdateHolidayAsync(item);
                }
            }
            else if (Instance.Holiday2OptIn)
            {
                // Only dates strictly after today are written as day records.
                var validHolidays = generatedHolidays.Where(x => x.Item2 > DateTime.Today.Date).ToList();
                // A record cap: with 250 stored days, 4 new dates pass (254) but 5 fail (255).
                if (TotalHolidayDays + validHolidays.Count < 255)
                {
                    validHolidays = validHolidays.ToList();
                    // Matches stored days named after the preset's CommonName, or its LongName
                    // (CommonName when LongName is null).
                    var currentHolidays = holidays.Where(x => x.CommonName == holiday.CommonName || x.CommonName == (holiday.LongName ?? holiday.CommonName));
                    foreach (var item in validHolidays)
                    {
                        // Requires the same date and a ForDays of zero, since item.Item2 -
                        // item.Item2 is always zero.
                        var similarHolidays = currentHolidays.Where(y => y.DayOfHoliday == item.Item2 && y.ForDays == (item.Item2 - item.Item2).TotalDays);
                        if (similarHolidays.Any())
                        {
                            // The chosen flags are merged into the matching days' flags. For
                            // example, existing A with chosen B gives A|B. Duplicates beyond the
                            // first are deleted, and the first is updated only when its flags
                            // changed.
                            var exceptionTypes = similarHolidays.Select(x => x.HolidayExceptionType).Concat(new[] { holidayGroups.Value }).Distinct();
                            var firstItem = similarHolidays.FirstOrDefault();
                            var newExceptions = exceptionTypes.Aggregate((current, next) => current | next);
                            await Task.WhenAll(similarHolidays.Where(x => x.Key != firstItem.Key).Select(z => GlobalContext.Client.DeleteHolidayDayAsync(z)));
                            if (firstItem.HolidayExceptionType != newExceptions)
                            {
                                firstItem.HolidayExceptionType = newExceptions;
                                await GlobalContext.Client.UpdateHolidayDayAsync(firstItem);
                            }
                        }
                    }
                    // A date is added only when no stored day with the preset's CommonName or
                    // LongName already has that date. New records are named with LongName when it
                    // exists.
                    var newHolidays = validHolidays.Where(x => !currentHolidays.Any(y => y.DayOfHoliday == x.Item2 && y.ForDays == (x.Item2 - x.Item2).TotalDays)).Select(y => new HolidayDayInfo { DayOfHoliday = y.Item2, CommonName = holiday.LongName ?? holiday.CommonName, ForDays = 0, HolidayExceptionType = holidayGroups.Value }).ToList();
                    await Task.WhenAll(newHolidays.Select(z => GlobalContext.Client.AddHolidayDayAsync(Folder, z)));
                    // Both counters rise by the dates that were actually added.
                    TotalAddedHolidays += newHolidays.Count;
                    TotalHolidayDays += newHolidays.Count;
                }
                else
                {
                    // At the limit the run is stopped and the refresh is still sent. IsMaxHolidays
                    // makes Generate close before its next preset.
                    GeneratingHolidays = false;
                    DXMessageBox.Show(Properties.Resources.Unable_To_Add_More_Holidays ?? "", Properties.Resources.Holiday_Generator, MessageBoxButton.OK, MessageBoxImage.Information);
                    IsMaxHolidays = true;
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(HolidayDayInfo), Action = "Generator" });
                    TotalAddedHolidays = 0;
                    return;
                }
            }
            else
            {
                // The new record is appended to Holidays, so later presets in the same run take
                // the first branch and add to it instead of creating another.
                var newHoliday = await GlobalContext.Client.AddHolidayAsync(Folder, new HolidayInfo { CommonName = "User Generated Holidays", HolidayDurations = generatedHolidays.Select(y => new HolidayDurationItem { CommonName = holiday.CommonName, StartingOn = y.Item2, EndingOn = y.Item2 }).ToArray() });
                Holidays = Holidays.Concat(new[] { newHoliday });
            }
        }

        public async Task Generate()
        {
            // The non-opt-in path loads holidays and returns null only when no holidays could be
            // loaded. On the opt-in path, null means the picker was cancelled.
            var holidayGroups = Instance.Holiday2OptIn ? await SetHolidayGroups() : Task.Run(async () =>
                                            {
                                                await LoadHolidays();
                                                return Holidays == null ? null : (HolidayExceptionTypes?)new HolidayExceptionTypes();
                                            }).Result;
            // The day list is fetched once and the same snapshot goes to every GenerateHolidays
            // call, so days added earlier in this run are not in it.
            if (holidayGroups != null)
            {
                var holidays = (await GlobalContext.Client.GetHolidayDaysAsync(Folder)).ToList();
                var selectedHolidays = HolidayGroups.Where(x => x.Holidays.Any(y => y.IsHolidaySelected)).SelectMany(z => z.Holidays.Where(h => h.IsHolidaySelected));
                // Presets with SubType 0 are generated one by one, with one entry per CommonName.
                foreach (var holiday in selectedHolidays.Where(x => x.Item.IsHolidaySelected && x.Item.SubType == 0)
                                                        .Select(y => y.Item)
                                                        .GroupBy(y => y.CommonName)
                                                        .Select(z => z.First())
                                                        .ToArray())
                {
                    if (IsMaxHolidays)
                    {
                        GeneratingHolidays = false;
                        Close();
                        return;
                    }
                    holiday.WeekendExceptionType = WeekendException;
                    var generatedHolidays = new List<Tuple<int, DateTime>>();
                    // Builds one date per year from the current year through Year inclusive.
                    for (var i = DateTime.Now.Year; i <= Year; i++)
                    {
                        // Most presets get every year. ID 32 is kept only when (year - 1937) is
                        // divisible by 4, and ID 48 only in even years. For example, 2025 - 1937 =
                        // 88 keeps ID 32 that year but drops ID 48.
                        if ((holiday.ID != 48 && holiday.ID != 32) || (holiday.ID == 32 && (i - 1937) % 4 == 0) || (holiday.ID == 48 && i % 2 == 0))
                        {
                            generatedHolidays.Add(new Tuple<int, DateTime>(i, holiday.Generate(i)));
                        }
                    }
                    await GenerateHolidays(holiday, generatedHolidays, holidays, holidayGroups);
                }
                // With no weekend rule, clustered presets are generated on their own dates like
                // any others. Otherwise they go through GenerateClusteredHolidays so each cluster
                // stays on consecutive weekdays.
                if (WeekendException == WeekendException.None)
                {
                    if (IsMaxHolidays)
                    {
                        GeneratingHolidays = false;
                        Close();
                        return;
                    }
                    foreach (var holiday in selectedHolidays.Where(x => x.Item.IsHolidaySelected && x.Item.SubType != 0)
                                                            .Select(y => y.Item)
                                                            .GroupBy(y => y.CommonName)
                                                            .Select(z => z.First())
                                                            .ToArray())
                    {
                        holiday.WeekendExceptionType = WeekendException;
                        var generatedHolidays = new List<Tuple<int, DateTime>>();
                        for (var i = DateTime.Now.Year; i <= Year; i++)
                        {
                            generatedHolidays.Add(new Tuple<int, DateTime>(i, holiday.Generate(i)));
                        }
                        await GenerateHolidays(holiday, generatedHolidays, holidays, holidayGroups);
                    }
                }
                else
                {
                    if (IsMaxHolidays)
                    {
                        GeneratingHolidays = false;
                        Close();
                        return;
                    }
                    var clusteredHolidays = new List<Tuple<HolidayPresetsInfo, int, DateTime>>();
                    for (var i = DateTime.Now.Year; i <= Year; i++)
                    {
                        // Clusters are rebuilt per year because their dates depend on the year's
                        // calendar.
                        clusteredHolidays.AddRange(GenerateClusteredHolidays(selectedHolidays.Where(x => x.Item.IsHolidaySelected && x.Item.SubType != 0).Select(y => y.Item).ToArray(), i));
                    }
                    // Grouping by CommonName gives one GenerateHolidays call per preset, carrying
                    // that preset's dates for all years.
                    foreach (var clusteredHoliday in clusteredHolidays.GroupBy(x => x.Item1.CommonName))
                    {
                        await GenerateHolidays(clusteredHoliday.FirstOrDefault()?.Item1, clusteredHoliday.Select(x => new Tuple<int, DateTime>(x.Item2, x.Item3)).ToList(), holidays, holidayGroups);
                    }
                }

                // Opt-in instances get a day-record refresh, which also triggers this view model's
                // own recount handler. Others get a refresh for holiday records.
                Messenger.Default.Send(Instance.Holiday2OptIn ? new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(HolidayDayInfo), Action = "Generator" } : new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(HolidayInfo) });
                GeneratingHolidays = false;
                Close();
                DXMessageBox.Show($"{Properties.Resources.Holidays_have_been_successfully_created_for_the_specified_locations_from_now_until_the_end_of_the_year} {Year}. {Properties.Resources.All_Holidays_prior_to_the_year} {DateTime.Now.Year} {Properties.Resources.have_been_removed}", Properties.Resources.Holiday_Generator, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// Generation needs at least one ticked holiday and a Year within ValidYear's range.
        /// </summary>
        public bool CanGenerate()
        {
            return HolidayGroups.Any(x => x.Holidays.Any(y => y.IsHolidaySelected)) && ValidYear;
        }

    }
}
