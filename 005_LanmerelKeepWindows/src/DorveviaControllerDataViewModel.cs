/*
 * Shows a modal dialog with the identification report of one controller, and closes it if that
 * controller is deleted. ShowDialog builds the view model, assigns the title, folder and
 * controller, then opens a window owned by the main view. The constructor subscribes to
 * EventMessageReceived; one branch turns a matching hardware-status event's BSON payload into the
 * IdReportValues list, and another closes the window on a delete. PublishDorveviaEvent, which
 * Loaded calls, sends the getStatus command and clears Updated so that the next matching report is
 * accepted.
 */
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Collections.ObjectModel;
using Lanmerel.Keep.WebApi.Model;
using System.Windows;
using Lanmerel.Keep.Origo;
using System.Dynamic;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class DorveviaControllerDataViewModel : ViewModel
    {
        #region Properties
        /// <summary>
        /// The window this model drives; ShowDialog assigns it before showing, and both the delete
        /// handler and Close depend on it being set.
        /// </summary>
        DorveviaControllerDataView DorveviaControllerDataView { get; set; }

        public virtual string Title { get; set; }

        /// <summary>
        /// Replaced as a whole on the UI thread when a report arrives rather than modified in
        /// place.
        /// </summary>
        public virtual ObservableCollection<Tuple<string, object>> IdReportValues { get; set; } = new ObservableCollection<Tuple<string, object>>();

        /// <summary>
        /// Starts true so the indicator is visible from the moment the dialog opens.
        /// </summary>
        public virtual bool ShowLoading { get; set; } = true;

        public DorveviaControllerInfo Controller { get; set; }

        public FolderInfo Folder { get; set; }

        /// <summary>
        /// Set after the first accepted report; while it is true, further matching status events
        /// are ignored until PublishDorveviaEvent clears it.
        /// </summary>
        public bool Updated { get; set; }

        #endregion

        #region Constructor
        public DorveviaControllerDataViewModel()
        {
            // The handler reads Folder and Controller, which ShowDialog assigns right after
            // construction.
            Messenger.Default.Register<EventMessageReceived>(this, x =>
            {
                // All of these must hold: event type, folder key, a message built from the
                // controller name (for "Gate A" it must equal "Hardware Status Changed for Gate
                // A") and no report taken yet.
                if (GlobalContext.HardwareStatusChangedEventType != null && GlobalContext.HardwareStatusChangedEventType.Key == x.Data.EventTypeKey && x.Data.InFolderKey == Folder.Key && x.Data.MessageLong == $"Hardware Status Changed for {Controller.CommonName}" && !Updated)
                {
                    IDictionary<string, object> bsonObject = ObjectPersistence.BsonBase64To<ExpandoObject>(x.Data.EventDataBsonBase64);
                    // The "IdReport" entry is cast directly, so a payload without it or with
                    // another shape throws here.
                    IDictionary<string, object> reportValues = (IDictionary<string, object>)bsonObject["IdReport"];
                    List<Tuple<string, object>> values = new List<Tuple<string, object>>();
                    foreach (string key in reportValues.Keys)
                    {
                        // Each value is turned into its string form; null values stay null.
                        values.Add(new Tuple<string, object>(key, reportValues[key]?.ToString()));
                    }
                    // The list is built on the messenger thread and only assigned on the
                    // dispatcher; Wait blocks this handler until that assignment has run, so
                    // Updated and ShowLoading change after the new list is in place.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
                    {
                        this.IdReportValues = new ObservableCollection<Tuple<string, object>>(values);
                    })).Wait();
                    Updated = true;
                    ShowLoading = false;
                }
                else if (x.Data.EventTypeKey == GlobalContext.ObjectModifiedEvent.Key)
                {
                    try
                    {
                        ObjectModifiedModel objectModifiedModel = new ObjectModifiedModel(x);
                        // Matching is by CommonName only, and only a Delete change closes the
                        // dialog.
                        if (objectModifiedModel.CommonName == Controller.CommonName && objectModifiedModel.ChangeType == ChangeType.Delete)
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
                            {
                                DorveviaControllerDataView.Close();
                            })).Wait();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures while reading the modification or closing the window are passed
                        // to HandleException instead of leaving the handler.
                        GlobalContext.HandleException(ex, nameof(DorveviaControllerDataViewModel), nameof(DorveviaControllerDataViewModel));
                    }
                }
            });
        }

        public static DorveviaControllerDataViewModel ShowDialog(FolderInfo folder, DorveviaControllerInfo dorveviaController)
        {
            DorveviaControllerDataViewModel vm = ViewModelSource.Create(() => new DorveviaControllerDataViewModel());
            vm.Title = $"{Properties.Resources.ID_Report_for + dorveviaController.CommonName}";
            vm.Folder = folder;
            vm.Controller = dorveviaController;
            vm.DorveviaControllerDataView = new DorveviaControllerDataView() { Owner = GlobalContext.MainView };
            vm.DorveviaControllerDataView.DataContext = vm;
            // ShowDialog blocks until the window closes, so the returned model reflects the
            // finished dialog.
            vm.DorveviaControllerDataView.ShowDialog();
            return vm;
        }
        #endregion

        #region Methods
        public async Task Loaded()
        {
            await PublishDorveviaEvent();
        }

        public async Task PublishDorveviaEvent()
        {
            Updated = false;
            ShowLoading = true;
            // Publishes the command with an empty payload, a UTC timestamp and a link to the
            // controller.
            await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-getStatus"
            }, DateTime.UtcNow, new { }, Controller.AsObjectLink("Controller"));
            // The wait does not block the UI thread; after 4 seconds the loading indicator is
            // hidden, whether or not a report has come in.
            await Task.Delay(4000);
            ShowLoading = false;
        }

        public void Close()
        {
            DorveviaControllerDataView.Close();
        }
        
        #endregion
    }
}
