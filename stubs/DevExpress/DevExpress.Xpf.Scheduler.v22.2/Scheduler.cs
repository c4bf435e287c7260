// Stand-in for DevExpress.Xpf.Scheduler / DevExpress.XtraScheduler (DevExpress.Xpf.Scheduler v22.2): appointments kept by an
// appointment storage that pairs each with its source row, storage change events, and the appointment edit form's view model.
// The scheduler's calendar views and drawing are not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Scheduler;
using DevExpress.XtraScheduler;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/scheduler", "DevExpress.Xpf.Scheduler")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/scheduler", "DevExpress.Xpf.Scheduler.UI")]

namespace DevExpress.XtraScheduler {
    public class TimeOfDayInterval {
        public TimeOfDayInterval(TimeSpan start, TimeSpan end) { Start = start; End = end; }
        public TimeSpan Start { get; }
        public TimeSpan End { get; }
        public TimeSpan Duration => End - Start;
    }

    public class CustomFieldCollection {
        readonly Dictionary<string, object> fields = new Dictionary<string, object>();
        public object this[string name] { get => fields.TryGetValue(name, out var value) ? value : null; set => fields[name] = value; }
    }

    public class Appointment {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool AllDay { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public object StatusKey { get; set; }
        public object LabelKey { get; set; }
        public CustomFieldCollection CustomFields { get; } = new CustomFieldCollection();
        internal object Row { get; set; }
    }

    public interface IAppointmentStorageBase { }

    public class AppointmentEventArgs : EventArgs {
        public AppointmentEventArgs(Appointment appointment) { Appointment = appointment; }
        public Appointment Appointment { get; }
    }

    public class EditAppointmentFormEventArgs : EventArgs {
        public EditAppointmentFormEventArgs(Appointment appointment) { Appointment = appointment; }
        public Appointment Appointment { get; }
        public object ViewModel { get; set; }
        public bool Cancel { get; set; }
    }

    public class PersistentObjectsEventArgs : EventArgs {
        public PersistentObjectsEventArgs(IList objects) { Objects = objects; }
        public IList Objects { get; }
    }

    public class PersistentObjectCancelEventArgs : EventArgs {
        public PersistentObjectCancelEventArgs(object obj) { Object = obj; }
        public object Object { get; }
        public bool Cancel { get; set; }
    }

    public class QueryWorkTimeEventArgs : EventArgs {
        public QueryWorkTimeEventArgs(TimeOfDayInterval workTime) { WorkTime = workTime; }
        public TimeOfDayInterval WorkTime { get; set; }
    }

    public class SchedulerMenuEventArgs : EventArgs {
        public SchedulerMenuEventArgs(PopupMenu menu) { Menu = menu; }
        public PopupMenu Menu { get; }
    }

    // Objects paired with the data-source rows they come from.
    public abstract class PersistentObjectStorageBase<TStorage, TObject> : DependencyObject where TObject : class {
        protected readonly List<TObject> Items = new List<TObject>();
        public int Count => Items.Count;
        public TObject this[int index] => Items[index];
        public abstract object GetObjectRow(TObject obj);
    }
}

namespace DevExpress.Xpf.Scheduler {
    public class AppointmentLabel {
        public string DisplayName { get; set; }
        public string MenuCaption { get; set; }
        public Color Color { get; set; }
    }

    public class AppointmentLabelCollection : ObservableCollection<AppointmentLabel> { }

    public class AppointmentStorage : PersistentObjectStorageBase<IAppointmentStorageBase, Appointment>, IAppointmentStorageBase {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(nameof(DataSource), typeof(object), typeof(AppointmentStorage),
            new PropertyMetadata(null, (d, e) => ((AppointmentStorage)d).Load()));
        public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register(nameof(Labels), typeof(AppointmentLabelCollection), typeof(AppointmentStorage));

        public object DataSource { get => GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public AppointmentLabelCollection Labels { get => (AppointmentLabelCollection)GetValue(LabelsProperty); set => SetValue(LabelsProperty, value); }
        internal SchedulerStorage Owner { get; set; }

        void Load() {
            Items.Clear();
            if (DataSource is IEnumerable rows) foreach (var row in rows) Items.Add(new Appointment { Row = row });
        }

        public override object GetObjectRow(Appointment appointment) => appointment?.Row;

        public bool Contains(Appointment appointment) => Items.Contains(appointment);

        public void Add(Appointment appointment) {
            Items.Add(appointment);
            Owner?.RaiseInserted(appointment);
        }

        public void Remove(Appointment appointment) {
            if (Owner != null && !Owner.RaiseDeleting(appointment)) return;
            Items.Remove(appointment);
        }

        internal void Changed(Appointment appointment) => Owner?.RaiseChanged(appointment);
    }

    public class SchedulerStorage : FrameworkContentElement {
        public static readonly DependencyProperty AppointmentStorageProperty = DependencyProperty.Register(nameof(AppointmentStorage), typeof(AppointmentStorage), typeof(SchedulerStorage),
            new PropertyMetadata(null, (d, e) => { if (e.NewValue is AppointmentStorage storage) storage.Owner = (SchedulerStorage)d; }));

        public SchedulerStorage() { AppointmentStorage = new AppointmentStorage(); }

