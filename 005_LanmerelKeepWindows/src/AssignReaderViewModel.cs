/*
 * Runs a modal dialog that asks an Engage gateway to scan for readers and lists the ones it finds.
 * ShowDialog builds the view model and blocks on the window. Initialize subscribes to event
 * messages, loads the site's known devices and publishes a scan command linked to the gateway. A
 * scan-started event for that gateway sets IsScanning, and a scan-finished event turns the scan
 * result into Readers by matching serial numbers against the loaded devices. A five-second timer
 * closes the dialog with a notice if no scan-started event has arrived.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Lanmerel.Keep.Windows
{
    public class AssignReaderViewModel : PanelViewModel
    {
        private AssignReaderView AssignReaderView { get; set; }
        /// <summary>
        /// Returns null here, and OnEventMessageReceived uses it through ?., so incoming events are
        /// dropped when no dispatcher service is supplied to the instance.
        /// </summary>
        protected virtual IDispatcherService DispatcherService { get { return null; } }
        private EngageIpGatewayInfo Gateway;
        private EngageSiteInfo EngageSite;

        /// <summary>
        /// Scan results are matched against this list, so it stays empty if the import fails.
        /// </summary>
        private ObservableCollection<EngageDeviceInfo> Devices = new ObservableCollection<EngageDeviceInfo>();
        public virtual ObservableCollection<EngageDeviceItemViewModel> Readers { get; set; } = new ObservableCollection<EngageDeviceItemViewModel>();
        public virtual bool ShowLoading { get; set; } = true;
        public virtual bool IsScanning { get; set; }
        public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;

        public static AssignReaderViewModel ShowDialog(FolderInfo folder, EngageIpGatewayInfo gateway, EngageSiteInfo engageSite)
        {
            var viewModel = ViewModelSource.Create<AssignReaderViewModel>();
            viewModel.Folder = folder;
            viewModel.Gateway = gateway;
            viewModel.EngageSite = engageSite;

            viewModel.AssignReaderView = new AssignReaderView()
            {
                Owner = GlobalContext.MainView,
                Title = Properties.Resources.Assign_Reader
            };
            viewModel.AssignReaderView.DataContext = viewModel;
            // ShowDialog is modal, so this returns only after the window closes, and the caller
            // then sees the final Readers and ButtonResult.
            viewModel.AssignReaderView.ShowDialog();
            return viewModel;
        }

        protected override async Task Initialize()
        {
            // The order matters: the handler is registered before the scan is requested, and
            // Devices is loaded before results can arrive, since a finished scan is filtered
            // against it.
            Subscribe();

            await ImportDevices();

            await StartScan();
        }

        public async Task StartScan()
        {
            // The payload is empty; the gateway link is what lets OnEventMessageReceived recognise
            // replies for this gateway by its key.
            await GlobalContext.Client.PublishEventAsync(Folder, "EngageServiceCommands",
            new MonikerItem() { Namespace = "EngageServiceCommands", Nickname = "engage-command:scan" },
            DateTime.UtcNow,
            new
            {

            },
            new[] { Gateway.AsObjectLink("EngageGateway") });

            var dispatcherTimer = new DispatcherTimer()
            {
                Interval = new TimeSpan(0, 0, 5)
            };
            // Fires once, five seconds after the request, because the tick stops the timer first.
            // The IsLoaded check skips the notice if the window has already closed.
            dispatcherTimer.Tick += (sender, e) =>
            {
                dispatcherTimer.Stop();

                if (!IsScanning && this.AssignReaderView.IsLoaded)
                {
                    this.AssignReaderView.Activate();

                    DXMessageBox.Show(Properties.Resources.No_response_from_Engage_Gateway_please_verify_the_status_of_your_Gateway,
                        Properties.Resources.Assign_Reader,
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);

                    this.AssignReaderView.Close();
                }
            };
            dispatcherTimer.Start();
        }

        public async Task ImportDevices()
        {
            try
            {
                var items = await GlobalContext.Client.ImportEngageDevicesAsync(EngageSite);
                Devices = new ObservableCollection<EngageDeviceInfo>(items);
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(AssignReaderViewModel), nameof(ImportDevices)),
                    Properties.Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }

        private void Subscribe()
        {
            Messenger.Default.Register<EventMessageReceived>(this, OnEventMessageReceived);
        }

        public void UnSubscribe()
        {
            Messenger.Default.Unregister<EventMessageReceived>(this);
        }

        private void OnEventMessageReceived(EventMessageReceived message)
        {
            DispatcherService?.BeginInvoke(() =>
            {
                try
                {
                    // Either event type may be null in GlobalContext, which disables its branch;
                    // both branches ignore events not linked to this Gateway.
                    if (GlobalContext.EngageScanStartedEventType != null &&
                        GlobalContext.EngageScanStartedEventType.Key == message.Data.EventTypeKey)
                    {
                        if (message.Data.ObjectLinks.Select(x => x.LinkedObjectKey).Contains(Gateway.Key))
                        {
                            IsScanning = true;
                        }
                    }

                    if (GlobalContext.EngageScanFinishedEventType != null &&
                        GlobalContext.EngageScanFinishedEventType.Key == message.Data.EventTypeKey)
                    {
                        if (message.Data.ObjectLinks.Select(x => x.LinkedObjectKey).Contains(Gateway.Key))
                        {
                            IDictionary<string, object> data = ObjectPersistence.BsonBase64To<System.Dynamic.ExpandoObject>(message.Data.EventDataBsonBase64);
                            // ScanResult maps keys to entries; the keys are ignored and each entry
                            // is read as a dictionary holding MainSn and SignalQuality.
                            var scanResult = ((IDictionary<string, object>)data["ScanResult"]).Select(x => (IDictionary<string, object>)x.Value);

                            // Only the scan side is upper-cased: an entry with MainSn ab12 matches
                            // a device whose SerialNumberShort is AB12 but not one stored as ab12.
                            // If two entries share a serial, Single throws, the empty catch drops
                            // the whole message, and ShowLoading stays true.
                            Readers = new ObservableCollection<EngageDeviceItemViewModel>(Devices.Where(x => scanResult.Any(y => y["MainSn"].ToString().ToUpper() == x.SerialNumberShort))
                                .Select(x => new EngageDeviceItemViewModel(x, scanResult.Single(y => y["MainSn"].ToString().ToUpper() == x.SerialNumberShort)["SignalQuality"].ToString())));
                            ShowLoading = false;
                        }
                    }
                }
                catch { }
            });
        }

        public void Ok()
        {
            // Set before closing so the value is in place when ShowDialog returns; any other way
            // of closing leaves it at Cancel.
            ButtonResult = PromptButtons.Ok;
            this.AssignReaderView.Close();
        }
    }
}
