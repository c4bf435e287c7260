using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The schedule part of a report filter: the cron job's name, its expression and time, and the people it is sent to.
    /// </summary>
    public class ScheduledReportItemViewModel : ViewModel
    {
        public string CommonName
        {
            get => GetProperty(() => CommonName);
            set => SetProperty(() => CommonName, value);
        }

        public CronJobInfo CronJob
        {
            get => GetProperty(() => CronJob);
            set => SetProperty(() => CronJob, value);
        }

        public CronExpressionViewModel CronJobExpression
        {
            get => GetProperty(() => CronJobExpression);
            set => SetProperty(() => CronJobExpression, value);
        }

        public DateTime? CronJobTime
        {
            get => GetProperty(() => CronJobTime);
            set
            {
                SetProperty(() => CronJobTime, value);
                if (value != null && CronJobExpression != null)
                {
                    CronJobExpression.Hours = value.Value.Hour.ToString();
                    CronJobExpression.Minutes = value.Value.Minute.ToString();
                }
            }
        }

        public bool IsEnabled
        {
            get => GetProperty(() => IsEnabled);
            set => SetProperty(() => IsEnabled, value);
        }

        public ObservableCollection<PeopleListItemViewModel> Recipients { get; set; } = new ObservableCollection<PeopleListItemViewModel>();

        public void LoadScheduledReport(bool isNew, CronJobInfo cronJob, PersonInfo person = null, CronExpressionViewModel cron = null, DateTime? start = null)
        {
            if (isNew || cronJob == null)
            {
                CronJob = new CronJobInfo { IsEnabled = true, TimeZone = TimeZoneInfo.Local.Id };
                CronJobExpression = cron ?? new CronExpressionViewModel { Minutes = "*", Hours = "*", DayOfMonth = "*", Month = "*", DayOfWeek = "*" };
                CronJobTime = start;
                IsEnabled = true;
                if (person != null)
                {
                    Recipients.Add(new PeopleListItemViewModel(person));
                }
                return;
            }

            CronJob = cronJob;
            CommonName = cronJob.CommonName;
            IsEnabled = cronJob.IsEnabled;
            var parts = cronJob.CronSchedule?.Split(' ') ?? new string[0];
            CronJobExpression = new CronExpressionViewModel
            {
                Minutes = parts.Length > 0 ? parts[0] : "*",
                Hours = parts.Length > 1 ? parts[1] : "*",
                DayOfMonth = parts.Length > 2 ? parts[2] : "*",
                Month = parts.Length > 3 ? parts[3] : "*",
                DayOfWeek = parts.Length > 4 ? parts[4] : "*"
            };
            if (int.TryParse(CronJobExpression.Hours, out var hours) && int.TryParse(CronJobExpression.Minutes, out var minutes))
            {
                CronJobTime = new DateTime(1, 1, 1, hours, minutes, 0);
            }
        }

        public async Task LoadRecipients()
        {
            Recipients.Clear();
            var keys = CronJob?.ObjectLinks?.Where(x => x.Relation == "Recipient").Select(x => x.LinkedObjectKey).ToArray();
            if (keys == null || keys.Length == 0)
            {
                return;
            }

            foreach (var person in (await GlobalContext.Client.GetByIdsAsync(keys)).OfType<PersonInfo>())
            {
                Recipients.Add(new PeopleListItemViewModel(person));
            }
        }

        public CronJobInfo BuildCronJob()
        {
            UpdateCronJob();
            return CronJob;
        }

        public void UpdateCronJob()
        {
            CronJob ??= new CronJobInfo();
            CronJob.CommonName = CommonName;
            CronJob.IsEnabled = IsEnabled;
            CronJob.CronSchedule = CronJobExpression == null ? CronJob.CronSchedule :
                string.Join(" ", CronJobExpression.Minutes, CronJobExpression.Hours, CronJobExpression.DayOfMonth, CronJobExpression.Month, CronJobExpression.DayOfWeek);
        }
    }
}
