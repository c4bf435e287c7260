/*
 * Builds and fills the contact-tracing report view: Create configures the instance, Initialize
 * runs the base report generation, and LoadData queries access events through
 * ContactTracingReportLogic and maps each returned row into a grid item. LoadData reads its
 * settings from ReportItem and Folder, which Create assigns, so Create has to run before loading.
 * Close releases the streaming resources before the base class closes.
 */
using DevExpress.Data;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Reports.ReportItemModel;
using Reports.ReportLogic;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// This class provides a ViewModel for the Contact Tracing Report and encapsulates all the logic for opening
    /// and interacting with such report instances.
    /// </summary>
    public class ContactTracingReportViewModel : GenericReportViewModel<ContactTracingReportItemModel>
    {
        /// <summary>
        /// Hides the base property with a typed view of the same value; reading it throws
        /// InvalidCastException if the base item is not a LocalMetadata.
        /// </summary>
        public new LocalMetadata ReportItem { get => (LocalMetadata)base.ReportItem; set => base.ReportItem = value; }

        public string[] Filters { get; set; }
        /// <summary>
        /// Collection name passed to ContactTracingReportLogic when LoadData builds it.
        /// </summary>
        public string Collection = "Events";

        /// <summary>
        /// Initializes new instance of the <see cref="ContactTracingReportViewModel"/> class.
        /// </summary>
        /// <param name="generic">
        /// The generic.
        /// </param>
        protected ContactTracingReportViewModel(GenericInfo generic)
            : base(generic)
        {
        }

        /// <summary>
        /// Creates the view model.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="report">The report.</param>
        /// <param name="reportItem">The report item.</param>
        /// <param name="commonName">Name : Common name of the user (when given for User, saved and generated Report)</param>
        /// <returns></returns>
        public static Task<ContactTracingReportViewModel> Create(FolderInfo folder, GenericInfo report, LocalMetadata reportItem, string commonName)
        {
            // The constructor is protected, so instances come from DevExpress ViewModelSource,
            // which builds the POCO view model type.
            var vm = ViewModelSource.Create(() => new ContactTracingReportViewModel(report));
            vm.ReportItem = reportItem;
            // A non-empty commonName gives a caption of that name followed by the report resource;
            // otherwise the generic contact-tracing title is used.
            vm.Caption = (!string.IsNullOrEmpty(commonName)) ? $"{ commonName } {Properties.Resources.Report}" : Properties.Resources.Contact_Tracing_Report;
            vm.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            vm.Folder = folder;
            return Task.FromResult(vm);
        }


        protected override async Task Initialize()
        {
            try
            {
                // Exceptions from report generation are only written to the console, so a failure
                // leaves the view empty without notifying the user.
                await GenerateReport();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
        public override async Task LoadData()
        {
            // Only access-granted and access-denied events are considered as interactions.
            string[] eventTypes = new string[2] { GlobalContext.AccessGrantedEventType.Key, GlobalContext.AccessDeniedEventType.Key };
            // Minutes keep the value as it is, Hours multiply it by 60, and any other mode
            // multiplies it by 3600. For example, a window of 2 gives 120 in Hours mode and 7200
            // otherwise.
            int contactWindow = (ReportItem.TimeMode == TimeMode.Minutes) ? ReportItem.ContactWindow : (ReportItem.TimeMode == TimeMode.Hours) ? ReportItem.ContactWindow * 60 : ReportItem.ContactWindow * 3600;
            ContactTracingReportLogic contReportLogic = new ContactTracingReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Collection, Folder);
            // Missing start or end dates become DateTime.MinValue or MaxValue, which leaves that
            // side of the range open.
            dynamic reportParam = contReportLogic.CreateContactTracingReportParams(ReportItem.HidePersonalInfo, ReportItem.IncludeChildFolders, eventTypes, ReportItem.PersonKey, contactWindow, new Tuple<DateTime, DateTime>(ReportItem.StartDate ?? DateTime.MinValue, ReportItem.EndDate ?? DateTime.MaxValue), "", "");
            // This call is outside the try, so its exceptions go to the caller rather than to the
            // message box below.
            List<dynamic> dataFromLogic = await contReportLogic.LoadData(reportParam, true);
            try
            {
                // Members are read dynamically, so a row that lacks a named member or has an
                // unconvertible value fails here and the user sees an error box.
                ReportData = new ObservableCollection<ContactTracingReportItemModel>(dataFromLogic.Select(x => new ContactTracingReportItemModel()
                {
                    TargetCardholder = x.TargetCardholder,
                    PotentialContact = x.PotentialContact,
                    PotentialContactEmail = x.ContactEmail,
                    PotentialContactPhone = x.ContactPhone,
                    BadgeType = x.BadgeType,
                    Reader = x.Reader,
                    TargetInteraction = new BindableDateTime(x.TargetInteraction),
                    ContactInteraction = new BindableDateTime(x.ContactInteraction),
                    TimeAfterTarget = x.TimeAfterTarget
                }));
            }
            catch (Exception ex) { DXMessageBox.Show(GlobalContext.HandleException(ex, "ContactTracingReportViewModel", "LoadData"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK); }
        }

        public override Task Saving()
        {
            // Nothing is persisted when saving.
            return Task.CompletedTask;
        }

        public override void Close()
        {
            // The stream is cleared and disposed before base.Close runs.
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }
    }
}
