/*
 * Builds the access-rights-per-person report from the web API. Create configures the caption, the
 * report settings and the folder on a DevExpress POCO proxy. Initialize derives the custom-form
 * flag and column header, then hands off to GenerateReport. LoadData sends the report options
 * through AccessRightsForPeople and maps the dynamic rows into item models that replace
 * ReportData. Close releases the streaming objects before the base cleanup.
 */
namespace Lanmerel.Keep.Windows
{
    using DevExpress.Mvvm.POCO;
    using DevExpress.Xpf.Core;
    using Lanmerel.Keep.WebApi.Model;
    using Lanmerel.Keep.WebApi.Wrapper;
    using Newtonsoft.Json;
    using Reports.ReportItemModel;
    using Reports.ReportLogic;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;

    public class AccessRightsPeopleReportViewModel : GenericReportViewModel<AccessRightsForPeopleReportItemModel>
    {
        /// <summary>
        /// Hides the base property with a typed view, so the base must hold a LocalMetadata or the
        /// cast throws InvalidCastException.
        /// </summary>
        public new LocalMetadata ReportItem { get => (LocalMetadata)base.ReportItem; set => base.ReportItem = value; }

        public string Collection = "KeepObjects";

        protected AccessRightsPeopleReportViewModel(GenericInfo generic) : base(generic)
        {

        }

        public static Task<AccessRightsPeopleReportViewModel> Create(FolderInfo folder, GenericInfo report, LocalMetadata reportItem, string commonName)
        {
            // The constructor is protected because ViewModelSource creates a runtime subclass of
            // this type.
            var vm = ViewModelSource.Create(() => new AccessRightsPeopleReportViewModel(report));
            // For example, commonName "Lobby" gives "Lobby " plus the localized Report word, while
            // a null or empty name falls back to the generic report title.
            vm.Caption = !string.IsNullOrEmpty(commonName) ? commonName + " " + Properties.Resources.Report : Properties.Resources.Access_Rights_for_Person_Report;
            vm.ReportItem = reportItem;
            vm.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            vm.Folder = folder;
            return Task.FromResult(vm);
        }

        protected override async Task Initialize()
        {
            try
            {
                this.IsCustomFormSelected = this.ReportItem.CustomForm == null ? false : true;
                this.CustomColumnHeader = GlobalContext.CapitilizeWord(this.ReportItem.CustomFormProperty);
                // Any exception here is only written to the console and is never shown to the
                // user.
                await GenerateReport();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        public override async Task LoadData()
        {
            var arsp = new AccessRightsForPeople(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Collection, Folder);
            string convertedPropertyName = string.Empty;
            string customFormName = string.Empty;
            if (ReportItem.CustomForm != null)
            {
                convertedPropertyName = GlobalContext.CapitilizeWord(ReportItem.CustomFormProperty);
                customFormName = ReportItem.CustomForm;
            }
            // The custom-form flag repeats the null check above, so the request and the CustomData
            // column follow the same form setting.
            var args = arsp.CreateAccessRightsReportPerams(ReportItem.HidePersonalInfo, ReportItem.IncludeChildFolders, ReportItem.ForKeys, ReportItem.CustomForm != null, ReportItem.ActiveAccessLevelsOnly, string.Empty, string.Empty, convertedPropertyName, customFormName);
            // Failures from this call happen before the try block, so they reach the caller
            // instead of the message box.
            List<dynamic> reportData = await arsp.LoadData(args);
            Console.WriteLine(reportData);
            try
            {
                // The ObservableCollection constructor enumerates the lazy Select at once, so
                // mapping errors, such as a dynamic member the API row lacks, are caught below.
                this.ReportData = new ObservableCollection<AccessRightsForPeopleReportItemModel>(
                    reportData.Select(x => new AccessRightsForPeopleReportItemModel
                    {
                        Person = x.person,
                        WorkPhone = x.WorkPhone,
                        WorkEmail = x.WorkEmail,
                        AccessLevel = x.AccessLevel,
                        Reader = x.Reader,
                        Schedule = x.Schedule,
                        ElevatorAccessLevel = x.ElevatorAccessLevel,
                        Tags = x.Tags,
                        CustomData = GlobalContext.GetCustomValue(x, convertedPropertyName)
                    }));
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(AccessRightsPeopleReportViewModel), nameof(LoadData)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public override Task Saving()
        {
            return Task.CompletedTask;
        }

        public override void Close()
        {
            // The streaming client is cleared and AggStream is disposed before the base class
            // finishes closing.
            this.StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }
    }
}
