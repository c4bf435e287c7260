/*
 * Builds the view model for an area report listing contacts with their work details, area and
 * tags. The static factory creates a proxied instance, sets its report item, caption, icon and
 * folder, and returns an already-completed task. Initialize awaits GenerateReport and writes any
 * exception to the console. LoadData builds a logic object on a new client from the global
 * context, loads rows for the folder, and maps them into ReportData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm.POCO;
using DevExpress.Office.Model;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Reports.ReportItemModel;
using Lanmerel.Keep.WebApi.Wrapper;
using Reports.ReportLogic;

namespace Lanmerel.Keep.Windows
{
    public class AreaReportViewModel : GenericReportViewModel<AreaReportItemModel>
    {
        /// <summary>
        /// Hides the base property and casts on read, so a base item that is not a LocalMetadata
        /// throws an InvalidCastException.
        /// </summary>
        public new LocalMetadata ReportItem { get => (LocalMetadata)base.ReportItem; set => base.ReportItem = value; }


        public string Collection = "KeepObjects";


        protected AreaReportViewModel(GenericInfo generic) : base(generic)
        {

        }

        public static Task<AreaReportViewModel> Create(FolderInfo folder, GenericInfo report,
            LocalMetadata reportItem, string commonName)
        {

            // The constructor is protected, so instances are made here as a DevExpress POCO proxy.
            var areaReportVm = ViewModelSource.Create(() => new AreaReportViewModel(report));

            areaReportVm.ReportItem = reportItem;
            // With commonName "North" the caption is "North", a space, then the Report resource; a
            // null or empty name uses the Area_Report resource instead.
            areaReportVm.Caption = !String.IsNullOrEmpty(commonName)
                ? commonName + ' ' + Properties.Resources.Report
                : Properties.Resources.Area_Report;
            areaReportVm.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            areaReportVm.Folder = folder;

            return Task.FromResult(areaReportVm);
            
        }

        protected override async Task Initialize()
        {
            try
            {
                await GenerateReport();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }


        public override async Task LoadData()
        {

            var logic = new AreaReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT),
                Collection, Folder);

            
            var areaReport = logic.CreateAreaReportPerams(ReportItem.HidePersonalInfo,
                ReportItem.IncludeChildFolders, "", "");



            dynamic areaResult = await logic.LoadData(areaReport);


            // This conversion is checked at run time and sits outside the try, so a result that is
            // not a List<object> throws to the caller.
            List<object> resultList = areaResult;
            try
            {
                // Each row's members are bound dynamically by name; a missing member or mismatched
                // type throws while the collection enumerates, shows an error box and leaves
                // ReportData unchanged.
                ReportData =
                    new ObservableCollection<AreaReportItemModel>(
                        resultList.Select((dynamic x) => new AreaReportItemModel()
                        {
                            FirstName = x.FirstName,
                            LastName = x.LastName,
                            WorkPhone = x.WorkPhone,
                            WorkEmail = x.WorkEmail,
                            Area = x.Area,
                            Tags = x.Tags

                        }));


            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(InputReportViewModel), nameof(LoadData)),
                    Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }

        public override Task Saving()
        {
            return Task.CompletedTask;
        }

        public override void Close()
        {
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }
    }
}
