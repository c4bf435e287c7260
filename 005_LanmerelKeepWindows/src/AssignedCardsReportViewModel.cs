/*
 * Builds the all-assigned-cards report. Create sets up a DevExpress POCO instance with its filter
 * item, caption, icon and folder. Initialize then awaits the inherited GenerateReport. LoadData
 * sends the ReportItem filters through AllAssignedCardsReportLogic, using a new Client built from
 * GlobalContext, and maps each returned dynamic row into a report item model in ReportData. Close
 * releases the streaming members.
 */
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using Reports.ReportItemModel;
using Reports;
using Reports.ReportLogic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    public class AssignedCardsReportViewModel : GenericReportViewModel<AllAssignedCardsReportItemModel>
    {
        /// <summary>
        /// Hides the base property and casts on every read, so anything other than a LocalMetadata
        /// stored through the base property throws InvalidCastException here.
        /// </summary>
        public new LocalMetadata ReportItem { get => (LocalMetadata)base.ReportItem; set => base.ReportItem = value; }

        /// <summary>
        /// Collection name passed to the report logic in LoadData.
        /// </summary>
        public string Collection = "KeepObjects";

        /// <summary>
        /// Protected, so instances come from Create, which goes through ViewModelSource.
        /// </summary>
        protected AssignedCardsReportViewModel(GenericInfo generic) : base(generic)
        {

        }

        /// <summary>
        /// Creates the view model for the specified folder.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="report">The report.</param>
        /// <param name="reportItem">The report item.</param>
        /// <param name="commonName"></param>
        /// <returns>Task&lt;AssignedCardsReportViewModel&gt;.</returns>
        public static Task<AssignedCardsReportViewModel> Create(FolderInfo folder, GenericInfo report, LocalMetadata reportItem, string commonName)
        {
            // ViewModelSource.Create returns a runtime-generated subclass, which is why the
            // constructor only needs to be protected.
            var vm = ViewModelSource.Create(() => new AssignedCardsReportViewModel(report));
            vm.ReportItem = reportItem;
            // For example, a commonName of "Lobby" gives "Lobby " followed by the Report resource.
            // A null or empty name falls back to the generic all-cards caption.
            vm.Caption = !string.IsNullOrEmpty(commonName) ? commonName + " " + Resources.Report : Resources.All_Assigned_Cards_Report;
            vm.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");

            vm.Folder = folder;
            // All setup is synchronous, so the result is wrapped in an already completed task.
            return Task.FromResult(vm);
        }

        /// <summary>
        /// Initializes the asynchronous.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                await GenerateReport();
            }
            catch (Exception ex)
            {
                // Failures here are only written to the console, and the user sees nothing.
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        /// <returns>Task.</returns>
        public override async Task LoadData()
        {
            var generator = new AllAssignedCardsReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Collection, Folder);
            // CardStatus is passed as its integer value, and expiresAfter is passed by name after
            // the positional null.
            var perams = generator.CreateAllAssignedCardsReportPerams(ReportItem.HidePersonalInfo, ReportItem.IncludeChildFolders, ReportItem.CurrentOnly, (int)ReportItem.CardStatus, TimeZoneInfo.Local, null, ReportItem.ExpiresBefore, expiresAfter: ReportItem.ExpiresAfter);
            List<object> unusedCards = await generator.LoadData(perams);
            // A null result leaves ReportData as it was.
            if (unusedCards != null)
            {
                try
                {
                    // Members on each row are bound at runtime, so a missing or mistyped member
                    // throws here. The collection constructor enumerates the Select at once, so
                    // such errors reach the catch below. Null dates become empty strings, and
                    // others use the current culture's ToString.
                    ReportData = new System.Collections.ObjectModel.ObservableCollection<AllAssignedCardsReportItemModel>(unusedCards
                        .Select((dynamic x) => new AllAssignedCardsReportItemModel()
                        {
                            Person = x.Person,
                            DisplayCardNumber = x.DisplayCardNumber,
                            EncodedCardNumber = x.EncodedCardNumber,
                            Active = x.Active,
                            BadgeType = x.BadgeType,
                            ActiveOn = x.ActiveOn != null ? ((DateTime)x.ActiveOn).ToString() : "",
                            ExpiresOn = x.ExpiresOn != null ? ((DateTime)x.ExpiresOn).ToString() : "",
                            ManagerLevel = x.ManagerLevel,
                            Tags = x.Tags,
                            WorkEmail = x.WorkEmail,
                            WorkPhone = x.WorkPhone
                        }));
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AssignedCardsReportViewModel), nameof(LoadData)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            }
        }

        /// <summary>
        /// Saving this instance.
        /// </summary>
        /// <returns>Task.</returns>
        public override Task Saving()
        {
            // There is nothing to persist for this report.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public override void Close()
        {
            // The stream is disposed only if present, before the base class finishes closing.
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }
    }
}
