/*
 * Builds the fixed hardware-provisioning branch of the folder tree. The constructor adds six
 * container nodes for the same folder, each made through its own Create factory, and they appear
 * in the order they are added. The children exist from construction, so ExpandingAsync has nothing
 * to fetch and completes at once.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core.ServerMode;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class HardwareProvisioningContainerNodeViewModel : ContainerNodeViewModel
    {
        // METHODS ////////////////////////////////////////////////

        protected HardwareProvisioningContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Hardware_Provisioning;
            Nodes.Add(ControllersContainerNodeViewModel.Create(folder));
            Nodes.Add(SiteContainerNodeViewModel.Create(folder));
            Nodes.Add(GatewaysContainerNodeViewModel.Create(folder));
            Nodes.Add(PanelsContainerNodeViewModel.Create(folder));
            Nodes.Add(BoschServicesContainerNodeViewModel.Create(folder));
            Nodes.Add(TriggersAndProceduresContainerNodeViewModel.Create(folder));
        }
        /// <summary>
        /// Goes through ViewModelSource so DevExpress builds its generated POCO subclass; the
        /// constructor is protected, so outside code cannot call it directly.
        /// </summary>
        public static HardwareProvisioningContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new HardwareProvisioningContainerNodeViewModel(folder));
        }
        public override Task ExpandingAsync()
        {
            return Task.CompletedTask;
        }
    }
}
