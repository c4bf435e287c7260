/*
 * Non-modal dialog that collects on and off durations and a repeat count for one output, then
 * publishes a "Repeated Pulse" command event. ShowDialog creates the DevExpress POCO view model
 * with the target folder and output, and shows the window without waiting. Send looks up the
 * controller connected to the output and publishes the command event with links to both the
 * controller and the output. Failures are shown in a message box and leave the dialog open.
 */
using System;
using System.Threading.Tasks;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Xpf.Core;
using System.Windows;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    public class RepeatedPulseViewModel : PanelViewModel
    {
        public DorveviaOutputInfo Output { get; set; }

        private RepeatedPulseView RepeatedPulseView { get; set; }

        /// <summary>
        /// Virtual so the POCO proxy raises change notifications for the bound fields; the dialog
        /// starts at 10, 10 and 2.
        /// </summary>
        public virtual int OnDuration { get; set; } = 10;

        public virtual int OffDuration { get; set; } = 10;

        public virtual int RepeatCount { get; set; } = 2;

        public static RepeatedPulseViewModel ShowDialog(FolderInfo folder, DorveviaOutputInfo output)
        {
            var vm = ViewModelSource.Create<RepeatedPulseViewModel>();
            // Send publishes the event to this folder.
            vm.Folder = folder;
            vm.Output = output;
            vm.RepeatedPulseView = new RepeatedPulseView { Owner = GlobalContext.MainView };
            vm.RepeatedPulseView.DataContext = vm;

            // Show returns at once, so the caller gets the view model before the user acts.
            vm.RepeatedPulseView.Show();

            return vm;
        }

        /// <summary>
        /// Nothing to prepare before the dialog is used.
        /// </summary>
        protected override Task Initialize()
        {
            return Task.CompletedTask;
        }

        public async Task Send()
        {
            try
            {
                var controller = await GlobalContext.Client.GetConnectedObjectsAsync(Output, "Controller");
                // No connected ControllerInfo gives null and nothing is sent, with no message;
                // more than one makes SingleOrDefault throw, which is reported below.
                var rc = controller.OfType<ControllerInfo>().SingleOrDefault();

                if (rc != null)
                {
                    // The payload carries the controller and output identifiers plus the three
                    // values, timestamped in UTC.
                    await GlobalContext.Client.PublishEventAsync(this.Folder, "DorveviaCommands", new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-output" }, DateTime.UtcNow, new { controllerCommonName = Output.ControllerCommonName, controllerKey = Output.ControllerKey, outputCommonName = Output.CommonName, outputKey = Output.Key, commandName = "Repeated Pulse", onDuration = this.OnDuration, offDuration = this.OffDuration, repeatCount = this.RepeatCount }, new[] { rc.AsObjectLink("Controller"), Output.AsObjectLink("Output") });
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(SimulateCardReadViewModel), nameof(Send)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        public void Cancel()
        {
            // Closing sends nothing.
            this.RepeatedPulseView.Close();
        }
    }
}
