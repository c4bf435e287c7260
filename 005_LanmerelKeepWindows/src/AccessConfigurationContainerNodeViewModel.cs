/*
 * Builds the fixed access-configuration branch of the navigation tree. It is a container node
 * whose seven child group nodes are created right away for the same folder, so expanding it makes
 * no server call.
 */
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using System.Threading.Tasks;
using System.Windows;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class AccessConfigurationContainerNodeViewModel : ContainerNodeViewModel
    {
        protected AccessConfigurationContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Resources.Access_Configuration;
            // The children are added in this order and shown in it; each child loads its own items
            // later, when it is expanded.
            Nodes.Add(CardFormatsContainerNodeViewModel.Create(folder));
            Nodes.Add(SchedulesContainerNodeViewModel.Create(folder));
            Nodes.Add(HolidaysContainerNodeViewModel.Create(folder));
            Nodes.Add(AccessLevelsContainerNodeViewModel.Create(folder));
            Nodes.Add(ElevatorAccessContainerNodeViewModel.Create(folder));
            Nodes.Add(AreaAssignmentsContainerNodeViewModel.Create(folder));
            Nodes.Add(ConfigurationTemplatesContainerNodeViewModel.Create(folder));
        }

        public static AccessConfigurationContainerNodeViewModel Create(FolderInfo folder)
        {
            // Creating the node through ViewModelSource gives a DevExpress POCO proxy, which is
            // why the constructor is protected.
            return ViewModelSource.Create(() => new AccessConfigurationContainerNodeViewModel(folder));
        }
        
        /// <summary>
        /// There is nothing to load: the children exist from construction and no dummy node was
        /// added, so there is none to clear.
        /// </summary>
        public override Task ExpandingAsync()
        {
            return Task.CompletedTask;
        }
        
    }
}
