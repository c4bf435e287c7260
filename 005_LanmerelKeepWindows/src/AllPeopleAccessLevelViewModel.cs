/*
 * Builds and fills the view model for the report of all people with a selected access level.
 * Create makes a DevExpress POCO instance and sets its caption, icon, report item and folder.
 * Initialize reads the custom-form settings from the report item and then awaits GenerateReport.
 * LoadData sends the report item's filters to the report logic through a new client built from the
 * global connection settings, and turns each returned dynamic row into a typed item in ReportData.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Mvvm.POCO;
using Reports.ReportItemModel;
using DevExpress.Xpf.Core;
using Reports.ReportLogic;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class AllPeopleAccessLevelViewModel : GenericReportViewModel<AllPeopleForAccessLevelReportItemModel>
    {       
        /// <summary>
        /// Hides the base property with a typed view. The getter casts whatever the base holds, so
        /// a value that is not LocalMetadata throws InvalidCastException.
        /// </summary>
        public new LocalMetadata ReportItem { get => (LocalMetadata)base.ReportItem; set => base.ReportItem = value; }

        /// <summary>
        /// Collection name passed to the report logic in LoadData.
        /// </summary>
        public string Collection = "KeepObjects";

        protected AllPeopleAccessLevelViewModel(GenericInfo generic) : base(generic)
        {
        }


        public static Task<AllPeopleAccessLevelViewModel> Create(FolderInfo folder, GenericInfo report, LocalMetadata reportItem, string commonName)
        {
            // The constructor is protected, so the instance can only be built here through
            // ViewModelSource, which returns a generated subclass.
            var viewModel = ViewModelSource.Create(() => new AllPeopleAccessLevelViewModel(report));

            //if we have a common name, then its a saved report item, so prepend that to the title, or else its a new item - just use the default caption
            viewModel.Caption = !string.IsNullOrEmpty(commonName) ? string.Format("{0} {1}", commonName, Resources.Report) : Resources.Show_All_People_For_Selected_Access_Level;

            viewModel.ReportItem = reportItem;
            viewModel.CaptionImage = DXImageHelper.GetImageSource($"/Images/Reports/GroupHeader_16x16.png");

            viewModel.Folder = folder;

            // Nothing is awaited here, so the view model is returned as an already completed task.
            return Task.FromResult<AllPeopleAccessLevelViewModel>(viewModel);
        }

        protected override async Task Initialize()
        {
            try
            {
                // Same non-null test that LoadData uses to decide whether custom-form data is
                // requested.
                IsCustomFormSelected = ReportItem.CustomForm != null;
                this.CustomColumnHeader = GlobalContext.CapitilizeWord(ReportItem.CustomFormProperty);
                await GenerateReport();
            }
            catch (Exception ex)
            {
                // Failures here are only written to the console and are not shown to the user.
                Console.WriteLine(ex);
            }
        }

        public override async Task LoadData()
        {            
            var logic = new AllPeopleForAccessLevelReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Collection, this.Folder);

            // Both stay empty when no custom form is chosen, so GetCustomValue is then called with
            // an empty property name.
            var convertedPropertyName  = string.Empty;
            var chosenCustomForm       = string.Empty;

            if(this.ReportItem.CustomForm != null)
            {
                convertedPropertyName = GlobalContext.CapitilizeWord(this.ReportItem.CustomFormProperty);
                chosenCustomForm      = this.ReportItem.CustomForm;
            }

            var perams = logic.CreateAllPeopleForAccessLevelReportPerams(ReportItem.HidePersonalInfo, ReportItem.IncludeChildFolders, ReportItem.AccessLevelKey, ReportItem.CustomForm != null, "", "", convertedPropertyName, chosenCustomForm);

            List<dynamic> result = await logic.LoadData(perams);
            Console.WriteLine(result);

            try
            {
                // Select is lazy, but the collection constructor enumerates it inside this try.
                // Runtime binder errors from the dynamic rows are therefore caught below.
                this.ReportData = new ObservableCollection<AllPeopleForAccessLevelReportItemModel>(result.Select(x =>
                {
                    return new AllPeopleForAccessLevelReportItemModel
                    {
                        Person = x.Person,
                        WorkPhone = x.WorkPhone,
                        WorkEmail = x.WorkEmail,
                        BadgeType = x.BadgeType,
                        DisplayCardNumber = x.DisplayCardNumber,
                        EncodedCardNumber = x.EncodedCardNumber,
                        ActiveOn = x.ActiveOn,
                        ExpiresOn = x.ExpiresOn,
                        Tags = x.Tags,
                        CustomData = GlobalContext.GetCustomValue(x, convertedPropertyName)
                    };
                }));
            }

            catch (Exception ex)
            {
                // On failure ReportData keeps its previous value.
                DXMessageBox.Show(GlobalContext.HandleException(ex, "PeopleReportViewModel", "LoadData"), Lanmerel.Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK);
            }
        }


        public override Task Saving()
        { 
            // This report has nothing to persist.
            return Task.CompletedTask; 
        }

        public override void Close()
        {
            // Drops the streaming client and disposes the aggregate stream, if one exists, before
            // the base close runs.
            this.StreamingClient = null;

            this.AggStream?.Dispose();

            base.Close();
        }

    }

}
