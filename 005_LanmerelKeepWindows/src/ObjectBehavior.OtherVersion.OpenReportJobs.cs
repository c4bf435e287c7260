/*
 * Opens a scheduled report job (CronJobInfo) from its job definition, in four methods that differ
 * only in the assembly file name they match, the metadata type they read and the launch method
 * they call. Each first makes sure Folder is loaded. It then sends a ShowDocumentRequest through
 * the default Messenger, opens ReportFilterViewModel's dialog for other supported definitions, or
 * shows an information box. Folder is state shared on this behavior, and any exception along the
 * way is shown as an error box.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.DocumentViewer;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Ribbon;
using DevExpress.XtraPrinting;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Linq;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class ObjectBehavior : Behavior<UIElement>
    {
        /// <summary>
        /// Handles cronjobs whose definition is in AllCardsByAccessLevel.dll. The method is async
        /// void, so callers cannot await it and every failure has to be handled by the catch below.
        /// </summary>
        private async void OpenAllCardsAccessLevel(CronJobInfo cronjob)
        {
            try
            {
                // Folder must be resolved before either branch runs, since both the document key
                // and the dialog's InstanceInfo cast read it.
                if (!HasFolder)
                {
                    Folder = await GlobalContext.Client.GetFolderAsync(Object.InFolderHref);
                }

                // The assembly name match is exact, so a definition for any other DLL falls
                // through to the generic filter dialog branch.
                if (Parameter is JobDefinitionInfo jobDefinition && jobDefinition.AssemblyFileName == "AllCardsByAccessLevel.dll")
                {
                    // SingleOrDefault throws when more than one link has the relation
                    // "JobDefinition", and that exception lands in the catch. When the BSON yields
                    // null, a new metadata object with its default values is used instead.
                    var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<AllCardsByAccessLevelMetadata>()
                        ?? new AllCardsByAccessLevelMetadata();
                    // The request is identified by the folder's key combined with the object's
                    // key. The launch is deferred inside the factory, which captures cronjob and
                    // reportitem for when the request is handled.
                    Messenger.Default.Send(new ShowDocumentRequest()
                    {
                        Key = Folder.Key + Object.Key,
                        ViewModelFactory = async () => await LaunchAllCardsAccessLevel(cronjob, reportitem)
                    });
                }
                else if (Parameter is JobDefinitionInfo definition)
                {
                    // Definitions for other assemblies open the filter dialog only if their report
                    // type is supported; otherwise nothing is shown.
                    if (GlobalContext.SupportedReportType(definition))
                    {
                        // The current user's person record is fetched before the dialog opens, so
                        // a failed lookup reaches the catch and the dialog never appears.
                        ReportFilterViewModel.ShowDialog((InstanceInfo)Folder, cronjob, await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser));
                    }
                }
                else
                {
                    // Reached only when Parameter is not a JobDefinitionInfo, which includes when
                    // it is null.
                    DXMessageBox.Show(Resources.Scheduled_report_cannot_be_edited, Resources.Reports_And_Tasks, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // HandleException turns the exception into the message text shown to the user.
                DXMessageBox.Show(GlobalContext.HandleException(ex),
                    Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Same flow as OpenAllCardsAccessLevel, for definitions in TimeAndAttendance.dll, reading
        /// TimeAndAttendanceMetadata and launching LaunchTimeAndAttendance.
        /// </summary>
        private async void OpenTimeAndAttendance(CronJobInfo cronjob)
        {
            try
            {
                if (!HasFolder)
                {
                    Folder = await GlobalContext.Client.GetFolderAsync(Object.InFolderHref);
                }

                if (Parameter is JobDefinitionInfo jobDefinition && jobDefinition.AssemblyFileName == "TimeAndAttendance.dll")
                {
                    // A null BSON result falls back to a default TimeAndAttendanceMetadata, so
                    // LaunchTimeAndAttendance always receives an object.
                    var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<TimeAndAttendanceMetadata>()
                        ?? new TimeAndAttendanceMetadata();
                    Messenger.Default.Send(new ShowDocumentRequest()
                    {
                        Key = Folder.Key + Object.Key,
                        ViewModelFactory = async () => await LaunchTimeAndAttendance(cronjob, reportitem)
                    });
                }
                else if (Parameter is JobDefinitionInfo definition)
                {
                    if (GlobalContext.SupportedReportType(definition))
                    {
                        ReportFilterViewModel.ShowDialog((InstanceInfo)Folder, cronjob, await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser));
                    }
                }
                else
                {
                    DXMessageBox.Show(Resources.Scheduled_report_cannot_be_edited, Resources.Reports_And_Tasks, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex),
                    Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Same flow for WorkWeekSummary.dll, reading WorkWeekSummaryMetadata, with the factory
        /// calling LaunchExecutiveSummary. Here the method name and the DLL name differ.
        /// </summary>
        private async void OpenExecutiveSummary(CronJobInfo cronjob)
        {
            try
            {
                if (!HasFolder)
                {
                    Folder = await GlobalContext.Client.GetFolderAsync(Object.InFolderHref);
                }

                if (Parameter is JobDefinitionInfo jobDefinition && jobDefinition.AssemblyFileName == "WorkWeekSummary.dll")
                {
                    var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<WorkWeekSummaryMetadata>()
                        ?? new WorkWeekSummaryMetadata();
                    Messenger.Default.Send(new ShowDocumentRequest()
                    {
                        Key = Folder.Key + Object.Key,
                        ViewModelFactory = async () => await LaunchExecutiveSummary(cronjob, reportitem)
                    });
                }
                else if (Parameter is JobDefinitionInfo definition)
                {
                    if (GlobalContext.SupportedReportType(definition))
                    {
                        ReportFilterViewModel.ShowDialog((InstanceInfo)Folder, cronjob, await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser));
                    }
                }
                else
                {
                    DXMessageBox.Show(Resources.Scheduled_report_cannot_be_edited, Resources.Reports_And_Tasks, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex),
                    Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Same flow for WorkWeek.dll with WorkWeekMetadata and LaunchProductiveTimeDetail. Because
        /// the match is exact, a WorkWeekSummary.dll definition never reaches this branch.
        /// </summary>
        private async void OpenProductiveTimeDetail(CronJobInfo cronjob)
        {
            try
            {
                if (!HasFolder)
                {
                    Folder = await GlobalContext.Client.GetFolderAsync(Object.InFolderHref);
                }

                if (Parameter is JobDefinitionInfo jobDefinition && jobDefinition.AssemblyFileName == "WorkWeek.dll")
                {
                    var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<WorkWeekMetadata>()
                        ?? new WorkWeekMetadata();
                    Messenger.Default.Send(new ShowDocumentRequest()
                    {
                        Key = Folder.Key + Object.Key,
                        ViewModelFactory = async () => await LaunchProductiveTimeDetail(cronjob, reportitem)
                    });
                }
                else if (Parameter is JobDefinitionInfo definition)
                {
                    if (GlobalContext.SupportedReportType(definition))
                    {
                        // As in the other methods, the filter dialog receives the folder cast to
                        // InstanceInfo, the cronjob and the current user's person.
                        ReportFilterViewModel.ShowDialog((InstanceInfo)Folder, cronjob, await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser));
                    }
                }
                else
                {
                    DXMessageBox.Show(Resources.Scheduled_report_cannot_be_edited, Resources.Reports_And_Tasks, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // Errors from the folder fetch, the metadata parsing or the person lookup all end
                // here. Failures inside the deferred factory are not covered, because it runs
                // outside this try.
                DXMessageBox.Show(GlobalContext.HandleException(ex),
                    Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
    }
}
