/*
 * Builds and loads a people report for a folder. The static factory creates a DevExpress proxy
 * instance and sets its caption, metadata, icon and folder. Initialize reads the custom-form
 * settings from the PeopleMetadata and then generates the report. LoadData queries
 * PersonReportLogic through a fresh web API client and maps each dynamic row into a
 * PeopleReportItemModel collection. Close releases the streaming resources before the base close
 * runs.
 */
using CsvHelper;
using Lanmerel.Keep.JobRunner.Jobs;
using Reports.ReportItemModel;
using Reports.ReportLogic;
using Lanmerel.Keep.WebApi.Model;
using Flurl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class PeopleReportViewModel : GenericReportViewModel<PeopleReportItemModel>
    {
        /// <summary>
        /// Passed to PersonReportLogic as its collection name on every LoadData call.
        /// </summary>
        public string Collection = "KeepObjects";

        protected PeopleReportViewModel(GenericInfo generic) : base(generic) { }

        public static Task<PeopleReportViewModel> Create(FolderInfo folder, GenericInfo report, PeopleMetadata reportItem, Type reportMetadatType, string commonName)
        {
            // ViewModelSource.Create returns a generated proxy subclass, which is why the
            // constructor can stay protected.
            var viewModel = ViewModelSource.Create(() => new PeopleReportViewModel(report));
            // For example, commonName "Staff" gives "Staff " followed by the Report resource; a
            // null or empty commonName falls back to People_Report.
            viewModel.Caption = !string.IsNullOrEmpty(commonName)
                ? $"{commonName} {Properties.Resources.Report}"
                : Properties.Resources.People_Report;
            viewModel.ReportItem = reportItem;
            viewModel.ReportMetadataType = reportMetadatType;
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            viewModel.Folder = folder;
            // Nothing here is awaited, so the finished view model is wrapped in a completed task
            // to fit the Task signature.
            return Task.FromResult(viewModel);
        }

        protected override async Task Initialize()
        {
            try
            {
                // Casting through object lets the generic ReportItem be converted to
                // PeopleMetadata. Any exception here, including a failed cast, is only written to
                // the console, and the report is not generated.
                IsCustomFormSelected = ((PeopleMetadata)(object)ReportItem).CustomForm != null;
                CustomColumnHeader = GlobalContext.CapitilizeWord(((PeopleMetadata)(object)ReportItem).CustomFormProperty);
                await GenerateReport();
            }
            catch (System.Exception exe)
            {
                Console.WriteLine(exe);
            }
        }

        public async override Task LoadData()
        {
            var ReportLogic = new PersonReportLogic(new Lanmerel.Keep.WebApi.Wrapper.Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Collection, Folder);
            string convertedPropertyName = string.Empty;
            string customFormPropertyName = string.Empty;
            var peopleMetadata = (PeopleMetadata)(object)ReportItem;

            // Without a custom form, both names stay empty strings and the custom-form flag passed
            // below is false.
            if(peopleMetadata.CustomForm != null)
            {
                convertedPropertyName = GlobalContext.CapitilizeWord(peopleMetadata.CustomFormProperty);
                customFormPropertyName = peopleMetadata.CustomForm;
            }

            dynamic aparams = ReportLogic.CreatePersonReportPerams(peopleMetadata.HidePersonalInfo, peopleMetadata.IncludeChildFolders, peopleMetadata.CustomForm != null, "", "", convertedPropertyName, customFormPropertyName);
            List<dynamic> reportData = await ReportLogic.LoadData(aparams);
            Console.WriteLine(reportData);

            try
            {
                // ToList runs the mapping inside the try. A row that lacks a member used below
                // throws a binder exception, which is shown in a message box, and ReportData keeps
                // its previous value.
                this.ReportData = new ObservableCollection<PeopleReportItemModel>(reportData.Select(x =>
                {
                    var kip = new PeopleReportItemModel();
                    kip.FirstName = x.FirstName;
                    kip.LastName = x.LastName;
                    kip.Person = x.Person;
                    kip.HomePhone = x.HomePhone;
                    kip.HomeStreet = x.HomeStreet;
                    kip.WorkEmail = x.WorkEmail;
                    kip.WorkPhone = x.WorkPhone;
                    kip.WorkStreet = x.WorkStreet;
                    kip.Tags = x.Tags;
                    // The explicit string cast throws for a non-string value, which aborts the
                    // whole mapping.
                    kip.CustomData = (string)GlobalContext.GetCustomValue(x, convertedPropertyName);
                    return kip;
                }).ToList());
            }
            catch(Exception exe)
            {
                DXMessageBox.Show(GlobalContext.HandleException(exe, nameof(PeopleReportViewModel), nameof(LoadData)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }


        public override Task Saving()
        {
            return Task.CompletedTask;
        }

        public override void Close()
        {
            // The streaming client reference is dropped and AggStream is disposed, if present,
            // before the base class closes.
            this.StreamingClient = null;
            this.AggStream?.Dispose();
            base.Close();
        }
    }
}
