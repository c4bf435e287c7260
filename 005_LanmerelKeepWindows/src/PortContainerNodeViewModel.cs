using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Represents port container tree node view model.
    /// </summary>
    public class PortContainerNodeViewModel : ContainerNodeViewModel
    {
        /// <summary>
        /// Gets or sets controller.
        /// </summary>
        public ControllerInfo Controller { get; set; }

        /// <summary>
        /// Gets whether EP1501 on board.
        /// </summary>
        public bool IsEp1501OnBoard { get => Controller is Ep1501Info && CommunicationPortDefinition.IsInternal; }

        /// <summary>
        /// Gets whether EP1502 on board.
        /// </summary>
        public bool IsEp1502OnBoard { get => Controller is Ep1502Info && CommunicationPortDefinition.IsInternal; }

        /// <summary>
        /// Gets whether EP4502 on board.
        /// </summary>
        public bool IsEp4502OnBoard { get => Controller is Ep4502Info && CommunicationPortDefinition.IsInternal; }

        /// <summary>
        /// Gets whether is network.
        /// </summary>
        public bool IsNetwork { get => CommunicationPortDefinition.IsNetwork; }

        /// <summary>
        /// Gets whether M5-IC.
        /// </summary>
        public bool IsM5_IC { get => Controller is M5_ICInfo && !IsNetwork; }

        /// <summary>
        /// Gets whether 1501.
        /// </summary>
        public bool IsPim400_1501 { get => Controller is Pim400_1501Info; }

        /// <summary>
        /// Gets whether IC.
        /// </summary>
        public bool IsPw6k1Ic { get => Controller is Pw6k1IcInfo; }

        /// <summary>
        /// Gets whether PRO32_IC.
        /// </summary>
        public bool IsPro32Ic { get => Controller is Pro32IcInfo; }

        /// <summary>
        /// Gets whether PRO42_IC.
        /// </summary>
        public bool IsPro42Ic { get => Controller is Pro42IcInfo; }

        /// <summary>
        /// Gets whether default.
        /// </summary>
        public bool IsDefault { get => !IsEp1501OnBoard && !IsEp1502OnBoard && !IsEp4502OnBoard && !IsNetwork && !IsM5_IC && !IsPim400_1501 && !IsPw6k1Ic && !IsPro32Ic && !IsPro42Ic && !IsInternalAx_Ssc; }

        /// <summary>
        /// Gets whether EP1502.
        /// </summary>
        public bool IsEp1502 { get => Controller is Ep1502Info; }

        /// <summary>
        /// Gets whether EP4502.
        /// </summary>
        public bool IsEp4502 { get => Controller is Ep4502Info; }

        /// <summary>
        /// Gets whether EP1502 or EP4502.
        /// </summary>
        public bool IsEp1502OrEp4502 { get => IsEp1502 || IsEp4502; }

        /// <summary>
        /// Gets whether internal Ax-Ssc.
        /// </summary>
        public bool IsInternalAx_Ssc { get => Controller is Ax_SscInfo && CommunicationPortDefinition.IsInternal; }

        /// <summary>
        /// Gets whether Masquerade ICS.
        /// </summary>
        public bool IsMS_ICS { get => Controller is MS_ICSInfo; }

        /// <summary>
        /// Gets whether Masquerade ICS1.
        /// </summary>
        public bool IsMS_ICSPort1 { get => Controller is MS_ICSInfo && CommunicationPortDefinition.DriverNumber == 0; }

        /// <summary>
        /// Gets or sets communication port definition.
        /// </summary>
        public CommunicationPortDefinitionItem CommunicationPortDefinition { get; set; }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="folder">Folder.</param>
        public PortContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            // Refreshes this port node when another view reports a change to downstreams of this
            // controller on this port's driver number.
            Messenger.Default.Register<RefreshRequired>(this, async (RefreshRequired x) =>
            {
                // All four conditions must hold, so a refresh for another controller, another type
                // or another port is ignored. Controller and CommunicationPortDefinition must
                // already be set when a message arrives.
                if (x.ParentKey == Controller.Key && x.ForType == typeof(DownstreamInfo) && x.Object is CommunicationPortDefinitionItem && ((CommunicationPortDefinitionItem)x.Object).DriverNumber == CommunicationPortDefinition.DriverNumber)
                {
                    // The node is expanded before the reload so the freshly loaded children are
                    // visible.
                    this.IsExpanded = true;
                    await ExpandingAsync();
                    if (Controller is DorveviaControllerInfo)
                    {
                        // A port that just received a downstream is marked active locally, and
                        // only once: the driver number is checked before it is appended, so
                        // repeated refreshes do not add duplicate ActivePorts entries.
                        if (!((DorveviaControllerInfo)this.Controller).ActivePorts.Select(y => y.DriverNumber).Contains(((CommunicationPortDefinitionItem)x.Object).DriverNumber))
                        {
                            // This suffix comes from the localized resource, while Create appends
                            // a literal " (Active)", so the two labels can differ by culture.
                            this.CommonName = this.CommunicationPortDefinition.CommonName + " (" + Properties.Resources.Active + ")";
                            ((DorveviaControllerInfo)this.Controller).ActivePorts = ((DorveviaControllerInfo)this.Controller).ActivePorts.Concat(new[] { new ActivePortItem() { DriverNumber = this.CommunicationPortDefinition.DriverNumber } }).ToArray();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="folder">Folder.</param>
        /// <param name="controller">Controller.</param>
        /// <param name="communicationPortDefinition">Communication port definition.</param>
        /// <returns>New instance.</returns>
        public static PortContainerNodeViewModel Create(FolderInfo folder, DorveviaControllerInfo controller, CommunicationPortDefinitionItem communicationPortDefinition)
        {
            // ViewModelSource builds the POCO proxy, so virtual members such as DoubleClick become
            // bindable commands. A plain new would lose that.
            var result = ViewModelSource.Create(() => new PortContainerNodeViewModel(folder));
            result.Controller = controller;
            result.CommunicationPortDefinition = communicationPortDefinition;
            // The board port is used as the node Id, which is also the document key used by
            // AddDownstream.
            result.Id = communicationPortDefinition.BoardPort;
            result.CommonName = communicationPortDefinition.CommonName + (controller.ActivePorts.Select(x => x.DriverNumber).Contains(communicationPortDefinition.DriverNumber) ? " (Active)" : string.Empty);
            // The dummy child makes the node show an expander arrow before any children are
            // loaded. ExpandingAsync clears it.
            result.Nodes.Add(new DummyNodeViewModel());
            return result;
        }

        /// <summary>
        /// Expands this node.
        /// </summary>
        /// <returns>Task.</returns>
        public override async Task ExpandingAsync()
        {
            try
            {
                this.ClearDummyNode();
                // Old child nodes are unregistered before they are replaced, so they no longer act
                // on messages for a tree they have left.
                FolderExplorerViewModel.UnregisterNodes(this.Nodes);
                var items = await GlobalContext.Client.GetDownstreamForControllerAsync(this.Controller);
                // The server returns downstreams for the whole controller. Only those on this
                // port's driver number are kept, sorted by name.
                this.Nodes = new ObservableCollection<NodeViewModel>(items.OfType<DorveviaDownstreamInfo>().Where(x => x.DriverNumber == this.CommunicationPortDefinition.DriverNumber).OrderBy(x => x.CommonName).Select(x => DownstreamItemNodeViewModel.Create(this.Folder, this.Controller, this.CommunicationPortDefinition, x)));
            }
            catch (Exception ex)
            {
                // On failure the node is collapsed and a dummy is put back, so the user can expand
                // it again and retry.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                this.IsExpanded = false;
                this.Nodes.Add(new DummyNodeViewModel());
            }
        }

        /// <summary>
        /// Handles double click.
        /// </summary>
        public virtual void DoubleClick()
        {
            // SingleOrDefault throws if the controller lists the same driver number twice. The
            // cast assumes Controller is a DorveviaControllerInfo.
            var activePort = ((DorveviaControllerInfo)this.Controller).ActivePorts.SingleOrDefault(x => x.DriverNumber == this.CommunicationPortDefinition.DriverNumber);
            if (activePort != null)
            {
                // Tells the dialog whether downstream children are currently shown under this
                // port.
                var isDownstreamNodeExpanded = this.Nodes.OfType<DownstreamItemNodeViewModel>().Any();
                var result = PortViewModel.ShowDialog(this.Folder, (DorveviaControllerInfo)this.Controller, activePort, this.CommunicationPortDefinition, isDownstreamNodeExpanded);

                // If the dialog deactivated the port, the label loses its suffix and the port is
                // removed from ActivePorts, matched by reference to the entry found above.
                if (!result.ActivePort)
                {
                    this.CommonName = this.CommunicationPortDefinition.CommonName;
                    ((DorveviaControllerInfo)this.Controller).ActivePorts = ((DorveviaControllerInfo)this.Controller).ActivePorts.Where(x => x != activePort).ToArray();
                }
            }
            else
            {
                // Inactive ports cannot be edited. The user only gets a message.
                DXMessageBox.Show(Properties.Resources.Unable_to_open_inactive_port);
            }
        }

        /// <summary>
        /// Handles AddDownstream method.
        /// </summary>
        /// <param name="downstreamType">Downstream type.</param>
        public void AddDownstream(Type downstreamType)
        {
            // The port Id is used as the document key, so repeated requests for this port share
            // one document key.
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = this.Id,
                ViewModelFactory = async () =>
                {
                    return await DownstreamViewModel.Create(this.Folder, this.Controller, this.CommunicationPortDefinition, downstreamType);
                }
            });
        }
    }
}
