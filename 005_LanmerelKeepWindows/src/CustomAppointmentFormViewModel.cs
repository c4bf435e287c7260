/*
 * Extends the DevExpress appointment form to edit a visit's host and attendee list. ShowDialog
 * creates a POCO proxy, takes the AppointmentViewModel stored as the appointment's row object and
 * records the folder. Loaded then builds host and attendee view models and fetches the attendees'
 * people by key. Save turns on IsSubmitting, which also flags every attendee, and saves only when
 * the host, every attendee and the duplicate check pass. ApplyCustomFieldsValues copies host and
 * attendees into custom fields before the base applies the rest.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Scheduler;
using DevExpress.Xpf.Scheduler.UI;
using DevExpress.XtraScheduler;
using DevExpress.XtraScheduler.Xml;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class CustomAppointmentFormViewModel : AppointmentFormViewModel, INotifyDataErrorInfo
    {
        /// <summary>
        /// Virtual properties let the ViewModelSource proxy raise change notifications for them.
        /// </summary>
        public virtual FolderInfo Folder { get; set; }
        public virtual AssociationViewModel Host { get; set; }
        public virtual ObservableCollection<AttendeeViewModel> Attendees { get; set; }
        public virtual bool HasAttendees { get; set; }

        AppointmentViewModel VisitViewModel { get; set; }

        public CustomAppointmentFormViewModel(SchedulerControl schedulerControl, Appointment appointment) : base(schedulerControl, appointment) { }

        public static CustomAppointmentFormViewModel ShowDialog(SchedulerControl schedulerControl, Appointment appointment, FolderInfo folder)
        {
            var viewModel = DevExpress.Mvvm.POCO.ViewModelSource.Create<CustomAppointmentFormViewModel>(() => new(schedulerControl, appointment));
            // The row object must be an AppointmentViewModel or the cast throws. A null row yields
            // a new, empty one.
            viewModel.VisitViewModel = (AppointmentViewModel)((PersistentObjectStorageBase<IAppointmentStorageBase, Appointment>)schedulerControl.Storage.AppointmentStorage).GetObjectRow(appointment) ?? new();
            viewModel.Folder = folder;
            return viewModel;
        }

        /// <summary>
        /// Being async void, errors cannot reach a caller, so every exception is caught here and
        /// shown in a message box.
        /// </summary>
        public async void Loaded()
        {
            try
            {
                Host = VisitViewModel.Item.Host is not null ? new AssociationViewModel(VisitViewModel.Item.Host, true) : null;
                Attendees = new(VisitViewModel.Attendees?.Select(x => new AttendeeViewModel(x)) ?? new AttendeeViewModel[] { });
                HasAttendees = Attendees.Any();
                if (Attendees.Any(x => x.PersonKey is not null))
                {
                    // All attendee keys go in one request, and only PersonInfo results are kept.
                    var people = (await GlobalContext.Client.GetByIdsAsync(Attendees.Select(x => x.PersonKey).ToArray())).OfType<PersonInfo>();
                    foreach (var attendee in Attendees)
                    {
                        // Single needs exactly one fetched person per attendee key. The fetched
                        // record replaces the attendee's Person.
                        attendee.Person = new(people.Single(x => x.Key == attendee.PersonKey), true);
                        // Restricted attendees are put in submit mode at once, so their
                        // restricted-access error shows as soon as the form opens.
                        if (attendee.Person.IsRestrictedAccess)
                            attendee.IsSubmitting = true;
                    }
                }
            }
            catch (Exception e) { DXMessageBox.Show(GlobalContext.HandleException(e, nameof(CustomAppointmentFormViewModel), nameof(Loaded)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        public void AddAttendee()
        {
            // A new row has no person and status awaiting. HasAttendees is recomputed after every
            // add or remove.
            Attendees.Add(new() { Status = AttendeeStatus.awaiting });
            HasAttendees = Attendees.Any();
        }

        public void DeleteAttendee(AttendeeViewModel attendee)
        {
            Attendees.Remove(attendee);
            HasAttendees = Attendees.Any();
        }

        bool HasDuplicateAttendees()
        {
            // Rows are grouped by PersonKey. With keys A, B, A the A group has 2 rows, so the
            // message shows and the method returns true. Rows with no person share the null key.
            if (Attendees.GroupBy(x => x.PersonKey).Any(x => x.Count() > 1))
            {
                DXMessageBox.Show(Properties.Resources.Appointment_must_not_contain_duplicate_attendees, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return true;
            }
            return false;
        }

        public void Save()
        {
            IsSubmitting = true;
            // IsSubmitting must be set first so validation is active. Short-circuiting means the
            // duplicate dialog appears only when no field errors exist.
            if (!HasErrors && !Attendees.Any(x => x.HasErrors) && !HasDuplicateAttendees())
                SaveAndCloseAppointment();
        }

        protected override void ApplyCustomFieldsValues()
        {
            SourceAppointment.CustomFields["Host"] = Host.Item;
            // The array is a snapshot of attendee items taken at this moment.
            SourceAppointment.CustomFields["Attendees"] = Attendees.Select(x => x.Item).ToArray();
            base.ApplyCustomFieldsValues();
        }

        public override bool IsAppointmentChanged()
        {
            // Every form counts as changed, whatever was edited.
            return true;
        }

        protected override bool CloseChangedAppointment()
        {
            return true;
        }

        private bool isSubmitting;

        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                // Attendees must already exist (Loaded creates the collection) before this setter
                // runs, since it walks every row.
                foreach (var attendee in Attendees)
                    attendee.IsSubmitting = true;
                RaisePropertyChanged(nameof(IsSubmitting));
                // Re-raising Host makes its binding re-query the missing-host error.
                RaisePropertyChanged(nameof(Host));
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // The host error appears only in submit mode and only when no host is chosen.
            if (propertyName == null || propertyName == nameof(Host))
                if (IsSubmitting && Host == null)
                    return new[] { Properties.Resources.Please_select_a_host };
            return null;
        }

        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        void RaiseErrorsChanged(string propertyName)
        {
            var errorsChangedEvent = ErrorsChanged;
            if (errorsChangedEvent is not null)
                errorsChangedEvent(this, new(propertyName));
        }
    }
}
