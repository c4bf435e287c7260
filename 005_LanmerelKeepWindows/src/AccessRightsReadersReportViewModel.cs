/*
 * Runs the Access Rights for Readers report for one folder. Create builds the view model through
 * the DevExpress POCO factory and fills in its caption, report item and folder. Initialize sets
 * the custom-form state from the report item, then awaits the base class's GenerateReport.
 * LoadData turns the report item's options into parameters for the report logic, fetches rows from
 * the KeepObjects collection and maps each dynamic row to an item model. Close releases the
 * streaming resources before the base class closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Reports.ReportItemModel;
using Reports.ReportLogic;
using Lanmerel.Keep.WebApi.Model;
using System.Windows;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    ///     The view model responsible for the logic of the Access Rights for Readers report. 
    /// </summary>
    public class AccessRightsReadersReportViewModel : GenericReportViewModel<AccessRightsReaderReportItemModel>
    {
        /// <summary>
        /// The getter casts the base ReportItem, so it throws InvalidCastException if the base
        /// holds a different type.
        /// </summary>
        public new LocalMetadata ReportItem { get => (LocalMetadata)base.ReportItem; set => base.ReportItem = value; }

        /// <summary>
        /// This is a public field, so a new value set before LoadData runs changes which collection
        /// the report logic queries.
        /// </summary>
        public string Collection = "KeepObjects";        

        /// <summary>
        /// The constructor is protected because instances are meant to be made through Create,
        /// where ViewModelSource generates the POCO proxy.
        /// </summary>
        protected AccessRightsReadersReportViewModel(GenericInfo generic) : base(generic)
        {
        }

        public static Task<AccessRightsReadersReportViewModel> Create(FolderInfo folder, GenericInfo report, LocalMetadata reportItem, string commonName)
        {

            // If commonName is "Lobby", the caption becomes "Lobby " plus Resources.Report. A null
            // or empty name uses the default report caption instead.
            var viewModel = ViewModelSource.Create(() => new AccessRightsReadersReportViewModel(report)
            {
                Caption =  !string.IsNullOrEmpty(commonName) ? $"{commonName} {Resources.Report}" : Resources.Access_Rights_for_Reader_Report,
                ReportItem = reportItem,
                CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png"),
                Folder = folder
            });
            // No work is asynchronous here, so the task is already completed when it is returned.
            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// The method that is called as soon as the form is opened.
        /// </summary>
        protected override async Task Initialize()
        {
            // Any failure, including one from GenerateReport, is only written to the console, so
            // the user sees no message.
            try
            {
                IsCustomFormSelected = ReportItem.CustomForm != null;
                CustomColumnHeader = GlobalContext.CapitilizeWord(ReportItem.CustomFormProperty);

                await GenerateReport();
            }
            catch (Exception E)
            {
                Console.WriteLine(E);
            }
        }

        /// <summary>
        /// Loads the report data.
        /// </summary>
        public override async Task LoadData()
        {
            var logic = new AccessRightsReadersReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Collection, Folder);
            
            // These stay empty when no custom form is set, and they are passed through unchanged.
            string convertedPropertyName = string.Empty;
            string customFormName = string.Empty;

            if (ReportItem.CustomForm != null)
            {
                convertedPropertyName = GlobalContext.CapitilizeWord(ReportItem.CustomFormProperty);
                customFormName = ReportItem.CustomForm;
            }

            // The arguments are positional: hide personal info, include child folders, whether a
            // custom form exists, the readers, two empty strings, the property name and the form
            // name.
            var perams = logic.CreateAccessRightsReadersReportPerams(
                ReportItem.HidePersonalInfo,
                ReportItem.IncludeChildFolders,
                ReportItem.CustomForm != null,
                ReportItem.Readers,                
                "",
                "",
                convertedPropertyName,
                customFormName);
            // This call sits outside the try below, so its exceptions go to the caller instead of
            // the error box.
            List<object> results = await logic.LoadData(perams);
            Console.WriteLine(results);
               
            try
            {
                // Member access on each dynamic row is bound at run time. A missing member throws,
                // which the catch handles, and ReportData then keeps its earlier contents. On
                // success the whole collection is replaced, not appended to.
                ReportData = new ObservableCollection<AccessRightsReaderReportItemModel>(
                    results.Select<dynamic, AccessRightsReaderReportItemModel>(x => new AccessRightsReaderReportItemModel
                    {
                        FirstName = x.FirstName, 
                        LastName = x.LastName,
                        WorkPhone = x.WorkPhone,
                        WorkEmail = x.WorkEmail,
                        Cards = x.Cards,
                        AccessLevel = x.AccessLevel,
                        AccessLevelSchedule = x.AccessLevelSchedule,
                        Reader = x.Reader,
                        Tags = x.Tags,
                        CustomData = GlobalContext.GetCustomValue(x, convertedPropertyName),
                    })
                );
            }
            catch (Exception e)
            {
                DXMessageBox.Show($"{GlobalContext.HandleException(e, nameof(AccessRightsReadersReportViewModel), nameof(LoadData))}", Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
        

        ///<inheritdoc/>
        public override Task Saving()
        {
            // The report has nothing to save, so this completes at once.
            return Task.CompletedTask;
        }

        public override void Close()
        {
            // The streaming client is cleared and the aggregate stream is disposed if it exists,
            // before the base class closes.
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }
    }
}
