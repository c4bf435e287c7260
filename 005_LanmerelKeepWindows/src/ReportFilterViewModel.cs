using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The filter dialog of the generic reports (ReportViewModel, ReportNameReportViewModel, ReaderModesReportViewModel):
    /// the report reads the chosen filters from it once ButtonResult is Ok.
    /// </summary>
    public class ReportFilterViewModel : PanelViewModel
    {
        private ReportFilterView ReportFilterView { get; set; }

        public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;

        public ReportFilterModel[] Filters { get; set; } = new ReportFilterModel[] { };

        public virtual PersonInfo Person { get; set; }

        public ReportMetadataBase ReportItem { get; set; }

        public Type ReportMetadataType { get; set; }

        public bool ShowScheduling { get; set; }

        /// <summary>The scheduled job whose report filters are edited, when opened from a scheduled report.</summary>
        public CronJobInfo CronJob { get; set; }

        public virtual DateTime? StartDate { get; set; }

        public virtual DateTime? EndDate { get; set; }

        public virtual DateTime? ActiveAfter { get; set; }

        public virtual DateTime? ExpiresBefore { get; set; }

        public virtual DateTime? ArrivedAfter { get; set; }

        public virtual DateTime? ArrivalDate { get; set; }

        public virtual DateTime? DayInWeek
        {
            get { return GetProperty(() => DayInWeek); }
            set { SetProperty(() => DayInWeek, value); RaisePropertyChanged(() => SelectedWeek); }
        }

        /// <summary>The week DayInWeek falls in, Monday to Sunday, as the report's title shows it.</summary>
        public string SelectedWeek => DayInWeek.HasValue
            ? DayInWeek.Value.StartOfWeek(DayOfWeek.Monday).ToShortDateString() + " - " + DayInWeek.Value.StartOfWeek(DayOfWeek.Monday).AddDays(6).ToShortDateString()
            : "";

        public virtual bool CurrentOnly { get; set; }

        public virtual bool ActiveAccessLevelsOnly { get; set; }

        public virtual bool ActiveCardHoldersOnly { get; set; }

        public virtual bool InAndOut { get; set; }

        public virtual CardStatusType CardStatusType { get; set; }

        public virtual int DaysNotUsed { get; set; }

        /// <summary>The minutes in and out times are rounded to (0: not rounded).</summary>
        public virtual int RoundingValue { get; set; }

        /// <summary>The minutes of unpaid lunch taken off each worked day.</summary>
        public virtual int UnpaidLunch { get; set; }

        public virtual string AccessLevelKey { get; set; }

        public virtual string BadgeKey { get; set; }

        public virtual string ReaderKey { get; set; }

        public virtual AssociationViewModel Reader { get; set; }

        public virtual ObservableCollection<AssociationViewModel> AssignedPeople { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AssignedAccessLevels { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AssignedBadgeTypes { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AssignedEventTypes { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AssignedReaders { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AssignedInReaders { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AssignedOutReaders { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AssignedOtherReaders { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual bool IsCustomFormSelected { get; set; }

        public virtual CustomFormItemViewModel CustomForm { get; set; }

        public virtual CustomFormPropertyModel CustomFormProperty { get; set; }

        public virtual DateTime? CustomFormPropertyStartDate { get; set; }

        public virtual DateTime? CustomFormPropertyEndDate { get; set; }

        /// <summary>
        /// Edits the filters of a scheduled report (the job's JobDefinition link carries them).
        /// </summary>
        public static ReportFilterViewModel ShowDialog(FolderInfo folder, CronJobInfo cronJob, PersonInfo person)
        {
            var vm = ViewModelSource.Create(() => new ReportFilterViewModel());
            vm.Folder = folder;
            vm.CronJob = cronJob;
            vm.Person = person;
            vm.ShowScheduling = true;
            vm.ReportFilterView = new ReportFilterView { Owner = GlobalContext.MainView, DataContext = vm };
            vm.ReportFilterView.ShowDialog();
            return vm;
        }

        public static ReportFilterViewModel ShowDialog(FolderInfo folder, ReportFilterModel[] filters, bool showScheduling)
            => ShowDialog(folder, filters, null, null, null, showScheduling);

        /// <summary>
        /// Shows the dialog modally and returns once it is closed; ButtonResult says whether the filters were accepted.
        /// </summary>
        public static ReportFilterViewModel ShowDialog(FolderInfo folder, ReportFilterModel[] filters, PersonInfo person = null,
            ReportMetadataBase reportItem = null, Type reportMetadataType = null, bool showScheduling = true)
        {
            var vm = ViewModelSource.Create(() => new ReportFilterViewModel());
            vm.Folder = folder;
            vm.Filters = filters ?? new ReportFilterModel[] { };
            vm.Person = person;
            vm.ReportItem = reportItem;
            vm.ReportMetadataType = reportMetadataType;
            vm.ShowScheduling = showScheduling;
            vm.ReportFilterView = new ReportFilterView { Owner = GlobalContext.MainView, DataContext = vm };
            vm.ReportFilterView.ShowDialog();
            return vm;
        }

        public void Ok()
        {
            ButtonResult = PromptButtons.Ok;
            ReportFilterView?.Close();
        }

        public void Cancel()
        {
            ButtonResult = PromptButtons.Cancel;
            ReportFilterView?.Close();
        }
    }
}
