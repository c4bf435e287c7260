/*
 * Lists the scheduled jobs of one folder. Create builds the panel and sets its Folder. Initialize
 * then runs LoadData, which fetches the folder's cron jobs and job definitions, pairs each job
 * with the definition its JobDefinition link points to, and rebuilds ItemsCollection. Each item
 * also gets a description taken from the metadata of its SavedReport link and a category text from
 * GetType. Later RefreshRequired messages for this folder and for CronJobInfo run LoadData again.
 */
using System.Threading.Tasks;
using System;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System.Collections.Generic;
using DevExpress.Mvvm;
using System.Linq;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    public class ScheduledReportListViewModel : ListViewModel<ScheduledReportListItemViewModel>
    {

        public ScheduledReportListViewModel()
        {
            // The handler reads Folder only when a message arrives, so it depends on Create having
            // set Folder first. Only refreshes aimed at this folder and at cron jobs reload the
            // list.
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(CronJobInfo)){
                    await LoadData();
                }
            });
        }
        public static Task<ScheduledReportListViewModel> Create(FolderInfo folder)
        {
            // ViewModelSource.Create builds the DevExpress POCO view model. Folder is set
            // afterwards, and the finished panel is returned as a completed task so the factory
            // fits asynchronous call sites.
            var panel = ViewModelSource.Create<ScheduledReportListViewModel>(() => new ScheduledReportListViewModel
            {
                Caption = Properties.Resources.Reports,
                CaptionImage = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("/Images/Business Objects/BOScheduler_16x16.png")

            });
            panel.Folder = folder;
            return Task.FromResult(panel);
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                // A failure on the first load is shown with the text that HandleException returns,
                // and the panel is then closed instead of being left empty.
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ScheduledReportListViewModel), nameof(Initialize)),
                        Properties.Resources.Error, System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Error);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                // The folder is cast to InstanceInfo for both requests, and the two requests run
                // one after the other.
                List<CronJobInfo> scheduledReports = (await GlobalContext.Client.GetCronJobsAsync((InstanceInfo)Folder)).ToList();
                var jobDefinitions = await GlobalContext.Client.GetJobDefinitionsAsync((InstanceInfo)Folder);

                // Each job is paired with the key from its first JobDefinition link, or with null
                // when it has no such link.
                var scheduledReportDefinitions = scheduledReports?.Select(x => new Tuple<CronJobInfo, string>(x, x.ObjectLinks.FirstOrDefault(y => y.Relation == "JobDefinition")?.LinkedObjectKey));

                ItemsCollection.Clear();
                // SingleOrDefault gives null when no definition has the key. It throws when two
                // definitions share the key or when a job has more than one SavedReport link, and
                // the catch below then handles the error.
                ItemsCollection.AddRange(scheduledReportDefinitions.Select(x => new ScheduledReportListItemViewModel(x.Item1, jobDefinitions.SingleOrDefault(y => y.Key == x.Item2), GetAlternativeDescription(x.Item1.ObjectLinks.SingleOrDefault(z => z.Relation == "SavedReport")), GetType(x.Item1))));
            }
            catch (Exception ex)
            {
                // Before initialization the error is rethrown so Initialize can show it and close
                // the panel. Afterwards, as on a refresh, the error is only passed to
                // HandleException and the panel stays open.
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(ScheduledReportListViewModel), nameof(LoadData));
            }
        }
        #region Help Methods
        /// <summary>
        /// Maps the Type field of the link's metadata, decoded from BSON as LocalMetadata, to a
        /// localized report name. For example, "AreaReport" gives the Area_Report resource. A null
        /// link or a type not listed here gives an empty string.
        /// </summary>
        public string GetAlternativeDescription (ObjectLinkItem metadata)
        {
            var LM = metadata?.MetaDataBson.FromBson<LocalMetadata>();

            if (LM != null)
            {
                if (LM.Type == "InputReport")
                {
                    return Properties.Resources.Input_Summary_Report;
                }
                else if (LM.Type == "PeopleForAccessLevel")
                {
                    return Properties.Resources.Show_All_People_For_Selected_Access_Level;
                }
                else if (LM.Type == "AllAssignedCards")
                {
                    return Properties.Resources.All_Assigned_Cards_Report;
                }
                else if (LM.Type == "AreaReport")
                {
                    return Properties.Resources.Area_Report;
                }
                else if (LM.Type == "VARLicenseReport")
                {
                    return Properties.Resources.VAR_License_Report;
                }
                else if (LM.Type == "OutputReport")
                {
                    return Properties.Resources.Output_Summary_Report;
                }
                else if (LM.Type == "ReaderReport")
                {
                    return Properties.Resources.Reader_Summary_Report;
                }
                else if (LM.Type == "AccessRightsPeople")
                {
                    return Properties.Resources.Access_Rights_for_Person_Report;
                }
                else if (LM.Type == "CardholderTardiness")
                {
                    return Properties.Resources.Cardholder_Tardiness_Report;
                }
                else if (LM.Type == "ContactTracing")
                {
                    return Properties.Resources.Contact_Tracing_Report;
                }
                else if (LM.Type == "AccessRightsReader")
                {
                    return Properties.Resources.Access_Rights_for_Reader_Report;
                }
                else if (LM.Type == "CardholderAttendance")
                {
                    return Properties.Resources.Cardholder_Attendance_Report;
                }
                else if (LM.Type == "AllUsersByGroupReport")
                {
                    return Properties.Resources.All_Users_By_Group_Report;
                }
            }
            return "";
        }

        /// <summary>
        /// Chooses the category from the job's links. A JobDefinition link whose CommonName
        /// contains "Report" (case-sensitive) makes the job a Scheduled_Report. Failing that, a
        /// SavedReport link makes it a Report, and a job with neither is a Scheduled_Task. For
        /// example, a job linked to a definition named "Backup" and to a saved report is a Report.
        /// </summary>
        public string GetType(CronJobInfo cronjob)
        {
                if (!cronjob.ObjectLinks.Any(y => (y.CommonName.Contains("Report") && y.Relation == "JobDefinition")))
                {
                    if (!cronjob.ObjectLinks.Any(y => y.Relation == "SavedReport"))
                    {
                        return Properties.Resources.Scheduled_Task;
                    }
                    else
                    {
                        return Properties.Resources.Report;
                    }
                }
                else
                {
                    return Properties.Resources.Scheduled_Report;
                }
        }
        #endregion
        #region Add Commands
        /// <summary>
        /// Waits until the add-report dialog for this folder has finished.
        /// </summary>
        public async Task AddReport()
        {
            await AddReportViewModel.ShowDialog(Folder);
        }
        #endregion
    }
}
