/*
 * Backs a badge type report grid. Create builds the view model through the DevExpress POCO factory
 * and sets its caption, icon, metadata and folder. Initialize reads the custom-form settings from
 * the metadata and then awaits GenerateReport. LoadData builds report logic over a new client that
 * reuses the global base address and token, passes the metadata flags as parameters, and maps each
 * returned dynamic row into a typed grid item. Close clears the streaming client and disposes the
 * aggregate stream before the base close.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using Reports.ReportItemModel;
using Reports.ReportLogic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Badge Type Report with a data grid
    /// </summary>
    public class BadgeTypeReportViewModel : GenericReportViewModel<BadgeTypeReportItemModel>
    {
        /// <summary>
        /// Hides the base property with a typed view; the getter casts, so a base value of another
        /// type throws InvalidCastException.
        /// </summary>
        public new BadgeTypeMetadata ReportItem { get => (BadgeTypeMetadata)base.ReportItem; set => base.ReportItem = value; }

        #region Constructors

        /// <summary>
        /// Collection name handed to the report logic in LoadData; as a public field it can be
        /// changed before data is loaded.
        /// </summary>
        public string Collection = "KeepObjects";

        /// <summary>
        /// Create a new instance of one of these from serialized data
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="report"></param>
        /// <param name="reportItem"></param>
        /// <param name="reportMetadatType"></param>
        /// <param name="commonName"></param>
        /// <returns></returns>
        public static Task<BadgeTypeReportViewModel> Create(FolderInfo folder, GenericInfo report, BadgeTypeMetadata reportItem, Type reportMetadatType, string commonName)
        {
            // ViewModelSource.Create instantiates a DevExpress runtime-generated subclass, which
            // is why the constructor can stay protected.
            var vm = ViewModelSource.Create(() => new BadgeTypeReportViewModel(report));
            // Example: commonName "Staff" gives "Staff " followed by the Report resource; a null
            // or empty name falls back to the Badge_Type_Report resource.
            vm.Caption = !string.IsNullOrEmpty(commonName) ? $"{commonName} {Resources.Report}" : Resources.Badge_Type_Report;
            vm.ReportItem = reportItem;
            vm.ReportMetadataType = reportMetadatType;
            vm.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            vm.Folder = folder;
            // All setup is synchronous, so the finished instance is returned as an already
            // completed task.
            return Task.FromResult(vm);
        }

        protected BadgeTypeReportViewModel(GenericInfo generic) : base(generic) { }
        #endregion

        #region Overrides

        /// <summary>
        /// Set up the View-model
        /// </summary>
        /// <returns></returns>
        protected override async Task Initialize()
        {
            // Any exception here, including one from GenerateReport, is only written to the
            // console and not rethrown, so callers see a completed task.
            try
            {
                IsCustomFormSelected = ReportItem.CustomForm != null;
                CustomColumnHeader = GlobalContext.CapitilizeWord(ReportItem.CustomFormProperty);
                await GenerateReport();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Load the report rows
        /// </summary>
        /// <returns></returns>
        public override async Task LoadData()
        {
            var logic = new BadgeTypeReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Collection, Folder);
            //Badge Type Specific Params
            var convertedPropertyName = string.Empty;
            var customForm = "";
            // The property name and form name are filled only when a custom form is set; otherwise
            // both stay empty strings.
            if (ReportItem.CustomForm != null)
            {
                convertedPropertyName = GlobalContext.CapitilizeWord(ReportItem.CustomFormProperty);
                customForm = ReportItem.CustomForm;
            }
            // The third argument repeats the custom-form check, so it is true exactly when the two
            // strings above were filled.
            var args = logic.CreateBadgeTypeReportParams(
                ReportItem.HidePersonalInfo,
                ReportItem.IncludeChildFolders,
                ReportItem.CustomForm != null,
                "",
                "",
                convertedPropertyName,
                customForm
                );
            // This call sits outside the try, so a failure while fetching propagates to the caller
            // instead of showing the error box.
            List<dynamic> result = await logic.LoadData(args);
            Console.WriteLine(result);
            try
            {
                // The collection constructor enumerates the whole Select inside the try; a row
                // lacking a member fails at runtime through dynamic binding, is reported in a
                // message box, and leaves ReportData unchanged.
                ReportData = new ObservableCollection<BadgeTypeReportItemModel>(
                        result.Select(item => new BadgeTypeReportItemModel
                        {
                            Person = item.Person,
                            WorkEmail = item.WorkEmail,
                            WorkPhone = item.WorkPhone,
                            BadgeType = item.BadgeType,
                            AccessLevels = item.AccessLevels,
                            DisplayCardNumber = item.DisplayCardNumber,
                            ActiveOn = new BindableDateTime(item.ActiveOn),
                            ExpiresOn = new BindableDateTime(item.ExpiresOn),
                            Tags = item.Tags,
                            CustomData = GlobalContext.GetCustomValue(item, convertedPropertyName)
                        })
                    );
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "BadgeTypeReportViewModel", "LoadData"), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.MessageBoxResult.OK);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Saving has nothing to persist and completes immediately.
        /// </summary>
        public override Task Saving() => Task.CompletedTask;

        #endregion

        public override void Close()
        {
            StreamingClient = null;
            // The null-conditional call skips disposal when no aggregate stream was ever created.
            AggStream?.Dispose();
            base.Close();
        }
    }
}
