/*
 * Opens report panels or runs report exports for a cron job attached to the behavior's object,
 * depending on which handler is called. Each handler first makes sure the behavior has its
 * containing folder, loading it once from the object's folder link and storing it on the behavior
 * so later handlers reuse it. It then reads the job's "JobDefinition" link and deserializes that
 * link's BSON metadata into the report's metadata type. Panel handlers send a ShowDocumentRequest
 * through the default messenger with a factory for the panel's view model. Export handlers pass
 * the job, folder, a report logic type and the metadata to GlobalContext.UnLoadedExport. Any
 * failure is turned into text by GlobalContext.HandleException and shown in an error box.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI.Interactivity;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Linq;
using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows
{
    public partial class ObjectBehavior : Behavior<System.Windows.UIElement>
    {
        /// <summary>
        /// Opens the work-week panel. It shares WorkWeekMetadata with CronJob_ExecuteReportJob,
        /// which exports the same report instead of showing it. Being async void, callers cannot
        /// await it, so the catch below is the only place its errors surface.
        /// </summary>
        private async void ShowWorkWeekPanel(ObjectBehavior viewModel, CronJobInfo cronjob)
        {
            try
            {
                // The folder is fetched only while HasFolder is false. Assigning Folder here lets
                // every later handler on the same behavior skip the network call.
                if (!viewModel.HasFolder)
                {
                    var result =
                        await GlobalContext.Client.GetFolderAsync(viewModel.Object.InFolderHref);
                    viewModel.Folder = result;
                }
                // SingleOrDefault returns null when no link has the "JobDefinition" relation and
                // throws when two or more do. When it returns null, or the match is not an
                // ObjectLinkItem, reading MetaDataBson throws, so each of these cases ends in the
                // error box below.
                var reportitem = (cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition") as ObjectLinkItem).MetaDataBson.FromBson<WorkWeekMetadata>();
                // The factory lambda reads viewModel.Folder when it is invoked, not when the
                // request is sent, while reportitem is already fixed at this point.
                Messenger.Default.Send(new ShowDocumentRequest
                {
                    Key = new Guid().ToString() + viewModel.Folder.Key,
                    ViewModelFactory = async () => new WorkWeekPanelViewModel(viewModel.Folder,
                        reportitem),
                }
                );
            }
            catch (Exception ex)
            {
                // HandleException supplies the message text, the caption comes from the localized
                // Error resource, and OK is the only button.
                DXMessageBox.Show(
                    GlobalContext.HandleException(ex),
                    Lanmerel.Keep.Windows.Properties.Resources.Error,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error,
                    System.Windows.MessageBoxResult.OK
                );
            }
        }

        /// <summary>
        /// Runs the work-week report as an export without opening a panel. It uses
        /// WorkWeekReportLogic with the same metadata type as ShowWorkWeekPanel.
        /// </summary>
        private async void CronJob_ExecuteReportJob(ObjectBehavior viewModel, CronJobInfo cronjob)
        {
            try
            {

                if (!viewModel.HasFolder)
                {
                    var result = await GlobalContext.Client.GetFolderAsync(viewModel.Object.InFolderHref);
                    viewModel.Folder = result;
                }
                var reportitem = (cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition") as ObjectLinkItem).MetaDataBson.FromBson<WorkWeekMetadata>();
                // UnLoadedExport is awaited inside the try, so failures raised after the await
                // still reach the catch rather than escaping the async void method.
                await GlobalContext.UnLoadedExport(cronjob, viewModel.Folder, typeof(Reports.ReportLogic.WorkWeekReportLogic), reportitem);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(
                    GlobalContext.HandleException(ex),
                    Lanmerel.Keep.Windows.Properties.Resources.Error,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error,
                    System.Windows.MessageBoxResult.OK
                );
            }
        }

        /// <summary>
        /// Exports the work-week summary through WorkWeekReportSummaryLogic. Its panel counterpart
        /// is WorkWeekSummary, which reads the same WorkWeekSummaryMetadata.
        /// </summary>
        private async void WorkweekReport(ObjectBehavior viewModel, CronJobInfo cronjob)
        {
            try
            {
                if (!viewModel.HasFolder)
                {
                    var result = await GlobalContext.Client.GetFolderAsync(viewModel.Object.InFolderHref);
                    viewModel.Folder = result;
                }
                // The metadata is read as WorkWeekSummaryMetadata to go with
                // WorkWeekReportSummaryLogic, whereas the work-week exporter above reads
                // WorkWeekMetadata for WorkWeekReportLogic.
                var reportitem = (cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition") as ObjectLinkItem).MetaDataBson.FromBson<WorkWeekSummaryMetadata>();
                await GlobalContext.UnLoadedExport(cronjob, viewModel.Folder, typeof(Reports.ReportLogic.WorkWeekReportSummaryLogic), reportitem);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(
                    GlobalContext.HandleException(ex),
                   Lanmerel.Keep.Windows.Properties.Resources.Error,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error,
                    System.Windows.MessageBoxResult.OK
                );
            }
        }

        /// <summary>
        /// Shows the work-week summary panel, built from the folder and the WorkWeekSummaryMetadata
        /// read from the job.
        /// </summary>
        private async void WorkWeekSummary(ObjectBehavior viewModel, CronJobInfo cronjob)
        {
            try
            {
                if (!viewModel.HasFolder)
                {
                    var result =
                        await GlobalContext.Client.GetFolderAsync(viewModel.Object.InFolderHref);
                    viewModel.Folder = result;
                }
                var reportitem = (cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition") as ObjectLinkItem).MetaDataBson.FromBson<WorkWeekSummaryMetadata>();
                // Only the request is sent here. Creating and showing the panel is left to
                // whichever recipient handles ShowDocumentRequest.
                Messenger.Default.Send(new ShowDocumentRequest
                {
                    Key = new Guid().ToString() + viewModel.Folder.Key,
                    ViewModelFactory = async () => new WorkWeekSummaryPanelViewModel(viewModel.Folder,
                        reportitem),
                }
                );
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(
                    GlobalContext.HandleException(ex),
                   Lanmerel.Keep.Windows.Properties.Resources.Error,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error,
                    System.Windows.MessageBoxResult.OK
                );
            }
        }

        /// <summary>
        /// Opens the time-and-attendance panel. TAttAbstractReportLogic exports a report from the
        /// same TimeAndAttendanceMetadata instead.
        /// </summary>
        private async void TAttAbstractReport(ObjectBehavior viewModel, CronJobInfo cronjob)
        {
            try
            {
                if (!viewModel.HasFolder)
                {
                    var result =
                        await GlobalContext.Client.GetFolderAsync(viewModel.Object.InFolderHref);
                    viewModel.Folder = result;
                }
                var reportitem = (cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition") as ObjectLinkItem).MetaDataBson.FromBson<TimeAndAttendanceMetadata>();
                Messenger.Default.Send(new ShowDocumentRequest
                {
                    Key = new Guid().ToString() + viewModel.Folder.Key,
                    ViewModelFactory = async () => new TimeAndAttendancePanelViewModel(viewModel.Folder,
                        reportitem),
                }
                );
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(
                    GlobalContext.HandleException(ex),
                    Lanmerel.Keep.Windows.Properties.Resources.Error,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error,
                    System.Windows.MessageBoxResult.OK
                );
            }
        }

        /// <summary>
        /// Exports the time-and-attendance report through TimeAttendenceReportLogic. It follows the
        /// same order as the other exporters: load the folder, read the metadata, then export.
        /// </summary>
        private async void TAttAbstractReportLogic(ObjectBehavior viewModel, CronJobInfo cronjob)
        {
            try
            {
                if (!viewModel.HasFolder)
                {
                    var result = await GlobalContext.Client.GetFolderAsync(viewModel.Object.InFolderHref);
                    viewModel.Folder = result;
                }
                var reportitem = (cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition") as ObjectLinkItem).MetaDataBson.FromBson<TimeAndAttendanceMetadata>();
                await GlobalContext.UnLoadedExport(cronjob, viewModel.Folder, typeof(Reports.ReportLogic.TimeAttendenceReportLogic), reportitem);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(
                    GlobalContext.HandleException(ex),
                    Lanmerel.Keep.Windows.Properties.Resources.Error,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error,
                    System.Windows.MessageBoxResult.OK
                );
            }
        }

        /// <summary>
        /// Opens the all-cards-by-access-level panel. Here the factory builds an
        /// AllCardsByAccessLevel object directly from the folder and the
        /// AllCardsByAccessLevelMetadata.
        /// </summary>
        private async void AllCardsByAccessLevel(ObjectBehavior viewModel, CronJobInfo cronjob)
        {
            try
            {
                if (!viewModel.HasFolder)
                {
                    var result =
                        await GlobalContext.Client.GetFolderAsync(viewModel.Object.InFolderHref);
                    viewModel.Folder = result;
                }
                var reportitem = (cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition") as ObjectLinkItem).MetaDataBson.FromBson<AllCardsByAccessLevelMetadata>();
                // As with the other panels, viewModel.Folder.Key is read while the request is
                // built. If the folder lookup returned null, this line would throw, and the catch
                // would report it.
                Messenger.Default.Send(new ShowDocumentRequest
                {
                    Key = new Guid().ToString() + viewModel.Folder.Key,
                    ViewModelFactory = async () => new AllCardsByAccessLevel(viewModel.Folder, reportitem
                        ),
                }
                );
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(
                    GlobalContext.HandleException(ex),
                    Lanmerel.Keep.Windows.Properties.Resources.Error,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error,
                    System.Windows.MessageBoxResult.OK
                );
            }
        }
    }
}
