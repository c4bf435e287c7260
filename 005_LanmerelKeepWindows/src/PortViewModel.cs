/*
 * Modal dialog that sets or removes a controller's active communication port. ShowDialog stores
 * the controller, the port items and the downstream flag, seeds BaudRate from the active port, and
 * titles the window with the port definition's name. Save either sends the new active port through
 * the client or issues an HTTP DELETE for it, then closes the window. Any error is shown in a
 * message box and leaves the window open.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Flurl.Http;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class PortViewModel : PanelViewModel
    {
        private PortView PortView { get; set; }
        private DorveviaControllerInfo Controller { get; set; }
        private ActivePortItem ActivePortItem { get; set; }
        private CommunicationPortDefinitionItem CommunicationPortDefinitionItem { get; set; }
        public virtual bool HasDownstreams { get; set; }

        /// <summary>
        /// Defaults to true, so Save sets the port unless the user clears this flag.
        /// </summary>
        public virtual bool ActivePort { get; set; } = true;
        public virtual int BaudRate { get; set; }

        public static PortViewModel ShowDialog(FolderInfo folder, DorveviaControllerInfo controller, ActivePortItem activePortItem, CommunicationPortDefinitionItem communicationPortDefinitionItem, bool hasDownstreams)
        {
            var viewModel = ViewModelSource.Create<PortViewModel>(() => new PortViewModel());
            viewModel.Folder = folder;
            viewModel.Controller = controller;
            viewModel.ActivePortItem = activePortItem;
            viewModel.CommunicationPortDefinitionItem = communicationPortDefinitionItem;
            viewModel.HasDownstreams = hasDownstreams;
            // Only the baud rate is editable; the driver number is read from ActivePortItem when
            // saving.
            viewModel.BaudRate = activePortItem.BaudRate;
            viewModel.PortView = new PortView { Owner = GlobalContext.MainView, Title = communicationPortDefinitionItem.CommonName };
            viewModel.PortView.DataContext = viewModel;
            viewModel.PortView.ShowDialog();
            return viewModel;
        }

        protected override Task Initialize()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; all exceptions are caught inside.
        /// </summary>
        public override async void Save()
        {
            try
            {
                // When this flag is cleared, the DELETE address is the base address, the
                // controller's Href, then "/activeports/" and the driver number. An Href of "/c/7"
                // with driver 2 gives the base address followed by "/c/7/activeports/2".
                if (ActivePort)
                {
                    // The new item pairs the edited baud rate with the existing driver number.
                    await GlobalContext.Client.SetActivePortAsync(Controller, new ActivePortItem() { BaudRate = BaudRate, DriverNumber = ActivePortItem.DriverNumber});
                }
                else //delete active port
                    await string.Format("{0}{1}/activeports/{2}", GlobalContext.Client.BaseAddress, Controller.Href, ActivePortItem.DriverNumber)
                        .WithClient(GlobalContext.Client.FlurlClient)
                        .DeleteAsync();
                // Reached only after the request succeeds.
                Cancel();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(PortViewModel), nameof(Save)), Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void Cancel()
        {
            PortView.Close();
        }
   }
}
