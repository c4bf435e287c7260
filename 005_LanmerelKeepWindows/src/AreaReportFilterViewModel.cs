/*
 * Builds the filter model behind the area report dialog. The constructor decides whether the
 * include-child-folders option is offered. It also sets up the schedule editor, either with a new
 * every-day cron expression at the current time or from an existing job. Create builds the model
 * through ViewModelSource rather than calling the constructor directly. RunReport opens the report
 * as a document through the messenger, while Export loads the data itself through AreaReportLogic
 * and hands it straight to an export routine. SetScheduledReportData and LoadScheduledReportData
 * copy SpanScope and HidePersonDetails into and out of a LocalMetadata item.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Wrapper;
using Reports.ReportLogic;
using System;
using System.Threading.Tasks;
using System.Windows;
using Lanmerel.Keep.WebApi.Model;
using System.Linq;
using DevExpress.Mvvm;
using System.Collections.Generic;

namespace Lanmerel.Keep.Windows
{
    public class AreaReportFilterViewModel : BaseReportFilterViewModel<LocalMetadata, PeopleReportFilterView>
    {
        public virtual bool IsSaved { get; set; } = false;
        public AreaReportFilterViewModel(LocalMetadata reportItem, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
        {
            Folder = folder;
            ReportItem = reportItem;

            CanSchedule = false;

            // When no job is given, Job?.Key is null and adds nothing, so the key is the folder
            // key alone; an existing job appends its own key.
            Key = folder.Key + Job?.Key;

            // Only a passed-in job that already has a key counts as saved.
            IsSaved = Job?.Key != null;

            if (showSpanScope)
            {
                // The span option appears only for an enterprise instance whose key equals the
                // target of its "InstanceScope" link. SingleOrDefault throws if the folder has
                // more than one such link.
                if (folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(Folder) && folder.Key == folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectKey)
                {
                    ShowSpanScope = true;
                    SpanScope = true;
                }
            }

            if (Job == null)
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                // A new schedule runs every day at the hour and minute the dialog was opened. The
                // DateTime carries that same time of day on 1 January of year 1.
                ScheduledReportItemViewModel.LoadScheduledReport(true, null, person, new CronExpressionViewModel()
                {
                    DayOfMonth = $"*/1",
                    Month = "*",
                    DayOfWeek = "*",
                    Hours = $"{DateTime.Now.Hour}",
                    Minutes = $"{DateTime.Now.Minute}"
                },
                new DateTime(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 0));
            }
            else
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null);
            }
            SetCaption($"{Resources.New} {Resources.Area_Report}");
        }
        /// <summary>
        /// The returned task is already complete. Folder is assigned again on the created instance
        /// after the constructor has set it.
        /// </summary>
        public static Task<AreaReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, LocalMetadata item, bool showSpanScope = false, CronJobInfo job = null)
        {
            AreaReportFilterViewModel viewModel = ViewModelSource.Create(() => new AreaReportFilterViewModel(item, showSpanScope, folder, person, job));
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }
        /// <summary>
        /// No job definition is built for this report type; the result is always null.
        /// </summary>
        public async override Task<JobDefinitionInfo> GetJobDefinition()
        {
            await Task.CompletedTask;
            return null;
        }
        /// <summary>
        /// The only check is that a scheduled report has a non-blank name. Error is set and
        /// validation raised before failure is reported.
        /// </summary>
        public override bool HasErrors()
        {
            if (IsScheduledReport && string.IsNullOrWhiteSpace(ScheduledReportItemViewModel.CommonName))
            {
                Error = true;
                ErrorEvent.DoValidate();
                return true;
            }

            return false;
        }
        public override void LoadScheduledReportData()
        {
            LocalMetadata metadata = ReportItem;
            if (metadata != null)
            {
                SpanScope = metadata.IncludeChildFolders;
                HidePersonDetails = metadata.HidePersonalInfo;
            }
        }
        public override void RunReport()
        {
            // The document key is the empty Guid followed by the folder key. The factory passes a
            // new GenericInfo and the schedule name as the report title.
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = $"{Guid.Empty}{Folder.Key}",
                ViewModelFactory = async () => await AreaReportViewModel.Create(Folder, new GenericInfo(), ReportItem, ScheduledReportItemViewModel.CommonName)
            });
        }
        public override void SetScheduledReportData()
        {
            // ReportItem is replaced by a new item built from the current options rather than
            // edited in place, and JobDefinition is cleared.
            ReportItem = new LocalMetadata("AreaReport")
            {
                IncludeChildFolders = SpanScope,
                HidePersonalInfo = HidePersonDetails
            };

            JobDefinition = null;
            IsSaved = true;
        }
        protected async override Task Initialize()
        {
            CustomForms = await GlobalContext.LoadCustomForms(Folder);

            // Saved options and recipients are restored only when there is a report item and the
            // cron job already has a key.
            if (ReportItem != null && ScheduledReportItemViewModel.CronJob.Key != null)
            {
                LoadScheduledReportData();

                await ScheduledReportItemViewModel.LoadRecipients();
            }
        }
        public override async Task Export()
        {
            try
            {
                Exporting = true;
                // A separate Client is built from the global client's address and token. The
                // report parameters get empty strings for their last two values.
                AreaReportLogic areaReportLogic = new AreaReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), "KeepObjects", Folder);
                List<object> reportData = await areaReportLogic.LoadData(areaReportLogic.CreateAreaReportPerams(HidePersonDetails, SpanScope, "", ""));
                // The file name falls back to the default area report title when ReportName is
                // null.
                await GlobalContext.UnLoadedExport(reportData, $"{ReportName ?? Resources.Area_Report}");
                Exporting = false;
            }
            catch (Exception ex)
            {
                Exporting = false;
                // Exporting is reset on this path too, so the busy state never stays set after a
                // failure.
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, "AreaReportFilterViewModel", "Export"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
