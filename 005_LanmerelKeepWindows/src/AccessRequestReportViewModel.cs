/*
 * Backs an access request report view. Create builds the view model through ViewModelSource and
 * copies the folder, report metadata, caption and icon onto it, and Initialize then sets the
 * custom-form column state and awaits GenerateReport. LoadData turns the AccessRequestMetadata
 * into a parameter object for AccessRequestReportLogic, awaits the rows it returns as dynamic
 * objects, and maps each one into ReportData. GetDateRange supplies the time window for those
 * parameters, and Close releases the streaming members before the base close runs.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Reports.ReportItemModel;
using Reports.ReportLogic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class AccessRequestReportViewModel : GenericReportViewModel<AccessRequestReportItemModel>
    {
        /// <summary>
        /// Passed to AccessRequestReportLogic as its collection name on every LoadData; it is a
        /// public field, so a change before loading changes what gets queried.
        /// </summary>
        public string Collection = "Events";

        /// <summary>
        /// Protected, so instances come from Create, where ViewModelSource.Create builds the
        /// DevExpress POCO view model around it.
        /// </summary>
        protected AccessRequestReportViewModel(GenericInfo generic) : base(generic)
        {

        }

        /// <summary>
        /// All work here is synchronous and the result is wrapped in a completed task. For
        /// commonName "Lobby" the caption is "Lobby " followed by the Report resource; for null or
        /// empty it is the Access_Request_Report resource.
        /// </summary>
        public static Task<AccessRequestReportViewModel> Create(FolderInfo folder, GenericInfo report, AccessRequestMetadata reportItem, Type reportMetadatType, string commonName)
        {
            var vm = ViewModelSource.Create(() => new AccessRequestReportViewModel(report));
            vm.Caption = !string.IsNullOrEmpty(commonName)? commonName + " " + Properties.Resources.Report : Properties.Resources.Access_Request_Report;
            vm.ReportItem = reportItem;
            vm.ReportMetadataType = reportMetadatType;
            vm.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            vm.Folder = folder;

            return Task.FromResult(vm);
        }

        protected async override Task Initialize()
        {
            try
            {
                // If ReportItem is not AccessRequestMetadata the cast gives null and this throws,
                // so GenerateReport never runs and the error only reaches the catch below.
                IsCustomFormSelected = (ReportItem as AccessRequestMetadata).CustomForm != null;
                CustomColumnHeader = GlobalContext.CapitilizeWord((ReportItem as AccessRequestMetadata).CustomFormProperty);

                await GenerateReport();
            }
            catch (Exception ex)
            {
                // Failures here are only written to the console, with no message box.
                Console.WriteLine(ex);
            }
        }

        public async override Task LoadData()
        {
            var convertedPropertyName = string.Empty;

            // A fresh Client is built on each load from the global base address and token.
            var reportLogic = new AccessRequestReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Collection, Folder);

            // Both values stay empty when no custom form is set, so the custom value lookup later
            // receives an empty property name.
            var customFormId = string.Empty;
            if ((ReportItem as AccessRequestMetadata).CustomForm != null)
            {
                convertedPropertyName = GlobalContext.CapitilizeWord((ReportItem as AccessRequestMetadata).CustomFormProperty);
                customFormId = (ReportItem as AccessRequestMetadata).CustomForm;
            }

            var eventTypes = (ReportItem as AccessRequestMetadata).EventTypes;

            // Any filter other than None becomes TimeFrame; the choice is passed on as an int.
            var dateTimeFilterType = ((ReportItem as AccessRequestMetadata).DateTimeFilterBy == AccessRequestDateTimeFilters.None) ? DateTimeFilterType.None : DateTimeFilterType.TimeFrame;

            // Badges maps to BadgeType, AccessLevels to AccessLevels, and every other value to
            // People.
            var peopleFilterTypes = ((ReportItem as AccessRequestMetadata).FilterBy == AccessRequestFilters.Badges) ? PeopleFilterType.BadgeType :
                                                                                                    ((ReportItem as AccessRequestMetadata).FilterBy == AccessRequestFilters.AccessLevels) ? PeopleFilterType.AccessLevels :
                                                                                                                                                                       PeopleFilterType.People;

            // Each stored key is wrapped in an AssociationViewModel over a BaseInfo carrying only
            // that key, which is the shape ConvertPersonFilters takes.
            var personPicks = await GlobalContext.ConvertPersonFilters(peopleFilterTypes, (ReportItem as AccessRequestMetadata).FilterByKeys
                                                                                                                                               .Select(x => new AssociationViewModel(new BaseInfo() { Key = x }, true))
                                                                                                                                               .ToList(), Folder);

            
            var getDateRange = GetDateRange();

            var perams = reportLogic.CreateAccessRequestReportPerams((ReportItem as AccessRequestMetadata).HidePersonalInfo,
                                                                     (ReportItem as AccessRequestMetadata).IncludeChildFolders,
                                                                     (ReportItem as AccessRequestMetadata).CustomForm != null,
                                                                     (ReportItem as AccessRequestMetadata).Readers,
                                                                     personPicks,
                                                                     eventTypes,
                                                                     (int)dateTimeFilterType,
                                                                     getDateRange,
                                                                     TimeZoneInfo.Local,
                                                                     string.Empty,
                                                                     string.Empty,
                                                                     convertedPropertyName,
                                                                     customFormId);

            // This call sits outside the try, so load errors propagate to the caller instead of
            // showing the message box.
            List<dynamic> eventsData = await reportLogic.LoadData(perams);

            Console.WriteLine(eventsData);
   
            try
            {
                // The ObservableCollection constructor enumerates the Select, so errors from the
                // dynamic member access or the DateTime cast of Time are raised inside this try
                // and leave ReportData unchanged.
                ReportData = new ObservableCollection<AccessRequestReportItemModel>(eventsData.Select(x => 
                new AccessRequestReportItemModel()
                {
                    Time = new BindableDateTime((DateTime)x.Time, DateTimeFormat.DefaultFormat),
                    Badge = x.Badge,
                    AccessLevels = x.AccessLevels,
                    Card = x.Card,
                    Reader = x.Reader,
                    Person = x.Person,
                    Tags = x.Tags,
                    TimeZone = x.ControllerTimeZone,
                    Event = x.Event,
                    Email = x.WorkEmail,
                    WorkPhone = x.WorkPhone,
                    CustomData = GlobalContext.GetCustomValue(x, convertedPropertyName),
                }));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "AccessRequestReportViewModel", "LoadData"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        private Tuple<DateTime, DateTime> GetDateRange()
        {
            var reportItem = ReportItem as AccessRequestMetadata;
            // Only the TimeFrame setting is resolved from the stored time frame string; every
            // other case uses the explicit bounds below.
            if (reportItem != null && reportItem.DateTimeFilterBy != AccessRequestDateTimeFilters.None && reportItem.DateTimeFilterBy == AccessRequestDateTimeFilters.TimeFrame)
            {
                // The TextEdit carries the same time frame text as TimeFrameString, and the window
                // is then read back from StartDate and EndDate and cast to DateTime.
                var dateTimeFilter = new DateTimeFilter() 
                                { DateTimeFilterType = DateTimeFilterType.TimeFrame, 
                                  TimeFrameString = reportItem.TimeFrame, 
                                  TimeFrame = new DevExpress.Xpf.Editors.TextEdit() { Text = reportItem.TimeFrame } 
                                  };

                return new Tuple<DateTime, DateTime>((DateTime)dateTimeFilter.StartDate, (DateTime)dateTimeFilter.EndDate);
            }

            // Missing bounds widen the range, so a start with no end runs to DateTime.MaxValue,
            // and neither bound set covers MinValue to MaxValue.
            return new Tuple<DateTime, DateTime>( ((reportItem.StartDateTime.HasValue) ? (DateTime)reportItem.StartDateTime : DateTime.MinValue),  ((reportItem.EndDateTime.HasValue) ? (DateTime)reportItem.EndDateTime : DateTime.MaxValue) );
        }

        /// <summary>
        /// There is nothing to persist, so saving completes at once.
        /// </summary>
        public override Task Saving()
        {
            return Task.CompletedTask;
        }

        public override void Close()
        {
            // The streaming client is dropped and the aggregate stream disposed, if present,
            // before the base class closes.
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }
    }
}
