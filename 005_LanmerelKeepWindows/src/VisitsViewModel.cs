/*
 * Panel view model that keeps one folder's visits as AppointmentViewModel items, with three status
 * labels, loaded from GlobalContext.Client for the date range the view reports. Create builds a
 * DevExpress POCO proxy, sets caption, folder and target, adds labels and subscribes to
 * EventMessageReceived. The constructor also registers for RefreshRequired. Save and Delete push
 * edits to the server and broadcast RefreshRequired. Attendee or person refreshes and event
 * messages about visits in this folder reload the last range kept in StartDate and EndDate, and
 * Close unregisters the event-message handler.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Scheduler;
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Mvvm;
using System.Linq;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class VisitsViewModel : PanelViewModel
    {
        /// <summary>
        /// Folder must be set before this is read; a folder key "f1" gives "VisitsViewModelf1".
        /// </summary>
        public override string Key => $"VisitsViewModel{Folder.Key}";
        /// <summary>
        /// Virtual so the POCO proxy raises change notification; LoadData replaces the whole
        /// collection rather than filling it.
        /// </summary>
        public virtual ObservableCollection<AppointmentViewModel> Appointments { get; set; } = new ObservableCollection<AppointmentViewModel>();
        public AppointmentLabelCollection Labels { get; set; } = new AppointmentLabelCollection();
        public DateTime StartDate { get; set; } = DateTime.Today;
        public DateTime EndDate { get; set; } = DateTime.Today;

        public VisitsViewModel()
        {
            // Visit refreshes that this class sends from Save and Delete carry VisitInfo and do
            // not pass this filter.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key)
                {
                    if (x.ForType == typeof(AttendeeItem) || x.ForType == typeof(PersonInfo))
                    {
                        await LoadData(StartDate, EndDate);
                    }
                }

            });
        }
        public static Task<VisitsViewModel> Create(FolderInfo folder)
        {
            var viewmodel = ViewModelSource.Create<VisitsViewModel>(() => new VisitsViewModel());
            viewmodel.Caption = Resources.Visitor_Calendar;
            viewmodel.CaptionImage = DXImageHelper.GetImageSource("/Images/Scheduling/GroupByDate_16x16.png");
            viewmodel.Folder = folder;
            viewmodel.TargetName = DocumentHostKey;
            // Labels are added here, once per instance, in the order Unconfirmed, Confirmed,
            // Cancelled.
            viewmodel.AddLabels();
            viewmodel.Subscribe();
            return Task.FromResult(viewmodel);
        }

        private void AddLabels()
        {
            this.Labels.Add(new AppointmentLabel { DisplayName = Resources.Unconfirmed, MenuCaption = Resources.Unconfirmed, Color = Colors.LightGray });
            this.Labels.Add(new AppointmentLabel { DisplayName = Resources.Confirmed, MenuCaption = Resources.Confirmed, Color = Colors.LightGreen });
            this.Labels.Add(new AppointmentLabel { DisplayName = Resources.Cancelled, MenuCaption = Resources.Cancelled, Color = Colors.Red });
        }


        private void Subscribe()
        {
            Messenger.Default.Register<EventMessageReceived>(this, OnEventMessageReceived);
        }

        protected override Task Initialize()
        {
            // Nothing loads up front; data arrives when the view reports its visible range.
            return Task.CompletedTask;
        }

        public async Task LoadData(DateTime startDate, DateTime endDate)
        {
            try
            {
                // The range is stored before the request, so later refreshes reuse it even if this
                // call fails.
                this.StartDate = startDate;
                this.EndDate = endDate;

                var visits = await GlobalContext.Client.GetVisitsAsync(Folder, 0, 1000, startDate, endDate);

                Appointments = new ObservableCollection<AppointmentViewModel>(visits.Select(x => new AppointmentViewModel(x)));
            }
            catch (Exception ex)
            {
                // Before initialization the error reaches the caller; afterwards it goes to
                // HandleException and the old Appointments collection stays.
                if (!IsInitialized) { throw ex; }
                GlobalContext.HandleException(ex, "VisitsViewModel", "LoadData");
            }
        }
        public async Task Save(AppointmentViewModel appointment)
        {
            try
            {
                // Host and attendees are read first because the visit object may be replaced by
                // the result of AddVisitAsync.
                var host = appointment.Host;
                var attendees = appointment.Attendees;
                var visit = appointment.Item;

                // An empty Href marks a visit not yet on the server; it is added and replaced by
                // the returned object, otherwise it is updated.
                if (string.IsNullOrEmpty(visit.Href))
                {
                    visit = await GlobalContext.Client.AddVisitAsync(Folder, visit);
                }
                else
                {
                    await GlobalContext.Client.UpdateVisitAsync(visit);
                }

                if (host != null)
                {
                    await GlobalContext.Client.AssignConnectedObjectAsync(visit, host, "Host");
                }

                // Remove all old visitors
                VisitInfo previousVisit = appointment.Key == null ? null : (await GlobalContext.Client.GetByIdsAsync(appointment.Key)).OfType<VisitInfo>().SingleOrDefault();
                // A null Key skips removal; otherwise every attendee stored on the server is
                // removed before the current list is reassigned.
                if (previousVisit != null)
                {
                    var newVisit = await GlobalContext.Client.GetAttendeesForVisitAsync(visit);

                    foreach (var person in previousVisit.Attendees.Select(x => x.Person))
                    {
                        await GlobalContext.Client.RemoveAttendeeFromVisitAsync(visit, person.Key);
                    }
                }

                // Save attendees
                foreach (var attendee in attendees)
                {
                    // Each person is linked as "Visitor" first, and only then does the status call
                    // for that key run.
                    await GlobalContext.Client.AssignConnectedObjectAsync(visit, attendee.Person, "Visitor", true);
                    await GlobalContext.Client.SetAttendeeStatusAsync(visit, attendee.Person.Key, attendee.Status);
                }

                visit.Host = host;
                // Attendees are re-read by Href so the item reflects what the server stored.
                visit.Attendees = (await GlobalContext.Client.GetVisitAsync(visit.Href)).Attendees;
                appointment.Item = visit;

                Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(VisitInfo), ItemKey = visit.Key, CommonName = visit.CommonName });
            }
            catch (Exception ex)
            {
                // Errors are caught here and shown in a message box with the text from
                // HandleException.
                DXMessageBox.Show(GlobalContext.HandleException(ex, "VisitsViewModel", "Save"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        public async Task Delete(AppointmentViewModel visitViewModel)
        {
            try
            {
                await GlobalContext.Client.DeleteVisitAsync(visitViewModel.Item);
                // Unlike Save, no ItemKey or name is sent, only the folder and type.
                Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(VisitInfo) });
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "VisitsViewModel", "Delete"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        public override void Close()
        {
            // The event-message handler is unregistered before the base close runs.
            UnSubscribe();
            base.Close();
        }


        private void UnSubscribe()
        {
            Messenger.Default.Unregister<EventMessageReceived>(this);
        }

        /// <summary>
        /// In the ViewModelSource proxy this getter is overridden to resolve the dispatcher
        /// service; on a plain instance it returns null and messages are ignored.
        /// </summary>
        public virtual IDispatcherService DispatcherService => null;

        private void OnEventMessageReceived(EventMessageReceived message)
        {
            // Only errors thrown while scheduling the dispatcher call land here; the reload runs
            // later, outside this try.
            try
            {
                DispatcherService?.BeginInvoke(async () =>
                {
                    // The reload runs only when the app key and folder match and at least one
                    // object link has the relation "Visit".
                    if (message.Data.AppKey == GlobalContext.KeepApiApp.Key &&
                        message.Data.InFolderKey == Folder.Key &&
                        message.Data.ObjectLinks.Any(x => x.Relation == "Visit"))
                    {
                        await LoadData(StartDate, EndDate);
                    }
                });
            }
            catch (Exception)
            {

            }
        }
    }
}
