/*
 * Opens an editor for a scheduled report job taken from the behavior's attached object, with one
 * handler per report kind that all follow the same steps. Each handler first loads the object's
 * folder if it is missing, because both branches read it. If the object's parameter is a job
 * definition whose assembly file name matches the handler's report, the job's stored metadata is
 * decoded and a document request is broadcast through the default messenger. Otherwise a supported
 * job definition opens the report filter dialog for the current user's person record. Exceptions
 * raised inside the try become an error message box instead of escaping the async void method.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm.UI.Interactivity;

namespace Lanmerel.Keep.Windows
{
    public partial class ObjectBehavior : Behavior<UIElement>
    {
        /// <summary>
        /// Edits an active-cards-last-used job; the cronjob supplies the linked metadata on the
        /// document path and is handed as-is to the filter dialog on the other path.
        /// </summary>
        private async void ShowActiveCardsLastUsedReport_Edit(CronJobInfo cronjob)
        {
            try
            {
                // The fetched folder is stored on Object, so later calls and the document factory
                // reuse it; the key and the InstanceInfo cast below both need it set.
                if (!Object.HasFolder)
                {
                    Object.Folder = await GlobalContext.Client.GetFolderAsync(Object.Object.InFolderHref);
                }

                // The null-conditional makes a parameter that is not a JobDefinitionInfo compare
                // as null, so it falls to the else branch, as does a job definition named
                // "AuditLogs.dll".
                if ((Object.Parameter as JobDefinitionInfo)?.AssemblyFileName == "ActiveCardsLastUsed.dll")
                {
                    // Takes the one object link whose relation is JobDefinition and decodes its
                    // BSON metadata; a null result is replaced by a default instance so the
                    // document opens with empty settings, and more than one matching link makes
                    // SingleOrDefault throw into the catch.
                    var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition")
                                         .MetaDataBson.FromBson<ActiveCardsLastUsedMetadata>()
                                     ?? new ActiveCardsLastUsedMetadata();

                    // The key is built from the folder key and the object key; the lambda reads
                    // Object.Folder when the factory runs, not when the request is sent.
                    Messenger.Default.Send(new ShowDocumentRequest()
                    {
                        Key = Object.Folder.Key + Object.Object.Key,
                        ViewModelFactory = async () => await GlobalContext.ClientCache.ShowDocumentViewModelAsyncInstance(reportitem, (InstanceInfo) Object.Folder, null)
                    });
                }
                else
                {
                    // Also reached by a job definition for another assembly; only a parameter of a
                    // different type gets the cannot-be-edited notice.
                    if (!(Object.Parameter is JobDefinitionInfo jobDefinition))
                    {
                        DXMessageBox.Show(Resources.Scheduled_report_cannot_be_edited,
                            Resources.Reports_And_Tasks, MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                        return;
                    }

                    // An unsupported job definition returns without showing any message.
                    if (!GlobalContext.SupportedReportType(jobDefinition))
                        return;

                    var folder = (InstanceInfo)Object.Folder;
                    var job = cronjob;
                    // The person lookup runs before the dialog, so if it fails the catch reports
                    // it and no dialog opens.
                    var person = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser);

                    ReportFilterViewModel.ShowDialog(folder, job, person);
                }
            }
            catch (Exception e)
            {
                // HandleException turns the exception into the text shown to the user.
                DXMessageBox.Show(GlobalContext.HandleException(e), Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Same steps as the active-cards handler, keyed on "AccessRequest.dll" and decoding
        /// AccessRequestMetadata.
        /// </summary>
        private async void ShowAccessRequestReport_Edit(CronJobInfo cronjob)
        {
            try
            {
                if (!Object.HasFolder)
                {
                    Object.Folder = await GlobalContext.Client.GetFolderAsync(Object.Object.InFolderHref);
                }

                // A non-matching name or a non-job-definition parameter both take the else branch.
                if ((Object.Parameter as JobDefinitionInfo)?.AssemblyFileName == "AccessRequest.dll")
                {
                    // A null decode falls back to a default AccessRequestMetadata.
                    var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition")
                                         .MetaDataBson.FromBson<AccessRequestMetadata>()
                                     ?? new AccessRequestMetadata();

                    Messenger.Default.Send(new ShowDocumentRequest()
                    {
                        Key = Object.Folder.Key + Object.Object.Key,
                        ViewModelFactory = async () => await GlobalContext.ClientCache.ShowDocumentViewModelAsyncInstance(reportitem, (InstanceInfo) Object.Folder, null)
                    });
                }
                else
                {
                    if (!(Object.Parameter is JobDefinitionInfo jobDefinition))
                    {
                        DXMessageBox.Show(Resources.Scheduled_report_cannot_be_edited,
                            Resources.Reports_And_Tasks, MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                        return;
                    }

                    if (!GlobalContext.SupportedReportType(jobDefinition))
                        return;

                    // The cast throws if the folder is not an InstanceInfo, and the catch below
                    // reports it.
                    var folder = (InstanceInfo)Object.Folder;
                    var job = cronjob;
                    var person = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser);

                    ReportFilterViewModel.ShowDialog(folder, job, person);
                }
            }
            catch (Exception e)
            {
                // Any failure from the folder fetch, decoding, cast or person lookup ends here as
                // an error box.
                DXMessageBox.Show(GlobalContext.HandleException(e), Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Same steps again for the all-users-by-group report, matched on "AllUsersByGroup.dll".
        /// </summary>
        private async void ShowAllUsersByGroupReport_Edit(CronJobInfo cronjob)
        {
            try
            {
                if (!Object.HasFolder)
                {
                    Object.Folder = await GlobalContext.Client.GetFolderAsync(Object.Object.InFolderHref);
                }

                // The folder is loaded before this test, so both branches can rely on it.
                if ((Object.Parameter as JobDefinitionInfo)?.AssemblyFileName == "AllUsersByGroup.dll")
                {
                    // The decoded type must match the report's metadata class; a null decode gives
                    // a default AllUsersByGroupMetadata.
                    var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition")
                                         .MetaDataBson.FromBson<AllUsersByGroupMetadata>()
                                     ?? new AllUsersByGroupMetadata();

                    Messenger.Default.Send(new ShowDocumentRequest()
                    {
                        Key = Object.Folder.Key + Object.Object.Key,
                        ViewModelFactory = async () => await GlobalContext.ClientCache.ShowDocumentViewModelAsyncInstance(reportitem, (InstanceInfo) Object.Folder, null)
                    });
                }
                else
                {
                    if (!(Object.Parameter is JobDefinitionInfo jobDefinition))
                    {
                        DXMessageBox.Show(Resources.Scheduled_report_cannot_be_edited,
                            Resources.Reports_And_Tasks, MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                        return;
                    }

                    // Returns silently when GlobalContext does not support this job definition.
                    if (!GlobalContext.SupportedReportType(jobDefinition))
                        return;

                    var folder = (InstanceInfo)Object.Folder;
                    var job = cronjob;
                    // The current user's person record is awaited before the filter dialog is
                    // shown.
                    var person = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser);

                    ReportFilterViewModel.ShowDialog(folder, job, person);
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e), Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Same steps for the audit-logs report, matched on "AuditLogs.dll" and AuditLogsMetadata.
        /// </summary>
        private async void ShowAuditLogsReport_Edit(CronJobInfo cronjob)
        {
            try
            {
                if (!Object.HasFolder)
                {
                    Object.Folder = await GlobalContext.Client.GetFolderAsync(Object.Object.InFolderHref);
                }

                // Only this exact assembly name opens the document view; anything else goes to the
                // dialog path.
                if ((Object.Parameter as JobDefinitionInfo)?.AssemblyFileName == "AuditLogs.dll")
                {
                    // A null decode gives a default AuditLogsMetadata, so the document still
                    // opens.
                    var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition")
                                         .MetaDataBson.FromBson<AuditLogsMetadata>()
                                     ?? new AuditLogsMetadata();

                    Messenger.Default.Send(new ShowDocumentRequest()
                    {
                        Key = Object.Folder.Key + Object.Object.Key,
                        ViewModelFactory = async () => await GlobalContext.ClientCache.ShowDocumentViewModelAsyncInstance(reportitem, (InstanceInfo) Object.Folder, null)
                    });
                }
                else
                {
                    // A parameter that is not a job definition shows the notice and stops before
                    // any person lookup.
                    if (!(Object.Parameter is JobDefinitionInfo jobDefinition))
                    {
                        DXMessageBox.Show(Resources.Scheduled_report_cannot_be_edited,
                            Resources.Reports_And_Tasks, MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                        return;
                    }

                    if (!GlobalContext.SupportedReportType(jobDefinition))
                        return;

                    var folder = (InstanceInfo)Object.Folder;
                    var job = cronjob;
                    var person = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser);

                    // The dialog gets the folder, the unchanged cronjob and the looked-up person.
                    ReportFilterViewModel.ShowDialog(folder, job, person);
                }
            }
            catch (Exception e)
            {
                // The message text comes from HandleException and is shown under the Error title.
                DXMessageBox.Show(GlobalContext.HandleException(e), Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }
    }
}
