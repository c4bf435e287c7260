/*
 * Mouse handlers for a behavior attached to a UI element that open report filter dialogs or run an
 * export for the scheduled job held in cronjob. Each handler first makes sure Object.Folder is
 * loaded from the server, because the document keys and dialogs built afterwards read it. It then
 * reads the metadata BSON from one of the job's object links, chosen by its Relation, and converts
 * it to a typed metadata object. Most handlers then send a ShowDocumentRequest through the
 * DevExpress Messenger. Each handler catches every exception and shows the text from
 * GlobalContext.HandleException in an error box.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Jobs = Lanmerel.Keep.JobRunner.Jobs;

namespace Lanmerel.Keep.Windows {
    public partial class ObjectBehavior : Behavior<UIElement> {
        /// <summary>
        /// Chooses by Object.Parameter. A job definition whose AssemblyFileName is exactly
        /// "DisableUnusedCards.dll" opens the DisableUnusedCards filter. Any other
        /// JobDefinitionInfo opens the general report filter if its type is supported and shows an
        /// information box if it is not. A Parameter that isn't a JobDefinitionInfo does nothing.
        /// </summary>
        private async void AssociatedObject_MouseDown(object sender, MouseButtonEventArgs e) {
            // The handler is async void, so an exception after an await would otherwise escape to
            // the dispatcher; the catch turns it into a message box.
            try {
                // The folder is fetched by the object's InFolderHref only when HasFolder is false.
                // It must be in place before Object.Folder.Key and the InstanceInfo cast below use
                // it.
                if (!Object.HasFolder)
                    Object.Folder = await GlobalContext.Client.GetFolderAsync(Object.Object.InFolderHref);

                var item = Object.Parameter as JobDefinitionInfo;
                if (item != null && item.AssemblyFileName == "DisableUnusedCards.dll") {
                    // SingleOrDefault throws if more than one link has Relation "JobDefinition",
                    // which lands in the catch. If FromBson yields null, a new default metadata
                    // object is used instead.
                    var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<Jobs.DisasbleUnusedCardsMetadata>() ?? new Jobs.DisasbleUnusedCardsMetadata();
                    // The key joins the folder key and object key, e.g. "F1" + "J7" gives "F1J7".
                    // The factory lambda builds the dialog only when the receiver invokes it.
                    Messenger.Default.Send(new ShowDocumentRequest { Key = Object.Folder.Key + Object.Object.Key, ViewModelFactory = async () => { return await DisableUnusedCardsFilterViewModel.ShowDialog(cronjob, reportitem, Object.Object as JobDefinitionInfo); } });
                } else {
                    var param = Object.Parameter as JobDefinitionInfo;
                    if (param is not null) {
                        if (GlobalContext.SupportedReportType(param)) {
                            // `as` gives null when the folder isn't an InstanceInfo, and that null
                            // is passed on to the dialog.
                            var folder = Object.Folder as InstanceInfo;
                            var edittask = cronjob;
                            // The person record for the current user is looked up before the
                            // dialog opens, so a failed lookup shows the error box and no dialog.
                            var person = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser);
                            ReportFilterViewModel.ShowDialog(folder, edittask, person);
                        } else {
                            DXMessageBox.Show(Properties.Resources.Scheduled_report_cannot_be_edited, Properties.Resources.Reports_And_Tasks, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            } catch (Exception ex) {
                DXMessageBox.Show(GlobalContext.HandleException(ex), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Dispatches on the Type string of the "SavedReport" link's metadata across eleven exact,
        /// case-sensitive matches. Each match sends the same document key as MouseDown with a
        /// different filter view model. A Type matching none of them does nothing.
        /// </summary>
        private async void AssociatedObject_MouseUp(object sender, MouseButtonEventArgs e) {
            try {
                if (!Object.HasFolder)
                    Object.Folder = await GlobalContext.Client.GetFolderAsync(Object.Object.InFolderHref);

                // Unlike MouseDown, this reads the "SavedReport" link and deserializes it as
                // LocalMetadata with no default fallback.
                var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "SavedReport").MetaDataBson.FromBson<LocalMetadata>();
                if (reportitem.Type == "InputReport") {
                    Messenger.Default.Send(new ShowDocumentRequest { Key = Object.Folder.Key + Object.Object.Key, ViewModelFactory = async () => { return await DoorInputReportFilterViewModel.ShowDialog(cronjob, reportitem, Object.Object as JobDefinitionInfo); } });
                } else if (reportitem.Type == "OutputReport") {
                    Messenger.Default.Send(new ShowDocumentRequest { Key = Object.Folder.Key + Object.Object.Key, ViewModelFactory = async () => { return await DoorOutputReportFilterViewModel.ShowDialog(cronjob, reportitem, Object.Object as JobDefinitionInfo); } });
                } else if (reportitem.Type == "ReaderReport") {
                    Messenger.Default.Send(new ShowDocumentRequest { Key = Object.Folder.Key + Object.Object.Key, ViewModelFactory = async () => { return await DoorReaderReportFilterViewModel.ShowDialog(cronjob, reportitem, Object.Object as JobDefinitionInfo); } });
                } else if (reportitem.Type == "PeopleForAccessLevel") {
                    Messenger.Default.Send(new ShowDocumentRequest { Key = Object.Folder.Key + Object.Object.Key, ViewModelFactory = async () => { return await PeopleForAccessLevelReportFilterViewModel.ShowDialog(cronjob, reportitem, Object.Object as JobDefinitionInfo); } });
                } else if (reportitem.Type == "AccessRightsPeople") {
                    Messenger.Default.Send(new ShowDocumentRequest { Key = Object.Folder.Key + Object.Object.Key, ViewModelFactory = async () => { return await AccessRightsPeopleReportFilterViewModel.ShowDialog(cronjob, reportitem, Object.Object as JobDefinitionInfo); } });
                } else if (reportitem.Type == "AllAssignedCards") {
                    // The "AllAssignedCards" type opens the AllCardsSummary filter.
                    Messenger.Default.Send(new ShowDocumentRequest { Key = Object.Folder.Key + Object.Object.Key, ViewModelFactory = async () => { return await AllCardsSummaryReportFilterViewModel.ShowDialog(cronjob, reportitem, Object.Object as JobDefinitionInfo); } });
                } else if (reportitem.Type == "AreaReport") {
                    Messenger.Default.Send(new ShowDocumentRequest { Key = Object.Folder.Key + Object.Object.Key, ViewModelFactory = async () => { return await AreaReportFilterViewModel.ShowDialog(cronjob, reportitem, Object.Object as JobDefinitionInfo); } });
                } else if (reportitem.Type == "VARLicenseReport") {
                    Messenger.Default.Send(new ShowDocumentRequest { Key = Object.Folder.Key + Object.Object.Key, ViewModelFactory = async () => { return await VARLicenseReportFilterViewModel.ShowDialog(cronjob, reportitem, Object.Object as JobDefinitionInfo); } });
                } else if (reportitem.Type == "CardholderTardiness") {
                    Messenger.Default.Send(new ShowDocumentRequest { Key = Object.Folder.Key + Object.Object.Key, ViewModelFactory = async () => { return await CardholderTardinessReportFilterViewModel.ShowDialog(cronjob, reportitem, Object.Object as JobDefinitionInfo); } });
                } else if (reportitem.Type == "ContactTracing") {
                    Messenger.Default.Send(new ShowDocumentRequest { Key = Object.Folder.Key + Object.Object.Key, ViewModelFactory = async () => { return await ContactTracingReportFilterViewModel.ShowDialog(cronjob, reportitem, Object.Object as JobDefinitionInfo); } });
                } else if (reportitem.Type == "AccessRightsReader") {
                    Messenger.Default.Send(new ShowDocumentRequest { Key = Object.Folder.Key + Object.Object.Key, ViewModelFactory = async () => { return await AccessRightsReaderReportFilterViewModel.ShowDialog(cronjob, reportitem, Object.Object as JobDefinitionInfo); } });
                }
            } catch (Exception ex) {
                DXMessageBox.Show(GlobalContext.HandleException(ex), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Takes the same supported and unsupported report path as the non-DisableUnusedCards
        /// branch of MouseDown, without the assembly check.
        /// </summary>
        private async void AssociatedObject_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            try {
                if (!Object.HasFolder)
                    Object.Folder = await GlobalContext.Client.GetFolderAsync(Object.Object.InFolderHref);

                var item = Object.Parameter as JobDefinitionInfo;
                if (item is not null) {
                    if (GlobalContext.SupportedReportType(item)) {
                        InstanceInfo folder = Object.Folder as InstanceInfo;
                        CronJobInfo edittask = cronjob;
                        var person = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser);
                        ReportFilterViewModel.ShowDialog(folder, edittask, person);
                        // These assignments clear only the locals; Object.Folder and cronjob keep
                        // their values.
                        folder = null;
                        edittask = null;
                    } else {
                        DXMessageBox.Show(Properties.Resources.Scheduled_report_cannot_be_edited, Properties.Resources.Reports_And_Tasks, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            } catch (Exception ex) {
                DXMessageBox.Show(GlobalContext.HandleException(ex), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Reads the "JobDefinition" link as PeopleMetadata and opens the people report filter. The
        /// metadata is passed as FromBson returns it, with no default fallback.
        /// </summary>
        private async void AssociatedObject_MouseDownAndUp(object sender, MouseButtonEventArgs e) {
            try {
                if (!Object.HasFolder)
                    Object.Folder = await GlobalContext.Client.GetFolderAsync(Object.Object.InFolderHref);

                var MetadataBson = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson;

                var reportitem = MetadataBson.FromBson<Jobs.PeopleMetadata>();

                // A new GUID goes in front of the folder key, so every call produces a distinct
                // document key. The other handlers repeat the same key for the same folder and
                // object.
                Guid guid = Guid.NewGuid();
                // The GUID's default ToString format gives 36 characters with hyphens, followed
                // directly by the folder key.
                Messenger.Default.Send(new ShowDocumentRequest { Key = $"{guid.ToString()}{Object.Folder.Key}", ViewModelFactory = async () => { return await PeopleReportFilterViewModel.ShowDialog(cronjob, reportitem); } });
            } catch (Exception ex) {
                DXMessageBox.Show(GlobalContext.HandleException(ex), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens no dialog. It hands the job, folder, PersonReportLogic type and people metadata to
        /// GlobalContext.UnLoadedExport.
        /// </summary>
        private async void AssociatedObject_MouseDownReports(object sender, MouseButtonEventArgs e) {
            try {
                if (!Object.HasFolder)
                    Object.Folder = await GlobalContext.Client.GetFolderAsync(Object.Object.InFolderHref);

                var reportitem = cronjob.ObjectLinks.SingleOrDefault(y => y.Relation == "JobDefinition").MetaDataBson.FromBson<Jobs.PeopleMetadata>();

                // The export is awaited, so its failures reach the catch below and show in the
                // error box.
                await GlobalContext.UnLoadedExport(cronjob, Object.Folder, typeof(Reports.ReportLogic.PersonReportLogic), reportitem);
            } catch (Exception ex) {
                DXMessageBox.Show(GlobalContext.HandleException(ex), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
