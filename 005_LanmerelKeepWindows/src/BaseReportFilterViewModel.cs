using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.XtraEditors.DXErrorProvider;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
    public abstract class BaseReportFilterViewModel<TData, TView> : PanelViewModel where TData : JobMetadataBase, new() where TView : UserControl, new() {
        public BaseReportFilterViewModel()
        {
            TargetName = DocumentHostKey;
            CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
        }

        public List<JobDefinitionInfo> JobDefinitions { get; set; } = new List<JobDefinitionInfo>();

        public virtual string TimeSpan { get; set; } = "1h";

        public virtual ObservableCollection<CustomFormItemViewModel> CustomForms { get; set; } = new ObservableCollection<CustomFormItemViewModel>();

        public virtual ObservableCollection<CustomFormPropertyModel> CustomFormProperties { get; set; } = new ObservableCollection<CustomFormPropertyModel>();

        protected TData ReportItem { get; set; }

        protected TView ReportFilterView { get; set; }

        protected string ReportName { get; set; }

        public JobDefinitionInfo JobDefinition { get; set; }

        public virtual bool IsScheduledReport { get => GetProperty(() => IsScheduledReport); set => SetProperty(() => IsScheduledReport, value); }

        public virtual bool Exporting { get => GetProperty(() => Exporting); set =>SetProperty(() => Exporting, value); }

        public virtual bool CanSave { get => GetProperty(() => CanSave); set => SetProperty(()=> CanSave, value); }

        public virtual bool CanSchedule { get => GetProperty(() => CanSchedule); set => SetProperty(() => CanSchedule, value); }

        public virtual bool IsScheduled { get => GetProperty(() => IsScheduled); set => SetProperty(() => IsScheduled, value); }

        public virtual bool CanDelete { get => !string.IsNullOrEmpty(ScheduledReportItemViewModel?.CronJob?.Key); }

        public virtual bool Error { get => GetProperty(() => Error); set => SetProperty(() => Error, value); }

        public TextEdit ErrorEvent { get; set; }

        public virtual bool ShowSpanScope { get; set; }

        public virtual bool SpanScope { get; set; }

        public virtual bool HidePersonDetails { get; set; }

        public virtual ScheduledReportItemViewModel ScheduledReportItemViewModel { get; set; }

        public virtual DateTimeFilterType DateTimeFilterType { get; set; }

        public string Title { get { if (IsScheduledReport) { return Windows.Properties.Resources.Schedule_Report; } return Windows.Properties.Resources.Generate_Report; } }

        public PromptButtons ButtonResult { get; set; }

        public ImageSource Icon
        {
            get
            {
                if(IsScheduledReport)
                {
                    return DXImageHelper.GetImageSource("/Images/Business Objects/BOScheduler_16x16.png");
                }
                else
                {
                    return GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/lightning.png")).ToBitmapImage();
                }
            }
        }

        public virtual DateTimeFilterType CustomFormDateTimeFilterType { get; set; }

        public virtual string TimeSpanCustomForms { get; set; }

        public virtual bool IsCustomFormSelected { get; set; }

        public virtual string CustomFormKey { get => GetProperty(() => CustomFormKey); set => SetProperty(() => CustomFormKey, value); }

        public virtual CustomFormItemViewModel CustomForm { get; set; }

        public virtual CustomFormPropertyModel CustomFormProperty { get; set; }

        public virtual DateTime? CustomFormPropertyStartDate { get; set; }

        public virtual DateTime? CustomFormPropertyEndDate { get; set; }

        public abstract bool HasErrors();

        public abstract void RunReport();

        public void RunTask()
        {
            bool hasErrors = HasErrors();

            if (!hasErrors)
            {
                if (ReportItem != null)
                {
                    SetScheduledReportData();

                }

                RunReport();
            }
        }

        public bool ValidateName()
        {
            if (string.IsNullOrWhiteSpace(ScheduledReportItemViewModel.CommonName))
            {
                Error = true;
                ErrorEvent?.DoValidate();
                return true;
            }

            return false;
        }

        public virtual void ValidateName(ValidationEventArgs e)
        {
            if (e != null)
            {
                if (e.Value == null)
                {
                    if (Error)
                    {
                        e.ErrorType = ErrorType.Default;
                        e.IsValid = false;
                        e.ErrorContent = Windows.Properties.Resources.Please_enter_a_display_name;
                        e.Handled = true;
                    }
                }
                else
                {
                    e.IsValid = true;
                }
            }
        }

        public async Task SaveReport(bool cancel)
        {
            var result = ValidateName();

            if (!result && !HasErrors())
            {
                if (ScheduledReportItemViewModel.CronJob.Key != null)
                {
                    await UpdateTask();

                }
                else
                {
                    await Schedule();
                }

                if(cancel == true)
                {
                    Close();
                }
                else
                {
                    RunTask();
                }
            }

            RaisePropertyChanged("CanDelete");
        }

        public async Task Schedule()
        {
            if (ReportItem != null)
            {
                SetScheduledReportData();
            }

            try
            {
                JobDefinition = await GetJobDefinition();

                if (JobDefinition != null)
                {
                    ScheduledReportItemViewModel.CronJob = await GlobalContext.Client.AddCronJobAsync((InstanceInfo)Folder, ScheduledReportItemViewModel.BuildCronJob());
                    
                    var userPerson = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser);
                    await GlobalContext.Client.AssignConnectedObjectAsync(ScheduledReportItemViewModel.CronJob, JobDefinition, "JobDefinition", true, ReportItem);

                    foreach (var recipient in ScheduledReportItemViewModel.Recipients.Where(x => x.Key != userPerson?.Key))
                    {
                        await GlobalContext.Client.AssignConnectedObjectAsync(ScheduledReportItemViewModel.CronJob, recipient.Item, "Recipient", false, null);
                    }
                }
                else
                {
                    ScheduledReportItemViewModel.CronJob = await GlobalContext.Client.AddCronJobAsync((InstanceInfo)Folder, ScheduledReportItemViewModel.BuildCronJob());
                    await GlobalContext.Client.AssignConnectedObjectAsync(ScheduledReportItemViewModel.CronJob, Folder, "SavedReport", true, ReportItem);
                }

                Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(CronJobInfo) });

                if(ScheduledReportItemViewModel.CronJob.IsEnabled)
                {
                    DXMessageBox.Show(string.Format("{0} {1}\n{2} {3}\n{4} {5}", Windows.Properties.Resources.Scheduled_Task_Saved_at, DateTime.Now, Windows.Properties.Resources.Task_runs, ScheduledReportItemViewModel.CronJob.CronScheduleDescription, Windows.Properties.Resources.Task_Next_Runs_on, ScheduledReportItemViewModel.CronJob.NextRunOn?.ToLocalTime()), Windows.Properties.Resources.Report_Scheduled, MessageBoxButton.OK, MessageBoxImage.Information);
                    Close();
                }
            }
            catch (Exception e)
            {
                GlobalContext.DisplayError(nameof(ReportFilterViewModel), nameof(Schedule), e);
            }
        }

        public async Task<bool> UpdateTask(bool testRun = false)
        {
            if (ReportItem != null)
            {
                SetScheduledReportData();
            }

            try
            {
                JobDefinition = await GetJobDefinition();

                if (JobDefinition != null)
                {
                    ScheduledReportItemViewModel.UpdateCronJob();

                    await GlobalContext.Client.UpdateCronJobAsync(ScheduledReportItemViewModel.CronJob);

                    var recipientsToRemove = ScheduledReportItemViewModel.CronJob.ObjectLinks.Where(x => x.Relation == "Recipient" && ScheduledReportItemViewModel.Recipients.All(y => y.Item.Key != x.LinkedObjectKey)).Select(z => z.LinkedObjectKey).ToArray();
                    var addRecipient = ScheduledReportItemViewModel.Recipients.Where(x => ScheduledReportItemViewModel.CronJob.ObjectLinks.Any(y => y.Relation == "Recipient" && y.LinkedObjectKey == x.Item.Key) == false).ToArray();

                    if (recipientsToRemove.Any())
                    {
                        (await GlobalContext.Client.GetByIdsAsync(recipientsToRemove)).OfType<PersonInfo>().ForEach(async x => await GlobalContext.Client.RemoveConnectedObjectAsync(ScheduledReportItemViewModel.CronJob, x, "Recipient"));
                    }

                    if(addRecipient.Any())
                    {
                        addRecipient.ForEach(async x => await GlobalContext.Client.AssignConnectedObjectAsync(ScheduledReportItemViewModel.CronJob, x.Item, "Recipient", false, null));
                    }

                    await GlobalContext.Client.AssignConnectedObjectAsync(ScheduledReportItemViewModel.CronJob, JobDefinition, "JobDefinition", true, ReportItem);

                    if(testRun)
                    {
                        await GlobalContext.Client.SetNextCronJobRunAsync(ScheduledReportItemViewModel.CronJob);

                        DXMessageBox.Show(ScheduledReportItemViewModel.CronJob.CommonName + " " + Windows.Properties.Resources.Report_Started, Windows.Properties.Resources.Report_Scheduled, MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(CronJobInfo) });
                }
                else
                {
                    ScheduledReportItemViewModel.UpdateCronJob();

                    await GlobalContext.Client.UpdateCronJobAsync(ScheduledReportItemViewModel.CronJob);

                    await GlobalContext.Client.AssignConnectedObjectAsync(ScheduledReportItemViewModel.CronJob, Folder, "SavedReport", true, ReportItem);

                    SetCaption(ScheduledReportItemViewModel.CronJob.CommonName);

                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(CronJobInfo) });
                }

                return true;
            }
            catch (Exception e)
            {
                GlobalContext.DisplayError(nameof(ReportFilterViewModel), nameof(UpdateTask), e);
                Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(CronJobInfo) });
                return false;
            }
        }

        public async Task DeleteTask()
        {
            try
            {
                await GlobalContext.Client.DeleteCronJobAsync(ScheduledReportItemViewModel.CronJob);

                Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(CronJobInfo) });
                ButtonResult = PromptButtons.Ok;
                Close();
            }
            catch (Exception e)
            {
                GlobalContext.DisplayError(nameof(ReportFilterViewModel), nameof(Schedule), e);
            }
        }

        public abstract void SetScheduledReportData();

        public abstract void LoadScheduledReportData();

        public abstract Task<JobDefinitionInfo> GetJobDefinition();

        public abstract Task Export();

        public void CloseReport()
        {
            Close();
        }

        public void SetCaption(string caption)
        {
            Caption = ScheduledReportItemViewModel?.CronJob?.CommonName ?? caption;
        }
    }
}