        public AppointmentStorage AppointmentStorage { get => (AppointmentStorage)GetValue(AppointmentStorageProperty); set => SetValue(AppointmentStorageProperty, value); }

        public event EventHandler<PersistentObjectsEventArgs> AppointmentsInserted;
        public event EventHandler<PersistentObjectsEventArgs> AppointmentsChanged;
        public event EventHandler<PersistentObjectCancelEventArgs> AppointmentDeleting;

        internal void RaiseInserted(Appointment appointment) => AppointmentsInserted?.Invoke(this, new PersistentObjectsEventArgs(new[] { appointment }));
        internal void RaiseChanged(Appointment appointment) => AppointmentsChanged?.Invoke(this, new PersistentObjectsEventArgs(new[] { appointment }));
        internal bool RaiseDeleting(Appointment appointment) {
            var args = new PersistentObjectCancelEventArgs(appointment);
            AppointmentDeleting?.Invoke(this, args);
            return !args.Cancel;
        }
    }

    public class SchedulerViewBase : DependencyObject {
        public TimeOfDayInterval WorkTime { get; set; } = new TimeOfDayInterval(TimeSpan.FromHours(9), TimeSpan.FromHours(18));
    }

    public class DayView : SchedulerViewBase { }
    public class WorkWeekView : DayView { }

    public class SchedulerControl : Control {
        public static readonly DependencyProperty StorageProperty = DependencyProperty.Register(nameof(Storage), typeof(SchedulerStorage), typeof(SchedulerControl));

        public SchedulerControl() { Storage = new SchedulerStorage(); }

        public SchedulerStorage Storage { get => (SchedulerStorage)GetValue(StorageProperty); set => SetValue(StorageProperty, value); }
        public DayView DayView { get; } = new DayView();
        public WorkWeekView WorkWeekView { get; } = new WorkWeekView();

        public event EventHandler<EditAppointmentFormEventArgs> EditAppointmentFormShowing;
        public event EventHandler<AppointmentEventArgs> InitNewAppointment;
        public event EventHandler<SchedulerMenuEventArgs> PopupMenuShowing;
        public event EventHandler<QueryWorkTimeEventArgs> QueryWorkTime;

        // A new appointment is initialised, then edited through the form the handlers supply.
        public object ShowEditAppointmentForm(Appointment appointment) {
            var args = new EditAppointmentFormEventArgs(appointment);
            EditAppointmentFormShowing?.Invoke(this, args);
            return args.Cancel ? null : args.ViewModel;
        }

        public Appointment CreateAppointment() {
            var appointment = new Appointment { Start = DateTime.Today, End = DateTime.Today.AddHours(1) };
            InitNewAppointment?.Invoke(this, new AppointmentEventArgs(appointment));
            return appointment;
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            var args = new QueryWorkTimeEventArgs(DayView.WorkTime);
            QueryWorkTime?.Invoke(this, args);
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e) {
            base.OnContextMenuOpening(e);
            var menu = new PopupMenu();
            PopupMenuShowing?.Invoke(this, new SchedulerMenuEventArgs(menu));
            e.Handled = true;
            if (menu.Items.Count > 0) menu.ShowPopup(this);
        }
    }
}

namespace DevExpress.Xpf.Scheduler.UI {
    public class DeleteAppointmentSeriesBarItem : BarButtonItem { }
    public class EditAppointmentSeriesBarItem : BarButtonItem { }
    public class SnapToCellsSubItem : BarSubItem { }

    // The edit form's view model: saving applies the edited fields to the appointment and stores it (added or changed).
    public class AppointmentFormViewModel : ViewModelBase {
        public AppointmentFormViewModel(SchedulerControl control, Appointment appointment) {
            Control = control;
            SourceAppointment = appointment;
        }

        public SchedulerControl Control { get; }
        public Appointment SourceAppointment { get; }
        public bool IsClosed { get; private set; }

        public event EventHandler Closed;

        protected virtual void ApplyCustomFieldsValues() { }
        public virtual bool IsAppointmentChanged() => false;
        protected virtual bool CloseChangedAppointment() => true;

        public void SaveAndCloseAppointment() {
            if (IsAppointmentChanged()) {
                ApplyCustomFieldsValues();
                var storage = Control?.Storage?.AppointmentStorage;
                if (storage != null) {
                    if (storage.Contains(SourceAppointment)) storage.Changed(SourceAppointment);
                    else storage.Add(SourceAppointment);
                }
            }
            CloseCore();
        }

        // Closing without saving asks CloseChangedAppointment first when there are changes.
        public void Close() {
            if (IsAppointmentChanged() && !CloseChangedAppointment()) return;
            CloseCore();
        }

        void CloseCore() {
            IsClosed = true;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace DevExpress.XtraScheduler.Xml { class NamespaceHolder { } }
namespace DevExpress.XtraScheduler.Native { class NamespaceHolder { } }
namespace DevExpress.Xpf.Scheduler.Printing { class NamespaceHolder { } }
namespace DevExpress.Xpf.Scheduler.Internal { class NamespaceHolder { } }
namespace DevExpress.Xpf.Scheduler.Drawing { class NamespaceHolder { } }
