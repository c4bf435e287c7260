/*
 * Builds the view model behind the all-cards-expiring report. Create configures a DevExpress POCO
 * instance with caption, metadata and folder, and Initialize then awaits the base GenerateReport.
 * LoadData asks the report logic for rows through a fresh API client and copies each dynamic row
 * into an AllCardsExpiringReportItemModel in ReportData. Close drops the streaming client and
 * disposes AggStream before the base close runs.
 */
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Reports.ReportItemModel;
using Reports.ReportLogic;
using DevExpress.Mvvm.POCO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using DevExpress.Xpf.Core;
using System.Collections.ObjectModel;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    public class AllCardsExpiringReportViewModel :  GenericReportViewModel<AllCardsExpiringReportItemModel>
    {
        /// <summary>
        /// Collection name handed to the report logic in LoadData.
        /// </summary>
        public string Collection = "KeepObjects";


        protected AllCardsExpiringReportViewModel(GenericInfo generic)
            : base(generic)
        {

        }

        public static Task<AllCardsExpiringReportViewModel> Create(FolderInfo folder, GenericInfo report, AllCardsExpiringMetadata reportItem, Type reportMetadatType, string commonName)
        {
            // ViewModelSource.Create builds a runtime subclass of this type, which lets the
            // constructor stay protected.
            var viewModel = ViewModelSource.Create(() => new AllCardsExpiringReportViewModel(report));
            // A commonName of "Badges" gives "Badges " plus the Report resource; a null or empty
            // name uses the fixed report title.
            viewModel.Caption = !string.IsNullOrEmpty(commonName) ? commonName + " " + Properties.Resources.Report : Properties.Resources.All_Cards_Expiring_Report;
            viewModel.ReportItem = reportItem;
            viewModel.ReportMetadataType = reportMetadatType;
            viewModel.CaptionImage = DevExpress.Xpf.Core.DXImageHelper.GetImageSource($"/Images/Reports/GroupHeader_16x16.png");
            viewModel.Folder = folder;

            // Setup is synchronous, so the finished instance is wrapped in a completed task.
            return Task.FromResult(viewModel);
        }

        protected override async Task Initialize()
        {

            // Failures from report generation are only written to the console and are not
            // rethrown.
            try
            {
                await GenerateReport();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

        }

        public override async Task LoadData()
        {
            var logic = new AllCardsExpiringReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Collection, Folder);
            var name = string.Empty;
            var description = string.Empty;
            // ReportItem must be an AllCardsExpiringMetadata, since each field is read through a
            // repeated cast; name and description go in empty.
            var data = logic.CreateAllCardsExpiringReportParams((ReportItem as AllCardsExpiringMetadata).HidePersonalInfo, (ReportItem as AllCardsExpiringMetadata).IncludeChildFolders, TimeZoneInfo.Local, (ReportItem as AllCardsExpiringMetadata).BadgeTypes, (ReportItem as AllCardsExpiringMetadata).ExpiresBefore, name, description, null);
            List<object> reportData = await logic.LoadData(data);
            Console.WriteLine(reportData);

            try
            {
                // Rows are dynamic, so a missing member or an ExpiresOn that is not a DateTime
                // fails only at run time; the catch then shows a message box and ReportData keeps
                // its previous value.
                ReportData = new ObservableCollection<AllCardsExpiringReportItemModel>(reportData.Select<dynamic, AllCardsExpiringReportItemModel>(x => new AllCardsExpiringReportItemModel { 
                    Person = x.Person,
                    DisplayCardNumber = x.DisplayCardNumber,
                    EncodedCardNumber = x.EncodedCardNumber,
                    ExpiresOnDays = x.ExpiresOnDays,
                    ExpiresOn = new BindableDateTime((DateTime)x.ExpiresOn, DateTimeFormat.DefaultFormat),
                    BadgeType = x.BadgeType,
                    HomeEmail = x.HomeEmail,
                    HomePhone = x.HomePhone,
                    HomeStreet = x.HomeStreet,
                    WorkEmail = x.WorkEmail,
                    WorkPhone = x.WorkPhone,
                    WorkStreet = x.WorkStreet,
                    Tags = x.Tags    
                }));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AllCardsExpiringReportViewModel),
                    nameof(LoadData)), Lanmerel.Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK,
                    MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Nothing to save for this report.
        /// </summary>
        public override Task Saving()
        {
            return Task.CompletedTask;
        }

        public override void Close()
        {
            // The streaming client is cleared first and AggStream disposed if present, then the
            // base close runs.
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }
    }
}
