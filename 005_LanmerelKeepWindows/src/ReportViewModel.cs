/*
 * View model for one report document: it holds the report's type, associated type, columns,
 * filters and options, and its DevExpress POCO instance is built by the static factory. Most state
 * lives in the base class's generic property store. The ReportType and AssociatedType setters
 * store values only after initialization and then reload the dependent data. Initialize fills the
 * type lists, rebuilds the assigned columns from the saved column keys, subscribes to their
 * changes, and can generate the report at once. Column edits raise ReportColumnChanged and reach
 * the base change handling only while editing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
	public partial class ReportViewModel : GenericDocumentViewModel<GenericInfo, ReportModel>
	{
		private AssociationViewModel CustomFormColumn;

		public ReportFilterViewModel ReportFilterViewModel;

		public string Description
		{
			get
			{
				return base.GetGenericProperty<string>(() => this.Description);
			}
			set
			{
				base.SetGenericProperty<string>(() => this.Description, value, null);
			}
		}

		public string ReportType
		{
			get
			{
				// A report with no stored type reads as "None", which HasReportType and the
				// special-case flags compare against.
				return base.GetGenericProperty<string>(() => this.ReportType) ?? "None";
			}
			set
			{
				// Values set before initialization are dropped, so the reload in
				// OnReportTypeChanged cannot run during construction or loading.
				if (this.IsInitialized)
				{
					base.SetGenericProperty<string>(() => this.ReportType, value, null);
					this.OnReportTypeChanged();
				}
			}
		}

		/// <summary>
		/// Clearing AssociatedType first means a new report type never keeps the previous type's
		/// association. Through the AssociatedType setter, that clear also starts an
		/// associated-type reload before the report-type data loads. Being async void, callers
		/// cannot await it.
		/// </summary>
		public async void OnReportTypeChanged()
		{
			this.AssociatedType = "None";
			await this.LoadReportTypeData();
		}

		public bool HasReportType => this.ReportType != "None";

		public virtual bool AllowEditing { get; set; }

		public string AssociatedType
		{
			get
			{
				return base.GetGenericProperty<string>(() => this.AssociatedType) ?? "None";
			}
			set
			{
				if (this.IsInitialized)
				{
					base.SetGenericProperty<string>(() => this.AssociatedType, value, null);
					this.OnAssociatedTypeChanged();
				}
			}
		}

		public async void OnAssociatedTypeChanged()
		{
			await this.LoadAssociatedTypeData();
		}

		public string[] Columns
		{
			get
			{
				return base.GetGenericProperty<string[]>(() => this.Columns);
			}
			set
			{
				base.SetGenericProperty<string[]>(() => this.Columns, value, null);
			}
		}

		/// <summary>
		/// Raised after Initialize rebuilds the assigned columns and on every change to the watched
		/// column collection.
		/// </summary>
		public event EventHandler<EventArgs> ReportColumnChanged;

		public ReportFilterModel[] Filters
		{
			get
			{
				return base.GetGenericProperty<ReportFilterModel[]>(() => this.Filters);
			}
			set
			{
				base.SetGenericProperty<ReportFilterModel[]>(() => this.Filters, value, null);
			}
		}

		public ReportMetadataBase ReportItem
		{
			get
			{
				return base.GetGenericProperty<ReportMetadataBase>(() => this.ReportItem);
			}
			set
			{
				base.SetGenericProperty<ReportMetadataBase>(() => this.ReportItem, value, null);
			}
		}

		public Type ReportMetadataType
		{
			get
			{
				return base.GetGenericProperty<Type>(() => this.ReportMetadataType);
			}
			set
			{
				base.SetGenericProperty<Type>(() => this.ReportMetadataType, value, null);
			}
		}

		public string DateType
		{
			get
			{
				return base.GetGenericProperty<string>(() => this.DateType);
			}
			set
			{
				base.SetGenericProperty<string>(() => this.DateType, value, null);
			}
		}

		public string DateFilter
		{
			get
			{
				return base.GetGenericProperty<string>(() => this.DateFilter);
			}
			set
			{
				base.SetGenericProperty<string>(() => this.DateFilter, value, null);
			}
		}

		private DateTime[] Days { get; set; }

		public bool NoDuplicates
		{
			get
			{
				return base.GetGenericProperty<bool>(() => this.NoDuplicates);
			}
			set
			{
				base.SetGenericProperty<bool>(() => this.NoDuplicates, value, null);
			}
		}

		private bool LastUsedEvents { get; set; }

		public virtual bool IsEditing { get; set; }

		public virtual bool AutoFilterReport { get; set; }

		public virtual bool CanSchedule
		{
			get
			{
				// Scheduling needs loaded report metadata and a folder that is an InstanceInfo.
				// Any other folder kind disables it.
				return this.ReportItem != null && this.Folder is InstanceInfo;
			}
		}

		public virtual bool ScheduleSupported { get; set; }

		public virtual string[] AutoFilterValues { get; set; }

		public virtual bool IsGenerating { get; set; }

		/// <summary>
		/// DevExpress POCO calls this after the virtual IsGenerating changes, so bindings to
		/// ShowLoading refresh along with it.
		/// </summary>
		public void OnIsGeneratingChanged()
		{
			base.RaisePropertyChanged<bool>(() => this.ShowLoading);
		}

		public override bool ShowLoading
		{
			get
			{
				// The spinner shows only when the base reports the document loaded and a
				// generation is running.
				return base.IsLoaded && this.IsGenerating;
			}
		}

		public void OnNoDuplicatesChanged()
		{
			// Toggling NoDuplicates rebuilds the displayed rows through SetReportData.
			this.SetReportData();
		}

		public override string Key
		{
			get
			{
				// Concatenates the report name with the folder key, so a report "Daily" in folder
				// key "F1" gives "DailyF1". The cast throws if Folder is not a BaseInfo.
				return this.CommonName + ((BaseInfo)this.Folder).Key;
			}
		}

		/// <summary>
		/// Filled by Initialize with the fixed list of report types, "None" first.
		/// </summary>
		public virtual ObservableCollection<ReportTypeViewModel> ReportTypes { get; set; } = new ObservableCollection<ReportTypeViewModel>();

		public virtual ObservableCollection<ReportTypeViewModel> AssociatedTypes { get; set; } = new ObservableCollection<ReportTypeViewModel>();

		public virtual ObservableCollection<AssociationViewModel> AvailableColumns { get; set; } = new ObservableCollection<AssociationViewModel>();

		public virtual ObservableCollection<AssociationViewModel> AssignedColumns { get; set; } = new ObservableCollection<AssociationViewModel>();

		public virtual ObservableCollection<IDictionary<string, object>> ReportData { get; set; } = new ObservableCollection<IDictionary<string, object>>();

		private ObservableCollection<ReportItemViewModel> KeepObjects = new ObservableCollection<ReportItemViewModel>();

		private ObservableCollection<EngageIpGatewayInfo> EngageGateways = new ObservableCollection<EngageIpGatewayInfo>();

		private ObservableCollection<ReportEventViewModel> Events = new ObservableCollection<ReportEventViewModel>();

		private ObservableCollection<PersonInfo> People = new ObservableCollection<PersonInfo>();

		protected ReportViewModel(GenericInfo item) : base(item)
		{
		}

		public bool IsAccessRightsForPersonReport
		{
			get
			{
				// Each of these four flags needs an exact ReportType and AssociatedType string
				// pair plus NoDuplicates. "AccessLevels" and "AccessLevel" are different report
				// types here.
				return this.ReportType == "People" && this.AssociatedType == "AccessLevelEntries" && this.NoDuplicates;
			}
		}

		public bool IsAccesslevelsForReaderReport
		{
			get
			{
				return this.ReportType == "AccessLevels" && this.AssociatedType == "People" && this.NoDuplicates;
			}
		}

		public bool IsPeopleForAccessLevelReport
		{
			get
			{
				return this.ReportType == "AccessLevel" && this.AssociatedType == "People" && this.NoDuplicates;
			}
		}

		public bool IsAccessRightsForAccessLevelReport
		{
			get
			{
				return this.ReportType == "AccessLevel" && this.AssociatedType == "AccessLevelEntries" && this.NoDuplicates;
			}
		}

		public bool IsSpecialCaptionSet { get; set; }

		public bool DisableSort { get; set; }

		public static Task<ReportViewModel> Create(FolderInfo folder, GenericInfo report, bool isEditing = false, string[] autoFilter = null)
		{
			// ViewModelSource builds the DevExpress POCO subclass, which adds change notification
			// to the virtual properties. Initialize is not called here, and the returned task is
			// already complete.
			ReportViewModel reportViewModel = ViewModelSource.Create<ReportViewModel>(() => new ReportViewModel(report));
			reportViewModel.IsEditing = isEditing;
			// An unnamed report gets the localized New_Report caption.
			reportViewModel.Caption = (reportViewModel.CommonName ?? Properties.Resources.New_Report);
			reportViewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
			reportViewModel.Folder = folder;
			// Any non-null filter array turns on auto-filtering, even an empty one.
			reportViewModel.AutoFilterReport = (autoFilter != null);
			reportViewModel.AutoFilterValues = autoFilter;
			return Task.FromResult<ReportViewModel>(reportViewModel);
		}

		protected override async Task Initialize()
		{
			try
			{
				// Scheduling needs a person record for the current user and an MQTT connection.
				PersonInfo personInfo = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser);
				this.ScheduleSupported = (personInfo != null && GlobalContext.IsUsingMqtt);
			}
			catch
			{
				// Any lookup failure just disables scheduling instead of stopping initialization.
				this.ScheduleSupported = false;
			}
			this.ReportTypes.Add(new ReportTypeViewModel
			{
				Name = Properties.Resources.None,
				Type = "None"
			});
			this.ReportTypes.Add(new ReportTypeViewModel
			{
				Name = Properties.Resources.Access_Levels,
				Type = "AccessLevels"
			});
			this.ReportTypes.Add(new ReportTypeViewModel
			{
				Name = Properties.Resources.Access_Level,
				Type = "AccessLevel"
			});
			this.ReportTypes.Add(new ReportTypeViewModel
			{
				Name = Properties.Resources.Visitors,
				Type = "Attendee"
			});
			this.ReportTypes.Add(new ReportTypeViewModel
			{
				Name = Properties.Resources.Audit_Logs,
				Type = "AuditLogs"
			});
			this.ReportTypes.Add(new ReportTypeViewModel
			{
				Name = Properties.Resources.Events,
				Type = "Events"
			});
			this.ReportTypes.Add(new ReportTypeViewModel
			{
				Name = Properties.Resources.Inputs,
				Type = "Inputs"
			});
			this.ReportTypes.Add(new ReportTypeViewModel
			{
				Name = Properties.Resources.Outputs,
				Type = "Outputs"
			});
			this.ReportTypes.Add(new ReportTypeViewModel
			{
				Name = Properties.Resources.People,
				Type = "People"
			});
			this.ReportTypes.Add(new ReportTypeViewModel
			{
				Name = Properties.Resources.Readers,
				Type = "Readers"
			});
			this.AssociatedTypes.Add(new ReportTypeViewModel
			{
				Name = Properties.Resources.None,
				Type = "None"
			});
			// Only the report whose name equals the localized advanced work week title gets
			// editing on and sorting off.
			if (string.Equals(this.CommonName, Properties.Resources.Advanced_work_week_report))
			{
				this.AllowEditing = true;
				this.DisableSort = true;
			}
			// Columns is non-null only for a report that already has saved columns. A new report
			// skips the rebuild.
			if (this.Columns != null)
			{
				this.SetAssociatedTypes();
				this.SetColumns();
				// Keeps the saved column order. Single throws if a saved key matches no available
				// column or more than one.
				this.AssignedColumns = new ObservableCollection<AssociationViewModel>(from x in this.Columns
				select this.AvailableColumns.Single((AssociationViewModel y) => y.Key == x));
				EventHandler<EventArgs> reportColumnChanged = this.ReportColumnChanged;
				if (reportColumnChanged != null)
				{
					reportColumnChanged(this, new EventArgs());
				}
			}
			// Subscribing after the collection is replaced attaches the handler to the new
			// instance. Subscribing earlier would leave it on the discarded one.
			this.AddCollectionChangedEventHandler<AssociationViewModel>(this.AssignedColumns);
			if (this.AutoFilterReport)
			{
				// Auto-filter reports generate as soon as initialization finishes.
				await this.GenerateReport();
			}
		}

		protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Changes to these data and column properties skip the base handling. Only other
			// property changes are forwarded.
			bool flag = e.PropertyName != "KeepObjects" && e.PropertyName != "Events" && e.PropertyName != "ReportData" && e.PropertyName != "CustomFormColumn" && e.PropertyName != "IsGenerating" && e.PropertyName != "Columns" && e.PropertyName != "AssignedColumns";
			if (flag)
			{
				base.OnPropertyChanged(sender, e);
			}
		}

		protected override void CollectionChanged(object sender, EventArgs eventArgs)
		{
			EventHandler<EventArgs> reportColumnChanged = this.ReportColumnChanged;
			if (reportColumnChanged != null)
			{
				reportColumnChanged(this, new EventArgs());
			}
			// The column-change event fires regardless, but the base collection handling runs only
			// in editing mode.
			bool isEditing = this.IsEditing;
			if (isEditing)
			{
				base.CollectionChanged(sender, eventArgs);
			}
		}
	}
}
