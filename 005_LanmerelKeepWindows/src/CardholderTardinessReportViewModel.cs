/*
 * Builds a report of late cardholder arrivals for a folder. Create sets up the view model with its
 * report item, caption, image and folder. Initialize resolves the people filter into Filters
 * before generating the report. LoadData asks a report logic object for parameters built from the
 * report item's settings, the filters and the access event keys. It then maps the returned dynamic
 * rows into item models, ordered newest adjusted arrival first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using DevExpress.Xpf.Core;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.Windows.Properties;
using Reports.ReportItemModel;
using Reports.ReportLogic;

namespace Lanmerel.Keep.Windows
{
    public class CardholderTardinessReportViewModel : GenericReportViewModel<CardholderTardinessReportItemModel>
    {
        /// <summary>
        /// Hides the base property to give it the LocalMetadata type; the getter's cast throws if
        /// the base holds any other type.
        /// </summary>
        public new LocalMetadata ReportItem { get => (LocalMetadata)base.ReportItem; set => base.ReportItem = value; }

        /// <summary>
        /// Set by LoadFilters and passed into the report parameters.
        /// </summary>
        public string[] Filters { get; set; }
        /// <summary>
        /// Collection name handed to the report logic on every load.
        /// </summary>
        public string Collection = "Events";
        protected CardholderTardinessReportViewModel(GenericInfo generic) : base(generic)
        {

        }

        /// <summary>
        /// ViewModelSource builds the instance through the DevExpress POCO factory, so the
        /// protected constructor is reached only from here. The caption uses commonName plus the
        /// Report resource when commonName is non-empty, otherwise the default title.
        /// </summary>
        public static Task<CardholderTardinessReportViewModel> Create(FolderInfo folder, GenericInfo report, LocalMetadata reportItem, string commonName)
        {
            var result = ViewModelSource.Create(() => new CardholderTardinessReportViewModel(report));
            result.ReportItem = reportItem;
            result.Caption = (!string.IsNullOrEmpty(commonName)
                ? commonName + " " + Resources.Report
                : Resources.Cardholder_Tardiness_Report);
            result.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            result.Folder = folder;
            return Task.FromResult(result);
        }

        protected override async Task Initialize()
        {
            try
            {
                // Filters must be resolved before generation, because the report parameters read
                // them.
                await LoadFilters();
                await GenerateReport();
            }catch(Exception e)
            {
                Console.WriteLine(e);
                GlobalContext.DisplayError("CardholderTardinessReportViewModel", "Initialize", e);
            }
        }

        public override async Task LoadData()
        {
            CardholderTardinessReportLogic cardholderTardinessReportLogic =
                new CardholderTardinessReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Collection, Folder);

            // Keys of the access granted and denied event types that are defined; unset types are
            // dropped, so with only the two plain types present the array holds two keys.
            var reasons = new[]
            {
                GlobalContext.AccessDeniedEventType?.Key,
                GlobalContext.IntegrationServiceAccessDenied?.Key,
                GlobalContext.IntegrationServiceAccessGranted?.Key,
                GlobalContext.AccessGrantedEventType?.Key
            }.Where(x => x != null).ToArray();
            dynamic @params = cardholderTardinessReportLogic.CreateCardholderTardinessReportParams(ReportItem.HidePersonalInfo, ReportItem.IncludeChildFolders, Filters, reasons, ReportItem.ArrivedAfter, TimeZoneInfo.Local, "", "");
            // This call sits outside the try below, so its errors reach the caller.
            List<dynamic> reportData = await cardholderTardinessReportLogic.LoadData(@params, true);
            try
            {
                // Replaces the whole collection instead of updating it in place.
                ReportData = new ObservableCollection<CardholderTardinessReportItemModel>(
                    reportData.Select(x => new CardholderTardinessReportItemModel
                    {
                        Person = x.Person,
                        WorkEmail = x.WorkEmail,
                        MobilePhone = x.MobilePhone,
                        ArrivalTime = x.ArrivalTime,
                        ArrivalTimeAdjusted = x.ArrivalTimeAdjusted,
                        ArrivalReader = x.ArrivalReader,
                        Tags = x.Tags,
                        TimeZone = x.ControllerTimeZone
                    })
                    .OrderByDescending(d => d.ArrivalTimeAdjusted)
                );
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "CardholderTardinessReportViewModel", "LoadData"),
                    Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        public async Task LoadFilters()
        {
            
            // For badge type and access level filters, ForKeys hold object ids that are fetched
            // and converted into person filters. Any other filter type uses the keys as they are.
            if (ReportItem.PeopleFilter == PeopleFilterType.BadgeType || ReportItem.PeopleFilter == PeopleFilterType.AccessLevels) 
            {
                if (ReportItem.ForKeys.Any())
                {
                    IEnumerable<AssociationViewModel> association = (await GlobalContext.Client.GetByIdsAsync(ReportItem.ForKeys)).Select(x => new AssociationViewModel(x, true));
                    Filters = await GlobalContext.ConvertPersonFilters(ReportItem.PeopleFilter, association, Folder);
                }
                else
                {
                    Filters = new string[] { };
                }
            }
            else
            {
                // A null key list becomes an empty filter.
                Filters = ReportItem.ForKeys ?? new string[] { };
            }
        }

        /// <summary>
        /// The report has no state to save.
        /// </summary>
        public override Task Saving()
        {
            return Task.CompletedTask;
        }

        public override void Close()
        {
            // Drops the streaming client and disposes the aggregate stream before the base close
            // runs.
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }

        /// <summary>
        /// "Never" maps to default(DateTime). Any other text is parsed with the current culture and
        /// throws on a bad format.
        /// </summary>
        private DateTime DateTimeParser(string dateTime)
        {
            if (dateTime != "Never")
                return DateTime.Parse(dateTime);

            return new DateTime();
        }
    }
}
