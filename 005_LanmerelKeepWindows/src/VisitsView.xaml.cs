/*
 * Code-behind for a scheduler view that connects DevExpress scheduler and date-navigator events to
 * the VisitsViewModel held in DataContext. Month-view navigation loads visits for the visible date
 * range. Inserted, changed and deleting appointments are mapped back to their AppointmentViewModel
 * rows through the appointment storage and passed to Save or Delete one at a time. The view model
 * is cached when DataContext changes, so these handlers expect a VisitsViewModel to be set before
 * they fire. The code also removes the status submenu from popup menus and takes work time from
 * user settings.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors.DateNavigator;
using DevExpress.Xpf.Scheduler;
using DevExpress.XtraScheduler;
using System.ComponentModel;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for VisitsView.xaml
    /// </summary>
    public partial class VisitsView : UserControl
    {
        /// <summary>
        /// Holds DataContext cast to VisitsViewModel, refreshed on every DataContext change; it
        /// stays null until a DataContext is first assigned.
        /// </summary>
        private VisitsViewModel VisitsViewModel { get; set; }


        public VisitsView()
        {
            this.InitializeComponent();
            // CurrentDateText is a dependency property with no CLR change event, so a property
            // descriptor is used to get value-change callbacks for this navigator instance.
            DependencyPropertyDescriptor dependencyPropertyTypeDescr = DependencyPropertyDescriptor.FromProperty(DateNavigator.CurrentDateTextProperty, typeof(DateNavigator));
            dependencyPropertyTypeDescr.AddValueChanged(this.DateNavigator, this.OnCurrentDateTextChanged);

            this.DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The hard cast throws InvalidCastException for a DataContext of any other type, while
            // a null DataContext gives null.
            this.VisitsViewModel = (VisitsViewModel)this.DataContext;
        }

        private void InitNewAppointment(object sender, AppointmentEventArgs e)
        {
            e.Appointment.StatusKey = 0;
        }

        private void EditAppointmentFormShowing(object sender, EditAppointmentFormEventArgs e)
        {
            // The custom form's view model replaces the default edit form and receives the current
            // panel's folder.
            e.ViewModel = CustomAppointmentFormViewModel.ShowDialog(SchedulerControl, e.Appointment, this.VisitsViewModel.Folder);
        }

        private async void AppointmentsInserted(object sender, PersistentObjectsEventArgs e)
        {
            // Saves are awaited in sequence, so one appointment's server calls finish before the
            // next starts; the scheduler itself does not wait, because the handler is async void.
            foreach (var insertedObject in e.Objects)
            {
                await SaveAppointment(insertedObject as Appointment).ConfigureAwait(true);
            }
        }

        private async void AppointmentsChanged(object sender, PersistentObjectsEventArgs e)
        {
            foreach (var changedObject in e.Objects)
            {
                await SaveAppointment(changedObject as Appointment).ConfigureAwait(true);
            }
        }

        private async void AppointmentDeleting(object sender, PersistentObjectCancelEventArgs e)
        {
            // Deletion is not cancelled: the handler returns at its first await and the scheduler
            // removes the appointment without waiting for the server.
            await DeleteAppointment(e.Object as Appointment).ConfigureAwait(true);
        }

        private async Task SaveAppointment(Appointment appointment)
        {
            // GetObjectRow returns the bound source object for the appointment, which must be an
            // AppointmentViewModel or the cast throws.
            var appointmentViewModel = (AppointmentViewModel)SchedulerControl.Storage.AppointmentStorage.GetObjectRow(appointment);

            await this.VisitsViewModel.Save(appointmentViewModel).ConfigureAwait(true);
        }

        private async Task DeleteAppointment(Appointment appointment)
        {
            var appointmentViewModel = (AppointmentViewModel)SchedulerControl.Storage.AppointmentStorage.GetObjectRow(appointment);

            await this.VisitsViewModel.Delete(appointmentViewModel).ConfigureAwait(true);
        }
        private void PopupMenuShowing(object sender, SchedulerMenuEventArgs e)
        {
            // SingleOrDefault throws if more than one submenu carries this name.
            var statusMenu = e.Menu.Items.OfType<DevExpress.Xpf.Bars.BarSubItem>().SingleOrDefault(x => x.BarItemName == "StatusSubMenu");
            if (statusMenu != null)
            {
                e.Menu.Items.Remove(statusMenu);
            }
        }

        private async void OnCurrentDateTextChanged(object sender, EventArgs e)
        {
            DateTime startVisibleDate = DateTime.MinValue;
            DateTime endVisibleDate = DateTime.MinValue;
            this.DateNavigator.CalculateVisibleDateRange(true, out startVisibleDate, out endVisibleDate);

            // Data loads only in month view, and only when the computed range is not a single
            // point.
            if (this.DateNavigator != null
                && this.DateNavigator.CalendarView == DateNavigatorCalendarView.Month
                && startVisibleDate != endVisibleDate)
            {
                await this.VisitsViewModel.LoadData(startVisibleDate, endVisibleDate).ConfigureAwait(true);
            }
        }

        private void QueryWorkTime(object sender, QueryWorkTimeEventArgs e)
        {
            e.WorkTime = new TimeOfDayInterval(GlobalContext.UserSettings.WorkingHoursStartTime, GlobalContext.UserSettings.WorkingHoursEndTime);
            // The same interval is copied to the day and work-week views so they show identical
            // working hours.
            SchedulerControl.DayView.WorkTime = e.WorkTime;
            SchedulerControl.WorkWeekView.WorkTime = e.WorkTime;
        }
    }
}
