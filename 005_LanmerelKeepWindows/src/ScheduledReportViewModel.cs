/*
 * Edits a scheduled report's cron job by splitting its CronSchedule string into a
 * CronExpressionViewModel and mapping those fields onto simpler recurrence choices: a time of day,
 * every N days or weeks, or a monthly pattern. Initialize creates the expression with every field
 * "*" and then calls LoadCronJob, which parses the stored schedule, derives the time and tries
 * each known pattern in turn. Setters for the time and recurrence values write straight back into
 * the shared expression, so assigning any of them, even while loading, changes the fields later
 * steps read. When nothing fits, UseCustomExpression is set instead.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows 
{
    public class ScheduledReportViewModel : DocumentViewModel<CronJobInfo>
    {
        public virtual CronExpressionViewModel CronJobExpression
        {
            get => GetProperty(() => CronJobExpression);
            set => SetProperty(() => CronJobExpression, value);
        }

        /// <summary>
        /// Only the hour and minute matter; assigning a value rewrites the expression's Hours and
        /// Minutes, while null leaves them as they were.
        /// </summary>
        public virtual DateTime? CronJobTime
        {
            get => GetProperty(() => CronJobTime);
            set
            {
                SetProperty(() => CronJobTime, value);
                BuildCronJobTime();
            }
        }

        /// <summary>
        /// ParseJobPattern sets 1 for day or week intervals and 2 for monthly patterns; its setter
        /// does not touch the expression.
        /// </summary>
        public int RecurrencePatternType
        {
            get => GetProperty(() => RecurrencePatternType);
            set => SetProperty(() => RecurrencePatternType, value);
        }

        public int MonthlyPattern
        {
            get => GetProperty(() => MonthlyPattern);
            set
            {
                SetProperty(() => MonthlyPattern, value);
                // Other values are stored but leave the expression untouched, since
                // BuildMonthlyExpression only handles these four.
                if (MonthlyPattern is 0 or 1 or 2 or 3)
                {
                    BuildMonthlyExpression();
                }
            }
        }

        /// <summary>
        /// Virtual and auto-implemented, so the DevExpress POCO proxy built by
        /// ViewModelSource.Create can raise change notifications for it.
        /// </summary>
        public virtual bool UseCustomExpression { get; set; }

        public virtual int Daily
        {
            get => GetProperty(() => Daily);
            set
            {
                SetProperty(() => Daily, value);
                BuildDailyExpression();
            }
        }

        /// <summary>
        /// Counts weeks; BuildWeeklyExpression stores it as days, so Weekly = 2 gives DayOfMonth
        /// "/14".
        /// </summary>
        public virtual int Weekly
        {
            get => GetProperty(() => Weekly);
            set
            {
                SetProperty(() => Weekly, value);
                BuildWeeklyExpression();
            }
        }

        public virtual int Monthly
        {
            get => GetProperty(() => Monthly);
            set
            {
                SetProperty(() => Monthly, value);
                BuildMonthlyExpression();
            }
        }

        public virtual int MonthDate
        {
            get => GetProperty(() => MonthDate);
            set
            {
                SetProperty(() => MonthDate, value);
                BuildMonthlyExpression();
            }
        }

        /// <summary>
        /// Maps a localized display name to a POSIX TZ string, whose offset counts hours west of
        /// UTC and whose optional rule gives daylight-time start and end;
        /// "CET-1CEST,M3.5.0/2,M10.5.0/3" is one hour ahead of UTC with daylight time from 02:00 on
        /// the last Sunday of March to 03:00 on the last Sunday of October. The initializer calls
        /// Add, so two resource names with identical text would throw when the view model is
        /// constructed.
        /// </summary>
        public virtual Dictionary<string, string> TimeZones { get; set; } = new()
        {
            { Resources.UTC_12_00_Baker_Island_Intl_Date_Line_West, "UTC12" },
            { Resources.UTC_11_00_Midway_Islands_Samoa_Niue, "UTC11" },
            { Resources.UTC_10_00_Cook_Islands, "UTC10" },
            { Resources.UTC_10_00_Hawaii, "HST10" },
            { Resources.UTC_10_00_Hawaii_Aleutian, "HAST10HADT,M3.2.0/2,M11.1.0/2" },
            { Resources.UTC_09_30_Marquesas_Islands, "UTC9:30" },
            { Resources.UTC_09_00_Gambier_Islands, "UTC9" },
            { Resources.UTC_09_00_Alaska, "AKST9AKDT,M3.2.0/2,M11.1.0/2" },
            { Resources.UTC_08_00_Pitcairn_Islands, "UTC8" },
            { Resources.UTC_08_00_Pacific_Time, "PST8PDT,M3.2.0/2,M11.1.0/2" },
            { Resources.UTC_07_00_Arizona, "UTC7" },
            { Resources.UTC_07_00_Mountain_Time, "MST7MDT,M3.2.0/2,M11.1.0/2" },
            { Resources.UTC_06_00_Belize_Costa_Rica_Easter_Island, "UTC6" },
            { Resources.UTC_06_00_Mexico, "CST6CDT,M4.1.0/2,M10.5.0/2" },
            { Resources.UTC_06_00_Central_Time, "CST6CDT,M3.2.0/2,M11.1.0/2" },
            { Resources.UTC_06_00_Saskatchewan, "CST6" },
            { Resources.UTC_05_00_Colombia_Panama, "UTC5" },
            { Resources.UTC_05_00_Eastern_Time, "EST5EDT,M3.2.0/2,M11.1.0/2" },
            { Resources.UTC_04_30_Venezuela, "VET4:30" },
            { Resources.UTC_04_00_Aruba_Bermuda_Guyana_Puerto_Rico, "UTC4" },
            { Resources.UTC_04_00_Bolivia, "BOT4" },
            { Resources.UTC_04_00_Atlantic_Time, "AST4ADT,M3.2.0/2,M11.1.0/2" },
            { Resources.UTC_04_00_Brazil_West_Amazonas, "AMT4" },
            { Resources.UTC_04_00_Brazil_West_Cuiaba, "AMT4AMST,M10.3.0/0,M2.3.0/0" },
            { Resources.UTC_03_30_Newfoundland, "NST3:30NDT,M3.2.0/0:01,M11.1.0/0:01" },
            { Resources.UTC_03_00_French_Guiana_Suriname, "UTC3" },
            { Resources.UTC_03_00_Greenland_Central_Godthab, "WGT3WGST,M3.5.6/22,M10.5.6/23" },
            { Resources.UTC_03_00_Brazil_East_Bahia, "BRT3" },
            { Resources.UTC_03_00_Brazil_East_Rio_de_Janeiro, "BRT3BRST,M10.3.0/0,M2.3.0/0" },
            { Resources.UTC_02_00_Mid_Atlantic, "UTC2" },
            { Resources.UTC_02_00_Brazil_Fernando_de_Noronha, "FNT2" },
            { Resources.UTC_01_00_Cape_Verde, "UTC1" },
            { Resources.UTC_01_00_Azores, "AZOT1AZOST,M3.5.0/0,M10.5.0/1" },
            { Resources.UTC_01_00_Greenland_East_Scoresbysund, "EGT1EGST,M3.5.0/0,M10.5.0/1" },
            { Resources.UTC_Coordinated_Universal_Time, "UTC0" },
            { Resources.UTC_England, "GMT0BST,M3.5.0/1,M10.5.0/2" },
            { Resources.UTC_01_00_Algeria_Angola_Nigeria, "UTC-1" },
            { Resources.UTC_01_00_France_Germany_Italy_Poland_Sweden, "CET-1CEST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_02_00_Congo_South_Africa, "UTC-2" },
            { Resources.UTC_02_00_Finland_Greece_Latvia_Turkey_Ukraine, "EET-2EEST,M3.5.0/3,M10.5.0/4" },
            { Resources.UTC_02_00_Russia_Zone_1_Kaliningrad, "EET-2EEST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_03_00_Iraq_Kuwait, "UTC-3" },
            { Resources.UTC_03_00_Jordan, "EET-3EEST,M3.5.5/0,M10.5.5/1" },
            { Resources.UTC_03_00_Russia_Zone_2_Moscow, "MSK-3MSD,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_03_30_Iran, "IRST-3:30" },
            { Resources.UTC_04_00_Gulf_States_UAE, "UTC-4" },
            { Resources.UTC_04_00_Armenia, "AMT-4AMST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_04_00_Russia_Zone_3_Samara, "SAMT-4SAMST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_04_30_Afghanistan, "AFT-4:30" },
            { Resources.UTC_05_00_Maldives_Pakistan, "UTC-5" },
            { Resources.UTC_05_00_Russia_Zone_4_Yekaterinburg, "YEKT-5YEKST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_05_30_Bombay_Calcutta_Madras_New_Delhi_Sri_Lanka, "UTC-5:30" },
            { Resources.UTC_05_45_Nepal, "NPT-5:45" },
            { Resources.UTC_06_00_Bangladesh_Bhutan, "UTC-6" },
            { Resources.UTC_06_00_Russia_Zone_5_Novosibirsk, "NOVT-6NOVST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_06_30_Cocos_Islands_Myanmar, "UTC-6:30" },
            { Resources.UTC_07_00_Indonesia_West_Sumatra_Thailand_Vietnam, "UTC-7" },
            { Resources.UTC_07_00_Russia_Zone_6_Krasnoyarsk, "KRAT-7KRAST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_08_00_Indonesia_Central_Bali_Malaysia_Singapore, "UTC-8" },
            { Resources.UTC_08_00_China_Hong_Kong_Mongolia_Taiwan, "CST-8" },
            { Resources.UTC_08_00_Australia_Western_Western_Australia, "AWST-8" },
            { Resources.UTC_08_00_Russia_Zone_7_Irkutsk, "IRKT-8IRKST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_09_00_Indonesia_East_Papua_Japan_Korea, "UTC-9" },
            { Resources.UTC_09_00_Russia_Zone_8_Yakutsk, "YAKT-9YAKST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_09_30_Australia_Central_Northern_Territory, "ACST-9:30" },
            { Resources.UTC_09_30_Australia_Central_South_Australia, "ACST-9:30ACDT,M10.1.0/2,M4.1.0/3" },
            { Resources.UTC_10_00_Guam_Micronesia_West_Papua_New_Guinea, "UTC-10" },
            { Resources.UTC_10_00_Russia_Zone_9_Vladivostok, "VLAT-10VLAST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_10_00_Australia_Eastern_New_South_Wales, "AEST-10AEDT,M10.1.0/2,M4.1.0/3" },
            { Resources.UTC_10_00_Australia_Eastern_Queensland, "AEST-10" },
            { Resources.UTC_10_30_Lord_Howe_Island, "LHST-10:30LHDT-11,M10.1.0/2,M4.1.0/2" },
            { Resources.UTC_11_00_Micronesia_West_Solomon_Islands_Vanuatu, "UTC-11" },
            { Resources.UTC_11_00_Russia_Zone_10_Magadan, "MAGT-11MAGST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_11_30_Norfolk_Island, "NFT-11:30" },
            { Resources.UTC_12_00_Fiji_Marshall_Islands_Intl_Date_Line_East, "UTC-12" },
            { Resources.UTC_12_00_Russia_Zone_11_Kamchatka, "PETT-12PETST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_12_00_New_Zealand, "NZST-12NZDT,M9.5.0/2,M4.1.0/3" },
            { Resources.UTC_12_45_Chatham_Island, "CHAST-12:45CHADT,M9.5.0/2,M4.1.0/3" },
            { Resources.UTC_13_00_Tonga_Phoenix_Islands, "UTC+13" },
            { Resources.UTC_14_00_Christmas_Island, "UTC+14" }
        };

        public ScheduledReportViewModel(CronJobInfo item) : base(item)
        {
        }

        /// <summary>
        /// Builds the view model through the DevExpress POCO factory so virtual properties get
        /// notifying overrides, then sets Folder on that proxy; the returned task is already
        /// complete.
        /// </summary>
        public static Task<ScheduledReportViewModel> Create(FolderInfo folder, CronJobInfo cronJob)
        {
            var vm = ViewModelSource.Create(() => new ScheduledReportViewModel(cronJob));
            vm.Folder = folder;
            return Task.FromResult(vm);
        }

        protected override Task Initialize()
        {
            // Must exist before LoadCronJob, because the Daily, Weekly, Monthly and MonthDate
            // setters it triggers write into CronJobExpression at once.
            CronJobExpression = new CronExpressionViewModel
            {
                DayOfMonth = "*",
                Minutes = "*",
                DayOfWeek = "*",
                Hours = "*",
                Month = "*"
            };
            LoadCronJob();
            return Task.CompletedTask;
        }

        public void BuildCronJobTime()
        {
            if (CronJobTime != null)
            {
                // Writes unpadded numbers, so 09:05 becomes Hours "9" and Minutes "5";
                // ParseJobTime reads them back with int.TryParse.
                CronJobExpression.Hours = CronJobTime.Value.Hour.ToString();
                CronJobExpression.Minutes = CronJobTime.Value.Minute.ToString();
            }
        }

        public void ParseCronExpression()
        {
            // Splits on single spaces: fields past the fifth are ignored, missing trailing fields
            // keep their current values, and a doubled space yields an empty field that shifts the
            // rest. "30 6 1 * *" gives Minutes "30", Hours "6", DayOfMonth "1" and wildcards for
            // Month and DayOfWeek; a null schedule changes nothing.
            var tempParams = Item.CronSchedule?.Split(' ');
            if (tempParams != null)
            {
                for (var i = 0; i < tempParams.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            CronJobExpression.Minutes = tempParams[0];
                            break;
                        case 1:
                            CronJobExpression.Hours = tempParams[1];
                            break;
                        case 2:
                            CronJobExpression.DayOfMonth = tempParams[2];
                            break;
                        case 3:
                            CronJobExpression.Month = tempParams[3];
                            break;
                        case 4:
                            CronJobExpression.DayOfWeek = tempParams[4];
                            break;
                    }
                }
            }
        }

        public DateTime? ParseJobTime()
        {
            if (int.TryParse(CronJobExpression.Hours, out var hours) && int.TryParse(CronJobExpression.Minutes, out var minutes))
            {
                return new DateTime(1, 1, 1, hours, minutes, 0);
            }
            return null;
        }

        /// <summary>
        /// Parses the job pattern.
        /// </summary>
        public void ParseJobPattern()
        {
            // The first matching pattern returns; each assignment below runs a setter that
            // rebuilds the expression in canonical form. The "1" check precedes the specific-date
            // test, which would otherwise treat it as date 1.
            if (CronJobExpression.DayOfMonth.Equals("L") && CronJobExpression.DayOfWeek.Equals("*") && CronJobExpression.Month.Equals("*"))
            {
                RecurrencePatternType = 2;
                MonthlyPattern = 1;
                return;
            }
            if (CronJobExpression.DayOfMonth.Equals("1") && CronJobExpression.DayOfWeek.Equals("*") && CronJobExpression.Month.Equals("*"))
            {
                RecurrencePatternType = 2;
                MonthlyPattern = 0;
                return;
            }
            if (CronJobExpression.DayOfMonth.Contains("/") && CronJobExpression.DayOfWeek.Equals("*") && CronJobExpression.Month.Equals("*"))
            {
                int.TryParse(CronJobExpression.DayOfMonth.TrimStart('/'), out var days);
                if (days != 0)
                {
                    Daily = days;
                    RecurrencePatternType = 1;
                    return;
                }
            }
            // Needs a DayOfWeek without "*" and an interval of one to four whole weeks, so "/14"
            // gives Weekly 2 while "/10" or "/35" falls through.
            if (CronJobExpression.DayOfMonth.Contains("/") && !CronJobExpression.DayOfWeek.Contains("*") && CronJobExpression.Month.Equals("*"))
            {
                int.TryParse(CronJobExpression.DayOfMonth.TrimStart('/'), out var weeks);
                if (weeks != 0 && weeks % 7 == 0 && (weeks / 7) <= 4)
                {
                    Weekly = weeks / 7;
                    RecurrencePatternType = 1;
                    return;
                }
            }
            if (CronJobExpression.Month.StartsWith("*/") && CronJobExpression.DayOfWeek.Equals("*") && CronJobExpression.DayOfMonth.Equals("*"))
            {
                int.TryParse(CronJobExpression.Month.Replace("*/",""), out var months);
                if (months != 0)
                {
                    RecurrencePatternType = 2;
                    MonthlyPattern = 2;
                    Monthly = months;
                    return;
                }
            }
            // Accepts a bare day number with no list, range or wildcard, so "15" gives MonthDate
            // 15; text like "/5" parses to 0 and is left for the custom path.
            if (CronJobExpression.DayOfMonth.IndexOfAny(new [] { ',', '-', '*'}) == -1 && CronJobExpression.DayOfWeek.Contains("*") && CronJobExpression.Month.Equals("*"))
            {
                int.TryParse(CronJobExpression.DayOfMonth, out var dates);
                if (dates != 0)
                {
                    RecurrencePatternType = 2;
                    MonthlyPattern = 3;
                    MonthDate = dates;
                    return;
                }
            }
            // Only ever set to true here; LoadCronJob already set it from the time, so a matched
            // pattern with no readable time still counts as custom.
            UseCustomExpression =  true;
        }

        public void BuildDailyExpression()
        {
            // Also resets Month and DayOfWeek, so Daily = 3 yields "/3" with wildcards in the
            // other two.
            CronJobExpression.DayOfMonth = $"/{Daily}";
            CronJobExpression.Month = "*";
            CronJobExpression.DayOfWeek = "*";
        }

        public void BuildWeeklyExpression()
        {
            // Leaves Month and DayOfWeek as they are, unlike the daily rebuild.
            CronJobExpression.DayOfMonth = $"/{Weekly*7}";
        }

        public void BuildMonthlyExpression()
        {
            // Only one MonthlyPattern value can match; patterns 2 and 3 take their number from
            // Monthly or MonthDate as currently set.
            if (MonthlyPattern == 0)
            {
                CronJobExpression.DayOfMonth = "1";
                CronJobExpression.Month = "*";
                CronJobExpression.DayOfWeek = "*";
            }
            if (MonthlyPattern == 1)
            {
                CronJobExpression.DayOfMonth = "L";
                CronJobExpression.Month = "*";
                CronJobExpression.DayOfWeek = "*";
            }
            if (MonthlyPattern == 2)
            {
                CronJobExpression.DayOfWeek = "*";
                CronJobExpression.Month = $"*/{Monthly}";
                CronJobExpression.DayOfMonth = "*";
            }
            if (MonthlyPattern == 3)
            {
                CronJobExpression.DayOfWeek = "*";
                CronJobExpression.DayOfMonth = $"{MonthDate}";
                CronJobExpression.Month = "*";
            }
        }

        public void LoadCronJob()
        {
            // These setters run before parsing and leave DayOfMonth "/7", Month "*" and DayOfWeek
            // "*"; ParseCronExpression then overwrites whichever fields the stored schedule
            // supplies.
            MonthDate = 1;
            Monthly = 1;
            Daily = 1;
            Weekly = 1;
            ParseCronExpression();
            // The round trip through ParseJobTime and the CronJobTime setter normalizes Hours and
            // Minutes, so "05" becomes "5"; a null time marks the schedule as custom.
            CronJobTime = ParseJobTime();
            UseCustomExpression = CronJobTime == null;
            ParseJobPattern();
        }

    }
}
