/*
 * Menu-item click handlers that start or show four kinds of card and attendance reports for the
 * current cron job. Each report has two handlers. The first makes sure the current object's folder
 * is loaded, reads the job's settings from its "JobDefinition" link, and hands them with a report
 * logic type to GlobalContext.UnLoadedExport. The second does the same folder and settings steps,
 * then sends a ShowDocumentRequest for a new PanelViewModel through the DevExpress messenger. All
 * of them share CurrentObject, whose Folder is fetched once and kept, and the cronjob field, and
 * they show any failure in a message box.
 */
using System;
using System.Linq;
using DevExpress.Mvvm.UI.Interactivity;
using System.Windows;
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Xpf.Core;
using System.Net.Http;
using Flurl.Http;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using System.Windows.Media.Animation;
using Reports.ReportLogic;
using Lanmerel.Keep.JobRunner.Jobs;
using DevExpress.Xpf.Bars;
using DevExpress.Mvvm;
using DevExpress.Xpf.RichEdit;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.DocumentViewer;
using DevExpress.Xpf.Office;
using DevExpress.Utils;
using CsvHelper;
using CsvHelper.Configuration;

namespace Lanmerel.Keep.Windows
{
    public partial class ObjectBehavior : Behavior<UIElement>
    {
        //AllCardExpiring
        private async void editFormCronJob_AllCardExpiring(object sender, ItemClickEventArgs e)
        {
            // The handler is async void, so an exception leaving it would not reach the event
            // source; the try/catch keeps every failure, including those from awaited calls,
            // inside the handler.
            try
            {
                // The folder is fetched only when missing and stored on CurrentObject, so later
                // clicks on any of these handlers skip the request.
                if (!CurrentObject.HasFolder)
                {
                    CurrentObject.Folder = await GlobalContext.Client.GetFolderAsync(CurrentObject.Object.InFolderHref);
                }
                // SingleOrDefault needs exactly one link with the relation "JobDefinition": two or
                // more throw InvalidOperationException, and none gives null, so reading
                // MetaDataBson throws NullReferenceException; the catch below reports both.
                AllCardsExpiringMetadata metadata = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<AllCardsExpiringMetadata>();
                // The report logic type and the metadata type form a pair for each report, here
                // AllCardsExpiringReportLogic with AllCardsExpiringMetadata; awaiting the export
                // lets its errors reach the catch.
                await GlobalContext.UnLoadedExport(cronjob, CurrentObject.Folder, typeof(AllCardsExpiringReportLogic), metadata);
            }
            catch (Exception ex)
            {
                // GlobalContext.HandleException turns the exception into the text shown, under the
                // localized error caption.
                DXMessageBox.Show(GlobalContext.HandleException(ex), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private async void AnalyticsreportsCronJobView_AllCardExpiring(object sender, ItemClickEventArgs e)
        {
            try
            {
                if (!CurrentObject.HasFolder)
                {
                    CurrentObject.Folder = await GlobalContext.Client.GetFolderAsync(CurrentObject.Object.InFolderHref);
                }

                // The settings are read the same way as in the export handler, so a missing or
                // duplicated "JobDefinition" link raises an error before any panel request is
                // sent.
                var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<AllCardsExpiringMetadata>();
                var request = new ShowDocumentRequest();
                // A fresh GUID string comes before the folder key, so the key differs on every
                // click even for the same folder; for example, a 36-character GUID followed by the
                // folder key.
                request.Key = Guid.NewGuid().ToString() + CurrentObject.Folder.Key;
                request.ViewModelFactory = async () => new PanelViewModel();
				// The request is broadcast to whatever has registered for ShowDocumentRequest, and
				// the handler does not wait for the panel to open.
				Messenger.Default.Send(request);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //CardDeactivation
        private async void editFormCronJob_CardDeactivaton(object sender, ItemClickEventArgs e)
        {
            try
            {
                if (!CurrentObject.HasFolder)
                {
                    CurrentObject.Folder = await GlobalContext.Client.GetFolderAsync(CurrentObject.Object.InFolderHref);
                }
                // The JobDefinition BSON is read as CardDeactivationMetadata here, so it has to
                // match that shape for CardDeactivationReportLogic to get usable settings.
                CardDeactivationMetadata metadata = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<CardDeactivationMetadata>();
                await GlobalContext.UnLoadedExport(cronjob, CurrentObject.Folder, typeof(CardDeactivationReportLogic), metadata);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private async void AnalyticsreportsCronJobView_CardDeactivaton(object sender, ItemClickEventArgs e)
        {
            try
            {
                if (!CurrentObject.HasFolder)
                {
                    // Setting the folder here also serves the CardDeactivation export handler,
                    // since both check HasFolder on the same CurrentObject.
                    CurrentObject.Folder = await GlobalContext.Client.GetFolderAsync(CurrentObject.Object.InFolderHref);
                }

                var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<CardDeactivationMetadata>();
                var request = new ShowDocumentRequest();
                // The GUID prefix means repeated clicks build separate keys rather than reusing
                // one panel key.
                request.Key = Guid.NewGuid().ToString() + CurrentObject.Folder.Key;
                request.ViewModelFactory = async () => new PanelViewModel();
				Messenger.Default.Send(request);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //CardholderAttendance
        private async void editFormCronJob_CardholderAttendance(object sender, ItemClickEventArgs e)
        {
            try
            {
                if (!CurrentObject.HasFolder)
                {
                    CurrentObject.Folder = await GlobalContext.Client.GetFolderAsync(CurrentObject.Object.InFolderHref);
                }
                // A link with the wrong relation name or BSON of another shape ends in the catch
                // below, not in a partial export.
                CardholderAttendanceMetadata metadata = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<CardholderAttendanceMetadata>();
                // CardholderAttendanceReportLogic gets the job and the loaded folder along with
                // the metadata, which is why the folder step comes first.
                await GlobalContext.UnLoadedExport(cronjob, CurrentObject.Folder, typeof(CardholderAttendanceReportLogic), metadata);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private async void AnalyticsreportsCronJobView_CardholderAttendance(object sender, ItemClickEventArgs e)
        {
            try
            {
                if (!CurrentObject.HasFolder)
                {
                    CurrentObject.Folder = await GlobalContext.Client.GetFolderAsync(CurrentObject.Object.InFolderHref);
                }

                // The same lookup rules apply as in the export handler: exactly one
                // "JobDefinition" link must exist.
                var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<CardholderAttendanceMetadata>();
                var request = new ShowDocumentRequest();
                request.Key = Guid.NewGuid().ToString() + CurrentObject.Folder.Key;
                request.ViewModelFactory = async () => new PanelViewModel();
				Messenger.Default.Send(request);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //EntryAndExit
        private async void editFormCronJob_EntryAndExit(object sender, ItemClickEventArgs e)
        {
            try
            {
                if (!CurrentObject.HasFolder)
                {
                    CurrentObject.Folder = await GlobalContext.Client.GetFolderAsync(CurrentObject.Object.InFolderHref);
                }
                EntryAndExitMetadata metadata = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<EntryAndExitMetadata>();
                // This report pairs EntryExitLogic with EntryAndExitMetadata; changing one of the
                // two types without the other would pass settings of a different shape to the
                // export.
                await GlobalContext.UnLoadedExport(cronjob, CurrentObject.Folder, typeof(EntryExitLogic), metadata);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private async void AnalyticsreportsCronJobView_EntryAndExit(object sender, ItemClickEventArgs e)
        {
            try
            {
                if (!CurrentObject.HasFolder)
                {
                    CurrentObject.Folder = await GlobalContext.Client.GetFolderAsync(CurrentObject.Object.InFolderHref);
                }

                // The settings are read as EntryAndExitMetadata, the same type the EntryAndExit
                // export handler uses.
                var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<EntryAndExitMetadata>();
                var request = new ShowDocumentRequest();
                // The folder key in the request key needs the folder loaded above; without it,
                // Folder could be null here and the click would end in the error box.
                request.Key = Guid.NewGuid().ToString() + CurrentObject.Folder.Key;
                request.ViewModelFactory = async () => new PanelViewModel();
				// Sending is the last step, so any lookup failure above stops the panel from
				// opening.
				Messenger.Default.Send(request);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

    }
}
